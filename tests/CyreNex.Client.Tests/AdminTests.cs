/*
 * Drives the client's admin screens headlessly against the in-process API stub: users and their
 * seat cap, required two-factor enrolment, the company setup wizard, backups, accountant access,
 * Law 25 privacy records and the dashboard. Each test opens a session through the Session helpers.
 * It finds controls by name, caption or placeholder, raises clicks directly and polls with Until
 * while the asynchronous handlers update the visible text. Data enters through the UI, through
 * ApiStubHost.Seed or through TenantApiClient calls. Results are checked on screen and, where it
 * matters, read back through the API. The stub is started once for the whole run, so emails and
 * names get GUID suffixes to stay distinct.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Auth;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class AdminTests
{
    /// <summary>
    /// Searches the visual tree, unlike Session.Affiche, which walks the logical one, so text
    /// produced by item templates inside ItemsControl lists is found too; a null Text never
    /// matches.
    /// </summary>
    private static bool Montre(Control root, string texte) =>
        root.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text?.Contains(texte) == true);

    /// <summary>
    /// Saves the company profile through the tenant API with the given configured flag; the wizard
    /// test expects this legal name pre-filled, and the restore test types it back in lowercase.
    /// </summary>
    private static Task<CompanyProfile> Societe(bool configuree) =>
        new TenantApiClient(AppState.Current).SaveCompanyAsync(new CompanyProfile { LegalName = "Essais Admin inc.", GstNumber = "123456789RT0001", QstNumber = "1234567890TQ0001", IsConfigured = configuree });

    /// <summary>
    /// Returns the dialog right after the save click without waiting for a result, so callers wait
    /// either for the temporary-password dialog or for an error shown inside this dialog.
    /// </summary>
    private static async Task<UtilisateurDialog> RemplirAjout(ShellWindow shell, Control vue, string courriel)
    {
        // The seat line from the licence appearing shows that the view has finished loading before
        // its add button is used.
        await Until(() => Affiche(vue, "permis par votre licence"));
        Click(Named<Button>(vue, "AjouterUtilisateur"));
        var dlg = await Dialogue<UtilisateurDialog>(shell);
        Named<TextBox>(dlg, "NomUtilisateur").Text = "Julie Tremblay";
        Named<TextBox>(dlg, "CourrielUtilisateur").Text = courriel;
        Named<CheckBox>(dlg, "TousLesModules").IsChecked = true;
        Click(Named<Button>(dlg, "EnregistrerUtilisateur"));
        return dlg;
    }

    [AvaloniaFact]
    public async Task Users_are_added_with_a_temporary_password_then_flagged_reset_and_deactivated()
    {
        var (shell, vue) = await Ouvrir<UtilisateursAccesView>(ModuleId.TwoFactorAuth);
        // A GUID suffix keeps the email unique within the shared stub.
        var courriel = $"julie{Guid.NewGuid():N}@essai.ca";
        await RemplirAjout(shell, vue, courriel);
        var mdp = await Dialogue<MotDePasseProvisoireDialog>(shell);
        // Only the length of the temporary password, 12, is checked.
        Assert.Equal(12, Named<SelectableTextBlock>(mdp, "MotDePasseProvisoire").Text!.Length);
        Click(Bouton(mdp, "J'ai transmis le mot de passe"));

        var ligne = "Ligne_" + new string(courriel.Where(char.IsLetterOrDigit).ToArray());
        // The row's button is awaited along with the message, so the click below finds it in the
        // logical tree.
        await Until(() => Affiche(vue, "Utilisateur Julie Tremblay créé.") && vue.GetLogicalDescendants().OfType<Button>().Any(b => b.Name == "Deux" + ligne));
        Click(Named<Button>(vue, "Deux" + ligne));
        await Until(() => Affiche(vue, "Julie Tremblay : 2FA obligatoire posée."));
        Assert.True(Affiche(Named<Grid>(vue, ligne), "Obligatoire, à configurer"));

        // A password reset asks for confirmation and then opens a second temporary-password
        // dialog, which is told apart by its title.
        Click(Bouton(Named<Grid>(vue, ligne), "Mot de passe"));
        Click(Bouton(await Dialogue<ConfirmDialog>(shell), "Réinitialiser"));
        await Until(() => shell.OwnedWindows.OfType<MotDePasseProvisoireDialog>().Any(d => d.Title == "Mot de passe réinitialisé"));
        shell.OwnedWindows.OfType<MotDePasseProvisoireDialog>().First().Close();

        // Deactivation also goes through a confirmation dialog before the row shows its
        // deactivated state.
        Click(Bouton(Named<Grid>(vue, ligne), "Désactiver"));
        Click(Bouton(await Dialogue<ConfirmDialog>(shell), "Désactiver"));
        await Until(() => Affiche(vue, "Julie Tremblay : compte désactivé."));
        Assert.True(Affiche(Named<Grid>(vue, ligne), "○ Désactivé"));
    }

    [AvaloniaFact]
    public async Task A_user_over_the_licence_seat_cap_is_refused()
    {
        var (shell, vue) = await Ouvrir<UtilisateursAccesView>(ModuleId.TwoFactorAuth);
        var url = await StubAsync();
        // Seeds a seat cap equal to the current number of active users, at least 1, so one more
        // user goes over the cap; for example, 3 active users give maxUsers 3.
        ApiStubHost.Seed(url, "licence/seats", new { maxUsers = Math.Max(1, (await new TenantApiClient(AppState.Current).ListerUtilisateursAsync()).Actifs) });
        // The finally block seeds maxUsers 0 back, so the cap set here does not carry over to
        // later tests.
        try
        {
            // With no active user, a cap of 1 would still leave a free seat, so one user is
            // created directly to fill it.
            if ((await new TenantApiClient(AppState.Current).ListerUtilisateursAsync()).Actifs == 0)
                await new TenantApiClient(AppState.Current).CreerUtilisateurAsync("Premier", $"p{Guid.NewGuid():N}@essai.ca", "User", null, null, true);
            var dlg = await RemplirAjout(shell, vue, $"trop{Guid.NewGuid():N}@essai.ca");
            // The refusal shows inside the add dialog, and no temporary-password dialog opens.
            await Until(() => Affiche(dlg, "Nombre maximal d'utilisateurs actifs atteint"));
            Assert.Empty(shell.OwnedWindows.OfType<MotDePasseProvisoireDialog>());
        }
        finally { ApiStubHost.Seed(url, "licence/seats", new { maxUsers = 0 }); }
    }

    [AvaloniaFact]
    public async Task Required_2fa_opens_the_enrolment_which_refuses_a_wrong_code_and_accepts_the_totp()
    {
        var dlg = await EnrolementExigeAsync();
        var secret = Named<SelectableTextBlock>(dlg, "SecretDeuxFacteurs");
        // The secret reaching 32 characters shows that the enrolment request has returned.
        await Until(() => secret.Text?.Length == 32);
        Assert.StartsWith("otpauth://totp/", Named<SelectableTextBlock>(dlg, "TexteQr").Text);

        // The valid code comes from the shown secret and the current UTC time, using
        // AdminRoutes.CodeTotp.
        var bon = AdminRoutes.CodeTotp(secret.Text!, DateTime.UtcNow);
        var statut = Named<TextBlock>(dlg, "StatutDeuxFacteurs");
        // The wrong code shifts the valid one by half the range, modulo one million, padded to six
        // digits: 123456 becomes 623456 and 700001 becomes 200001, so it can never equal the valid
        // code.
        Champ(dlg, "Code à 6 chiffres").Text = ((int.Parse(bon) + 500_000) % 1_000_000).ToString("D6");
        Click(Bouton(dlg, "Vérifier"));
        await Until(() => statut.Text?.Contains("Code invalide") == true);
        // The code is computed again right before use, since the time step may have changed during
        // the failed attempt.
        Champ(dlg, "Code à 6 chiffres").Text = AdminRoutes.CodeTotp(secret.Text!, DateTime.UtcNow);
        Click(Bouton(dlg, "Vérifier"));
        await Until(() => statut.Text?.StartsWith("✔ Double authentification activée") == true);
        Click(Bouton(dlg, "J'ai terminé"));
        // Closing after a verified code clears the required flag in AppState.
        Assert.False(AppState.Current.TwoFactorSetupRequired);
    }

    [AvaloniaFact]
    public async Task Required_2fa_stays_required_when_the_enrolment_is_closed_without_a_verified_code()
    {
        // Closing without a verified code leaves TwoFactorSetupRequired set.
        Click(Bouton(await EnrolementExigeAsync(), "J'ai terminé"));
        Assert.True(AppState.Current.TwoFactorSetupRequired);
    }

    /// <summary>A session whose login says that two-factor enrolment is required; returns the enrolment dialog it opens.</summary>
    private static async Task<Enrolement2FaDialog> EnrolementExigeAsync()
    {
        var shell = new ShellWindow();
        shell.Show();
        // Unlike Session.ShellAsync, which uses the Admin role and the owner flag, this login has
        // a plain User role and TwoFactorSetupRequired set; the shell opens the enrolment dialog
        // by itself.
        shell.OuvrirSession(new LoginResponse("jeton-2fa", DateTime.UtcNow.AddHours(1), Guid.NewGuid(), "Entreprise d'essai", LicenseTier.Pro,
            [ModuleId.Customers], new UserInfo(Guid.NewGuid(), "essai@cyrenex.test", ["User"]), TwoFactorSetupRequired: true), await StubAsync());
        return await Dialogue<Enrolement2FaDialog>(shell);
    }

    [AvaloniaFact]
    public async Task Unconfigured_company_opens_the_setup_wizard_at_session_start()
    {
        // A first session runs before the profile is saved, so AppState.Current points at the stub
        // for Societe's client; the second session then starts with an unconfigured company.
        await ShellAsync(ModuleId.Calendar);
        await Societe(false);
        var shell = await ShellAsync(ModuleId.Calendar);
        var w = await Dialogue<CompanySetupWizard>(shell);
        // Waits for the wizard to load the saved legal name.
        await Until(() => Named<TextBox>(w, "NomLegal").Text == "Essais Admin inc.");
        (Named<TextBox>(w, "Adresse").Text, Named<TextBox>(w, "Ville").Text, Named<TextBox>(w, "Province").Text) = ("12 rue Principale", "Rimouski", "QC");
        (Named<TextBox>(w, "NumeroTps").Text, Named<TextBox>(w, "NumeroTvq").Text) = ("123456789RT0001", "1234567890TQ0001");
        // The five-digit postal code is rejected as soon as the button is clicked, since the
        // assertion follows with no waiting.
        Named<TextBox>(w, "CodePostal").Text = "12345";
        Click(Named<Button>(w, "EnregistrerEntreprise"));
        Assert.True(Affiche(w, "Code postal invalide"));
        // Lowercase input is accepted and stored in uppercase with the space kept, as the
        // read-back below checks.
        Named<TextBox>(w, "CodePostal").Text = "g5l 3a1";
        Click(Named<Button>(w, "EnregistrerEntreprise"));
        await Until(() => w.SavedProfile is { IsConfigured: true });
        Assert.Equal("G5L 3A1", (await new TenantApiClient(AppState.Current).GetCompanyAsync())!.PostalCode);
    }

    [AvaloniaFact]
    public async Task Backups_are_taken_and_restored_after_typing_the_legal_name()
    {
        var (shell, vue) = await Ouvrir<BackupsView>(ModuleId.BackupsRestore);
        // The profile is saved as configured after the view opens; its legal name is needed later
        // to confirm the restore.
        await Societe(true);
        await Until(() => Affiche(vue, "Contenu de la base : "));
        Click(Bouton(vue, "Sauvegarder maintenant"));
        await Until(() => Affiche(vue, "Sauvegarde terminée."));
        // With several backups listed, the last Restaurer… button is the one clicked.
        Click(vue.GetLogicalDescendants().OfType<Button>().Last(b => b.Content as string == "Restaurer…"));
        var dlg = await Dialogue<RestoreBackupDialog>(shell);
        dlg.ConfirmCheck.IsChecked = true;
        // Both the check box and the typed legal name are set; the name, typed in lowercase, still
        // enables the restore button.
        dlg.NameBox.Text = "essais admin inc.";
        await Until(() => dlg.RestoreButton.IsEnabled);
        Click(dlg.RestoreButton);
        await Until(() => Affiche(vue, "restaurée."));
        // After the restore, the list shows an entry labelled Avant restauration.
        Assert.True(Affiche(vue, "Avant restauration"));
    }

    [AvaloniaFact]
    public async Task Accountant_is_invited_then_revoked()
    {
        var courriel = $"cpa{Guid.NewGuid():N}@cabinet.ca";
        // Seeds a refused DELETE by this email into the access log before the view opens, so the
        // log shows it as REFUSÉ with its detail.
        ApiStubHost.Seed(await StubAsync(), "accountant-access/log", new { atUtc = DateTime.UtcNow, email = courriel, method = "DELETE", path = "/api/tenant/invoices", allowed = false, detail = "lecture seule", ip = "::1" });
        var (_, vue) = await Ouvrir<AccountantAccessView>(ModuleId.AccountantAccess);
        await Until(() => Affiche(vue, $"{courriel} — DELETE /api/tenant/invoices — REFUSÉ lecture seule"));
        Champ(vue, "Nom du comptable *").Text = "Marc Comptable";
        Champ(vue, "Courriel *").Text = courriel;
        Click(Bouton(vue, "Inviter"));
        await Until(() => Affiche(vue, $"<{courriel}> — lecture seule — invitation envoyée"));
        // The accountant's row is the first wrap panel that shows the email; the Révoquer button
        // is searched only within it.
        var ligne = vue.GetLogicalDescendants().OfType<WrapPanel>().First(p => Affiche(p, courriel));
        Click(Bouton(ligne, "Révoquer"));
        await Until(() => Affiche(vue, $"<{courriel}> — lecture seule — révoqué"));
    }

    [AvaloniaFact]
    public async Task Law25_keeps_officer_requests_with_overdue_flag_and_incident_register()
    {
        var url = await StubAsync();
        // Seed returns the new customer's id, which is used later for the portability export.
        var client = ApiStubHost.Seed(url, "customers", new { name = "Client Loi 25" });
        // A request received 40 days ago and due 10 days ago must show as overdue by 10 days.
        ApiStubHost.Seed(url, "privacy/requests", new { kind = "Access", status = "Received", subjectType = "Customer", subjectName = "Ancien Demandeur",
            receivedAtUtc = DateTime.UtcNow.AddDays(-40), dueAtUtc = DateTime.UtcNow.AddDays(-10) });
        var (shell, vue) = await Ouvrir<PrivacyComplianceView>(ModuleId.PrivacyCompliance);
        await Until(() => Affiche(vue, "Ancien Demandeur (Client) — Reçue — échéance"));
        Assert.True(Affiche(vue, "EN RETARD de 10 j"));

        Champ(vue, "Nom du responsable *").Text = "Louise Roy";
        Champ(vue, "Courriel *").Text = "louise@entreprise.ca";
        Click(Bouton(vue, "Enregistrer"));
        await Until(() => Affiche(vue, "Responsable enregistré."));

        // The person picker is found by its width of 240.
        var personnes = Find<ComboBox>(vue, c => c.Width == 240);
        await Until(() => (personnes.ItemsSource as List<string>)?.Contains("Client Loi 25") == true);
        personnes.SelectedItem = "Client Loi 25";
        Click(Bouton(vue, "Enregistrer la demande"));
        // A new request received today shows 30 days remaining, the same window as the seeded one
        // (received 40 days ago, due 10 days ago).
        await Until(() => Affiche(vue, "Client Loi 25 (Client) — Reçue — échéance") && Affiche(vue, "30 j restants"));

        // The description starts with =, and the CSV register is expected to prefix it with an
        // apostrophe between ; separators.
        Champ(vue, "Description de l'incident *").Text = "=Courriel envoyé au mauvais client";
        Click(Bouton(vue, "Consigner l'incident"));
        await Until(() => Affiche(vue, "préjudice non évalué"));
        Click(Bouton(vue, "Risque sérieux : oui"));
        await Until(() => Affiche(vue, "préjudice sérieux : OUI — avis CAI à faire, avis aux personnes à faire"));
        var csv = Encoding.UTF8.GetString(await new TenantApiClient(AppState.Current).DownloadTenantAsync("privacy/incidents/register?format=csv"));
        Assert.Contains(";'=Courriel envoyé au mauvais client;", csv);
        var json = Encoding.UTF8.GetString(await new TenantApiClient(AppState.Current).DownloadTenantAsync($"privacy/portability/customer/{client}?format=json"));
        Assert.Contains("Client Loi 25", json);

        Click(Bouton(vue, "Politique de confidentialité"));
        await Until(() => shell.OwnedWindows.Any(w => w.Content is PrivacyView));
    }

    [AvaloniaFact]
    public async Task Dashboard_shows_health_kpis_anomalies_chart_top_lists_and_opens_an_action_item()
    {
        var url = await StubAsync();
        // The name is cut to 24 characters: "Client Tableau " takes 15, which leaves 9 hex digits
        // of the GUID.
        var nom = $"Client Tableau {Guid.NewGuid():N}"[..24];
        var client = ApiStubHost.Seed(url, "customers", new { name = nom });
        // An unpaid invoice, 90 days past due, with a large total and one product line, feeds the
        // overdue concern, the top customer and product lists, and the follow-up action.
        ApiStubHost.Seed(url, "invoices", new { number = "TB-0001", customerId = client, issueDate = DateTime.Today, dueDate = DateTime.Today.AddDays(-90),
            total = 9_876_543.21m, amountPaid = 0m, status = 1, lines = new[] { new { description = "Produit vedette TB", quantity = 3m, lineSubtotal = 8_000_000m } } });
        ApiStubHost.Seed(url, "anomaly-alerts", new { kind = 0, status = 0, detectedAtUtc = DateTime.UtcNow, title = "Paiement en double" });
        var (shell, vue) = await Ouvrir<DashboardView>(ModuleId.BusinessIntelligence, ModuleId.Invoicing);
        var statut = Named<TextBlock>(vue, "StatusText");
        // Waits until the status leaves its loading text, then requires exactly Prêt.
        await Until(() => statut.Text is { Length: > 0 } t && t != "Chargement...");
        Assert.Equal("Prêt.", statut.Text);
        await Until(() => Montre(Named<ItemsControl>(vue, "RecentInvoicesList"), "TB-0001"));

        Assert.EndsWith("/100", Named<TextBlock>(vue, "HealthScoreText").Text);
        Assert.True(Montre(Named<ItemsControl>(vue, "HealthConcernsList"), "Créances en retard"));
        Assert.Contains("paiement(s) en double", Named<TextBlock>(vue, "AnomalyBreakdownText").Text);
        Assert.True(Montre(Named<ItemsControl>(vue, "TopCustomersList"), nom));
        Assert.True(Montre(Named<ItemsControl>(vue, "TopProductsList"), "Produit vedette TB"));
        // Any child on the chart's Canvas shows that revenue bars were drawn.
        Assert.NotEmpty(Find<Canvas>(Named<BarChart>(vue, "RevenueChart")).Children);

        var actions = Named<ItemsControl>(vue, "ActionItemsList");
        Assert.True(Montre(actions, $"Relancer {nom}"));
        // Action buttons carry a module key in Tag; clicking the Invoicing one must bring an
        // InvoicesView into the shell.
        Click(actions.GetVisualDescendants().OfType<Button>().First(b => b.Tag as string == "Invoicing"));
        await Until(() => shell.GetLogicalDescendants().OfType<InvoicesView>().Any());
    }
}
