using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class PurchasingTests
{
    private static TenantApiClient Api => new(AppState.Current);

    private static async Task<(ShellWindow Shell, T View)> OpenAsync<T>(ModuleId module, Action? avant = null) where T : Control
    {
        var shell = await ShellAsync(module);
        avant?.Invoke();
        shell.NavigateToModuleByKey(module.ToString());
        return (shell, Find<T>(shell));
    }

    private static Button Bouton(Control root, string texte) => Find<Button>(root, b => b.Content as string == texte);

    private static async Task<List<JsonElement>> Stored(string resource) => await Api.A2GetAsync<List<JsonElement>>(resource) ?? new();

    /// <summary>Waits (at most 5 s) until the stand-in's data meets the condition.</summary>
    private static async Task UntilStored(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 250 && !await condition(); i++) await Until(() => true);
        Assert.True(await condition());
    }

    [AvaloniaFact]
    public async Task Vendor_bill_is_entered_refused_as_a_probable_duplicate_then_accepted_approved_and_paid()
    {
        var url = await StubAsync();
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Quincaillerie Doublon" });
        var (shell, view) = await OpenAsync<VendorBillsView>(ModuleId.AccountsPayable);
        var accepter = false;
        view.Confirm = (_, _, _) => Task.FromResult(accepter);

        async Task SaisirAsync()
        {
            Click(Bouton(view, "+ Nouvelle facture"));
            await Find<PartyPicker>(view).SelectByIdAsync(v);
            Named<TextBox>(view, "NumberBox").Text = "QD-100";
            var ligne = (VendorBillLineRow)Named<ItemsControl>(view, "LinesItems").Items[0]!;
            (ligne.Description, ligne.Quantity, ligne.UnitPrice) = ("Vis", 4, 25);
            Click(Bouton(view, "💾 Enregistrer"));
        }
        await SaisirAsync();
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistré : QD-100");
        var facture = (await Stored("vendor-bills")).Single(b => b.GetProperty("number").GetString() == "QD-100");
        Assert.Equal(114.98m, facture.GetProperty("total").GetDecimal());

        await SaisirAsync();
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistrement annulé (doublon probable).");
        accepter = true;
        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistré : QD-100");
        Assert.Equal(2, (await Stored($"vendors/{v}/bills")).Count);

        Named<ComboBox>(view, "StatusCombo").SelectedIndex = 2;
        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Approuvée et comptabilisée : QD-100");

        Click(Bouton(view, "💰 Paiements"));
        await Until(() => shell.OwnedWindows.OfType<VendorBillPaymentsDialog>().Any());
        var paiement = shell.OwnedWindows.OfType<VendorBillPaymentsDialog>().Single();
        Click(Named<Button>(paiement, "SaveBtn"));
        await UntilStored(async () => (await Api.ListVendorBillsAsync(v)).Any(b => b.Status == VendorBillStatus.Paid && b.Balance == 0m));
        paiement.Close();
    }

    [AvaloniaFact]
    public async Task Purchase_order_for_the_vendor_handed_by_the_vendor_sheet_is_saved_sent_printed_and_converted_to_a_bill()
    {
        var url = await StubAsync();
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Béton Commande", email = "beton@fournisseur.test" });
        var (shell, view) = await OpenAsync<PurchaseOrdersView>(ModuleId.PurchaseOrders, () => AppState.Current.PendingNewPurchaseOrderVendorId = v);
        await Until(() => Named<PartyPicker>(view, "VendorPicker").SelectedId == v);
        Named<DocumentLinesEditor>(view, "LinesEditor").SetLines([new PurchaseOrderLine { Description = "Béton 30 MPa", Quantity = 4, UnitCost = 180 }]);
        Assert.Equal(827.82m.ToString("C2"), Named<TextBlock>(view, "TotalText").Text);

        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text?.StartsWith("Enregistré : BC-") == true);
        var bc = (await Stored($"vendors/{v}/purchase-orders")).Single();
        Assert.Equal(827.82m, bc.GetProperty("total").GetDecimal());

        Click(Bouton(view, "✉ Envoyer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Envoyé à beton@fournisseur.test");
        Click(Bouton(view, "📄 PDF"));
        await Until(() => shell.OwnedWindows.OfType<PdfViewerWindow>().Any());
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(shell.OwnedWindows.OfType<PdfViewerWindow>().Single().Model.Bytes, 0, 4));

        Click(Bouton(view, "→ Facture fournisseur"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text?.StartsWith("Facture fournisseur créée") == true);
        Assert.Equal(720m, (await Api.ListVendorBillsAsync(v)).Single().Subtotal);
        Click(Named<Button>(view, "FilterReceivedBtn"));
        Assert.Single(Named<ListBox>(view, "POList").Items);
    }
}
