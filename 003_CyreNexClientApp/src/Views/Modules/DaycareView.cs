/*
 * Builds, in code rather than markup, one attendance row: a Border holding an eight-column Grid
 * whose controls bind by property name to the row's inherited DataContext. The title and close
 * summary are display-only. The entry and exit hour and minute boxes, the meal checkbox and the
 * absence-reason box bind two-way, so edits write straight back to the Pending… properties of the
 * bound item. The submit button carries that same item in its Tag and sends its clicks to
 * OnRecordAttendance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class DaycareView : UserControl
{
    /// <summary>
    /// Font size for the four time boxes and the absence-reason box; the title's second line and
    /// the submit button use 11 directly instead.
    /// </summary>
    private const double FormatSmall = 12;

    /// <summary>
    /// Each call returns a fresh control tree and sets no DataContext itself, so every binding
    /// resolves against whatever item the row is later placed under. Application.Current must be
    /// non-null when this runs.
    /// </summary>
    private Control BuildAttendanceRow()
    {
        // Declared outside the initializer so the assignment inside the Children list can capture
        // the button; an object initializer cannot subscribe to an event, so the Click handler is
        // attached after the tree exists.
        Button submitButton;
        // Only the bottom border edge is 1 px thick, which draws a separator line under each row.
        // The brush is looked up once here, so it is a fixed value rather than a live resource
        // reference.
        var row = new Border
        {
            BorderBrush = (IBrush)Application.Current!.FindResource("BorderBrush")!,
            BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
            Padding = new Avalonia.Thickness(14, 8, 14, 8),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.8, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(72, GridUnitType.Pixel)), // entry hour
                    new ColumnDefinition(new GridLength(72, GridUnitType.Pixel)), // entry min
                    new ColumnDefinition(new GridLength(72, GridUnitType.Pixel)), // exit hour
                    new ColumnDefinition(new GridLength(72, GridUnitType.Pixel)), // exit min
                    new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)), // has_meal toggle
                    new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)), // absence reason
                    new ColumnDefinition(GridLength.Auto)                          // submit
                },
                Children =
                {
                    new StackPanel
                    {
                        // Column 0 is a 1.8-star column that shares the leftover width with the
                        // 1.5-star absence column. The fixed columns take 4 × 72 + 80 = 368 px,
                        // plus the submit button's auto width. For example, 330 px left over
                        // splits into 180 px for this column and 150 px for the absence column.
                        [Grid.ColumnProperty] = 0,
                        Spacing = 2,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 8, 0),
                        Children =
                        {
                            new TextBlock
                            {
                                // The [!Property] indexer attaches a binding by path; this one has
                                // no mode set, so it stays one-way. The second line shows
                                // CloseSummary in bold red only while HasClose is true. In the
                                // time boxes below, Minimum and Maximum keep hours within 0–23 and
                                // minutes within 0–59. FormatString "0" shows whole numbers, and
                                // the spinner buttons are hidden, so values are typed in.
                                [!TextBlock.TextProperty] = new Avalonia.Data.Binding("Title"),
                                FontWeight = FontWeight.SemiBold,
                                TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty]  = new Avalonia.Data.Binding("CloseSummary"),
                                [!Visual.IsVisibleProperty] = new Avalonia.Data.Binding("HasClose"),
                                Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFC0392B),
                                FontWeight = FontWeight.Bold,
                                FontSize = 11,
                                TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis
                            }
                        }
                    },
                    new NumericUpDown
                    {
                        [Grid.ColumnProperty] = 1,
                        [!NumericUpDown.ValueProperty] = new Avalonia.Data.Binding("PendingEntryHour") { Mode = Avalonia.Data.BindingMode.TwoWay },
                        Minimum = 0, Maximum = 23,
                        FormatString = "0",
                        ShowButtonSpinner = false,
                        FontSize = FormatSmall,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 4, 0)
                    },
                    new NumericUpDown
                    {
                        [Grid.ColumnProperty] = 2,
                        [!NumericUpDown.ValueProperty] = new Avalonia.Data.Binding("PendingEntryMinute") { Mode = Avalonia.Data.BindingMode.TwoWay },
                        Minimum = 0, Maximum = 59,
                        FormatString = "0",
                        ShowButtonSpinner = false,
                        FontSize = FormatSmall,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 4, 0)
                    },
                    new NumericUpDown
                    {
                        [Grid.ColumnProperty] = 3,
                        [!NumericUpDown.ValueProperty] = new Avalonia.Data.Binding("PendingExitHour") { Mode = Avalonia.Data.BindingMode.TwoWay },
                        Minimum = 0, Maximum = 23,
                        FormatString = "0",
                        ShowButtonSpinner = false,
                        FontSize = FormatSmall,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 4, 0)
                    },
                    new NumericUpDown
                    {
                        [Grid.ColumnProperty] = 4,
                        [!NumericUpDown.ValueProperty] = new Avalonia.Data.Binding("PendingExitMinute") { Mode = Avalonia.Data.BindingMode.TwoWay },
                        Minimum = 0, Maximum = 59,
                        FormatString = "0",
                        ShowButtonSpinner = false,
                        FontSize = FormatSmall,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 4, 0)
                    },
                    // has_meal
                    new CheckBox
                    {
                        [Grid.ColumnProperty] = 5,
                        [!ToggleButton.IsCheckedProperty] = new Avalonia.Data.Binding("PendingHasMeal") { Mode = Avalonia.Data.BindingMode.TwoWay },
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    // absence reason
                    new TextBox
                    {
                        [Grid.ColumnProperty] = 6,
                        [!TextBox.TextProperty] = new Avalonia.Data.Binding("PendingAbsenceReason") { Mode = Avalonia.Data.BindingMode.TwoWay },
                        PlaceholderText = "maladie, vacances, autre",
                        FontSize = FormatSmall,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 8, 0)
                    },
                    (submitButton = new Button
                    {
                        [Grid.ColumnProperty] = 7,
                        Classes = { "primary" },
                        Content = "✓ Enregistrer",
                        [!Button.TagProperty] = new Avalonia.Data.Binding(),
                        Padding = new Avalonia.Thickness(10, 4, 10, 4),
                        FontSize = 11,
                        Margin = new Avalonia.Thickness(0, 0, 12, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    })
                }
            }
        };
        // The button's Tag is bound with an empty path to the whole DataContext, so the handler
        // can reach this row's item through the sender's Tag.
        submitButton.Click += OnRecordAttendance;
        // Returns the outer Border, so callers get the separator line and padding along with the
        // grid.
        return row;
    }
}
