/*
 * Builds an order-list row entirely in code, with no XAML: a two-column grid whose top row shows
 * the number, date and status, and whose bottom row shows the supplier and total. Every value
 * comes from a binding by property name with no explicit source, so it resolves against whatever
 * DataContext the returned control inherits.
 */
using System;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class PurchaseOrdersView : UserControl
{
    /// <summary>
    /// Returns a new control tree on each call, so each list item gets its own elements and
    /// bindings.
    /// </summary>
    internal static Control BuildOrderRow()
    {
        // The star column takes the leftover width, so the left-hand texts are the ones that trim
        // with an ellipsis while the Auto column keeps status and total whole.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 3,
        };

        var header = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetRow(header, 0);
        Grid.SetColumn(header, 0);
        // Application.Current can be null; then, or if the resource is missing or not a brush, the
        // header keeps its default foreground.
        var app = Application.Current;
        if (app != null && app.TryFindResource("TextSecondaryBrush", out var secondary) && secondary is IBrush secondaryBrush)
            header.Foreground = secondaryBrush;

        // Consolas is tried first, with the generic monospace family as fallback.
        var numberRun = new Run { FontFamily = new FontFamily("Consolas, monospace") };
        numberRun.Bind(Run.TextProperty, new Binding("Number"));
        header.Inlines!.Add(numberRun);
        header.Inlines.Add(" ");
        var dateRun = new Run();
        // StringFormat adds the separator before the date, so a bound value X renders as "  ·  X".
        dateRun.Bind(Run.TextProperty, new Binding("OrderDateText") { StringFormat = "  ·  {0}" });
        header.Inlines.Add(dateRun);
        grid.Children.Add(header);

        var status = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
        };
        Grid.SetRow(status, 0);
        Grid.SetColumn(status, 1);
        status.Bind(TextBlock.TextProperty, new Binding("StatusFr"));
        // StatusBrush must resolve to an IBrush for the colour to apply.
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        grid.Children.Add(status);

        var supplier = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetRow(supplier, 1);
        Grid.SetColumn(supplier, 0);
        supplier.Bind(TextBlock.TextProperty, new Binding("SupplierName"));
        // The tooltip repeats the name so a trimmed supplier can still be read in full.
        supplier.Bind(ToolTip.TipProperty, new Binding("SupplierName"));
        grid.Children.Add(supplier);

        var total = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontWeight = FontWeight.Bold,
            FontSize = 13,
        };
        Grid.SetRow(total, 1);
        Grid.SetColumn(total, 1);
        total.Bind(TextBlock.TextProperty, new Binding("TotalText"));
        grid.Children.Add(total);

        return grid;
    }
}
