/*
 * Builds in code the visual template for one order row of the e-commerce list. It is a bordered
 * nine-column grid whose cells take their text, colors, tooltips and visibility from bindings to
 * named properties of the row's data context, so no order data is copied into the controls. The
 * invoice cell stacks three alternatives in one spot and uses bound visibility flags to choose
 * what shows. Theme brushes are looked up through FindBrush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
namespace CyreNex.Client.App.Views.Modules;

public partial class EcommerceView : UserControl
{
    /// <summary>
    /// Creates a new, independent control tree on each call and sets no DataContext, so every
    /// binding resolves against whatever item the caller or its items control assigns, inherited
    /// down to the cells.
    /// </summary>
    private Control BuildOrderRow()
    {
        // Only the bottom edge gets a 1-pixel line, which separates stacked rows without doubling
        // borders between them.
        var row = new Border
        {
            BorderBrush = FindBrush("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };

        // Seven columns have fixed pixel widths and two are star columns that split the remaining
        // width 2 : 1.3. At a width of 1200, the fixed columns take 742, leaving 458, so the
        // customer column gets about 278 and the store column about 180.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("100,92,2*,1.3*,110,130,160,120,30"),
            Height = 46
        };
        row.Child = grid;

        var orderNumber = new TextBlock
        {
            Margin = new Thickness(14, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(orderNumber, 0);
        orderNumber.Bind(TextBlock.TextProperty, new Binding("ExternalOrderRef"));
        // The same value also feeds the tooltip, so a reference cut off by the ellipsis can still
        // be read in full.
        orderNumber.Bind(ToolTip.TipProperty, new Binding("ExternalOrderRef"));
        grid.Children.Add(orderNumber);

        var date = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        };
        Grid.SetColumn(date, 1);
        date.Bind(TextBlock.TextProperty, new Binding("OccurredAt"));
        grid.Children.Add(date);

        var customer = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
            Spacing = 1
        };
        Grid.SetColumn(customer, 2);
        grid.Children.Add(customer);

        var customerName = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        customerName.Bind(TextBlock.TextProperty, new Binding("ClientLabel"));
        customer.Children.Add(customerName);

        var customerEmail = new TextBlock
        {
            FontSize = 11,
            Foreground = FindBrush("TextSecondaryBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        customerEmail.Bind(TextBlock.TextProperty, new Binding("CustomerEmail"));
        // When HasCustomerEmail is false, the email line is hidden and the name sits alone in the
        // stack.
        customerEmail.Bind(Visual.IsVisibleProperty, new Binding("HasCustomerEmail"));
        customer.Children.Add(customerEmail);

        var items = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(items, 3);
        items.Bind(TextBlock.TextProperty, new Binding("Store"));
        grid.Children.Add(items);

        var statusBadge = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2, 8, 2),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Grid.SetColumn(statusBadge, 4);
        // Both the badge fill and the label color come from the item, so each status supplies its
        // own color pair.
        statusBadge.Bind(Border.BackgroundProperty, new Binding("StatusBackground"));
        grid.Children.Add(statusBadge);

        var statusLabel = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        statusLabel.Bind(TextBlock.TextProperty, new Binding("OrderStatus"));
        statusLabel.Bind(TextBlock.ForegroundProperty, new Binding("StatusForeground"));
        statusBadge.Child = statusLabel;

        var payment = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(payment, 5);
        payment.Bind(TextBlock.TextProperty, new Binding("PaymentStatus"));
        grid.Children.Add(payment);

        // A grid with no row or column definitions places all its children in the same cell.
        // HasInvoice, CanCreateInvoice and ShowNoInvoice decide which of them are visible.
        var invoice = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(invoice, 6);
        grid.Children.Add(invoice);

        var invoiceNumber = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        invoiceNumber.Bind(TextBlock.TextProperty, new Binding("InvoiceLabel"));
        invoiceNumber.Bind(Visual.IsVisibleProperty, new Binding("HasInvoice"));
        invoice.Children.Add(invoiceNumber);

        var createInvoice = new Button
        {
            Content = "Créer la facture",
            Padding = new Thickness(8, 4, 8, 4),
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        createInvoice.Classes.Add("primary");
        createInvoice.Click += OnCreateInvoice;
        // A binding with no path binds Tag to the data context itself, so the button carries its
        // row's item to OnCreateInvoice through the sender.
        createInvoice.Bind(Control.TagProperty, new Binding());
        createInvoice.Bind(Visual.IsVisibleProperty, new Binding("CanCreateInvoice"));
        invoice.Children.Add(createInvoice);

        var noInvoice = new TextBlock
        {
            Text = "—",
            Foreground = FindBrush("TextSecondaryBrush")
        };
        noInvoice.Bind(Visual.IsVisibleProperty, new Binding("ShowNoInvoice"));
        invoice.Children.Add(noInvoice);

        var total = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(total, 7);
        total.Bind(TextBlock.TextProperty, new Binding("TotalLabel"));
        grid.Children.Add(total);

        var warning = new TextBlock
        {
            Text = "⚠",
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFB9770E)),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 15
        };
        Grid.SetColumn(warning, 8);
        warning.Bind(Visual.IsVisibleProperty, new Binding("HasWarning"));
        warning.Bind(ToolTip.TipProperty, new Binding("WarningMessage"));
        grid.Children.Add(warning);

        return row;
    }

    private IBrush? FindBrush(string key)
    {
        // Yields null when the key is not found or the resource is not an IBrush, so those
        // elements get no brush from this lookup.
        return this.TryFindResource(key, out var value) ? value as IBrush : null;
    }
}
