/*
 * Builds the customer history list's row layout in code rather than markup.
 * CreateHistoryRowTemplate wraps BuildHistoryRow in a data template, so each displayed item gets
 * its own five-column grid. The grid's text blocks bind by property name to that item. The EnumFr
 * converter and TextSecondaryBrush resources are looked up once for each row built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views;

public partial class CustomerDetailWindow : Window
{
    // Modèle de ligne de l'historique : N° / Date / Référence / Type + libellé / Montant déduit.
    private FuncDataTemplate<object> CreateHistoryRowTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildHistoryRow(), true);

    /// <summary>
    /// Runs once per row the template builds; every binding goes by name against the row's item, so
    /// that item needs Number, IssueDate, InvoiceNumber, Reason, Description and Amount.
    /// </summary>
    private Grid BuildHistoryRow()
    {
        // Four columns are fixed pixel widths and the star column takes what remains: in an
        // 800-pixel-wide list, the star column gets 800 - 540 = 260 pixels.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,120,140,*,140"),
            Height = 44,
            Background = Brushes.White,
        };

        var numberText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Number"),
            Margin = new Thickness(14, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontWeight = FontWeight.SemiBold,
        };
        Grid.SetColumn(numberText, 0);
        row.Children.Add(numberText);

        // The fixed pattern gives the same date text whatever the culture, for example 2024-03-05,
        // while the month and day keep their leading zeros.
        var dateText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("IssueDate") { StringFormat = "{0:yyyy-MM-dd}" },
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(dateText, 1);
        row.Children.Add(dateText);

        var referenceText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("InvoiceNumber"),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 11,
        };
        Grid.SetColumn(referenceText, 2);
        row.Children.Add(referenceText);

        var typePanel = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Column 3 is the star column, so the reason and description stack is the only part that
        // grows or shrinks with the window width.
        Grid.SetColumn(typePanel, 3);
        typePanel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Reason")
            {
                Converter = this.FindResource("EnumFr") as IValueConverter,
            },
            FontWeight = FontWeight.SemiBold,
            FontSize = 12,
        });
        typePanel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Description"),
            FontSize = 11,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
        });
        row.Children.Add(typePanel);

        var amountText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Amount") { StringFormat = "-{0:C2}" },
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 14, 0),
            FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Color.Parse("#E67E22")),
        };
        Grid.SetColumn(amountText, 4);
        row.Children.Add(amountText);

        return row;
    }
}
