/*
 * Fetches one vendor bill by id and passes it to LoadBill. It also builds two visual templates in
 * code: a group header bound to Label and Total, and a four-column row bound to Number, Date,
 * Amount, Status and StatusBrush. Neither builder sets any text itself. Each control takes its
 * values from its data context through those binding paths, so the objects shown with them must
 * expose properties with those names.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;
using System;
using System.Threading.Tasks;

namespace CyreNex.Client.App.Views.Modules;

public partial class VendorBillsView : UserControl
{
    private async Task HydrateBillLinesAsync(Guid id)
    {
        try
        {
            var lines = await _api.GetVendorBillAsync(id);
            // _current may have changed to another bill while the request was running. Comparing
            // ids stops a late reply for one bill from replacing the bill now shown. A null result
            // is dropped without any message.
            if (lines is not null && _current?.Id == id)
                LoadBill(lines);
        }
        catch (Exception ex)
        {
            // Any exception from the fetch, or from LoadBill, is shown as an error status instead
            // of being propagated.
            ShowStatus("Lignes illisibles : " + ex.Message, isError: true);
        }
    }

    private static Control BuildGroupHeader()
    {
        // With hit testing off, pointer input never reaches the header or its text, so it cannot
        // be clicked or hovered.
        var border = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF0F2A47)),
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(4, 4, 4, 2),
            Padding = new Thickness(10, 7, 10, 7),
            IsHitTestVisible = false
        };

        // The star column takes the remaining width, so a long label is trimmed with an ellipsis.
        // The Auto column fits the total, so the total is never cut.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        border.Child = grid;

        var label = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFFFFFF)),
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(label);

        var total = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFFD46A)),
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(total, 1);
        total.Bind(TextBlock.TextProperty, new Binding("Total"));
        grid.Children.Add(total);

        return border;
    }

    private static Control BuildBillRow()
    {
        // The columns are fixed at 140, 84, 92 and 84 pixels, 400 in all. Longer text is clipped
        // or trimmed and never widens the row.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,84,92,84"),
            Height = 42,
            Margin = new Thickness(4, 0, 4, 0)
        };

        var number = new TextBlock
        {
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(number, 0);
        number.Bind(TextBlock.TextProperty, new Binding("Number"));
        grid.Children.Add(number);

        var date = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11
        };
        Grid.SetColumn(date, 1);
        date.Bind(TextBlock.TextProperty, new Binding("Date"));
        // The date uses the application's TextSecondaryBrush if that resource resolves to a brush.
        // Otherwise it keeps the default foreground. The lookup runs once, when the row is built.
        if (Application.Current?.TryFindResource("TextSecondaryBrush", out var secondary) == true
            && secondary is IBrush secondaryBrush)
            date.Foreground = secondaryBrush;
        grid.Children.Add(date);

        var amount = new TextBlock
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontWeight = FontWeight.Bold,
            FontSize = 12
        };
        Grid.SetColumn(amount, 2);
        amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
        grid.Children.Add(amount);

        var status = new TextBlock
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(status, 3);
        status.Bind(TextBlock.TextProperty, new Binding("Status"));
        // The colour comes from each item's StatusBrush, so every row can show its own status
        // colour.
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        grid.Children.Add(status);

        return grid;
    }
}
