/*
 * Headless Avalonia UI tests that drive the SMS, e-commerce, social media, campaign, email
 * branding, CRM and service-ticket views through their controls, then check the results on screen
 * and through tenant API reads. Tests seed records and open a module's view inside a shell window
 * with Ouvrir. They wait on asynchronous loads by polling, and find controls by name, content or
 * Tag before setting values or clicking. Names built from the shared Nom suffix, plus a per-test
 * prefix, let each test pick out its own rows among whatever else the store holds. Modal dialogs
 * are answered in one of two ways: awaited after the click with Dialogue, or queued before the
 * click with ClickModal.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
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
    /// <summary>
    /// Static readonly, so the six-digit suffix is drawn once per run and shared by every test
    /// here. It separates this run's records from earlier ones, and the per-test prefixes ("A ",
    /// "Rappel ", "Printemps ", …) keep the tests apart from each other.
    /// </summary>
    private static readonly string Nom = "Mk" + Random.Shared.Next(100000, 999999);

    /// <summary>
    /// Waits for the view's IsLoaded so callers touch its controls only once it is attached. The
    /// shell is returned as well because dialogs are looked up as windows owned by it.
    /// </summary>
    private static async Task<(ShellWindow, T)> Ouvrir<T>(ModuleId module) where T : Control
    {
        var shell = await ShellAsync(module);
        var vue = Find<T>(shell);
        await Until(() => vue.IsLoaded);
        return (shell, vue);
    }

    /// <summary>
    /// Returns raw JSON elements so assertions can probe properties without a typed model. The
    /// null-forgiving operator assumes the resource always returns a body.
    /// </summary>
    private static async Task<List<JsonElement>> Lire(string resource) =>
        (await new TenantApiClient(AppState.Current).GetTenantAsync<List<JsonElement>>(resource))!;

    /// <summary>Waits for the text block's text to satisfy the condition; a failure shows the text it holds.</summary>
    private static async Task Voir(TextBlock t, Func<string, bool> ok)
    {
        // Pumps pending UI dispatcher jobs between 20 ms delays, for at most 500 rounds (about 10
        // seconds), so text set by posted continuations can arrive. A null Text is treated as
        // empty.
        for (var i = 0; i < 500 && !ok(t.Text ?? ""); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(20); }
        // Re-checks once after the loop, so a timeout fails here instead of returning silently.
        Assert.True(ok(t.Text ?? ""), t.Text);
    }

    /// <summary>
    /// A null ItemsSource, or one of another element type, gives an empty sequence. An Until
    /// predicate over it then simply stays false instead of throwing.
    /// </summary>
    private static IEnumerable<T> Rows<T>(Control vue, string liste) => Named<ItemsControl>(vue, liste).ItemsSource as IEnumerable<T> ?? [];

    /// <summary>
    /// First throws InvalidOperationException when no item matches, so callers wait for the wanted
    /// item to be loaded before choosing it.
    /// </summary>
    private static void Choisir(ComboBox c, Func<ComboBoxItem, bool> quoi) => c.SelectedItem = c.Items.OfType<ComboBoxItem>().First(quoi);

    // ── SMS ──

    [AvaloniaFact]
    public async Task Sms_to_an_invalid_number_fails_and_a_retry_after_the_sheet_is_fixed_sends_it()
    {
        // The seeded mobile "418-555" is the malformed number the first send must reject. Its
        // carrier, Bell, decides the email gateway the retry is delivered to.
        var id = await Seed("customers", new { name = "Client " + Nom, mobile = "418-555", smsCarrier = "Bell" });
        var (_, vue) = await Ouvrir<SmsView>(ModuleId.Sms);
        var clients = Named<ComboBox>(vue, "CustomerCombo");
        // The first load ends with the journal; a send before it would see its old page overwrite the new one.
        await Until(() => clients.Items.Count > 1 && Named<TextBlock>(vue, "JournalCount").Text is not null);
        // The customer is picked by the id carried in the combo item's Tag rather than by its
        // display text.
        Choisir(clients, i => (i.Tag as Customer)?.Id == id);
        Named<TextBox>(vue, "BodyBox").Text = "Votre commande est prête.";
        Click(Named<Button>(vue, "SendBtn"));
        var resultat = Named<TextBlock>(vue, "ResultText");
        await Voir(resultat, t => t.StartsWith("Échec : Numéro invalide"));

        // The customer sheet is fixed through the API rather than the view: the whole record is
        // read, Mobile is changed, and the record is PUT back.
        var api = new TenantApiClient(AppState.Current);
        var fiche = (await api.GetTenantAsync<Customer>($"customers/{id}"))!;
        fiche.Mobile = "418 555-0199";
        await api.SendTenantAsync<object?>(HttpMethod.Put, $"customers/{id}", fiche);
        // Tab index 1 is the one holding SmsList, where the failed message appears.
        Named<TabControl>(vue, "MainTabs").SelectedIndex = 1;
        // In these rows MobileTel holds the customer's name, so the failed message is found by
        // name.
        await Until(() => Rows<SmsRow>(vue, "SmsList").Any(r => r.MobileTel == "Client " + Nom));
        var ligne = Rows<SmsRow>(vue, "SmsList").First(r => r.MobileTel == "Client " + Nom);
        // Each row's retry button carries the row Id in its Tag. It only exists once the list
        // template is materialised, hence the wait before the click.
        await Until(() => vue.GetLogicalDescendants().OfType<Button>().Any(b => Equals(b.Tag, ligne.Id)));
        Click(vue.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Tag, ligne.Id)));
        await Voir(resultat, t => t == "La fiche a été ressoumise à ClickSend.");
        // Assert.Single proves the retry reused the original log entry instead of adding a second
        // one, which is why Attempts reads 2.
        var log = Assert.Single(await api.ListSmsAsync(null, "4185550199"));
        Assert.Equal((SmsStatus.Sent, 2), (log.Status, log.Attempts));
        // The delivered message is addressed to the digits-only number at Bell's SMS email domain.
        Assert.Contains(await Lire("sent-emails"), m => m.GetProperty("to").GetString() == "4185550199@txt.bell.ca");
    }

    [AvaloniaFact]
    public async Task Sms_template_is_saved_used_for_a_bulk_send_reporting_each_recipient_then_deleted()
    {
        // A has a carrier and B has none; the expected tally of one sent and one failed follows
        // from that difference.
        var bon = await Seed("customers", new { name = "A " + Nom, mobile = "5145550101", smsCarrier = "Videotron" });
        var inconnu = await Seed("customers", new { name = "B " + Nom, mobile = "5145550102" });
        var (shell, vue) = await Ouvrir<SmsView>(ModuleId.Sms);
        await Until(() => Named<ComboBox>(vue, "CustomerCombo").Items.Count > 1);
        Named<TextBox>(vue, "TplNameBox").Text = "Rappel " + Nom;
        // The {{customerName}} placeholder must be replaced by the customer's name. For A it
        // renders as "Bonjour A Mk…, votre rendez-vous approche.", which is what the sent-email
        // check at the end expects.
        Named<TextBox>(vue, "TplBodyBox").Text = "Bonjour {{customerName}}, votre rendez-vous approche.";
        Click(Named<Button>(vue, "TplSaveBtn"));
        var bulkTpl = Named<ComboBox>(vue, "BulkTemplateCombo");
        // The saved template only becomes usable once the bulk combo reloads and carries it as the
        // SmsTemplate in an item's Tag.
        await Until(() => bulkTpl.Items.OfType<ComboBoxItem>().Any(i => (i.Tag as SmsTemplate)?.Name == "Rappel " + Nom));
        Choisir(bulkTpl, i => (i.Tag as SmsTemplate)?.Name == "Rappel " + Nom);

        // Selected is set on the row objects themselves and only for the two seeded customers, so
        // other customers in the store receive nothing.
        foreach (var b in Rows<BulkRow>(vue, "BulkList").Where(b => b.CustomerId == bon || b.CustomerId == inconnu))
            b.Selected = true;
        Click(Named<Button>(vue, "BulkSendBtn"));
        // Bulk sending asks for confirmation in a ConfirmDialog owned by the shell, and nothing is
        // sent until Confirmer is clicked.
        Click(Named<Button>(await Dialogue<ConfirmDialog>(shell), "Confirmer"));
        var bilan = Named<TextBlock>(vue, "BulkResultText");
        await Voir(bilan, t => t.StartsWith("1 envoyé(s), 1 en échec, 0 ignoré(s)."));
        // The body is matched with EndsWith, so only its ending has to be the rendered template.
        Assert.Contains(await Lire("sent-emails"), m => m.GetProperty("to").GetString() == "5145550101@texto.videotron.ca"
            && m.GetProperty("body").GetString()!.EndsWith($"Bonjour A {Nom}, votre rendez-vous approche."));

        // TemplateList holds template names as plain strings, so the name itself is the item to
        // select.
        Named<ListBox>(vue, "TemplateList").SelectedItem = "Rappel " + Nom;
        Click(Named<Button>(vue, "TplDeleteBtn"));
        await Voir(Named<TextBlock>(vue, "TplResultText"), t => t == $"Gabarit « Rappel {Nom} » supprimé.");
    }

    [AvaloniaFact]
    public async Task Sms_settings_are_saved_and_the_carrier_status_shows_the_new_daily_cap()
    {
        var (_, vue) = await Ouvrir<SmsView>(ModuleId.Sms);
        // StatusText containing "aujourd'hui" marks the carrier status as loaded, so the cap
        // written next is not overwritten by a late first load.
        await Until(() => Named<TextBlock>(vue, "StatusText").Text?.Contains("aujourd'hui") == true);
        Named<NumericUpDown>(vue, "DailyLimitBox").Value = 300;
        Click(Named<Button>(vue, "CfgSaveBtn"));
        // The status must end with the new cap, "sur 300", showing that the save reloaded it.
        await Voir(Named<TextBlock>(vue, "StatusText"), t => t.EndsWith("sur 300"));
    }

    // ── E-commerce ──

    private static async Task<EcommerceStoreRow> ConnecterStripeAsync(ShellWindow shell, EcommerceView vue, string pk, string sk)
    {
        // Clicking AddButton opens its context menu. The Stripe entry is found by its "stripe" Tag
        // and triggered by raising MenuItem.ClickEvent on it directly.
        Click(Named<Button>(vue, "AddButton"));
        var menu = Named<Button>(vue, "AddButton").ContextMenu!;
        menu.Items.OfType<MenuItem>().First(m => (string)m.Tag! == "stripe").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
        var dlg = await Dialogue<Window>(shell);
        // The dialog is only filled once it is visible and its SecretKey box exists in the logical
        // tree.
        await Until(() => dlg.IsVisible && dlg.GetLogicalDescendants().OfType<TextBox>().Any(t => t.Name == "SecretKey"));
        Named<TextBox>(dlg, "PublishableKey").Text = pk;
        Named<TextBox>(dlg, "SecretKey").Text = sk;
        Click(Named<Button>(dlg, "DialogConfirm"));
        await Voir(Named<TextBlock>(vue, "MessageText"), t => t.StartsWith("Boutique connectée"));
        // The row is found by a host ending with the key's last six characters. For
        // "pk_test_Mk123456A1" those are "3456A1", and Single throws if two stores match.
        return Rows<EcommerceStoreRow>(vue, "StoresList").Single(r => r.Host.EndsWith(pk[^6..]));
    }

    private static async Task<Button> RowButton(Control vue, string texte, string id)
    {
        // Row buttons carry either the store id as a string or the whole EcommerceStoreRow in
        // their Tag; both forms are accepted.
        bool Ok(Button b) => b.Content as string == texte && (b.Tag as string == id || (b.Tag as EcommerceStoreRow)?.Id == id);
        await Until(() => vue.GetLogicalDescendants().OfType<Button>().Any(Ok));
        return vue.GetLogicalDescendants().OfType<Button>().First(Ok);
    }

    [AvaloniaFact]
    public async Task Store_is_connected_tested_and_synced_from_the_shop_then_its_orders_filtered_and_one_invoiced()
    {
        var pk = "pk_test_" + Nom + "A1";
        // Seeds an order under the shop route keyed by the lower-cased publishable key, so the
        // sync reads it. The returned id is the ExternalOrderId looked for after the sync.
        // Expected total: 2 × 15 + 4.49 tax + 10 shipping = 44.49.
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
        // One order read and none updated or failed shows that the seeded order was created by
        // this first sync.
        await Voir(message, t => t == "Synchronisation terminée : 1 commande(s) lue(s), 0 mise(s) à jour, 0 erreur(s).");
        var filtre = Named<ComboBox>(vue, "StoreFilter");
        // Filtering on this store keeps the runs and orders tabs to its own records.
        filtre.SelectedItem = filtre.Items.OfType<EcommerceStoreRow>().Single(r => r.Id == ligne.Id);
        Named<TabControl>(vue, "Onglets").SelectedIndex = 2;
        await Until(() => Rows<EcommerceRunRow>(vue, "RunsList").Any(x => x.Store == ligne.Host && x.CreatedCount == 1));

        Named<TabControl>(vue, "Onglets").SelectedIndex = 1;
        await Until(() => Rows<EcommerceOrderRow>(vue, "OrdersList").Any(o => o.Order.ExternalOrderId == commande.ToString()));
        var ordre = Rows<EcommerceOrderRow>(vue, "OrdersList").Single(o => o.Order.ExternalOrderId == commande.ToString());
        Assert.Equal((44.49m, "Acheteuse " + Nom), (ordre.Order.Total, ordre.ClientLabel));
        // Tag is compared by reference with the row object, so the button must come from the same
        // row instance the list currently holds.
        bool Facturer(Button b) => b.Content as string == "Créer la facture" && b.Tag == ordre;
        await Until(() => vue.GetLogicalDescendants().OfType<Button>().Any(Facturer));
        Click(vue.GetLogicalDescendants().OfType<Button>().First(Facturer));
        await Voir(message, t => t.StartsWith("✓ Facture FAC-"));
        // The invoice is tied back to the order through its notes, "Commande #1001 de" followed by
        // the host.
        var facture = (await Lire("invoices")).Single(f => f.TryGetProperty("notes", out var n) && n.GetString() == $"Commande #1001 de {ligne.Host}");
        Assert.Equal(44.49m, facture.GetProperty("total").GetDecimal());

        Named<CheckBox>(vue, "UninvoicedCheck").IsChecked = true;
        // All is also true on an empty list, so this only checks that no invoiced order remains
        // visible once filtered.
        await Until(() => Rows<EcommerceOrderRow>(vue, "OrdersList").All(o => !o.HasInvoice));
    }

    [AvaloniaFact]
    public async Task Store_with_a_wrong_key_fails_its_test_a_running_sync_refuses_another_and_the_store_is_edited_then_deleted()
    {
        var (shell, vue) = await Ouvrir<EcommerceView>(ModuleId.EcommerceIntegration);
        // "cle-erronee" lacks the sk_ or rk_ prefix the refusal message names.
        var ligne = await ConnecterStripeAsync(shell, vue, "pk_live_" + Nom + "B2", "cle-erronee");
        Click(await RowButton(vue, "Tester", ligne.Id));
        var message = Named<TextBlock>(vue, "MessageText");
        await Voir(message, t => t == $"{ligne.Host} : échec — Stripe a refusé la clé secrète (attendu : sk_… ou rk_…).");

        // A second store is seeded already marked Running, so a sync request on it must be
        // refused.
        var occupee = await Seed("ecommerce/stores", new { name = "Occupée " + Nom, provider = "stripe", storeUrl = "https://dashboard.stripe.com", isActive = true, lastSyncStatus = "Running" });
        // The list is refreshed so the seeded store gets a row and a sync button.
        Click(Bouton(vue, "↻ Actualiser"));
        Click(await RowButton(vue, "↻ Synchroniser", occupee.ToString()));
        await Voir(message, t => t == "Une synchronisation de cette boutique est déjà en cours.");

        Click(await RowButton(vue, "✎ Modifier", ligne.Id));
        var edition = await Dialogue<Window>(shell);
        await Until(() => edition.IsVisible);
        // The corrected key is accepted by the later test because it carries the sk_ prefix.
        Named<TextBox>(edition, "EditKey").Text = "sk_live_corrigee1";
        Named<NumericUpDown>(edition, "EditHours").Value = 12;
        Click(Named<Button>(edition, "EditSave"));
        await Voir(message, t => t == $"✓ {ligne.Host} : réglages enregistrés.");
        Click(await RowButton(vue, "Tester", ligne.Id));
        await Voir(message, t => t.StartsWith($"✓ {ligne.Host} : connecté"));
        // The 12-hour interval set in the edit dialog is shown in the row's Location column.
        Assert.Equal("Auto, toutes les 12 h", Rows<EcommerceStoreRow>(vue, "StoresList").Single(r => r.Id == ligne.Id).Location);

        Click(await RowButton(vue, "🗑", ligne.Id));
        Click(Named<Button>(await Dialogue<ConfirmDialog>(shell), "Confirmer"));
        await Voir(message, t => t == $"✓ {ligne.Host} : boutique supprimée.");
    }

    // ── Réseaux sociaux, campagnes, charte, CRM, billets ──

    /// <summary>Clicks a button whose handler waits on a modal window in place; the window is answered by a queued job.</summary>
    private static async Task ClickModal<T>(Window owner, Button b, Action<T> answer) where T : Window
    {
        // The answering job is posted before the click, so it is already queued when the handler
        // opens the modal window and waits on it. Dialogue inside the job then finds that window.
        Dispatcher.UIThread.Post(async () => answer(await Dialogue<T>(owner)));
        Click(b);
        // Yields once, so the test's continuation is queued behind the work the click started.
        await Task.Yield();
    }

    [AvaloniaFact]
    public async Task Social_account_is_connected_in_its_window_listed_ready_to_publish_then_disconnected()
    {
        var (shell, vue) = await Ouvrir<SocialMediaView>(ModuleId.SocialMedia);
        await ClickModal<SocialConnectWindow>(shell, Bouton(vue, "+ Connecter un compte"), w =>
        {
            // The account-list assertion below shows that network index 1 is mastodon.
            Named<ComboBox>(w, "ReseauCombo").SelectedIndex = 1;
            Named<TextBox>(w, "NomBox").Text = "@" + Nom;
            Named<TextBox>(w, "JetonBox").Text = "jeton-mastodon";
            Click(Named<Button>(w, "Connecter"));
        });
        // Checked without polling, so the status must already be set when ClickModal returns.
        Assert.StartsWith($"Compte connecté : @{Nom}.", Find<TextBlock>(vue, t => t.Name == "ComposerStatus").Text);
        Click(Bouton(vue, "↻ Actualiser"));
        // Tab index 2 lists the accounts with their publishing state.
        Find<TabControl>(vue).SelectedIndex = 2;
        await Until(() => Affiche(vue, $"@{Nom}   ✅ Prêt (mode réel)"));
        Assert.Contains(await App.Api.ApiService.ListSocialMediaSupportedAccountsAsync(), c => c.DisplayName == "@" + Nom && c.Network == "mastodon" && c.CanPublish);

        var premier = (await App.Api.ApiService.ListSocialMediaManagerAccountsAsync()).Single(c => c.DisplayName == "@" + Nom).Id;
        // A second account with the same display name is saved through the API. After
        // disconnecting, the original account's id must be the one left.
        await App.Api.ApiService.SaveSocialMediaManagerAccountAsync("@" + Nom, "mastodon", "jeton-double");
        Click(Bouton(vue, "↻ Actualiser"));
        // An account card is a StackPanel inside AccountsList with a TextBlock starting with the
        // handle and three spaces.
        IEnumerable<StackPanel> Cartes() => Named<ItemsControl>(vue, "AccountsList").GetLogicalDescendants().OfType<StackPanel>().Where(p => p.Children.OfType<TextBlock>().Any(t => t.Text!.StartsWith($"@{Nom}   ")));
        await Until(() => Cartes().Count() == 2);
        // The last card is disconnected, and the final Single/Id check shows it was the newer
        // account.
        await ClickModal<ConfirmDialog>(shell, Bouton(Cartes().Last(), "🗑 Déconnecter"), d => Click(Named<Button>(d, "Confirmer")));
        await Until(() => Cartes().Count() == 1);
        Assert.Equal(premier, (await App.Api.ApiService.ListSocialMediaManagerAccountsAsync()).Single(c => c.DisplayName == "@" + Nom).Id);
    }

    [AvaloniaFact]
    public async Task Social_post_is_drafted_by_the_AI_published_now_to_the_accounts_then_another_scheduled()
    {
        // The account is saved before the view opens, so the composer lists it in its first load.
        await App.Api.ApiService.SaveSocialMediaManagerAccountAsync("Page " + Nom, "facebook", "jeton");
        var (shell, vue) = await Ouvrir<SocialMediaView>(ModuleId.SocialMedia);
        var statut = Find<TextBlock>(vue, t => t.Name == "ComposerStatus");
        await Until(() => Affiche(vue, $"Page {Nom} (facebook)"));
        var titre = Find<TextBox>(vue, t => t.Name == "ComposerTitle");
        titre.Text = "Portes ouvertes " + Nom;
        // AI generation asks for confirmation first, and it fills the content and hashtag boxes
        // from the title.
        await ClickModal<ConfirmDialog>(shell, Bouton(vue, "🔨 Générer avec Forgeron IA"), d => Click(Named<Button>(d, "Confirmer")));
        Assert.StartsWith($"📣 Portes ouvertes {Nom}", Find<TextBox>(vue, t => t.Name == "ComposerContent").Text);
        Assert.Equal("#portes #ouvertes", Find<TextBox>(vue, t => t.Name == "ComposerHashtags").Text);

        Click(Find<Button>(vue, b => b.Name == "SubmitBtn"));
        await Voir(statut, t => t.StartsWith("Publication envoyée"));
        Assert.Contains(await Lire("social/publications"), p => p.GetProperty("account").GetString() == "Page " + Nom && p.GetProperty("title").GetString() == titre.Text);

        titre.Text = "Soldes " + Nom;
        // Choosing ScheduleRadio with a date three days ahead turns the same submit into a
        // scheduled post instead of an immediate publication.
        Find<RadioButton>(vue, r => r.Name == "ScheduleRadio").IsChecked = true;
        Find<DatePicker>(vue, d => d.Name == "ScheduleDate").SelectedDate = DateTime.Today.AddDays(3);
        Click(Find<Button>(vue, b => b.Name == "SubmitBtn"));
        await Voir(statut, t => t.StartsWith("Post planifié"));
        Assert.Contains(await Lire("social/posts"), p => p.GetProperty("title").GetString() == "Soldes " + Nom && p.GetProperty("status").GetString() == "scheduled");
    }

    [AvaloniaFact]
    public async Task Campaign_is_created_refusing_an_end_before_its_start_then_its_actual_cost_edited()
    {
        // One seeded campaign lets ItemCount > 0 mark the end of the list's first load.
        await Seed("campaigns", new { name = "Printemps " + Nom, createdAtUtc = DateTime.UtcNow });
        var (shell, vue) = await Ouvrir<CampaignsView>(ModuleId.Marketing);
        var liste = Named<ListBox>(vue, "CampaignsList");
        await Until(() => liste.ItemCount > 0);
        Click(Bouton(vue, "+ Nouvelle campagne"));
        var dlg = await Dialogue<CampaignEditDialog>(shell);
        Named<TextBox>(dlg, "NameBox").Text = "Rentrée " + Nom;
        // The budget is typed in French format, with a space as the group separator and a comma as
        // the decimal mark.
        Named<TextBox>(dlg, "BudgetBox").Text = "1 500,00";
        var dates = dlg.GetLogicalDescendants().OfType<DatePicker>().ToList();
        (dates[0].SelectedDate, dates[1].SelectedDate) = (DateTime.Today, DateTime.Today.AddDays(-1));
        Click(Bouton(dlg, "Enregistrer"));
        // Read without waiting, so the dialog must set the error synchronously in its click
        // handler.
        Assert.Equal("La date de fin ne peut pas précéder la date de début.", Named<TextBlock>(dlg, "ErrorText").Text);
        dates[1].SelectedDate = DateTime.Today.AddDays(30);
        Click(Bouton(dlg, "Enregistrer"));
        await Until(() => liste.Items.OfType<Campaign>().Any(c => c.Name == "Rentrée " + Nom));
        // The first " · " segment of StatusText is the campaign count.
        Assert.EndsWith("campagne(s)", Named<TextBlock>(vue, "StatusText").Text!.Split(" · ")[0]);

        liste.SelectedItem = liste.Items.OfType<Campaign>().Single(c => c.Name == "Rentrée " + Nom);
        Click(Bouton(vue, "✎ Modifier"));
        dlg = await Dialogue<CampaignEditDialog>(shell);
        Named<TextBox>(dlg, "CostBox").Text = "1750";
        Click(Bouton(dlg, "Enregistrer"));
        // The edit is confirmed only once the reloaded list holds the campaign with ActualCost
        // 1750.
        await Until(() => liste.Items.OfType<Campaign>().Any(c => c.Name == "Rentrée " + Nom && c.ActualCost == 1750m));
    }

    [AvaloniaFact]
    public async Task Email_branding_opens_from_the_campaigns_and_its_fields_are_saved()
    {
        var (shell, vue) = await Ouvrir<CampaignsView>(ModuleId.Marketing);
        Click(Bouton(vue, "✉ Charte courriel"));
        var fenetre = await Dialogue<EmailBrandingWindow>(shell);
        var charte = Find<EmailBrandingView>(fenetre);
        // A DataContext of type EmailBranding marks the loaded branding, which the fields are
        // edited against.
        await Until(() => charte.DataContext is EmailBranding);
        Named<TextBox>(charte, "CompanyName").Text = "Atelier " + Nom;
        Named<CheckBox>(charte, "AutoReplyEnabled").IsChecked = true;
        Click(Bouton(charte, "Enregistrer la charte"));
        await Voir(Named<TextBlock>(charte, "StatusText"), t => t == "Charte enregistrée.");
        var lue = await new TenantApiClient(AppState.Current).GetEmailBrandingAsync();
        // The primary colour is not edited, so the saved record must still hold the value asserted
        // here.
        Assert.Equal(("Atelier " + Nom, true, "#0F2A47"), (lue.CompanyName, lue.AutoReplyEnabled, lue.PrimaryColorHex));
    }

    [AvaloniaFact]
    public async Task Crm_leads_and_service_tickets_are_listed_with_their_stage_priority_and_next_step()
    {
        // The next action date is yesterday, which makes it overdue for the brush colour check.
        await Seed("leads", new { name = "Prospect " + Nom, companyName = "Cie", estimatedValue = 5000m, status = "Qualified", nextActionDate = DateTime.Today.AddDays(-1) });
        await Seed("service-tickets", new { ticketNumber = "T-" + Nom, title = "Fuite", status = "OnHold", priority = "Urgent", assigneeEmail = "tech@cyrenex.test" });
        var (_, crm) = await Ouvrir<CrmView>(ModuleId.Crm);
        await Until(() => Rows<CrmLeadRow>(crm, "LeadsList").Any(r => r.Name == "Prospect " + Nom));
        var lead = Rows<CrmLeadRow>(crm, "LeadsList").Single(r => r.Name == "Prospect " + Nom);
        // A Qualified lead shows in French with the next pipeline stage as its label and can be
        // converted.
        Assert.Equal(("Qualifié", "→ Proposition envoyée", true), (lead.StatusText, lead.NextStageLabel, lead.CanConvert));
        Assert.Equal(Avalonia.Media.Color.Parse("#C0392B"), ((Avalonia.Media.SolidColorBrush)lead.NextActionBrush).Color);

        var (_, billets) = await Ouvrir<ServiceTicketsView>(ModuleId.ServiceManagement);
        await Until(() => Rows<ServiceTicketRow>(billets, "TicketsList").Any(r => r.Number == "T-" + Nom));
        var billet = Rows<ServiceTicketRow>(billets, "TicketsList").Single(r => r.Number == "T-" + Nom);
        // An OnHold ticket offers "Reprendre", whose target status is InProgress.
        Assert.Equal(("En attente", "Urgente", "tech@cyrenex.test", "▶ Reprendre", ServiceTicketStatus.InProgress),
            (billet.StatusText, billet.PriorityText, billet.AssigneeText, billet.NextLabel, billet.NextStatus));
    }
}
