/*
 * Builds, in code, the row shown for each order in the restaurant order list.
 * CreateOrderRowTemplate wraps BuildOrderRow in a data template, so every row gets its own
 * bordered eleven-column grid. Each text cell binds to a property of the row's data item, and the
 * action buttons bind their visibility to Can flags on that same item. Every button also binds its
 * Tag to the item, so a click handler can reach the order from the sender.
 */
using System;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView : UserControl
{
    private DispatcherTimer? _clockTimer, _ordersRefreshTimer;

    private IDataTemplate CreateOrderRowTemplate()
    {
        // Both lambda arguments are ignored, so every row is built the same way and differs only
        // through its bindings, which resolve against the item set as the row's DataContext.
        return new FuncDataTemplate<object>((_, _) => BuildOrderRow());
    }

    private Control BuildOrderRow()
    {
        var row = new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 8, 14, 8)
        };

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,80,1.3*,70,120,70,*,*,*,*,Auto")
        };
        row.Child = grid;

        var secondaryBrush = this.FindResource("TextSecondaryBrush") as IBrush;

        var number = AddCell(grid, 0, "OrderNumber");
        number.FontFamily = new FontFamily("Consolas, monospace");
        number.FontSize = 11;
        number.TextTrimming = TextTrimming.CharacterEllipsis;

        var table = AddCell(grid, 1, "TableLabel");
        table.FontWeight = FontWeight.SemiBold;
        table.TextTrimming = TextTrimming.CharacterEllipsis;

        var items = AddCell(grid, 2, "ItemsSummary");
        items.TextTrimming = TextTrimming.CharacterEllipsis;
        items.Margin = new Thickness(0, 0, 12, 0);

        AddCell(grid, 3, "Covers");

        var status = AddCell(grid, 4, "StatusLabel");
        status.FontWeight = FontWeight.SemiBold;
        status.TextTrimming = TextTrimming.CharacterEllipsis;

        var time = AddCell(grid, 5, "OpenedAtLabel");
        time.Foreground = secondaryBrush;

        AddAmountCell(grid, 6, "SubtotalLabel");

        var tax = AddAmountCell(grid, 7, "TaxLabel");
        tax.Foreground = secondaryBrush;

        var paid = AddAmountCell(grid, 8, "PaidLabel");
        paid.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF27AE60));

        var total = AddAmountCell(grid, 9, "TotalLabel");
        total.FontWeight = FontWeight.Bold;

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Width = 420
        };
        Grid.SetColumn(actions, 10);
        grid.Children.Add(actions);

        AddRowButton(actions, "ghost", "✎ Ouvrir", "CanOpen", OnOpenOrder);
        AddRowButton(actions, "ghost", "🍳 Cuisine", "CanSendToKitchen", OnSendToKitchen);
        AddRowButton(actions, "ghost", "✓ Servie", "CanServe", OnServe);
        // A null content leaves Content unset here, so the binding on the next line supplies the
        // label from the item.
        var bill = AddRowButton(actions, "primary", null, "CanBill", OnBill);
        bill.Bind(ContentControl.ContentProperty, new Binding("BillButtonText"));
        AddRowButton(actions, "ghost", "✕ Annuler", "CanVoid", OnVoidOrder);

        return row;
    }

    private static TextBlock AddCell(Grid grid, int column, string path)
    {
        var cell = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
        return cell;
    }

    private static TextBlock AddAmountCell(Grid grid, int column, string path)
    {
        var cell = AddCell(grid, column, path);
        // The right margin keeps right-aligned amounts from touching the next column.
        cell.Margin = new Thickness(0, 0, 12, 0);
        cell.HorizontalAlignment = HorizontalAlignment.Right;
        return cell;
    }

    private static Button AddRowButton(StackPanel panel, string cssClass, string? content, string visiblePath, EventHandler<RoutedEventArgs> onClick)
    {
        var button = new Button
        {
            Padding = new Thickness(8, 4, 8, 4),
            FontSize = 11
        };
        button.Classes.Add(cssClass);
        if (content != null)
            button.Content = content;
        button.Click += onClick;
        // A binding with no path takes the DataContext itself, which here is the row's item.
        button.Bind(Control.TagProperty, new Binding());
        // The path must name a boolean on the item; the button is hidden when it is false.
        button.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        panel.Children.Add(button);
        return button;
    }
}
