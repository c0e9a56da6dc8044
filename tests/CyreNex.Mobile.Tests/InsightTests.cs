/*
 * Checks the screens that compute from or interpret stored data: reports, smart bill import,
 * marketplace subscriptions, the financial coach, and the banking, payroll and project lists. Each
 * test seeds the in-process API stub, enables the modules it needs, opens the screen through the
 * main view and polls with Until until the panel text shows the result. Several assertions replace
 * non-breaking spaces in money texts before comparing, because the French currency format uses
 * them.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CyreNex.ApiStub;
using CyreNex.Mobile.Services;
using Xunit;
using static CyreNex.Mobile.Tests.MobileHarness;

namespace CyreNex.Mobile.Tests;

public class InsightTests
{
    [AvaloniaFact]
    public async Task Reports_show_the_month_revenue_top_products_and_low_stock_from_stored_data()
    {
        var (view, vm, stub) = await SessionAsync(s =>
        {
            // A tracked product with 2 on hand under a reorder level of 5 must be listed as low
            // stock; the next one, 50 against 5, must not.
            Seed(s, "products", new { sku = "CAF-1", name = "Café filtre", trackInventory = true, quantityOnHand = 2, reorderLevel = 5 });
            Seed(s, "products", new { sku = "THE-1", name = "Thé vert", trackInventory = true, quantityOnHand = 50, reorderLevel = 5 });
        }, "FinancialReports");
        // This customer is seeded after login, and an invoice is then created through the client,
        // so the report reads data saved during the session.
        var cid = Seed(stub, "customers", new { name = "Bistro" });
        // One line of 3 at 12 gives the 36,00 $ revenue asserted below.
        await MobileCrudClient.CreateInvoiceAsync(cid, DateTime.Today, DateTime.Today, new() { ("Café filtre", 3m, 12m) });
        view.Tap("📈 Rapports");
        var panel = view.Get<StackPanel>("ReportsPanel");
        await Until(() => panel.Text().Contains("Café filtre"), "rapports");
        var text = panel.Text().Replace('\u00A0', ' ');
        Assert.Contains("36,00 $", text);
        Assert.Contains("• Café filtre (SKU CAF-1) — stock 2, seuil 5", text);
        Assert.DoesNotContain("Thé vert", text);
    }

    [AvaloniaFact]
    public async Task Smart_import_reads_the_uploaded_bill_and_opens_the_created_vendor_bill()
    {
        var (view, vm, _) = await SessionAsync(null, "ReceiptOcr");
        var file = Path.Combine(DataDir, "facture-roy.txt");
        // A plain-text bill: the vendor on the first line, two item lines as
        // description;quantity;price, and a tax line. The items give 100 × 0.10 = 10.00 and 2 ×
        // 7.50 = 15.00, and adding the 1.25 tax gives the 26.25 total asserted at the end; the tax
        // line is not counted among the 2 extracted lines.
        File.WriteAllText(file, "Quincaillerie Roy\nVis à bois;100;0.10\nColle;2;7.50\nTPS;1.25\n");
        view.Tap("Plus");
        view.Tap("📸 Import facture IA");
        // The file picker needs a desktop; the path it would return is set as the pick does.
        typeof(CyreNex.Mobile.Views.MainView).GetField("_smartImportFilePath", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(view, file);
        // Runs the import on the path set by reflection; the result panel then offers a link to
        // the created vendor bill.
        view.Get<Button>("SmartImportBtn").Press();
        var result = view.Get<StackPanel>("SmartResultPanel");
        await Until(() => result.Text().Contains("Voir la facture"), "import");
        Assert.Contains("Fournisseur : Quincaillerie Roy", result.Text());
        Assert.Contains("Lignes extraites : 2", result.Text());
        view.Tap("Voir la facture");
        await Until(() => vm.CurrentScreen == "vendor-bill-detail", "facture");
        Assert.Equal(26.25m, vm.SelectedVendorBill!.Total);
    }

    [AvaloniaFact]
    public async Task Marketplace_subscription_is_refused_unpaid_and_activates_once_billing_is_paid()
    {
        var (view, vm, stub) = await SessionAsync(null, "Marketplace");
        view.Tap("Plus");
        view.Tap("🛍 Marketplace modules");
        var panel = view.Get<StackPanel>("MarketplaceCatalogPanel");
        await Until(() => panel.Text().Contains("Construction CCQ"), "catalogue");
        Assert.Contains("Base29", view.Get<TextBlock>("MktTierText").Text);
        // This is a function, not a variable, because the catalogue is rebuilt after each press
        // and the button must be looked up again every time.
        var ccq = () => panel.GetLogicalDescendantsOf<Button>().First(b => b.Tag as string == "construction-ccq");
        ccq().Press();
        // While billing is unpaid, the subscription is refused with a "Paiement requis" toast.
        await Until(() => view.Get<TextBlock>("ToastText").Text?.StartsWith("Paiement requis") == true, "refus");
        // Marks the stub's billing as paid, so the same press now succeeds.
        ApiStubHost.SetPaid(stub, true);
        ccq().Press();
        // Activation shows as the module still being listed but without its subscribe button.
        await Until(() => panel.Text().Contains("Construction CCQ") && panel.GetLogicalDescendantsOf<Button>().All(b => b.Tag as string != "construction-ccq"), "actif");
        Assert.Contains("✓ Actif", panel.Text());
    }

    [AvaloniaFact]
    public async Task Financial_coach_answers_from_the_question_and_the_overdue_invoices()
    {
        var (view, vm, _) = await SessionAsync(s =>
            Seed(s, "invoices", new { number = "FAC-0009", status = 4, total = 500m, amountPaid = 100m, issueDate = DateTime.Today.AddDays(-60), dueDate = DateTime.Today.AddDays(-30) }));
        view.Tap("Plus");
        view.Tap("🎓 Coach IA financier");
        view.Get<TextBox>("CoachChatInput").Text = "Comment va ma trésorerie ?";
        view.Get<Button>("CoachChatSendBtn").Press();
        var chat = view.Get<StackPanel>("CoachChatPanel");
        await Until(() => chat.Text().Contains("Score de santé"), "réponse");
        var text = chat.Text().Replace('\u00A0', ' ');
        // The answer repeats the question inside French guillemets.
        Assert.Contains("« Comment va ma trésorerie ? »", text);
        Assert.Contains("Relancez les 1 facture(s) en retard (400,00 $)", text);
    }

    [AvaloniaFact]
    public async Task Banking_payroll_and_projects_list_their_stored_records()
    {
        var (view, vm, _) = await SessionAsync(s =>
        {
            // acc is the Guid the stub assigned to the account, and it ties the first transaction
            // to that account.
            var acc = Seed(s, "bank-accounts", new { name = "Compte courant", accountNumber = "1234", balance = 5000m, currency = "CAD" });
            Seed(s, "bank-transactions", new { accountId = acc, date = DateTime.Today, description = "Dépôt client", amount = 250m, reconciled = true });
            // This transaction names a random account, so the account's list must show 1
            // transaction, not 2.
            Seed(s, "bank-transactions", new { accountId = Guid.NewGuid(), date = DateTime.Today, description = "Autre compte", amount = 1m, reconciled = false });
            Seed(s, "employees", new { fullName = "Julie Roy", title = "Technicienne", salary = 52000m });
            Seed(s, "paystubs", new { employeeName = "Julie Roy", periodEnd = DateTime.Today, grossPay = 2000m, netPay = 1500m });
            // 9500 spent of a 10000 budget is shown as (95%).
            Seed(s, "projects", new { name = "Rénovation", status = "Actif", budget = 10000m, spent = 9500m });
            Seed(s, "time-entries", new { projectName = "Rénovation", date = DateTime.Today, hours = 7.5m });
        }, "BankReconciliation", "Payroll", "ProjectAccounting");
        view.Tap("Plus");
        view.Tap("🏦 Rapprochement bancaire");
        await Until(() => view.Get<StackPanel>("BankingPanel").Text().Contains("1 compte(s)"), "comptes");
        // Tapping the account name opens its transactions in the same panel.
        view.Tap("Compte courant");
        await Until(() => view.Get<StackPanel>("BankingPanel").Text().Contains("1 transaction(s)"), "transactions");
        Assert.Contains("Dépôt client", view.Get<StackPanel>("BankingPanel").Text());
        view.Tap("Plus");
        view.Tap("👷 Paie québécoise");
        await Until(() => view.Get<StackPanel>("PayrollPanel").Text().Contains("Julie Roy — "), "paie");
        view.Tap("Plus");
        view.Tap("📁 Comptabilité projet");
        await Until(() => view.Get<StackPanel>("ProjectsPanel").Text().Contains("(95%)"), "projets");
        Assert.Contains("1 projet(s) · 1 entrées de temps", view.Get<StackPanel>("ProjectsPanel").Text());
    }
}
