/*
 * Builds one invoice row in code as a seven-column grid whose text blocks and buttons bind to the
 * properties of the row's data context: Number, IssueDate, DueDate, Subtotal, Total, Status and
 * Id. Every row shares the same two click handlers, so each button also carries its row's Id in
 * Tag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views;

public partial class CustomerDetailWindow : Window
{
    /// <summary>Ligne d'une facture du client : numéro, dates, montants, statut, puis les boutons PDF et courriel.</summary>
    private Control BuildInvoiceRow()
    {
        // Six columns are fixed (5 × 140 + 150 = 850 pixels), and column 2, the due date, is the
        // star column that takes whatever width is left.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,140,*,140,140,140,150"),
            Height = 40,
            Background = Brushes.White,
        };

        var numero = new TextBlock();
        Grid.SetColumn(numero, 0);
        // Paths are relative to the DataContext that the children inherit from the grid, so the
        // same method serves every invoice.
        numero.Bind(TextBlock.TextProperty, new Binding("Number"));
        numero.Margin = new Thickness(14, 0, 14, 0);
        numero.VerticalAlignment = VerticalAlignment.Center;
        numero.FontFamily = new FontFamily("Consolas, monospace");
        numero.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(numero);

        var dateFacture = new TextBlock();
        Grid.SetColumn(dateFacture, 1);
        // The custom format writes the date as year-month-day digits no matter what the current
        // culture is.
        dateFacture.Bind(TextBlock.TextProperty, new Binding("IssueDate") { StringFormat = "{0:yyyy-MM-dd}" });
        dateFacture.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(dateFacture);

        var dateEcheance = new TextBlock();
        Grid.SetColumn(dateEcheance, 2);
        dateEcheance.Bind(TextBlock.TextProperty, new Binding("DueDate") { StringFormat = "{0:yyyy-MM-dd}" });
        dateEcheance.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(dateEcheance);

        var sousTotal = new TextBlock();
        Grid.SetColumn(sousTotal, 3);
        // C2 uses the current culture's currency symbol with two decimals, so 1234.5 shows as
        // 1234.50 plus that symbol.
        sousTotal.Bind(TextBlock.TextProperty, new Binding("Subtotal") { StringFormat = "{0:C2}" });
        sousTotal.VerticalAlignment = VerticalAlignment.Center;
        sousTotal.HorizontalAlignment = HorizontalAlignment.Right;
        grid.Children.Add(sousTotal);

        var total = new TextBlock();
        Grid.SetColumn(total, 4);
        total.Bind(TextBlock.TextProperty, new Binding("Total") { StringFormat = "{0:C2}" });
        total.VerticalAlignment = VerticalAlignment.Center;
        total.HorizontalAlignment = HorizontalAlignment.Right;
        total.FontWeight = FontWeight.Bold;
        grid.Children.Add(total);

        var statut = new TextBlock();
        Grid.SetColumn(statut, 5);
        statut.Bind(TextBlock.TextProperty, new Binding("Status")
        {
            Converter = this.FindResource("EnumFr") as IValueConverter,
        });
        statut.VerticalAlignment = VerticalAlignment.Center;
        statut.HorizontalAlignment = HorizontalAlignment.Right;
        statut.Margin = new Thickness(0, 0, 12, 0);
        grid.Children.Add(statut);

        var actions = new StackPanel();
        Grid.SetColumn(actions, 6);
        actions.Orientation = Orientation.Horizontal;
        actions.Spacing = 2;
        actions.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(actions);

        var pdf = new Button();
        pdf.Classes.Add("ghost");
        pdf.Content = "📄 PDF";
        pdf.Click += OnInvoicePdf;
        // Tag is the only per-row value on the button, so the shared handler can tell which
        // invoice was clicked.
        pdf.Bind(Control.TagProperty, new Binding("Id"));
        pdf.Padding = new Thickness(6, 3, 6, 3);
        pdf.FontSize = 11;
        actions.Children.Add(pdf);

        var courriel = new Button();
        courriel.Classes.Add("ghost");
        courriel.Content = "✉";
        courriel.Click += OnInvoiceEmail;
        // Binds the same Id as the PDF button, for the same reason.
        courriel.Bind(Control.TagProperty, new Binding("Id"));
        courriel.Padding = new Thickness(6, 3, 6, 3);
        courriel.FontSize = 12;
        ToolTip.SetTip(courriel, "Envoyer la facture par courriel (PDF joint)");
        actions.Children.Add(courriel);

        return grid;
    }
}
