using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.Tests;

/// <summary>Module Factures : liste, feuille, acomptes, plan de paiement, échéances, contre le remplaçant du serveur.</summary>
public class InvoicingTests
{
    private static TenantApiClient Api => new(AppState.Current);

    private static async Task<(ShellWindow Shell, string Url, InvoicesView Vue, Guid Client)> OuvrirAsync()
    {
        var (shell, url) = await Session.OuvrirAsync(ModuleId.Invoicing);
        var client = ApiStubHost.Seed(url, "customers", new { name = "Bouchard inc.", email = "compta@bouchard.ca", addressLine1 = "12 rue du Pont", city = "Québec" });
        var vue = shell.GetLogicalDescendants().OfType<InvoicesView>().Single();
        // The view's first page (empty) must be in before a test seeds and reloads.
        await Session.Attendre(() => vue.FindControl<TextBlock>("PageInfoText")!.Text == "0 sur 0");
        return (shell, url, vue, client);
    }

    /// <summary>Enregistre une facture (100 $ + TPS/TVQ = 114,98 $) par le client API et l'ouvre dans la feuille.</summary>
    private static async Task<Invoice> FactureOuverteAsync(InvoicesView vue, Guid client, InvoiceStatus statut = InvoiceStatus.Sent)
    {
        var f = await Api.SaveInvoiceAsync(new Invoice { CustomerId = client, Status = statut, Lines = [new InvoiceLine { Description = "Pose", Price = 100m }] });
        Cliquer(vue, "Toutes");
        var liste = vue.FindControl<ListBox>("InvoicesList")!;
        await Session.Attendre(() => liste.ItemCount == 1);
        liste.SelectedIndex = 0;
        await Session.Attendre(() => vue.FindControl<TextBlock>("FormTitle")!.Text == $"Facture {f.Number}");
        return f;
    }

    private static List<Button> Boutons(Control racine, string contenu)
    {
        Dispatcher.UIThread.RunJobs();
        return racine.GetLogicalDescendants().Concat(racine.GetVisualDescendants()).OfType<Button>()
            .Where(b => b.IsVisible && (b.Content as string ?? b.Name) == contenu).Distinct().ToList();
    }

    private static void Cliquer(Control racine, string contenu, int rang = 0) => Boutons(racine, contenu)[rang].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static async Task<Window> DialogueAsync(Window proprietaire)
    {
        await Session.Attendre(() => proprietaire.OwnedWindows.Count > 0);
        return proprietaire.OwnedWindows[^1];
    }

    private static async Task ConfirmerAsync(Window proprietaire)
    {
        var confirmation = (ConfirmDialog)await DialogueAsync(proprietaire);
        confirmation.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "Confirmer").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>Attend un état du serveur (la lecture est asynchrone : elle ne bloque pas le fil de l'interface).</summary>
    private static async Task JusquaAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 250 && !await condition(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(20); }
        Assert.True(await condition());
    }

    private static string? Texte(Control racine, string nom) => racine.FindControl<TextBlock>(nom)!.Text;

    private static async Task<List<JsonElement>> LireAsync(string rel) => await Api.A2GetAsync<List<JsonElement>>(rel) ?? [];

    [AvaloniaFact]
    public async Task Liste_filtres_recherche_et_page_suivante()
    {
        var (_, url, vue, _) = await OuvrirAsync();
        for (var i = 1; i <= 52; i++)
            ApiStubHost.Seed(url, "invoices", new
            {
                number = $"FAC-{i:D5}", status = i == 51 ? 3 : i == 52 ? 1 : 0, customerName = i == 51 ? "Gagnon" : "Tremblay",
                issueDate = DateTime.Today, dueDate = DateTime.Today.AddDays(i == 52 ? -5 : 30), total = 10m, balance = i == 51 ? 0m : 10m,
            });
        var liste = vue.FindControl<ListBox>("InvoicesList")!;
        Cliquer(vue, "Toutes");
        await Session.Attendre(() => liste.ItemCount == 50);
        Cliquer(vue, "Charger plus");
        await Session.Attendre(() => liste.ItemCount == 52 && !vue.FindControl<Button>("LoadMoreBtn")!.IsVisible);

        Cliquer(vue, "✓ Payées");
        await Session.Attendre(() => liste.ItemCount == 1 && ((InvoiceRow)liste.Items[0]!).Number == "FAC-00051");
        Cliquer(vue, "⚠ En retard");
        await Session.Attendre(() => liste.ItemCount == 1 && ((InvoiceRow)liste.Items[0]!).StatusFr == "En retard");

        Cliquer(vue, "Toutes");
        await Session.Attendre(() => liste.ItemCount == 50);
        var recherche = vue.FindControl<TextBox>("SearchBox")!;
        recherche.Text = "gagn";
        recherche.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        await Session.Attendre(() => liste.ItemCount == 1 && ((InvoiceRow)liste.Items[0]!).Number == "FAC-00051");
    }

    [AvaloniaFact]
    public async Task Feuille_client_lignes_taxes_champs_personnalises_et_enregistrement()
    {
        var (_, url, vue, client) = await OuvrirAsync();
        ApiStubHost.Seed(url, "custom-fields", new { entity = "Invoice", label = "Chantier", fieldType = "Text", isRequired = false });
        Cliquer(vue, "+ Nouvelle facture");
        Cliquer(vue, "💾 Enregistrer");
        Assert.Equal("Sélectionnez un client.", Texte(vue, "StatusText"));

        await vue.FindControl<PartyPicker>("CustomerPicker")!.SelectByIdAsync(client);
        vue.FindControl<DocumentLinesEditor>("LinesEditor")!.SetLines([
            new InvoiceLine { Description = "Pose", Quantity = 2, Price = 100m },
            new InvoiceLine { Kind = DocLineKind.Fee, Description = "Livraison", Price = 20m, IsTaxExempt = true }]);
        Assert.Equal(249.95m.ToString("C2"), Texte(vue, "TotalText"));
        await Session.Attendre(() => vue.FindControl<Grid>("ClientCard")!.IsVisible);
        Cliquer(vue, "Copier l'adresse du client");
        Cliquer(vue, "💾 Enregistrer");
        await Session.Attendre(() => Texte(vue, "StatusText") == "Enregistrée : FAC-00001");

        var f = (await Api.ListInvoicesAsync()).Single();
        Assert.Equal((249.95m, "Bouchard inc.", 2), (f.Total, f.ShipToName, f.Lines.Count));
        var champs = vue.FindControl<CustomFieldsPanel>("CustomFieldsPanelCtl")!;
        await Session.Attendre(() => champs.GetLogicalDescendants().OfType<TextBox>().Any());
        champs.GetLogicalDescendants().OfType<TextBox>().Single().Text = "Lot 12";
        Cliquer(champs, "💾 Enregistrer les champs");
        await JusquaAsync(async () => (await LireAsync($"custom-fields/values?entity=Invoice&entityId={f.Id}")).Single().GetProperty("value").GetString() == "Lot 12");
    }

    [AvaloniaFact]
    public async Task Feuille_pdf_envoi_et_paiement()
    {
        var (shell, _, vue, client) = await OuvrirAsync();
        var f = await FactureOuverteAsync(vue, client, InvoiceStatus.Draft);
        string? pdf = null;
        vue.PdfOpener = p => pdf = p;
        Cliquer(vue, "📄 PDF");
        await Session.Attendre(() => pdf is not null);
        var contenu = File.ReadAllText(pdf!);
        Assert.True(contenu.StartsWith("%PDF") && contenu.Contains("FACTURE FAC-00001") && contenu.Contains("Bouchard inc.") && contenu.Contains("114,98"));

        Cliquer(vue, "✉ Envoyer");
        await Session.Attendre(() => Texte(vue, "StatusText") == "Envoyée à compta@bouchard.ca");
        Assert.Equal("Facture FAC-00001", (await LireAsync("sent-emails")).Single().GetProperty("subject").GetString());

        Cliquer(vue, "💰 Paiements");
        var saisie = await DialogueAsync(shell);
        saisie.GetLogicalDescendants().OfType<TextBox>().Single(t => t.Name == "Montant").Text = "40,00";
        Cliquer(saisie, "💰 Enregistrer le paiement");
        await Session.Attendre(() => Texte(vue, "StatusText") == $"Paiement enregistré : {40m:C2}");
        var g = await Api.GetInvoiceAsync(f.Id);
        Assert.Equal((40m, InvoiceStatus.PartiallyPaid), (g!.AmountPaid, g.Status));
    }

    [AvaloniaFact]
    public async Task Acomptes_encaisser_imputer_annuler_rembourser()
    {
        var (shell, _, vue, client) = await OuvrirAsync();
        var f = await FactureOuverteAsync(vue, client);
        Cliquer(vue, "💵 Acomptes");
        var d = (AcomptesDialog)await DialogueAsync(shell);
        var depots = d.FindControl<ItemsControl>("DepositsList")!;
        var imputes = d.FindControl<ItemsControl>("AppliedList")!;
        async Task Encaisser(string montant, int attendus)
        {
            d.FindControl<TextBox>("AmountBox")!.Text = montant;
            Cliquer(d, "💵 Encaisser l'acompte");
            await Session.Attendre(() => depots.ItemCount == attendus);
        }

        await Encaisser("50", 1);
        Cliquer(d, "⚡ Appliquer automatiquement à cette facture");
        await Session.Attendre(() => imputes.ItemCount == 1);
        Cliquer(d, "✕");
        await ConfirmerAsync(d);
        await Session.Attendre(() => imputes.ItemCount == 0);
        Cliquer(d, "Appliquer");
        await Session.Attendre(() => imputes.ItemCount == 1);
        Assert.Equal(50m, (await Api.GetInvoiceAsync(f.Id))!.AmountPaid);

        await Encaisser("20", 2);
        Cliquer(d, "Rembourser");
        await ConfirmerAsync(d);
        await Session.Attendre(() => depots.Items.OfType<DepositDto>().Count(x => x.Status == DepositStatus.Refunded) == 1);
    }

    [AvaloniaFact]
    public async Task Plan_de_paiement_de_la_facture_creer_envoyer_rappeler_annuler()
    {
        var (shell, _, vue, client) = await OuvrirAsync();
        var f = await FactureOuverteAsync(vue, client);
        Cliquer(vue, "📅 Plan de paiement");
        var p = await DialogueAsync(shell);
        await Session.Attendre(() => p.FindControl<Border>("FormBorder")!.IsVisible);
        Cliquer(p, "📅 Créer le plan");
        await Session.Attendre(() => p.FindControl<Border>("ExistingBorder")!.IsVisible);
        var plan = (await Api.ListPaymentPlansAsync(null, f.Id, PaymentPlanStatus.Active)).Single();
        Assert.Equal([34.49m, 80.49m], plan.Jalons.Select(j => j.Amount));

        Cliquer(p, "✉ Envoyer l'échéancier au client");
        await Session.Attendre(() => p.FindControl<TextBlock>("StatusText")!.Text!.StartsWith("Envoyé"));
        Cliquer(p, "🔔 Rappeler maintenant");
        await JusquaAsync(async () => (await LireAsync("sent-emails")).Count == 2);
        // The reminder shows only a toast: the cancel click is repeated until the plan is free to take it.
        await Session.Attendre(() => { if (p.OwnedWindows.Count == 0) Cliquer(p, "✕ Annuler le plan"); return p.OwnedWindows.Count > 0; });
        await ConfirmerAsync(p);
        await Session.Attendre(() => !p.FindControl<Border>("ExistingBorder")!.IsVisible);
        Assert.Equal(PaymentPlanStatus.Cancelled, (await Api.GetPaymentPlanAsync(plan.Id))!.Status);
    }

    [AvaloniaFact]
    public async Task Plan_par_jalons_facturer_un_jalon_et_changer_sa_date()
    {
        var (shell, url, _, client) = await OuvrirAsync();
        var soumission = ApiStubHost.Seed(url, "quotes", new { number = "SOU-00001", customerId = client, status = 2, subtotal = 1000m });
        var p = new PaymentPlanDialog(new Quote { Id = soumission, Number = "SOU-00001", Status = QuoteStatus.Accepted, Subtotal = 1000m });
        p.Show(shell);
        await Session.Attendre(() => p.FindControl<Border>("FormBorder")!.IsVisible);
        Cliquer(p, "📅 Créer le plan");
        await Session.Attendre(() => p.FindControl<ItemsControl>("JalonsList")!.ItemCount == 2);

        Cliquer(p, "🧾 Facturer");
        await ConfirmerAsync(p);
        await Session.Attendre(() => p.FindControl<ItemsControl>("JalonsList")!.Items.OfType<JalonDto>().First().InvoiceNumber == "FAC-00001");
        var facture = (await Api.ListInvoicesAsync()).Single();
        Assert.Equal((344.93m, InvoiceStatus.Draft), (facture.Total, facture.Status));

        Cliquer(p, "📅 Date", 1);
        var edition = await DialogueAsync(p);
        edition.GetLogicalDescendants().OfType<TextBox>().First().Text = "Solde à la livraison";
        Cliquer(edition, "Enregistrer");
        var planId = (await Api.ListPaymentPlansAsync(soumission, null, PaymentPlanStatus.Active)).Single().Id;
        await JusquaAsync(async () => (await Api.GetPaymentPlanAsync(planId))!.Jalons[1].Label == "Solde à la livraison");
    }

    [AvaloniaFact]
    public async Task Echeances_horizon_et_ouverture_du_plan()
    {
        var (shell, _, vue, client) = await OuvrirAsync();
        var f = await Api.SaveInvoiceAsync(new Invoice { CustomerId = client, Status = InvoiceStatus.Sent, Lines = [new InvoiceLine { Description = "Pose", Price = 100m }] });
        await Api.CreatePaymentPlanAsync(new PlanInputDto(PaymentPlanMode.InvoiceInstallments, null, f.Id, null, 3, false, null, [
            new JalonInputDto("Versement 1", InstallmentKind.Percent, 50m, null, DateTime.Today.AddDays(5)),
            new JalonInputDto("Solde", InstallmentKind.Balance, null, null, DateTime.Today.AddDays(60))]));
        Cliquer(vue, "📅 Échéances");
        var e = await DialogueAsync(shell);
        var liste = e.FindControl<ItemsControl>("List")!;
        await Session.Attendre(() => liste.ItemCount == 1);
        e.FindControl<ComboBox>("HorizonCombo")!.SelectedIndex = 2;
        await Session.Attendre(() => liste.ItemCount == 2);
        Cliquer(e, "Ouvrir le plan");
        var plan = await DialogueAsync(e);
        await Session.Attendre(() => plan.FindControl<ItemsControl>("JalonsList")!.ItemCount == 2);
    }

    [AvaloniaFact]
    public async Task Refus_paiement_au_dela_du_solde_acompte_impute_deux_fois_facture_sans_client()
    {
        var (_, _, _, client) = await OuvrirAsync();
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.SaveInvoiceAsync(new Invoice { Lines = [new InvoiceLine { Description = "Pose", Price = 1m }] }));
        Assert.Contains("client est requis", refus.Message);

        var f = await Api.SaveInvoiceAsync(new Invoice { CustomerId = client, Status = InvoiceStatus.Sent, Lines = [new InvoiceLine { Description = "Pose", Price = 100m }] });
        refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.RecordInvoicePaymentAsync(f.Id, 200m, PaymentMethod.Cheque, DateTime.Today, null));
        Assert.Contains("dépasse le solde", refus.Message);

        var depot = await Api.CreateDepositAsync(new DepositInputDto(client, null, 30m, null, DepositKind.RefundableDeposit, DateTime.Today, PaymentMethod.Cash, "", ""));
        await Api.ApplyDepositAsync(depot!.Id, f.Id);
        refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.ApplyDepositAsync(depot.Id, f.Id));
        Assert.Contains("déjà entièrement imputé", refus.Message);
        Assert.Equal(30m, (await Api.GetInvoiceAsync(f.Id))!.AmountPaid);
    }
}
