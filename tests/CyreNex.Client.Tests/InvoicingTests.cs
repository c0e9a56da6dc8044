/*
 * Tests the invoicing module through its views against the shared ApiStub host. OuvrirAsync opens
 * the shell on Invoicing, seeds a customer with a unique name and waits for the first page of
 * invoices, so each test works only on its own customer's data. The helpers search the list, open
 * an invoice in the form, confirm dialogs and read sent emails by related id. Direct
 * TenantApiClient calls set up data and check saved totals, statuses and refusals.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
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

/// <summary>Module Factures ; chaque test a son propre client dans le remplaçant partagé.</summary>
public class InvoicingTests
{
    /// <summary>
    /// A new client is built on every access from the current app state, so it always uses the
    /// session the shell has set.
    /// </summary>
    private static TenantApiClient Api => new(AppState.Current);

    private static async Task<(ShellWindow Shell, InvoicesView Vue, Guid Client, string Nom)> OuvrirAsync()
    {
        var shell = await ShellAsync(ModuleId.Invoicing);
        // "Client " is 7 characters, so nom[7..] below is the 8 hex digits from the GUID, which
        // makes the email unique too.
        var nom = "Client " + Guid.NewGuid().ToString("N")[..8];
        var client = ApiStubHost.Seed(await StubAsync(), "customers", new { name = nom, email = $"{nom[7..]}@bouchard.ca", addressLine1 = "12 rue du Pont", city = "Québec" });
        var vue = Find<InvoicesView>(shell);
        // The view's first page must be in before a test reloads it.
        await Until(() => !string.IsNullOrEmpty(vue.FindControl<TextBlock>("PageInfoText")!.Text));
        return (shell, vue, client, nom);
    }

    private static async Task Chercher(InvoicesView vue, string texte, int nombre, Func<InvoiceRow, bool> attendue)
    {
        var recherche = vue.FindControl<TextBox>("SearchBox")!;
        recherche.Text = texte;
        // The search runs on Enter, so a KeyDown event with Key.Enter is raised on the box after
        // its text is set.
        recherche.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        var liste = vue.FindControl<ListBox>("InvoicesList")!;
        // Both checks must hold at once, and the count keeps All from passing on a list that is
        // still empty.
        await Until(() => liste.ItemCount == nombre && liste.Items.OfType<InvoiceRow>().All(attendue));
    }

    /// <summary>Une facture de 114,98 $ (100 $ + TPS/TVQ), ouverte dans la feuille.</summary>
    private static async Task<Invoice> FactureOuverteAsync(InvoicesView vue, Guid client, InvoiceStatus statut = InvoiceStatus.Sent)
    {
        // The saved invoice is found by filtering the list to its number, and selecting the single
        // row loads it into the form.
        var f = await Api.SaveInvoiceAsync(new Invoice { CustomerId = client, Status = statut, Lines = [new InvoiceLine { Description = "Pose", Price = 100m }] });
        await Chercher(vue, f.Number, 1, r => r.Number == f.Number);
        vue.FindControl<ListBox>("InvoicesList")!.SelectedIndex = 0;
        await Until(() => vue.FindControl<TextBlock>("FormTitle")!.Text == $"Facture {f.Number}");
        return f;
    }

    /// <summary>
    /// The dialog is cast to ConfirmDialog, so any other dialog type throws here.
    /// </summary>
    private static async Task ConfirmerAsync(Window proprietaire) => Click(Named<Button>((ConfirmDialog)await DialogueAsync(proprietaire), "Confirmer"));

    private static string? Statut(Control racine) => racine.FindControl<TextBlock>("StatusText")!.Text;

    private static async Task<List<JsonElement>> Courriels(Guid lie) =>
        (await Api.GetTenantAsync<List<JsonElement>>("sent-emails") ?? []).Where(c => c.TryGetProperty("relatedId", out var r) && r.GetString() == lie.ToString()).ToList();

    [AvaloniaFact]
    public async Task Liste_recherche_page_suivante_et_filtres()
    {
        var (_, vue, client, nom) = await OuvrirAsync();
        // Of the 52 invoices, T-051 is paid with a zero balance, T-052 is 5 days overdue and the
        // other 50 carry status 0. These match the three filter counts below.
        for (var i = 1; i <= 52; i++)
            ApiStubHost.Seed(await StubAsync(), "invoices", new
            {
                number = $"T-{i:D3}", status = i == 51 ? 3 : i == 52 ? 1 : 0, customerId = client, customerName = nom,
                issueDate = DateTime.Today, dueDate = DateTime.Today.AddDays(i == 52 ? -5 : 30), total = 10m, balance = i == 51 ? 0m : 10m,
            });
        var liste = vue.FindControl<ListBox>("InvoicesList")!;
        // The first page holds 50 rows, and "Charger plus" fetches the last 2, after which its
        // button is hidden.
        await Chercher(vue, nom, 50, r => r.Number.StartsWith("T-"));
        Cliquer(vue, "Charger plus");
        await Until(() => liste.ItemCount == 52 && !vue.FindControl<Button>("LoadMoreBtn")!.IsVisible);

        Cliquer(vue, "✓ Payées");
        await Until(() => liste.ItemCount == 1 && ((InvoiceRow)liste.Items[0]!).Number == "T-051");
        Cliquer(vue, "⚠ En retard");
        await Until(() => liste.ItemCount == 1 && ((InvoiceRow)liste.Items[0]!).StatusFr == "En retard");
        Cliquer(vue, "📝 Brouillons");
        await Until(() => liste.ItemCount == 50);
    }

    [AvaloniaFact]
    public async Task Feuille_client_lignes_taxes_champs_personnalises_et_enregistrement()
    {
        var (shell, vue, client, nom) = await OuvrirAsync();
        ApiStubHost.Seed(await StubAsync(), "custom-fields", new { entity = "Invoice", label = "Chantier " + nom, fieldType = "Text", isRequired = false });
        Cliquer(vue, "+ Nouvelle facture");
        Cliquer(vue, "💾 Enregistrer");
        // Saving without a customer is refused in the form, with a status message.
        Assert.Equal("Sélectionnez un client.", Statut(vue));

        var picker = vue.FindControl<PartyPicker>("CustomerPicker")!;
        Cliquer(vue, "+ Nouveau client");
        var contact = await DialogueAsync(shell);
        contact.FindControl<TextBox>("NameBox")!.Text = "Nouveau " + nom;
        Click(contact.FindControl<Button>("SaveBtn")!);
        // Creating a customer from the dialog selects it in the picker. The test then switches
        // back to the seeded customer so the invoice belongs to it.
        await Until(() => picker.SelectedId is not null);
        await picker.SelectByIdAsync(client);
        vue.FindControl<DocumentLinesEditor>("LinesEditor")!.SetLines([
            new InvoiceLine { Description = "Pose", Quantity = 2, Price = 100m },
            new InvoiceLine { Kind = DocLineKind.Fee, Description = "Livraison", Price = 20m, IsTaxExempt = true }]);
        // 2 × 100 = 200 is taxed: 200 × 1,14975 = 229,95. Adding the 20 tax-exempt fee gives
        // 249,95.
        Assert.Equal(249.95m.ToString("C2"), vue.FindControl<TextBlock>("TotalText")!.Text);
        await Until(() => vue.FindControl<Grid>("ClientCard")!.IsVisible);
        // Copying the address fills the ship-to from the customer, so the saved invoice's
        // ShipToName is the customer's name.
        Cliquer(vue, "Copier l'adresse du client");
        Cliquer(vue, "💾 Enregistrer");
        await Until(() => Statut(vue)!.StartsWith("Enregistrée : FAC-"));

        var f = (await Api.ListInvoicesAsync()).Single(i => i.CustomerId == client);
        Assert.Equal((249.95m, nom, 2), (f.Total, f.ShipToName, f.Lines.Count));
        var champs = vue.FindControl<CustomFieldsPanel>("CustomFieldsPanelCtl")!;
        await Until(() => champs.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == "Chantier " + nom));
        // The field row is the StackPanel whose label matches the seeded custom field, and its
        // single TextBox takes the value.
        Find<StackPanel>(champs, p => p.Children.OfType<TextBlock>().Any(t => t.Text == "Chantier " + nom)).Children.OfType<TextBox>().Single().Text = "Lot 12";
        Cliquer(champs, "💾 Enregistrer les champs");
        await Until(async () => (await Api.GetTenantAsync<List<JsonElement>>($"custom-fields/values?entity=Invoice&entityId={f.Id}"))!
            .Any(v => v.GetProperty("value").GetString() == "Lot 12"));
    }

    [AvaloniaFact]
    public async Task Feuille_pdf_envoi_et_paiement()
    {
        var (shell, vue, client, nom) = await OuvrirAsync();
        var f = await FactureOuverteAsync(vue, client, InvoiceStatus.Draft);
        string? pdf = null;
        // PdfOpener is replaced so that the path of the generated file is captured instead of the
        // file being opened.
        vue.PdfOpener = p => pdf = p;
        Cliquer(vue, "📄 PDF");
        await Until(() => pdf is not null);
        var contenu = File.ReadAllText(pdf!);
        Assert.True(contenu.StartsWith("%PDF") && contenu.Contains($"FACTURE {f.Number}") && contenu.Contains(nom) && contenu.Contains("114,98"));

        Cliquer(vue, "✉ Envoyer");
        await Until(() => Statut(vue)!.StartsWith("Envoyée à"));
        // Sending stores exactly one email linked to the invoice, with "Facture" and the number as
        // subject.
        Assert.Equal($"Facture {f.Number}", (await Courriels(f.Id)).Single().GetProperty("subject").GetString());

        Cliquer(vue, "💰 Paiements");
        var saisie = await DialogueAsync(shell);
        Named<TextBox>(saisie, "Montant").Text = "40,00";
        Cliquer(saisie, "💰 Enregistrer le paiement");
        // Paying 40 of 114,98 leaves a balance, so the status becomes PartiallyPaid.
        await Until(() => Statut(vue) == $"Paiement enregistré : {40m:C2}");
        var g = await Api.GetInvoiceAsync(f.Id);
        Assert.Equal((40m, InvoiceStatus.PartiallyPaid), (g!.AmountPaid, g.Status));
    }

    [AvaloniaFact]
    public async Task Acomptes_encaisser_imputer_annuler_rembourser()
    {
        var (shell, vue, client, _) = await OuvrirAsync();
        var f = await FactureOuverteAsync(vue, client);
        Cliquer(vue, "💵 Acomptes");
        var d = (AcomptesDialog)await DialogueAsync(shell);
        var depots = d.FindControl<ItemsControl>("DepositsList")!;
        var imputes = d.FindControl<ItemsControl>("AppliedList")!;
        // Sets the amount, takes the deposit and waits until the deposit list reaches the expected
        // count.
        async Task Encaisser(string montant, int attendus)
        {
            d.FindControl<TextBox>("AmountBox")!.Text = montant;
            Cliquer(d, "💵 Encaisser l'acompte");
            await Until(() => depots.ItemCount == attendus);
        }

        await Encaisser("50", 1);
        Cliquer(d, "⚡ Appliquer automatiquement à cette facture");
        await Until(() => imputes.ItemCount == 1);
        // Removing an application asks for confirmation, after which the applied list empties.
        // Applying again by hand brings it back.
        Cliquer(d, "✕");
        await ConfirmerAsync(d);
        await Until(() => imputes.ItemCount == 0);
        Cliquer(d, "Appliquer");
        await Until(() => imputes.ItemCount == 1);
        // Only the 50 deposit is applied, so that is the invoice's paid amount.
        Assert.Equal(50m, (await Api.GetInvoiceAsync(f.Id))!.AmountPaid);

        await Encaisser("20", 2);
        Cliquer(d, "Rembourser");
        await ConfirmerAsync(d);
        await Until(() => depots.Items.OfType<DepositDto>().Count(x => x.Status == DepositStatus.Refunded) == 1);
    }

    [AvaloniaFact]
    public async Task Plan_de_paiement_de_la_facture_creer_envoyer_rappeler_annuler()
    {
        var (shell, vue, client, _) = await OuvrirAsync();
        var f = await FactureOuverteAsync(vue, client);
        Cliquer(vue, "📅 Plan de paiement");
        var p = await DialogueAsync(shell);
        await Until(() => p.FindControl<Border>("FormBorder")!.IsVisible);
        Cliquer(p, "📅 Créer le plan");
        await Until(() => p.FindControl<Border>("ExistingBorder")!.IsVisible);
        var plan = (await Api.ListPaymentPlansAsync(null, f.Id, PaymentPlanStatus.Active)).Single();
        // 34,49 + 80,49 = 114,98, the invoice total.
        Assert.Equal([34.49m, 80.49m], plan.Jalons.Select(j => j.Amount));

        Cliquer(p, "✉ Envoyer l'échéancier au client");
        await Until(() => Statut(p)!.StartsWith("Envoyé"));
        Cliquer(p, "🔔 Rappeler maintenant");
        // The schedule email and the reminder are both linked to the plan, which makes two.
        await Until(async () => (await Courriels(plan.Id)).Count == 2);
        // The reminder shows only a toast: the cancel click is repeated until the dialog is free to take it.
        await Until(() => { if (p.OwnedWindows.Count == 0) Cliquer(p, "✕ Annuler le plan"); return p.OwnedWindows.Count > 0; });
        await ConfirmerAsync(p);
        await Until(() => !p.FindControl<Border>("ExistingBorder")!.IsVisible);
        Assert.Equal(PaymentPlanStatus.Cancelled, (await Api.GetPaymentPlanAsync(plan.Id))!.Status);
    }

    [AvaloniaFact]
    public async Task Plan_par_jalons_facturer_un_jalon_et_changer_sa_date()
    {
        var (shell, _, client, _) = await OuvrirAsync();
        var soumission = ApiStubHost.Seed(await StubAsync(), "quotes", new { number = "SOU-00001", customerId = client, status = 2, subtotal = 1000m });
        // The dialog is built from a Quote object that shares its id with the seeded quote, so the
        // plan is tied to that quote.
        var p = new PaymentPlanDialog(new Quote { Id = soumission, Number = "SOU-00001", Status = QuoteStatus.Accepted, Subtotal = 1000m });
        p.Show(shell);
        await Until(() => p.FindControl<Border>("FormBorder")!.IsVisible);
        Cliquer(p, "📅 Créer le plan");
        var jalons = p.FindControl<ItemsControl>("JalonsList")!;
        await Until(() => jalons.ItemCount == 2);

        Cliquer(p, "🧾 Facturer");
        await ConfirmerAsync(p);
        await Until(() => jalons.Items.OfType<JalonDto>().First().InvoiceNumber is not null);
        var facture = (await Api.ListInvoicesAsync()).Single(i => i.CustomerId == client);
        // The first milestone is invoiced as a draft. 344,93 is 300 at the same 1,14975 ratio that
        // turns 100 into 114,98.
        Assert.Equal((344.93m, InvoiceStatus.Draft), (facture.Total, facture.Status));

        var second = jalons.Items.OfType<JalonDto>().Last();
        // Each row has a date button, so the one whose Tag is the second milestone is picked.
        Cliquer(p, "📅 Date", b => b.Tag == second);
        var edition = await DialogueAsync(p);
        Find<TextBox>(edition).Text = "Solde à la livraison";
        Cliquer(edition, "Enregistrer");
        await Until(() => jalons.Items.OfType<JalonDto>().Last().Label == "Solde à la livraison");
    }

    [AvaloniaFact]
    public async Task Echeances_horizon_et_ouverture_du_plan()
    {
        var (shell, vue, client, _) = await OuvrirAsync();
        var f = await Api.SaveInvoiceAsync(new Invoice { CustomerId = client, Status = InvoiceStatus.Sent, Lines = [new InvoiceLine { Description = "Pose", Price = 100m }] });
        // The milestones fall 5 and 60 days out. The view's first horizon lists one row for this
        // plan, and horizon index 2 lists both.
        var plan = await Api.CreatePaymentPlanAsync(new PlanInputDto(PaymentPlanMode.InvoiceInstallments, null, f.Id, null, 3, false, null, [
            new JalonInputDto("Versement 1", InstallmentKind.Percent, 50m, null, DateTime.Today.AddDays(5)),
            new JalonInputDto("Solde", InstallmentKind.Balance, null, null, DateTime.Today.AddDays(60))]));
        Cliquer(vue, "📅 Échéances");
        var e = await DialogueAsync(shell);
        var liste = e.FindControl<ItemsControl>("List")!;
        int Miennes() => liste.Items.OfType<EcheanceDto>().Count(r => r.PlanId == plan!.Id);
        await Until(() => Miennes() == 1);
        e.FindControl<ComboBox>("HorizonCombo")!.SelectedIndex = 2;
        await Until(() => Miennes() == 2);
        // Picks the "Ouvrir le plan" button whose Tag is a row of this plan.
        Cliquer(e, "Ouvrir le plan", b => b.Tag is EcheanceDto r && r.PlanId == plan!.Id);
        var ouvert = await DialogueAsync(e);
        await Until(() => ouvert.FindControl<ItemsControl>("JalonsList")!.ItemCount == 2);
    }

    [AvaloniaFact]
    public async Task Refus_facture_sans_client_paiement_au_dela_du_solde_acompte_impute_deux_fois()
    {
        var (_, _, client, _) = await OuvrirAsync();
        // An invoice with no CustomerId is refused by the server, with a message saying a customer
        // is required.
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.SaveInvoiceAsync(new Invoice { Lines = [new InvoiceLine { Description = "Pose", Price = 1m }] }));
        Assert.Contains("client est requis", refus.Message);

        var f = await Api.SaveInvoiceAsync(new Invoice { CustomerId = client, Status = InvoiceStatus.Sent, Lines = [new InvoiceLine { Description = "Pose", Price = 100m }] });
        // A payment of 200 is more than the 114,98 balance, so it is refused.
        refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.RecordInvoicePaymentAsync(f.Id, 200m, PaymentMethod.Cheque, DateTime.Today, null));
        Assert.Contains("dépasse le solde", refus.Message);

        var depot = await Api.CreateDepositAsync(new DepositInputDto(client, null, 30m, null, DepositKind.RefundableDeposit, DateTime.Today, PaymentMethod.Cash, "", ""));
        await Api.ApplyDepositAsync(depot!.Id, f.Id);
        // Once applied, the 30 deposit is fully used, so applying it again is refused and the paid
        // amount stays at 30.
        refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.ApplyDepositAsync(depot.Id, f.Id));
        Assert.Contains("déjà entièrement imputé", refus.Message);
        Assert.Equal(30m, (await Api.GetInvoiceAsync(f.Id))!.AmountPaid);
    }
}
