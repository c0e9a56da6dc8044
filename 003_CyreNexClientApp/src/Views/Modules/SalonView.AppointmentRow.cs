/*
 * Builds one appointment row in code: a fixed-height, six-column Grid whose trimmed text cells
 * bind to StartTime, EndTime, CustomerName, ServiceName, DurationMinutes, Status and Price on the
 * row's data context. Each cell is a TextBlock placed with Grid.SetColumn. Formatting comes from
 * binding string formats, and for status from a converter looked up among this view's resources.
 * The constructor only loads the markup, and the builder reads its brush and converter from
 * resources reachable from this view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class SalonView : UserControl
{
    public SalonView()
    {
        InitializeComponent();
    }

    private Grid BuildAppointmentRow()
    {
        // Columns 0 and 3–5 are fixed at 150+90+110+110 = 460; the rest is split 1.6:1.8. For
        // example, an 800-wide row leaves 340, so the customer column gets 160 and the service
        // column 180.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("150,1.6*,1.8*,90,110,110"),
            Height = 30
        };

        // `as` yields null if the key is missing or is not a brush, and the arrow and the service
        // text then get that null foreground.
        var secondaryBrush = this.FindResource("TextSecondaryBrush") as IBrush;

        var timeText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(timeText, 0);

        // Start, arrow and end are separate runs so only the arrow takes the secondary brush;
        // 09:30 and 10:15 render as "09:30 → 10:15" in 24-hour form.
        var startRun = new Run();
        startRun.Bind(Run.TextProperty, new Binding("StartTime") { StringFormat = "{0:HH:mm}" });

        var arrowRun = new Run { Text = "→", Foreground = secondaryBrush };

        var endRun = new Run();
        endRun.Bind(Run.TextProperty, new Binding("EndTime") { StringFormat = "{0:HH:mm}" });

        timeText.Inlines = new InlineCollection { startRun, " ", arrowRun, " ", endRun };
        row.Children.Add(timeText);

        var customerText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(customerText, 1);
        customerText.Bind(TextBlock.TextProperty, new Binding("CustomerName"));
        row.Children.Add(customerText);

        var serviceText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = secondaryBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(serviceText, 2);
        serviceText.Bind(TextBlock.TextProperty, new Binding("ServiceName"));
        row.Children.Add(serviceText);

        var durationText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(durationText, 3);
        // A value of 45 renders as "45 min".
        durationText.Bind(TextBlock.TextProperty, new Binding("DurationMinutes") { StringFormat = "{0} min" });
        row.Children.Add(durationText);

        var statusText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(statusText, 4);
        // If the resource is missing or is not an IValueConverter, `as` leaves Converter null.
        statusText.Bind(TextBlock.TextProperty, new Binding("Status")
        {
            Converter = this.FindResource("EnumFr") as IValueConverter
        });
        row.Children.Add(statusText);

        // Right alignment plus the 12-unit right margin keeps amounts lined up and off the row's
        // edge; C2 gives currency with two decimals.
        var priceText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 12, 0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(priceText, 5);
        priceText.Bind(TextBlock.TextProperty, new Binding("Price") { StringFormat = "{0:C2}" });
        row.Children.Add(priceText);

        // No DataContext is set here, so every binding stays empty until one reaches the row.
        return row;
    }
}
