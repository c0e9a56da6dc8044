/*
 * Builds the row controls for the customer detail window's tabs and handles two invoice actions.
 * The quote row is a six-column grid whose cells bind by property path to the row's data context.
 * The payment row comes from PaymentRowTemplate, and the credit-note row reuses the history row.
 * Both invoice handlers find the clicked invoice through the Guid stored in the sender's Tag and
 * download its PDF from the server. The PDF handler shows it in a viewer window. The email handler
 * saves it to the temp folder and opens a composer with it attached. Any failure is reported in a
 * toast.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

public partial class CustomerDetailWindow
{
    /// <summary>Ligne d'une soumission : numéro, date, validité, montant et statut coloré (colonnes de l'onglet Soumissions).</summary>
    private Control BuildQuoteRow()
    {
        // Five columns have fixed widths, and the third ("*") takes whatever width is left, so
        // only the expiry column stretches with the window.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("150,130,*,150,140,150"), Height = 40, Background = Brushes.White };
        // Local helper that makes a vertically centred TextBlock, binds its text to the given path
        // on the row item, places it in column col and adds it to the grid. It returns the block
        // so callers can set font or margin afterwards.
        TextBlock Cell(int col, string path, bool right = false)
        {
            var t = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            t.Bind(TextBlock.TextProperty, new Binding(path));
            if (right) t.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(t, col);
            grid.Children.Add(t);
            return t;
        }
        var numero = Cell(0, "Number");
        numero.Margin = new Thickness(14, 0);
        numero.FontFamily = new FontFamily("Consolas, monospace");
        numero.FontWeight = FontWeight.SemiBold;
        Cell(1, "IssueDateText");
        Cell(2, "ExpiryDateText");
        Cell(3, "TotalText", true).FontWeight = FontWeight.Bold;
        var statut = Cell(4, "StatusFr", true);
        statut.Margin = new Thickness(0, 0, 12, 0);
        // The foreground is bound as well, so each row item supplies its own status colour through
        // StatusBrush.
        statut.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        return grid;
    }

    /// <summary>Onglet Paiements : le modèle de ligne de paiement (date, facture, méthode / référence, montant, type).</summary>
    private Control BuildPaymentRow() => (Control)PaymentRowTemplate.Build(null!);

    /// <summary>Onglet Notes de crédit : même ligne que l'historique des déductions.</summary>
    private Control BuildCreditNoteRow() => BuildHistoryRow();

    /// <summary>
    /// The sender's Tag must hold an invoice Guid. The lookup searches the current ItemsSource of
    /// InvoicesList. The result is null when the Tag is not a Guid, when the source is not an
    /// IEnumerable&lt;Invoice&gt;, or when no invoice has that Id.
    /// </summary>
    private Invoice? InvoiceOf(object? sender)
        => (sender as Control)?.Tag is Guid id
            ? (this.FindControl<ItemsControl>("InvoicesList")!.ItemsSource as IEnumerable<Invoice>)?.FirstOrDefault(i => i.Id == id)
            : null;

    /// <summary>Le PDF de la facture, rendu par le serveur, dans la visionneuse.</summary>
    private async void OnInvoicePdf(object? sender, RoutedEventArgs e)
    {
        // If no invoice matches the clicked control, the handler stops without any message.
        if (InvoiceOf(sender) is not { } inv) return;
        try
        {
            var bytes = await new TenantApiClient(AppState.Current).DownloadTenantAsync($"invoices/{inv.Id}/pdf");
            new PdfViewerWindow(new PdfViewModel($"facture_{inv.Number}.pdf", bytes)).Show(this);
        }
        catch (Exception ex) { ToastService.Error($"PDF de la facture : {ex.Message}"); }
    }

    /// <summary>Courriel au client avec le PDF de la facture joint.</summary>
    private async void OnInvoiceEmail(object? sender, RoutedEventArgs e)
    {
        if (InvoiceOf(sender) is not { } inv) return;
        try
        {
            var bytes = await new TenantApiClient(AppState.Current).DownloadTenantAsync($"invoices/{inv.Id}/pdf");
            // The temp file is named only by the invoice number, so emailing the same invoice
            // again overwrites the earlier file.
            var chemin = Path.Combine(Path.GetTempPath(), $"facture_{inv.Number}.pdf");
            await File.WriteAllBytesAsync(chemin, bytes);
            // The recipient is left blank when the DataContext is not a Customer or its Email is
            // null, and the user fills it in the composer.
            EmailComposeLauncher.Open(this, (DataContext as Customer)?.Email ?? "", $"Facture {inv.Number}",
                $"Bonjour,\n\nVeuillez trouver ci-joint la facture {inv.Number}.", chemin);
        }
        catch (Exception ex) { ToastService.Error($"Courriel de la facture : {ex.Message}"); }
    }
}
