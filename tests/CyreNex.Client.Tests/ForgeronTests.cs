/*
 * Exercises the Forgeron assistant features of the client against the in-process API stub: chat
 * and its conversations, the upsell panel, the contextual help window, the automation centre, the
 * agents studio, MCP tokens and the help catalogue. ForgeronAsync enables or disables the
 * ForgeronIa module in the stub before opening a shell, and that setting stays in the stub for the
 * tests that follow. The local helpers read text from a TextBlock's Text or from its Runs, and
 * find buttons across both trees. Results are checked on screen and read back through
 * TenantApiClient or, for MCP, through HTTP calls to the stub's /mcp endpoint.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Dtos.Automations;
using CyreNex.Shared.Modules;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

/// <summary>Forgeron chat and help window, automation centre, agents studio, MCP assistants, help (run one after another: they switch the Forgeron module on and off).</summary>
public class ForgeronTests
{
    /// <summary>
    /// A new client on each access, bound to whatever session AppState.Current holds at that
    /// moment.
    /// </summary>
    private static TenantApiClient Api => new(AppState.Current);

    /// <summary>
    /// A six-digit random suffix, 100000 to 999998, keeps names distinct in the shared stub.
    /// </summary>
    private static string Nom() => "Essai" + Random.Shared.Next(100000, 999999);

    /// <summary>Every control under root, logical and visual (item templates, windows' content).</summary>
    private static IEnumerable<Control> Tous(Control root) => root.GetLogicalDescendants().Concat(root.GetVisualDescendants()).OfType<Control>().Distinct();

    /// <summary>
    /// Uses Text when it is set; otherwise it joins the Text of every Run among the inlines,
    /// ignores other inline kinds and yields an empty string when there are no inlines.
    /// </summary>
    private static string Texte(TextBlock t) => t.Text ?? string.Concat(t.Inlines?.OfType<Run>().Select(r => r.Text) ?? []);

    private static bool Montre(Control root, string morceau) => Tous(root).OfType<TextBlock>().Any(t => Texte(t).Contains(morceau));

    /// <summary>The row (ModuleUi.Ligne) whose text holds that piece.</summary>
    private static WrapPanel Ligne(Control root, string morceau) =>
        Tous(root).OfType<WrapPanel>().First(w => w.Children.OfType<TextBlock>().Any(t => Texte(t).Contains(morceau)));

    /// <summary>
    /// Unlike Session.Bouton, this also searches the visual tree; it throws when no button has that
    /// caption.
    /// </summary>
    private static Button Bouton(Control root, string texte) => Tous(root).OfType<Button>().First(b => b.Content as string == texte);

    /// <summary>
    /// The module switch is set in the stub before the shell opens, so it applies from the start of
    /// the session.
    /// </summary>
    private static async Task<ShellWindow> ForgeronAsync(bool actif, params ModuleId[] modules)
    {
        var url = await StubAsync();
        if (actif) ApiStubHost.EnableModules(url, "ForgeronIa");
        else ApiStubHost.DisableModules(url, "ForgeronIa");
        return await ShellAsync(modules);
    }

    [AvaloniaFact]
    public async Task Chat_sends_a_question_shows_the_stand_in_answer_and_keeps_the_conversation()
    {
        var shell = await ForgeronAsync(true, ModuleId.ForgeronIa);
        var vue = Find<ForgeronIaView>(shell);
        await Until(() => Named<ComboBox>(vue, "ProfileSelector").SelectedItem is not null);
        var question = $"Combien de clients {Nom()} ?";
        Named<TextBox>(vue, "InputBox").Text = question;
        Click(Named<Button>(vue, "SendBtn"));

        // The stub's reply must show both the model marker text and a client count.
        await Until(() => Montre(vue, "Substitut du modèle d'IA") && Montre(vue, "client(s)"));
        // Waits for the send button to show again before the conversation list is used.
        await Until(() => Named<Button>(vue, "SendBtn").IsVisible);
        var liste = Named<ListBox>(vue, "ConvList");
        // The saved conversation is listed with the question as its title.
        var conversation = liste.Items.OfType<ConversationItem>().First(c => c.Title == question);

        // A new conversation shows the welcome card; selecting the saved one again reloads its
        // messages.
        Click(Named<Button>(vue, "NewConvBtn"));
        Assert.True(Named<Border>(vue, "WelcomeCard").IsVisible);
        liste.SelectedItem = conversation;
        await Until(() => Montre(vue, "client(s)"));

        // Matches the trash caption and a DataContext bound to this conversation, so no other
        // conversation's button is clicked.
        bool Supprimer(Button b) => b.Content as string == "🗑" && b.DataContext == conversation;
        await Until(() => Tous(vue).OfType<Button>().Any(Supprimer));
        Click(Tous(vue).OfType<Button>().First(Supprimer));
        // After deletion, no item with that session id remains and the header falls back to
        // Nouvelle conversation.
        await Until(() => liste.Items.OfType<ConversationItem>().All(c => c.SessionId != conversation.SessionId));
        Assert.Equal("Nouvelle conversation", Named<TextBlock>(vue, "ConvTitleText").Text);
    }

    [AvaloniaFact]
    public async Task Chat_without_the_module_on_the_licence_shows_the_upsell_panel()
    {
        var vue = Find<ForgeronIaView>(await ForgeronAsync(false, ModuleId.ForgeronIa));
        // The session lists ForgeronIa, yet with the module off in the stub the upsell panel shows
        // and the main layout stays hidden.
        await Until(() => Named<Border>(vue, "UpsellPanel").IsVisible);
        Assert.False(Named<Grid>(vue, "MainLayout").IsVisible);
    }

    [AvaloniaFact]
    public async Task Help_window_asks_about_the_screen_and_confirms_the_proposed_action()
    {
        var shell = await ForgeronAsync(true, ModuleId.AgentStudio);
        Click(Named<Button>(shell, "ForgeronAide"));
        var aide = await Dialogue<ForgeronAideWindow>(shell);
        // The help window's title names the current screen, here the agents studio opened by the
        // session's only module.
        Assert.Equal("Forgeron — Studio d'agents", aide.Title);

        var client = "Tremblay " + Nom();
        // The request yields a proposed action that must be confirmed before the customer exists;
        // the window also reports which screen it was asked from.
        Find<TextBox>(aide).Text = $"Crée le client {client} à Lévis";
        Click(Bouton(aide, "Envoyer"));
        await Until(() => Montre(aide, "Créer le client « " + client + " »"));
        Assert.True(Montre(aide, "Écran : Studio d'agents."));

        Click(Bouton(aide, "Confirmer"));
        await Until(() => Montre(aide, $"✔ Client « {client} » créé (Lévis)."));
        // Reading the customer back through the tenant API shows that the creation reached the
        // stub.
        var clients = await Api.GetTenantAsync<List<JsonElement>>("customers");
        Assert.Contains(clients!, c => c.GetProperty("name").GetString() == client);
    }

    [AvaloniaFact]
    public async Task Automation_centre_from_the_top_bar_saves_switches_and_runs_a_job_now()
    {
        var shell = await ForgeronAsync(true, ModuleId.AgentStudio);
        Click(Named<Button>(shell, "Automatisation"));
        var vue = Find<AutomationCenterView>(shell);
        // The health line must report the model server as active before the save button is
        // checked.
        await Until(() => Named<TextBlock>(vue, "HealthText").Text == "✓ Ollama actif");
        Assert.True(Named<Button>(vue, "SaveConfigButton").IsEnabled);

        Named<CheckBox>(vue, "ChkLowStock").IsChecked = true;
        Named<CheckBox>(vue, "ChkMonthlyPnl").IsChecked = true;
        Named<NumericUpDown>(vue, "RunHourNum").Value = 4;
        Named<CheckBox>(vue, "ChkAiAnomalies").IsChecked = true;
        Named<ComboBox>(vue, "ModelCombo").SelectedItem = "substitut-code";
        (Named<NumericUpDown>(vue, "DailyLimitNum").Value, Named<ComboBox>(vue, "AnomalyMinSeverityCombo").SelectedIndex) = (50, 0);
        Click(Named<Button>(vue, "SaveConfigButton"));
        // After saving, the jobs list shows LowStockAlert.
        await Until(() => Tous(vue).OfType<TextBlock>().Any(t => t.Text == "LowStockAlert"));
        var config = await Api.GetAutomationConfigAsync();
        Assert.True(config.LowStockAlertEnabled);
        Assert.Equal(4, config.RunHourLocal);

        // The run-now button is the one whose Tag holds the LowStockAlert job info.
        var executer = Tous(vue).OfType<Button>().First(b => (b.Tag as AutomationJobInfoDto)?.Name == "LowStockAlert");
        Click(executer);
        // Waits for a summary that is not null and does not start with a zero count.
        await Until(() => Named<TextBlock>(vue, "StatsSummary").Text?.StartsWith("0 ") == false);

        var boite = "Factures " + Nom();
        // Adding a mailbox opens an editor pre-filled with Nouveau compte; once saved, the editor
        // has no top level, which shows it has left the window.
        Click(Bouton(vue, "➕ Ajouter"));
        var champ = Tous(vue).OfType<TextBox>().First(t => t.Text == "Nouveau compte");
        champ.Text = boite;
        Click(Bouton(vue, "💾"));
        await Until(() => TopLevel.GetTopLevel(champ) is null);
        Assert.Contains((await Api.GetTenantAsync<List<JsonElement>>("email-scans"))!, b => b.GetProperty("accountLabel").GetString() == boite);

        // Quick start turns on the recommended jobs, and the settings saved earlier must survive
        // it, as the final pattern match checks.
        Click(Bouton(vue, "🚀 Démarrage rapide"));
        Click(Named<Button>(await Dialogue<QuickStartDialog>(shell), "ActiverRecommandes"));
        await Until(() => Named<CheckBox>(vue, "ChkRecurringInvoices").IsChecked == true);
        Assert.True((await Api.GetAutomationConfigAsync()) is { LowStockAlertEnabled: true, MonthlyProfitAndLossReportEnabled: true,
            AiExplainAnomaliesEnabled: true, PreferredModel: "substitut-code", DailyRequestLimit: 50, AnomalyDigestMinSeverity: "critical" });
    }

    [AvaloniaFact]
    public async Task Agents_studio_saves_a_rule_scans_low_stock_into_a_task_and_stops_all()
    {
        var vue = Find<AgentsStudioView>(await ForgeronAsync(true, ModuleId.AgentStudio));
        var produit = "Vis " + Nom();
        // The seeded product is below its reorder level, 2 against 10, so the scan must pick it
        // up.
        ApiStubHost.Seed(await StubAsync(), "products", new { name = produit, quantityOnHand = 2, reorderLevel = 10 });
        var regle = Find<TextBox>(vue, t => t.PlaceholderText?.StartsWith("Quand") == true);

        // A sentence with an unknown event is refused by the check.
        regle.Text = "Quand il pleut alors créer une tâche";
        Click(Bouton(vue, "Vérifier la phrase"));
        await Until(() => Montre(vue, "Événement non reconnu"));

        // The {produit} placeholder in the action is filled with the product name, giving a task
        // titled commander Vis Essai followed by the digits.
        regle.Text = "Quand un produit passe sous son seuil, créer une tâche : commander {produit}";
        Click(Bouton(vue, "Enregistrer"));
        await Until(() => Montre(vue, "Automatisation enregistrée."));
        Click(Bouton(vue, "Balayer le stock bas maintenant"));
        await Until(() => Montre(vue, $"tâche « commander {produit} »"));
        Assert.Contains((await Api.GetTenantAsync<List<JsonElement>>("tasks"))!, t => t.GetProperty("title").GetString() == "commander " + produit);

        // Stopping all agents changes the button's caption into a resume prompt.
        Click(Bouton(vue, "ARRÊTER TOUS LES AGENTS"));
        await Until(() => Tous(vue).OfType<Button>().Any(b => b.Content as string == "Studio ARRÊTÉ — cliquer pour reprendre"));
        Click(Bouton(vue, "Studio ARRÊTÉ — cliquer pour reprendre"));
        await Until(() => Montre(vue, "Studio repris."));
    }

    [AvaloniaFact]
    public async Task Mcp_token_is_created_its_proposal_approved_and_once_revoked_it_is_listed_revoked_and_refused()
    {
        var url = await StubAsync();
        var shell = await ForgeronAsync(true, ModuleId.McpServer);
        var vue = Find<McpAssistantsView>(shell);
        await Until(() => Tous(vue).OfType<CheckBox>().Any());
        var nom = "Claude " + Nom();
        Find<TextBox>(vue, t => t.PlaceholderText?.StartsWith("Nom du jeton") == true).Text = nom;
        // Ticks the permission whose caption starts with Proposer, so the token may propose
        // drafts.
        Tous(vue).OfType<CheckBox>().First(c => (c.Content as string)!.StartsWith("Proposer")).IsChecked = true;
        Click(Bouton(vue, "Créer le jeton"));
        // The new secret shows in the read-only box and must start with ftk_mcp_.
        var secret = Find<TextBox>(vue, t => t.IsReadOnly);
        await Until(() => secret.IsVisible && secret.Text!.StartsWith("ftk_mcp_"));

        // The outside assistant calls the server with its token and proposes a draft.
        using var http = new HttpClient();
        // The secret is sent as a bearer token with a tools/call request to the stub's /mcp
        // endpoint.
        http.DefaultRequestHeaders.Authorization = new("Bearer", secret.Text);
        var appel = new { method = "tools/call", @params = new { name = "propose_invoice_draft", arguments = new { summary = "Brouillon pour " + nom } } };
        (await http.PostAsJsonAsync(url + "/mcp", appel)).EnsureSuccessStatusCode();
        // After navigating to the module again, the view is looked up afresh before the proposal
        // is awaited.
        shell.NavigateToModuleByKey("McpServer");
        vue = Find<McpAssistantsView>(shell);
        await Until(() => Montre(vue, "Brouillon pour " + nom));
        Click(Ligne(vue, "Brouillon pour " + nom).Children.OfType<Button>().First(b => b.Content as string == "Approuver (créer le brouillon)"));
        await Until(() => Montre(vue, $"{nom} — Brouillon pour {nom} — Approuvée"));

        // The token row holds exactly one button, the revoke one; Single throws otherwise.
        Click(Ligne(vue, nom + " — ftk_mcp_").Children.OfType<Button>().Single());
        await Until(() => Tous(vue).OfType<TextBlock>().Any(t => Texte(t).StartsWith(nom + " — ftk_mcp_") && Texte(t).Contains(" — RÉVOQUÉ — ")));
        // After revocation, the same call gets 401, while the call log still lists the earlier
        // call as ok with 200.
        Assert.Equal(401, (int)(await http.PostAsJsonAsync(url + "/mcp", appel)).StatusCode);
        await Until(() => Montre(vue, $"{nom} — propose_invoice_draft — ok (200)"));
    }

    [AvaloniaFact]
    public async Task Help_lists_the_catalogue_articles_by_category_order()
    {
        var vue = Find<HelpView>(await ShellAsync(ModuleId.SupportChat));
        // Section titles use font size 20; the first such text is skipped, and the next three must
        // match the first three entries of HelpCatalog.CategoryOrder.
        var titres = vue.GetLogicalDescendants().OfType<TextBlock>().Where(t => t.FontSize == 20).Select(t => t.Text).Skip(1).ToList();
        Assert.Equal(HelpCatalog.CategoryOrder.Take(3), titres.Take(3));
        Assert.Contains(vue.GetLogicalDescendants().OfType<Expander>(), e => e.Header as string == "🤖  Centre d'automatisation");
    }
}
