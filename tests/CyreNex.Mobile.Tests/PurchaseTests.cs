/*
 * Tests the purchase screens (quotes, vendor bills, purchase orders and products) against the
 * in-process API stub, including the rules the forms enforce before saving. Each test opens its
 * screen from the "Plus" menu, fills forms through named boxes or FillLine, presses save, then
 * waits on the view model's current screen or on a list's text. The order inside each test
 * matters: a bill is paid before its deletion is tried, and a purchase order is duplicated before
 * it is converted.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;
using static CyreNex.Mobile.Tests.MobileHarness;

namespace CyreNex.Mobile.Tests;

public class PurchaseTests
{
    /// <summary>
    /// Fills the last three text boxes of the panel, counted from the end, as description, quantity
    /// and price, leaving any boxes above them untouched. Queued UI jobs then run so the totals
    /// recompute.
    /// </summary>
    private static void FillLine(CyreNex.Mobile.Views.MainView view, string panel, string desc, string qty, string price)
    {
        var boxes = view.Get<StackPanel>(panel).GetLogicalDescendantsOf<TextBox>();
        boxes[^3].Text = desc; boxes[^2].Text = qty; boxes[^1].Text = price;
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public async Task Quotes_list_shows_the_stored_quotes_with_their_status()
    {
        // The quote is stored with status 2, which the list shows as Acceptée.
        var (view, vm, _) = await SessionAsync(s => Seed(s, "quotes", new { number = "SOU-0042", status = 2, total = 1250m, customer = new { name = "Café Gagnon" } }), "Quotes");
        view.Tap("Plus");
        view.Tap("📄 Soumissions");
        var list = view.Get<StackPanel>("QuotesList");
        await Until(() => list.Text().Contains("SOU-0042"), "soumissions");
        Assert.Contains("Acceptée", list.Text());
        view.Tap("Refusée");
        // The Refusée filter hides the accepted quote.
        Assert.DoesNotContain("SOU-0042", list.Text());
    }

    [AvaloniaFact]
    public async Task Vendor_bill_is_created_from_the_vendor_page_paid_within_its_balance_and_then_kept_from_deletion()
    {
        var (view, vm, _) = await SessionAsync(s => Seed(s, "vendors", new { name = "Quincaillerie Roy", email = "roy@q.ca" }), "Vendors");
        view.Tap("Plus");
        view.Tap("🏢 Fournisseurs");
        await Until(() => view.Get<StackPanel>("VendorsList").Text().Contains("Quincaillerie Roy"), "fournisseurs");
        // Starting from the vendor page lets the new bill open with that vendor already chosen, as
        // the wait on the picker checks.
        view.Tap("Quincaillerie Roy");
        await Until(() => vm.CurrentScreen == "vendor-detail", "fiche");
        view.Tap("+ Facture fournisseur");
        await Until(() => view.Get<ComboBox>("VBillVendorPicker").SelectedItem is not null, "fournisseur choisi");
        FillLine(view, "VBillLinesPanel", "Vis", "10", "2.50");
        // A subtotal of 10 × 2.50 = 25.00 plus 3.74 in tax gives the 28.74 total asserted below.
        view.Get<TextBox>("VBillTaxBox").Text = "3.74";
        view.Get<Button>("SaveVendorBillBtn").Press();
        await Until(() => vm.CurrentScreen == "vendor-bill-detail", "facture créée");
        Assert.Equal(28.74m, vm.SelectedVendorBill!.Total);

        view.Tap("💳 Enregistrer un paiement");
        view.Get<TextBox>("VBillPayAmountBox").Text = "30";
        view.Get<ComboBox>("VBillPayMethodPicker").Pick("Chèque");
        view.Get<Button>("SubmitVendorBillPaymentBtn").Press();
        // 30 exceeds the 28.74 balance, and the refusal message is already set when the assertion
        // runs, with no wait.
        Assert.Equal("Le montant dépasse le solde.", view.Get<TextBlock>("VBillPayStatusText").Text);
        // Solde complet fills in the exact balance, which the next submit accepts, bringing the
        // balance to 0.
        view.Tap("Solde complet");
        view.Get<Button>("SubmitVendorBillPaymentBtn").Press();
        await Until(() => vm.CurrentScreen == "vendor-bill-detail" && vm.SelectedVendorBill!.Balance == 0m, "payée");
        Assert.Equal("Payée", vm.SelectedVendorBill!.StatusLabel);

        view.Tap("🗑 Supprimer");
        view.Get<Button>("ConfirmYesBtn").Press();
        // A paid bill is refused deletion with this toast, and the screen stays on the bill.
        await Until(() => view.Get<TextBlock>("ToastText").Text == "Une facture comptabilisée ou payée ne se supprime pas : annulez-la d'abord.", "refusée");
        Assert.Equal("vendor-bill-detail", vm.CurrentScreen);
    }

    [AvaloniaFact]
    public async Task Purchase_order_is_created_duplicated_and_converted_to_a_bill_and_both_are_deleted()
    {
        var (view, vm, _) = await SessionAsync(s => Seed(s, "vendors", new { name = "Béton Lévis" }), "PurchaseOrders");
        view.Tap("Plus");
        view.Tap("📋 Bons d'achat");
        view.Tap("+ Nouveau");
        await Until(() => view.Get<ComboBox>("POVendorPicker").ItemCount == 1, "fournisseurs");
        // Saving with no vendor chosen is refused with a message.
        view.Get<Button>("SavePOBtn").Press();
        Assert.Equal("Sélectionner un fournisseur.", view.Get<TextBlock>("POEditStatusText").Text);
        view.Get<ComboBox>("POVendorPicker").Pick("Béton Lévis");
        // 4 × 180 gives the 720 total; as the first order in a fresh stub, it is numbered BC-0001.
        FillLine(view, "POLinesPanel", "Béton 30 MPa", "4", "180");
        view.Get<Button>("SavePOBtn").Press();
        await Until(() => vm.CurrentScreen == "po-detail", "BC créé");
        Assert.Equal(("BC-0001", 720m), (vm.SelectedPO!.Number, vm.SelectedPO.Total));

        view.Tap("📋 Dupliquer");
        // Duplicating opens the copy, numbered BC-0002, with the same total.
        await Until(() => vm.SelectedPO!.Number == "BC-0002", "copie");
        Assert.Equal(720m, vm.SelectedPO!.Total);

        // Converting asks for confirmation, then opens the new bill with status À traiter.
        view.Tap("🔁 Convertir");
        view.Get<Button>("ConfirmYesBtn").Press();
        await Until(() => vm.CurrentScreen == "vendor-bill-detail", "facture");
        Assert.Equal((720m, "À traiter"), (vm.SelectedVendorBill!.Total, vm.SelectedVendorBill.StatusLabel));
        view.Tap("🗑 Supprimer");
        view.Get<Button>("ConfirmYesBtn").Press();
        // Deleting this unpaid bill returns to the vendor bills list, which is now empty.
        await Until(() => vm.CurrentScreen == "vendor-bills" && view.Get<StackPanel>("VendorBillsList").Text().Contains("Aucune facture"), "supprimée");

        view.Tap("Plus");
        view.Tap("📋 Bons d'achat");
        await Until(() => view.Get<StackPanel>("POsList").Text().Contains("BC-0002"), "liste");
        // BC-0001 is reopened from the list so it can be deleted, while BC-0002 stays.
        view.Tap("BC-0001");
        await Until(() => vm.CurrentScreen == "po-detail", "détail");
        view.Tap("🗑 Supprimer");
        view.Get<Button>("ConfirmYesBtn").Press();
        await Until(() => vm.CurrentScreen == "pos" && !view.Get<StackPanel>("POsList").Text().Contains("BC-0001"), "supprimé");
    }

    [AvaloniaFact]
    public async Task Product_needs_SKU_and_name_then_is_saved_edited_and_deleted()
    {
        var (view, vm, _) = await SessionAsync(null, "Inventory");
        view.Tap("Plus");
        view.Tap("📦 Inventaire");
        view.Tap("+ Nouveau");
        // The SKU is checked first and the name second, and each refuses the save with its own
        // message.
        view.Get<Button>("SaveProductBtn").Press();
        Assert.Equal("Le SKU est requis.", view.Get<TextBlock>("ProdEditStatusText").Text);
        view.Get<TextBox>("ProdSkuBox").Text = "VIS-10";
        view.Get<Button>("SaveProductBtn").Press();
        Assert.Equal("Le nom est requis.", view.Get<TextBlock>("ProdEditStatusText").Text);
        view.Get<TextBox>("ProdNameBox").Text = "Vis à bois";
        view.Get<TextBox>("ProdSalePriceBox").Text = "0,25";
        view.Get<Button>("SaveProductBtn").Press();
        var list = view.Get<StackPanel>("ProductsList");
        await Until(() => list.Text().Contains("Vis à bois"), "créé");

        // Tapping a product opens its editor with its fields filled.
        view.Tap("Vis à bois");
        view.Get<TextBox>("ProdNameBox").Text = "Vis à bois #10";
        view.Get<Button>("SaveProductBtn").Press();
        await Until(() => list.Text().Contains("Vis à bois #10"), "modifié");
        view.Tap("Vis à bois #10");
        view.Get<Button>("DeleteProductBtn").Press();
        view.Get<Button>("ConfirmYesBtn").Press();
        // After the deletion, the list shows its empty-state text.
        await Until(() => list.Text().Contains("Aucun produit"), "supprimé");
    }
}
