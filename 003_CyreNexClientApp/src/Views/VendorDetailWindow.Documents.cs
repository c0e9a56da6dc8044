/*
 * Handles VendorDetailWindow's purchase-order and statement actions. OrderPdfAsync downloads the
 * server-rendered PDF for the order row bound to the clicked control. The handlers then either
 * open that PDF in the viewer or write it to the temp folder and attach it to an email. The
 * statement is drawn locally from the vendor's bills.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;

namespace CyreNex.Client.App.Views;

public partial class VendorDetailWindow
{
    private async Task<(PurchaseOrderRow Row, byte[] Pdf)?> OrderPdfAsync(object? sender)
    {
        // The row comes from the sender's DataContext; any other sender ends the action with no
        // message.
        if ((sender as Control)?.DataContext is not PurchaseOrderRow row) return null;
        // A failed download shows a toast and returns null, so the calling handler simply stops.
        try { return (row, await _api.DownloadTenantAsync($"purchase-orders/{row.Id}/pdf")); }
        catch (Exception ex) { ToastService.Error($"PDF du bon de commande : {ex.Message}"); return null; }
    }

    /// <summary>Le PDF du bon de commande, rendu par le serveur, dans la visionneuse.</summary>
    private async void OnPdfOrder(object? s, RoutedEventArgs e)
    {
        if (await OrderPdfAsync(s) is { } r)
            new PdfViewerWindow(new PdfViewModel($"bon_commande_{r.Row.Number}.pdf", r.Pdf)).Show(this);
    }

    /// <summary>
    /// A second handler name that runs the same viewer action.
    /// </summary>
    private void OnOrderPdf(object? s, RoutedEventArgs e) => OnPdfOrder(s, e);

    /// <summary>Courriel au fournisseur avec le bon de commande joint.</summary>
    private async void OnOrderEmail(object? s, RoutedEventArgs e)
    {
        if (await OrderPdfAsync(s) is not { } r) return;
        // The file name depends only on the order number, so exporting the same order again
        // overwrites the earlier temp file.
        var chemin = Path.Combine(Path.GetTempPath(), $"bon_commande_{r.Row.Number}.pdf");
        await File.WriteAllBytesAsync(chemin, r.Pdf);
        // A vendor with no email gives an empty recipient.
        EmailComposeLauncher.Open(this, _vendor.Email ?? "", $"Bon de commande {r.Row.Number}",
            $"Bonjour,\n\nVeuillez trouver ci-joint notre bon de commande {r.Row.Number}.", chemin);
    }

    /// <summary>Relevé fournisseur (PDF dessiné sur le poste) : ses factures reçues et ce qui reste à payer.</summary>
    private async void OnGenerateStatement(object? s, RoutedEventArgs e)
    {
        try
        {
            var bills = await _api.ListVendorBillsAsync(_vendor.Id);
            var bytes = StatementPdfService.Render(StatementPdfService.Build(_vendor, bills, null));
            // The timestamp, down to the minute, keeps statement names for the same vendor
            // distinct between runs.
            new PdfViewerWindow(new PdfViewModel($"releve_fournisseur_{_vendor.Number}_{DateTime.Now:yyyyMMdd-HHmm}.pdf", bytes)).Show(this);
        }
        catch (Exception ex) { ToastService.Error($"Relevé fournisseur : {ex.Message}"); }
    }
}
