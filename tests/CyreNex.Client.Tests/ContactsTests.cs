using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class ContactsTests
{
    /// <summary>Opens the module and selects the row whose text holds the name.</summary>
    private static async Task<ShellWindow> SelectAsync(ModuleId module, string name)
    {
        // Both modules are enabled so one helper can open either list.
        var shell = await ShellAsync(ModuleId.Customers, ModuleId.Vendors);
        shell.NavigateToModuleByKey(module.ToString());
        var list = Find<ListBox>(shell);
        // The list fills after it is attached, so wait for both the attachment and the matching
        // row before selecting.
        await Until(() => TopLevel.GetTopLevel(list) is not null && list.Items.Cast<object>().Any(i => Texte(i).Contains(name)));
        list.SelectedItem = list.Items.Cast<object>().First(i => Texte(i).Contains(name));
        Click(Named<Button>(shell, "OpenBtn"));
        return shell;
    }

    /// <summary>
    /// Vendor rows are VendorListItem and are matched on the vendor name. Other rows are matched on
    /// their ToString text.
    /// </summary>
    private static string Texte(object i) => i is VendorListItem v ? v.Vendor.Name : i.ToString()!;

    /// <summary>Mails recorded by the stand-in's mail service for that address.</summary>
    private static async Task SentTo(string email)
    {
        // Polls for about 5 s (250 × 20 ms). RunJobs drains the headless UI queue so a send
        // started from a click can finish between polls.
        for (var i = 0; i < 250; i++)
        {
            var sent = await new TenantApiClient(AppState.Current).GetTenantAsync<List<JsonElement>>("sent-emails");
            if (sent!.Any(m => m.GetProperty("to").GetString() == email)) return;
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.Fail($"Aucun courriel enregistré pour {email}.");
    }

    [AvaloniaFact]
    public async Task Customer_sheet_over_its_credit_limit_shows_the_status_the_statement_and_resends_the_portal_link()
    {
        var url = await StubAsync();
        var c = ApiStubHost.Seed(url, "customers", new { name = "Café Dépassé", email = "depasse@client.test", creditLimit = 1000 });
        // Outstanding is the total less the amount paid: 1200 − 250 = 950, which the outstanding
        // line shows.
        var f = ApiStubHost.Seed(url, "invoices", new { customerId = c, number = "F-901", status = "Sent", issueDate = DateTime.Today.AddDays(-60), dueDate = DateTime.Today.AddDays(-30), total = 1200, amountPaid = 250 });
        // The payment is seeded on its own so the sheet's payment list has exactly one row. Its
        // amount matches amountPaid.
        ApiStubHost.Seed(url, $"invoices/{f}/payments", new { invoiceId = f, paymentDate = DateTime.Today.AddDays(-20), amount = 250, method = "Cheque", reference = "CHQ-12" });
        // The statement header takes the name and tax number from this company profile. The GST
        // number comes back prefixed with "TPS ".
        ApiStubHost.Seed(url, "company", new { legalName = "Essais Admin inc.", gstNumber = "123456789RT0001", isConfigured = true });
        var shell = await SelectAsync(ModuleId.Customers, "Café Dépassé");

        var sheet = await Dialogue<CustomerDetailWindow>(shell);
        Assert.Equal("Douteux", sheet.FindControl<TextBlock>("CreditStatusText")!.Text);
        Assert.Equal("Encours : " + 950m.ToString("C2"), sheet.FindControl<TextBlock>("CreditOutstandingText")!.Text);
        Assert.Equal(1, sheet.FindControl<ItemsControl>("PaymentsList")!.ItemCount);

        Click(Find<Button>(sheet, b => b.Content as string == "📑 Relevé de compte (PDF)"));
        var viewer = await Dialogue<PdfViewerWindow>(shell);
        // A PDF file begins with the ASCII bytes "%PDF".
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(viewer.Model.Bytes, 0, 4));
        Assert.Single(viewer.Model.Invoices);
        Assert.Equal(("Essais Admin inc.", "TPS 123456789RT0001"), (sheet.TenantProfileProvider!()!.Name, sheet.TenantProfileProvider!()!.TaxNumbers));

        Click(Find<Button>(sheet, b => b.Content as string == "🔐 Renvoyer lien portail"));
        await SentTo("depasse@client.test");
    }

    [AvaloniaFact]
    public async Task Customer_sheet_edit_refuses_an_emptied_name_then_saves_the_same_customer()
    {
        var c = ApiStubHost.Seed(await StubAsync(), "customers", new { name = "Boulangerie Avant", phone = "418-555-0101", creditLimit = 2500 });
        var shell = await SelectAsync(ModuleId.Customers, "Boulangerie Avant");
        Click(Find<Button>(await Dialogue<CustomerDetailWindow>(shell), b => b.Content as string == "✏ Modifier"));
        var dlg = await Dialogue<NewContactDialog>(shell);
        Assert.Equal("418-555-0101", dlg.PhoneBox.Text);
        // A name of only whitespace is refused like an empty one.
        dlg.NameBox.Text = " ";
        Click(dlg.SaveBtn);
        Assert.Equal("Le nom est requis.", dlg.StatusText.Text);

        dlg.NameBox.Text = "Boulangerie Après";
        Click(dlg.SaveBtn);
        await Until(() => Find<ListBox>(shell).Items.Cast<object>().Any(i => Texte(i).Contains("Boulangerie Après")));
        // Looking the customer up by its seeded id shows the edit updated the same record and kept
        // the credit limit.
        var client = (await new CustomersClient(AppState.Current).ListAsync(1, 500)).Items.Single(x => x.Id == c);
        Assert.Equal(("Boulangerie Après", 2500m), (client.Name, client.CreditLimit));
    }

    [AvaloniaFact]
    public async Task Vendor_sheet_lists_bills_and_insights_takes_a_new_bill_and_hands_a_new_order_to_purchase_orders()
    {
        var url = await StubAsync();
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Bois Fiche Inc", email = "bois@fournisseur.test" });
        ApiStubHost.Seed(url, "vendor-bills", new { vendorId = v, number = "B-1", status = "Pending", issueDate = DateTime.Today.AddDays(-40), dueDate = DateTime.Today.AddDays(-10), total = 500, balance = 500 });
        var shell = await SelectAsync(ModuleId.Vendors, "Bois Fiche Inc");

        var sheet = await Dialogue<VendorDetailWindow>(shell);
        var bills = sheet.FindControl<ItemsControl>("BillsList")!;
        await Until(() => bills.ItemCount == 1 && sheet.FindControl<StackPanel>("InsightsPanel")!.Children.Count > 0);
        // The pending total is the seeded bill's balance of 500.
        Assert.Equal(500m.ToString("C2"), sheet.FindControl<TextBlock>("StatPending")!.Text);

        Click(Find<Button>(sheet, b => b.Content as string == "+ Nouvelle facture (saisie manuelle)"));
        var dlg = await Dialogue<VendorBillDialog>(sheet);
        Named<TextBox>(dlg, "NumberBox").Text = "B-2";
        // Amounts are typed with a decimal comma. 800,00 + 119,80 gives a total of 919.80, and the
        // balance equals the total on a new unpaid bill.
        Named<TextBox>(dlg, "SubtotalBox").Text = "800,00";
        Named<TextBox>(dlg, "TaxBox").Text = "119,80";
        Click(Named<Button>(dlg, "SaveBtn"));
        await Until(() => bills.ItemCount == 2);
        var b2 = (await new TenantApiClient(AppState.Current).ListVendorBillsAsync(v)).Single(b => b.Number == "B-2");
        Assert.Equal((800m, 119.80m, 919.80m, 919.80m), (b2.Subtotal, b2.TaxTotal, b2.Total, b2.Balance));

        Click(Find<Button>(sheet, b => b.Content as string == "📑 Relevé fournisseur (PDF)"));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await Dialogue<PdfViewerWindow>(sheet)).Model.Bytes, 0, 4));

        Click(Find<Button>(sheet, b => b.Content as string == "+ Bon de commande"));
        // This button only records the vendor id in AppState for the purchase-order module to pick
        // up.
        Assert.Equal(v, AppState.Current.PendingNewPurchaseOrderVendorId);
    }

    [AvaloniaFact]
    public async Task Email_from_the_vendor_sheet_is_composed_in_the_app_and_sent_through_the_server()
    {
        ApiStubHost.Seed(await StubAsync(), "vendors", new { name = "Courriel Fournisseur", email = "compose@fournisseur.test" });
        var sheet = await Dialogue<VendorDetailWindow>(await SelectAsync(ModuleId.Vendors, "Courriel Fournisseur"));
        Click(Named<Button>(sheet, "EmailBtn"));
        var mail = await Dialogue<EmailComposeWindow>(sheet);
        Named<TextBox>(mail, "SubjectBox").Text = "Commande de mars";
        Click(Named<Button>(mail, "SendBtn"));
        await SentTo("compose@fournisseur.test");
    }

    [AvaloniaFact]
    public async Task New_contact_from_the_vendors_list_refuses_no_name_then_creates_the_vendor()
    {
        var shell = await ShellAsync(ModuleId.Vendors);
        await Until(() => TopLevel.GetTopLevel(Find<ListBox>(shell)) is not null);
        Click(Named<Button>(shell, "NewContactBtn"));
        var dlg = await Dialogue<NewContactDialog>(shell);
        // The first save is made with the name never filled.
        Click(dlg.SaveBtn);
        Assert.Equal("Le nom est requis.", dlg.StatusText.Text);

        dlg.NameBox.Text = "Contact Nouveau";
        Click(dlg.SaveBtn);
        var list = Find<ListBox>(shell);
        await Until(() => list.Items.Cast<object>().Any(i => Texte(i) == "Contact Nouveau"));
        // A contact created from the vendors list is saved with the kind "Fournisseur".
        Assert.Equal("Fournisseur", dlg.Saved!.Kind);
    }
}
