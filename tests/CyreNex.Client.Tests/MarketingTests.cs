using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Ecommerce;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class MarketingTests
{
    private static readonly string Nom = "Mk" + Random.Shared.Next(100000, 999999);

    private static Button Bouton(Control root, string texte) => Find<Button>(root, b => b.Content as string == texte);
    private static bool Affiche(Control root, string texte) => root.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text?.Contains(texte) == true);

    private static async Task<(ShellWindow, T)> Ouvrir<T>(ModuleId module) where T : Control
    {
        var shell = await ShellAsync(module);
        var vue = Find<T>(shell);
        await Until(() => vue.IsLoaded);
        return (shell, vue);
    }

    private static async Task<T> Dialogue<T>(Window owner) where T : Window
    {
        await Until(() => owner.OwnedWindows.OfType<T>().Any());
        return owner.OwnedWindows.OfType<T>().Last();
    }

    private static async Task<Guid> Seed(string resource, object item) => ApiStubHost.Seed(await StubAsync(), resource, item);

    private static async Task<List<JsonElement>> Lire(string resource) =>
        (await new TenantApiClient(AppState.Current).A2GetAsync<List<JsonElement>>(resource))!;

    /// <summary>Waits for the text block's text to satisfy the condition; a failure shows the text it holds.</summary>
    private static async Task Voir(TextBlock t, Func<string, bool> ok)
    {
        for (var i = 0; i < 500 && !ok(t.Text ?? ""); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(20); }
        Assert.True(ok(t.Text ?? ""), t.Text);
    }

    private static void Choisir(ComboBox c, Func<ComboBoxItem, bool> quoi) => c.SelectedItem = c.Items.OfType<ComboBoxItem>().First(quoi);

    // ── SMS ──

    [AvaloniaFact]
    public async Task Sms_to_an_invalid_number_fails_and_a_retry_after_the_sheet_is_fixed_sends_it()
    {
        var id = await Seed("customers", new { name = "Client " + Nom, mobile = "418-555", smsCarrier = "Bell" });
        var (_, vue) = await Ouvrir<SmsView>(ModuleId.Sms);
        var clients = Named<ComboBox>(vue, "CustomerCombo");
        await Until(() => clients.Items.Count > 1);
        Choisir(clients, i => (i.Tag as Customer)?.Id == id);
        Named<TextBox>(vue, "BodyBox").Text = "Votre commande est prête.";
        Click(Named<Button>(vue, "SendBtn"));
        var resultat = Named<TextBlock>(vue, "ResultText");
        await Voir(resultat, t => t.StartsWith("Échec : Numéro invalide"));

        var api = new TenantApiClient(AppState.Current);
        var fiche = (await api.A2GetAsync<Customer>($"customers/{id}"))!;
        fiche.Mobile = "418 555-0199";
        await api.A2SendAsync<object?>(HttpMethod.Put, $"customers/{id}", fiche);
        Named<TabControl>(vue, "MainTabs").SelectedIndex = 1;
        var ligne = ((IEnumerable<SmsRow>)Named<ItemsControl>(vue, "SmsList").ItemsSource!).First(r => r.MobileTel == "Client " + Nom);
        Assert.True(ligne.CanRetry);
        await Until(() => vue.GetLogicalDescendants().OfType<Button>().Any(b => Equals(b.Tag, ligne.Id)));
        Click(vue.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Tag, ligne.Id)));
        await Voir(resultat, t => t == "La fiche a été ressoumise à ClickSend.");
        var log = Assert.Single(await api.ListSmsAsync(null, "4185550199"));
        Assert.Equal((SmsStatus.Sent, 2), (log.Status, log.Attempts));
        Assert.Contains(await Lire("sent-emails"), m => m.GetProperty("to").GetString() == "4185550199@txt.bell.ca");
    }

    [AvaloniaFact]
    public async Task Sms_template_is_saved_used_for_a_bulk_send_reporting_each_recipient_then_deleted()
    {
        var bon = await Seed("customers", new { name = "A " + Nom, mobile = "5145550101", smsCarrier = "Videotron" });
        var inconnu = await Seed("customers", new { name = "B " + Nom, mobile = "5145550102" });
        var (shell, vue) = await Ouvrir<SmsView>(ModuleId.Sms);
        await Until(() => Named<ComboBox>(vue, "CustomerCombo").Items.Count > 1);
        Named<TextBox>(vue, "TplNameBox").Text = "Rappel " + Nom;
        Named<TextBox>(vue, "TplBodyBox").Text = "Bonjour {{customerName}}, votre rendez-vous approche.";
        Click(Named<Button>(vue, "TplSaveBtn"));
        var bulkTpl = Named<ComboBox>(vue, "BulkTemplateCombo");
        await Until(() => bulkTpl.Items.OfType<ComboBoxItem>().Any(i => (i.Tag as SmsTemplate)?.Name == "Rappel " + Nom));
        Choisir(bulkTpl, i => (i.Tag as SmsTemplate)?.Name == "Rappel " + Nom);
        Assert.StartsWith("Bonjour {{customerName}}", Named<TextBox>(vue, "BulkBodyBox").Text);

        foreach (var b in ((IEnumerable<BulkRow>)Named<ItemsControl>(vue, "BulkList").ItemsSource!).Where(b => b.CustomerId == bon || b.CustomerId == inconnu))
            b.Selected = true;
        Click(Named<Button>(vue, "BulkSendBtn"));
        Click(Named<Button>(await Dialogue<ConfirmDialog>(shell), "Confirmer"));
        var bilan = Named<TextBlock>(vue, "BulkResultText");
        await Voir(bilan, t => t.StartsWith("1 envoyé(s), 1 en échec, 0 ignoré(s)."));
        Assert.Contains(await Lire("sent-emails"), m => m.GetProperty("to").GetString() == "5145550101@texto.videotron.ca"
            && m.GetProperty("body").GetString()!.EndsWith($"Bonjour A {Nom}, votre rendez-vous approche."));

        Named<ListBox>(vue, "TemplateList").SelectedItem = "Rappel " + Nom;
        Click(Named<Button>(vue, "TplDeleteBtn"));
        await Until(() => Named<TextBlock>(vue, "TplResultText").Text == $"Gabarit « Rappel {Nom} » supprimé.");
        Assert.DoesNotContain(await new TenantApiClient(AppState.Current).ListSmsTemplatesAsync(), t => t.Name == "Rappel " + Nom);
    }

    [AvaloniaFact]
    public async Task Sms_settings_are_saved_and_the_carrier_status_shows_the_new_daily_cap()
    {
        var (_, vue) = await Ouvrir<SmsView>(ModuleId.Sms);
        await Until(() => Named<TextBlock>(vue, "StatusText").Text?.Contains("aujourd'hui") == true);
        Assert.Contains("passerelle courriel", Named<TextBlock>(vue, "ProviderText").Text);
        Named<NumericUpDown>(vue, "DailyLimitBox").Value = 300;
        Click(Named<Button>(vue, "CfgSaveBtn"));
        await Until(() => Named<TextBlock>(vue, "CfgResultText").Text == "Réglages enregistrés.");
        Assert.EndsWith("sur 300", Named<TextBlock>(vue, "StatusText").Text);
        Assert.Equal(300, (await new TenantApiClient(AppState.Current).GetSmsConfigAsync()).DailyLimit);
    }

    // ── E-commerce ──

    private static async Task<EcommerceStoreRow> ConnecterStripeAsync(ShellWindow shell, EcommerceView vue, string pk, string sk)
    {
        Click(Named<Button>(vue, "AddButton"));
        var menu = Named<Button>(vue, "AddButton").ContextMenu!;
        menu.Items.OfType<MenuItem>().First(m => (string)m.Tag! == "stripe").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
        var dlg = await Dialogue<Window>(shell);
        await Until(() => dlg.IsVisible && dlg.GetLogicalDescendants().OfType<TextBox>().Any(t => t.Name == "SecretKey"));
        Named<TextBox>(dlg, "PublishableKey").Text = pk;
        Named<TextBox>(dlg, "SecretKey").Text = sk;
        Click(Named<Button>(dlg, "DialogConfirm"));
        await Voir(Named<TextBlock>(vue, "MessageText"), t => t.StartsWith("Boutique connectée"));
        return ((IEnumerable<EcommerceStoreRow>)Named<ItemsControl>(vue, "StoresList").ItemsSource!).Single(r => r.Host.EndsWith(pk[^6..]));
    }

    private static async Task<Button> RowButton(Control vue, string texte, string id)
    {
        bool Ok(Button b) => b.Content as string == texte && (b.Tag as string == id || (b.Tag as EcommerceStoreRow)?.Id == id);
        await Until(() => vue.GetLogicalDescendants().OfType<Button>().Any(Ok));
        return vue.GetLogicalDescendants().OfType<Button>().First(Ok);
    }

    [AvaloniaFact]
    public async Task Store_is_connected_tested_and_synced_from_the_shop_then_its_orders_filtered_and_one_invoiced()
    {
        var pk = "pk_test_" + Nom + "A1";
        var commande = await Seed($"shop-standin/{pk.ToLowerInvariant()}/orders", new
        {
            number = "#1001", email = Nom + "@boutique.ca", customerName = "Acheteuse " + Nom, financialStatus = "paid", shipping = 10m,
            lines = new[] { new { title = "Tasse", sku = "T-1", quantity = 2m, price = 15m, tax = 4.49m } },
        });
        var (shell, vue) = await Ouvrir<EcommerceView>(ModuleId.EcommerceIntegration);
        var ligne = await ConnecterStripeAsync(shell, vue, pk, "sk_test_123456789");
        Click(await RowButton(vue, "Tester", ligne.Id));
        var message = Named<TextBlock>(vue, "MessageText");
        await Voir(message, t => t == $"✓ {ligne.Host} : connecté — {ligne.Host} (CAD).");

        Click(await RowButton(vue, "↻ Synchroniser", ligne.Id));
        await Voir(message, t => t == "Synchronisation terminée : 1 commande(s) lue(s), 0 mise(s) à jour, 0 erreur(s).");
        var filtre = Named<ComboBox>(vue, "StoreFilter");
        filtre.SelectedItem = filtre.Items.OfType<EcommerceStoreRow>().Single(r => r.Id == ligne.Id);
        Named<TabControl>(vue, "Onglets").SelectedIndex = 2;
        await Until(() => Named<ItemsControl>(vue, "RunsList").ItemsSource is IEnumerable<EcommerceRunRow> r && r.Any(x => x.Store == ligne.Host && x.CreatedCount == 1));

        Named<TabControl>(vue, "Onglets").SelectedIndex = 1;
        var commandes = Named<ItemsControl>(vue, "OrdersList");
        await Until(() => commandes.ItemsSource is IEnumerable<EcommerceOrderRow> l && l.Any(o => o.Order.ExternalOrderId == commande.ToString()));
        var ordre = ((IEnumerable<EcommerceOrderRow>)commandes.ItemsSource!).Single(o => o.Order.ExternalOrderId == commande.ToString());
        Assert.Equal((44.49m, "Acheteuse " + Nom), (ordre.Order.Total, ordre.ClientLabel));
        Click(vue.GetLogicalDescendants().OfType<Button>().First(b => b.Content as string == "Créer la facture" && b.Tag == ordre));
        await Voir(message, t => t.StartsWith("✓ Facture FAC-"));
        var facture = (await Lire("invoices")).Single(f => f.GetProperty("notes").GetString() == $"Commande #1001 de {ligne.Host}");
        Assert.Equal(44.49m, facture.GetProperty("total").GetDecimal());

        Named<CheckBox>(vue, "UninvoicedCheck").IsChecked = true;
        await Until(() => commandes.ItemsSource is IEnumerable<EcommerceOrderRow> l && l.All(o => !o.HasInvoice));
    }

    [AvaloniaFact]
    public async Task Store_with_a_wrong_key_fails_its_test_a_running_sync_refuses_another_and_the_store_is_edited_then_deleted()
    {
        var (shell, vue) = await Ouvrir<EcommerceView>(ModuleId.EcommerceIntegration);
        var ligne = await ConnecterStripeAsync(shell, vue, "pk_live_" + Nom + "B2", "cle-erronee");
        Click(await RowButton(vue, "Tester", ligne.Id));
        var message = Named<TextBlock>(vue, "MessageText");
        await Voir(message, t => t == $"{ligne.Host} : échec — Stripe a refusé la clé secrète (attendu : sk_… ou rk_…).");

        var occupee = await Seed("ecommerce/stores", new { name = "Occupée " + Nom, provider = "stripe", storeUrl = "https://dashboard.stripe.com", isActive = true, lastSyncStatus = "Running" });
        Click(Bouton(vue, "↻ Actualiser"));
        await Until(() => vue.GetLogicalDescendants().OfType<Button>().Any(b => b.Tag as string == occupee.ToString()));
        Click(await RowButton(vue, "↻ Synchroniser", occupee.ToString()));
        await Voir(message, t => t == "Une synchronisation de cette boutique est déjà en cours.");

        Click(await RowButton(vue, "✎ Modifier", ligne.Id));
        var edition = await Dialogue<Window>(shell);
        await Until(() => edition.IsVisible);
        Named<TextBox>(edition, "EditKey").Text = "sk_live_corrigee1";
        Named<NumericUpDown>(edition, "EditHours").Value = 12;
        Click(Named<Button>(edition, "EditSave"));
        await Voir(message, t => t == $"✓ {ligne.Host} : réglages enregistrés.");
        Click(await RowButton(vue, "Tester", ligne.Id));
        await Voir(message, t => t.StartsWith($"✓ {ligne.Host} : connecté"));
        Assert.Equal("Auto, toutes les 12 h", ((IEnumerable<EcommerceStoreRow>)Named<ItemsControl>(vue, "StoresList").ItemsSource!).Single(r => r.Id == ligne.Id).Location);

        Click(await RowButton(vue, "🗑", ligne.Id));
        Click(Named<Button>(await Dialogue<ConfirmDialog>(shell), "Confirmer"));
        await Voir(message, t => t == $"✓ {ligne.Host} : boutique supprimée.");
        Assert.DoesNotContain((await new TenantApiClient(AppState.Current).A2GetAsync<JsonElement>("ecommerce/stores")).GetProperty("items").EnumerateArray(),
            b => b.GetProperty("id").GetString() == ligne.Id);
    }
}
