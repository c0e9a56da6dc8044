/*
 * Exercises the invoice editor and the invoice list against the in-process API stub. The first
 * test checks a new invoice's Quebec taxes, then saves and edits it; the second checks status
 * filtering and the payments shown on the detail. Text boxes are found by their position in the
 * lines panel, and RunJobs is called after setting them so the totals recompute before they are
 * read.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CyreNex.Mobile.Services;
using Xunit;
using static CyreNex.Mobile.Tests.MobileHarness;

namespace CyreNex.Mobile.Tests;

public class InvoiceTests
{
    [AvaloniaFact]
    public async Task New_invoice_computes_GST_and_QST_saves_and_can_be_edited()
    {
        var (view, vm, _) = await SessionAsync(s => Seed(s, "customers", new { name = "Café Gagnon" }));
        view.Tap("🧾 Nouvelle facture");
        var picker = view.Get<ComboBox>("InvCustomerPicker");
        // One picker item means the seeded customer has loaded.
        await Until(() => picker.ItemCount == 1, "clients");
        picker.Pick("Café Gagnon");
        var lines = view.Get<StackPanel>("InvLinesPanel");
        // Boxes 0, 1 and 2 are the line's description, quantity and unit price, in that order.
        var boxes = lines.GetLogicalDescendantsOf<TextBox>();
        boxes[0].Text = "Service";
        boxes[1].Text = "2";
        boxes[2].Text = "50";
        Dispatcher.UIThread.RunJobs();
        // 100,00 $ before taxes: GST 5 % = 5,00 $ and QST 9,975 % = 9,98 $ (each rounded on the subtotal).
        Assert.Equal("5,00 $", view.Money("InvGstText"));
        Assert.Equal("9,98 $", view.Money("InvQstText"));
        Assert.Equal("114,98 $", view.Money("InvTotalText"));
        // Unchecking the Quebec taxes box leaves the total at the 100,00 $ subtotal; the box is
        // checked again so the saved invoice carries the taxes.
        view.Get<CheckBox>("InvApplyQcTaxesBox").IsChecked = false;
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("100,00 $", view.Money("InvTotalText"));
        view.Get<CheckBox>("InvApplyQcTaxesBox").IsChecked = true;

        view.Get<Button>("SaveInvoiceBtn").Press();
        await Until(() => vm.CurrentScreen == "invoice-detail", "détail");
        // The first invoice in a fresh stub gets number FAC-0001.
        Assert.Equal("FAC-0001", vm.SelectedInvoice!.Number);
        Assert.Equal(114.98m, vm.SelectedInvoice.Total);

        view.Tap("✏ Modifier");
        await Until(() => view.Get<ComboBox>("InvCustomerPicker").SelectedItem is not null, "formulaire");
        // A quantity of 3 at 50 makes the subtotal 150, the value the wait below checks.
        view.Get<StackPanel>("InvLinesPanel").GetLogicalDescendantsOf<TextBox>()[1].Text = "3";
        view.Get<Button>("SaveInvoiceBtn").Press();
        await Until(() => vm.CurrentScreen == "invoice-detail" && vm.SelectedInvoice!.Subtotal == 150m, "modifiée");
        Assert.Contains("FAC-0001", view.Get<StackPanel>("InvoiceDetailPanel").Text());
    }

    [AvaloniaFact]
    public async Task Invoice_list_filters_by_status_and_opens_the_detail_with_its_payments()
    {
        var (view, vm, stub) = await SessionAsync(s => Seed(s, "customers", new { name = "Café Gagnon" }));
        var customer = (await MobileExtClient.ListCustomersAsync())[0].Id;
        // This invoice has one line of 80 and will be fully paid; the second, of 40, stays unpaid.
        var paid = (await MobileCrudClient.CreateInvoiceAsync(customer, DateTime.Today, DateTime.Today.AddDays(30), new() { ("Repas", 1m, 80m) })).Data!;
        await MobileCrudClient.CreateInvoiceAsync(customer, DateTime.Today, DateTime.Today.AddDays(30), new() { ("Traiteur", 1m, 40m) });
        // Paying the whole 80 by e-transfer with reference INT-77 brings this invoice's balance to
        // 0.
        await MobileCrudClient.RecordInvoicePaymentAsync(paid.Id, 80m, CyreNex.Tenant.Domain.Entities.PaymentMethod.Etransfer, DateTime.Today, "INT-77");

        view.Tap("Factures");
        var list = view.Get<StackPanel>("InvoicesList");
        await Until(() => list.Text().Contains("FAC-0002"), "liste");
        // The status filter applies to the already loaded list, so the assertions follow without a
        // wait.
        view.Tap("Payée");
        Assert.Contains("FAC-0001", list.Text());
        Assert.DoesNotContain("FAC-0002", list.Text());

        view.Tap("FAC-0001");
        await Until(() => view.Get<StackPanel>("InvoicePaymentsListPanel").Text().Contains("Réf : INT-77"), "paiements");
        // The e-transfer method is shown under its French label.
        Assert.Contains("Virement Interac", view.Get<StackPanel>("InvoicePaymentsListPanel").Text());
        Assert.Equal(0m, vm.SelectedInvoice!.Balance);
    }
}
