/*
 * Builds, in code rather than markup, one display row for an act code item: a seven-column grid of
 * text blocks bound to the item's code, name, specialty, two rates and default duration, plus a
 * delete button, wrapped in a bordered container. The bindings have no source of their own, so
 * every cell reads from whatever data context the row receives.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class MedicalClinicView : UserControl
{
    /// <summary>
    /// Returns a fresh control on each call, so each row gets its own grid, bindings and Click
    /// subscription.
    /// </summary>
    private Control BuildActCodeRow()
    {
        // Four columns are fixed pixel widths. The two star columns split what is left in a 2 to
        // 1.5 ratio: at 1000 pixels, 550 are fixed and the remaining 450 become about 257 and 193.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("120,2*,1.5*,130,130,110,60")
        };

        var code = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(code, 0);
        // A path-only binding resolves against the row's inherited data context, so the row shows
        // nothing useful until it is given an item.
        code.Bind(TextBlock.TextProperty, new Binding("Code"));
        grid.Children.Add(code);

        var description = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(description, 1);
        description.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(description);

        // The as cast leaves the foreground null if the key does not resolve to a brush.
        var category = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(category, 2);
        category.Bind(TextBlock.TextProperty, new Binding("Specialty"));
        grid.Children.Add(category);

        var price = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(price, 3);
        // C2 formats the rate as currency with two decimals, so 45.5 shows as 45.50 with the
        // currency symbol.
        price.Bind(TextBlock.TextProperty, new Binding("RamqRate") { StringFormat = "{0:C2}" });
        grid.Children.Add(price);

        var insurancePrice = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(insurancePrice, 4);
        insurancePrice.Bind(TextBlock.TextProperty, new Binding("PrivateInsuranceRate") { StringFormat = "{0:C2}" });
        grid.Children.Add(insurancePrice);

        var duration = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(duration, 5);
        // A duration of 30 shows as "30 min".
        duration.Bind(TextBlock.TextProperty, new Binding("DefaultDurationMinutes") { StringFormat = "{0} min" });
        grid.Children.Add(duration);

        var deleteButton = new Button
        {
            Content = "🗑",
            Padding = new Thickness(6, 4, 6, 4)
        };
        Grid.SetColumn(deleteButton, 6);
        deleteButton.Classes.Add("ghost");
        deleteButton.Click += OnDeleteActCode;
        // The path-less binding puts the whole data item in Tag, where the click handler can reach
        // it through the sender.
        deleteButton.Bind(Control.TagProperty, new Binding());
        grid.Children.Add(deleteButton);

        // Only the bottom edge is drawn, so stacked rows are separated by single lines.
        return new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 10, 14, 10),
            Child = grid
        };
    }
}
