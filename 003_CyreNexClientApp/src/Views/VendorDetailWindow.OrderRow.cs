/*
 * Builds one order row as a fixed-height Grid whose text cells and action buttons get all their
 * values through bindings on the row's inherited DataContext, so the same construction works for
 * any order item assigned to it. The status text takes both its wording and its colour from that
 * item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views;

public partial class VendorDetailWindow : Window
{
    // Ligne d'un bon de commande : n°, date, statut coloré, montant, actions PDF / courriel.
    private Control BuildOrderRow()
    {
        // Five columns have fixed widths totalling 730, and the star column takes the rest: a row
        // 1000 wide gives the status column 270.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("160,130,*,150,140,150"),
            Height = 40,
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
        };

        var no = new TextBlock
        {
            Margin = new Thickness(14, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontWeight = FontWeight.SemiBold,
        };
        // Grid.SetColumn is an attached property, so it can be set before the child joins the row.
        Grid.SetColumn(no, 0);
        no.Bind(TextBlock.TextProperty, new Binding("No"));
        row.Children.Add(no);

        var date = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(date, 1);
        date.Bind(TextBlock.TextProperty, new Binding("OrderDate"));
        row.Children.Add(date);

        var status = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(status, 2);
        status.Bind(TextBlock.TextProperty, new Binding("Status"));
        // The colour comes from the item's StatusBrush, so each status is coloured by the data
        // rather than by this view.
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        row.Children.Add(status);

        var amount = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(amount, 3);
        amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
        row.Children.Add(amount);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(actions, 5);

        var pdf = new Button
        {
            Content = "📄 PDF",
            Padding = new Thickness(6, 3, 6, 3),
            FontSize = 11,
        };
        pdf.Classes.Add("ghost");
        pdf.Click += OnOrderPdf;
        // Tag is bound to Header.No, not to No as the number cell is, so each button carries that
        // value from its own row's item.
        pdf.Bind(Control.TagProperty, new Binding("Header.No"));
        actions.Children.Add(pdf);

        var email = new Button
        {
            Content = "✉",
            Padding = new Thickness(6, 3, 6, 3),
            FontSize = 12,
        };
        email.Classes.Add("ghost");
        email.Click += OnOrderEmail;
        email.Bind(Control.TagProperty, new Binding("Header.No"));
        ToolTip.SetTip(email, "Envoyer le bon de commande par courriel (PDF joint)");
        actions.Children.Add(email);

        // The panel is added after both buttons are in it; the order does not change the layout,
        // since the grid arranges its children by column.
        row.Children.Add(actions);
        return row;
    }
}
