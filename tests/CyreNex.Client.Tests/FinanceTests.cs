/*
 * Drives the finance modules end to end in a headless Avalonia shell against the ApiStub host.
 * Each test seeds data, opens a module view, fills fields and clicks buttons by their visible
 * label or control name, then polls with Until until the view shows the server's answer. Matching
 * is on the displayed French text, so a change of wording in a view breaks the test that waits for
 * it. Some tests first sign in fixed tokens through FinanceRoutes so that rules tied to the user,
 * such as self-approval or reopen notes, have a known identity. Direct TenantApiClient calls check
 * what the views cannot show, such as HTTP 409 refusals or the bytes of downloaded files.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class FinanceTests
{
    /// <summary>
    /// True when any TextBlock in the logical tree contains the text once no-break spaces (U+00A0)
    /// and narrow no-break spaces (U+202F) are turned into plain spaces. French number formats
    /// group digits with those characters, so "1 200,00 $" typed in a test still matches what the
    /// view shows. A null Text never matches.
    /// </summary>
    private static bool Affiche(Control root, string texte) =>
        root.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text?.Replace('\u00A0', ' ').Replace('\u202F', ' ').Contains(texte) == true);
    /// <summary>
    /// Counts buttons whose Content is exactly this string, so a button whose content is not a
    /// string is never counted. A reduces the same count to "at least one".
    /// </summary>
    private static int Nb(Control root, string bouton) => root.GetLogicalDescendants().OfType<Button>().Count(b => b.Content as string == bouton);
    private static bool A(Control root, string bouton) => Nb(root, bouton) > 0;

    /// <summary>
    /// Selects the first item whose ToString starts with the prefix, so an account combo can be
    /// picked by a number such as "2710". First throws when nothing matches, which fails the test
    /// at once instead of leaving the old selection in place.
    /// </summary>
    private static void Choisir(ComboBox c, string debut) => c.SelectedItem = c.Items.Cast<object>().First(o => o.ToString()!.StartsWith(debut));

    [AvaloniaFact]
    public async Task Chart_of_accounts_creates_an_account_in_its_dialog_and_exports_csv()
    {
        var (shell, vue) = await Ouvrir<ChartOfAccountsView>(ModuleId.ChartOfAccounts);
        Click(Bouton(vue, "+ Nouveau compte"));
        var dlg = await Dialogue<AccountDialog>(shell);
        Champ(dlg, "Numéro *").Text = "5999";
        Champ(dlg, "Nom du compte *").Text = "Frais d'essai";
        Click(Bouton(dlg, "Enregistrer"));
        var liste = Named<ListBox>(vue, "AccountsList");
        // The test waits for the new account to reach the list before exporting, so the CSV is
        // sure to include it.
        await Until(() => liste.Items.OfType<Account>().Any(a => a.Number == "5999"));

        Click(Bouton(vue, "📤 Exporter CSV"));
        var statut = Named<TextBlock>(vue, "CountText");
        await Until(() => statut.Text!.StartsWith("Exporté : "));
        // The status reads "Exporté : " followed by the file path, and slicing past that prefix
        // yields the path. The file must hold the quoted name on the 5999 row, and it is deleted
        // afterwards so runs leave no files behind.
        var chemin = statut.Text!["Exporté : ".Length..];
        Assert.Contains("5999,\"Frais d'essai\"", File.ReadAllText(chemin));
        File.Delete(chemin);
    }

    [AvaloniaFact]
    public async Task Depreciation_previews_and_posts_a_month_after_confirmation_and_refuses_it_twice()
    {
        // Straight line: 12 000 over 5 years is 2 400 a year, or 200,00 a month, which is the
        // preview total asserted below.
        await Seed("fixed-assets", new FixedAsset { Number = "IMM-T", Name = "Chariot", AcquisitionDate = new(2024, 1, 10), AcquisitionCost = 12000, UsefulLifeYears = 5 });
        var (shell, vue) = await Ouvrir<DepreciationView>(ModuleId.Depreciation);
        await Until(() => Named<TextBlock>(vue, "StatusText").Text!.Contains("immobilisation"));
        (Named<ComboBox>(vue, "MonthCombo").SelectedIndex, Named<NumericUpDown>(vue, "YearBox").Value) = (5, 2024);
        // MonthCombo is zero-based, so index 5 is June, which gives "juin 2024" in the preview
        // title and "Juin 2024" in the history and schedule rows.
        Click(Bouton(vue, "👁 Aperçu du mois"));
        var passer = Named<Button>(vue, "RunButton");
        // RunButton is awaited as enabled together with the title of the requested month, so the
        // click below acts on a loaded preview.
        await Until(() => passer.IsEnabled && Named<TextBlock>(vue, "PreviewTitle").Text!.Contains("de juin 2024"));
        Assert.Contains("200,00", Named<TextBlock>(vue, "PreviewTotal").Text);

        Click(passer);
        // Posting goes through a ConfirmDialog, and the month is only posted once its confirm
        // button is clicked.
        Click(Bouton(await Dialogue<ConfirmDialog>(shell), "Passer l'amortissement"));
        await Until(() => Named<TextBlock>(vue, "StatusText").Text!.StartsWith("✓ Amortissement de juin 2024 passé"));
        await Until(() => Named<ItemsControl>(vue, "HistoryList").Items.OfType<DepreciationRunRow>().Any(r => r.PeriodText == "Juin 2024"));
        await Until(() => Named<ItemsControl>(vue, "ScheduleList").Items.OfType<DepreciationScheduleRow>().Any(r => r.PeriodLabel == "Juin 2024" && r.HasEntry));
        // Posting the same month again straight through the API must be refused, and
        // ApiRefusException carries the HTTP status 409 (Conflict).
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => new TenantApiClient(AppState.Current).RunDepreciationAsync(2024, 6, false));
        Assert.Equal(409, refus.Status);
    }

    [AvaloniaFact]
    public async Task Aging_buckets_open_invoices_by_customer_and_serves_pdf_and_excel()
    {
        var client = await Seed("customers", new { name = "Client Vieillissement", email = "cv@essai.ca" });
        // F-A1 is 45 days past due with 1 000 − 250 = 750 left, which falls in the 31–60 bucket.
        // F-A2 is due in 10 days, so its 300 is current. Together they make 2 open invoices and 1
        // 050 due.
        await Seed("invoices", new { customerId = client, number = "F-A1", dueDate = DateTime.Today.AddDays(-45), total = 1000m, amountPaid = 250m, status = "Sent" });
        await Seed("invoices", new { customerId = client, number = "F-A2", dueDate = DateTime.Today.AddDays(10), total = 300m, status = "Sent" });
        var (_, vue) = await Ouvrir<AgingReportView>(ModuleId.AccountsReceivable);
        var lignes = Named<ItemsControl>(vue, "LinesList");
        await Until(() => lignes.Items.OfType<AgingCustomerLine>().Any(l => l.CustomerName == "Client Vieillissement"));
        var ligne = lignes.Items.OfType<AgingCustomerLine>().Single(l => l.CustomerName == "Client Vieillissement");
        Assert.Equal((2, 300m, 750m, 1050m), (ligne.OpenInvoiceCount, ligne.Current, ligne.Aging31To60, ligne.TotalDue));

        var api = new TenantApiClient(AppState.Current);
        // Latin-1 maps each byte to one char, so the customer name can be found in the raw PDF
        // bytes. The Excel file is an .xlsx, which is a ZIP package, and its first two bytes are
        // "PK".
        Assert.Contains("Client Vieillissement", Encoding.Latin1.GetString(await api.DownloadAgingReportPdfAsync()));
        Assert.Equal("PK", Encoding.ASCII.GetString(await api.DownloadAgingReportExcelAsync(), 0, 2));
    }

    [AvaloniaFact]
    public async Task Bank_feed_splits_transactions_confirming_a_duplicate_and_creates_a_loan()
    {
        await Seed("accounts", new Account { Number = "5410", Name = "Fournitures", Type = AccountType.Expense });
        await Seed("accounts", new Account { Number = "5420", Name = "Repas", Type = AccountType.Expense });
        await Seed("accounts", new Account { Number = "2710", Name = "Emprunt camion", Type = AccountType.Liability });
        // Two identical transactions of −150 on the same date are seeded so that the second split
        // is seen as a probable duplicate.
        for (var i = 0; i < 2; i++) await Seed("bank-transactions", new { date = new DateTime(2024, 5, 3), description = "COSTCO ESSAI", amount = -150m });
        var (shell, vue) = await Ouvrir<BankFeedsView>(ModuleId.BankFeeds);
        await Until(() => Affiche(vue, "COSTCO ESSAI"));
        // Each transaction row is taken to be a WrapPanel holding its text and exactly one button.
        // Single throws if such a row gains a second button.
        var fractionner = vue.GetLogicalDescendants().OfType<WrapPanel>().Where(w => w.Children.OfType<TextBlock>().Any(t => t.Text!.Contains("COSTCO")))
            .Select(w => w.Children.OfType<Button>().Single()).ToList();
        // The second one is a probable duplicate of the first: the server asks the admin to confirm it (409).
        foreach (var (bouton, doublon) in fractionner.Zip([false, true]))
        {
            Click(bouton);
            var split = await Dialogue<BankSplitDialog>(shell);
            await split.ListsLoaded;
            // The line grids of the split dialog are paired with accounts and amounts: 100 to 5410
            // and 50 to 5420, which add up to the 150 of the transaction. Zip stops at the shorter
            // sequence, so only the first two grids are filled.
            foreach (var (ligne, compte, montant) in Named<StackPanel>(split, "LinesPanel").Children.OfType<Grid>().Zip(["5410", "5420"], [100m, 50m]))
            {
                Choisir(ligne.Children.OfType<ComboBox>().First(), compte);
                ligne.Children.OfType<NumericUpDown>().Single().Value = montant;
            }
            Click(Named<Button>(split, "ApplyBtn"));
            var confirmer = Named<CheckBox>(split, "DoublonCheck");
            // For the duplicate, the first Apply is refused and the confirmation checkbox appears.
            // Ticking it and applying again lets the split through, with a warning in the message.
            if (doublon) { await Until(() => confirmer.IsVisible); confirmer.IsChecked = true; Click(Named<Button>(split, "ApplyBtn")); }
            await Until(() => Named<TextBlock>(split, "MessageText").Text?.StartsWith("✓ Transaction fractionnée en 2 lignes") == true);
            Assert.Equal(doublon, Named<TextBlock>(split, "MessageText").Text!.Contains("ATTENTION : doublon confirmé"));
            split.Close();
        }

        Click(Bouton(vue, "Prêts bancaires…"));
        var prets = await Dialogue<BankLoansDialog>(shell);
        await prets.ListsLoaded;
        Named<TextBox>(prets, "NameBox").Text = "Prêt camion";
        (Named<NumericUpDown>(prets, "PrincipalBox").Value, Named<NumericUpDown>(prets, "RateBox").Value, Named<NumericUpDown>(prets, "TermBox").Value) = (10000, 6, 12);
        Choisir(Named<ComboBox>(prets, "LoanAccCombo"), "2710");
        Choisir(Named<ComboBox>(prets, "IntAccCombo"), "5410");
        // A 10 000 loan at 6 % a year over 12 months has a monthly rate of 0,5 %. The payment is
        // 10 000 × 0,005 / (1 − 1,005^−12) ≈ 860,66, hence the wait for "860" and the 12 schedule
        // rows.
        Click(Bouton(prets, "Aperçu du tableau"));
        await Until(() => Named<TextBlock>(prets, "SummaryText").Text?.Contains("860") == true);
        Assert.Equal(12, Named<ListBox>(prets, "ScheduleList").ItemCount);
        Click(Named<Button>(prets, "CreateBtn"));
        // Once creation succeeds, the loans list holds a string that starts with the loan name.
        await Until(() => Named<ListBox>(prets, "LoansList").Items.OfType<string>().Any(p => p.StartsWith("Prêt camion")));
    }

    [AvaloniaFact]
    public async Task Period_close_refuses_open_tasks_then_closes_after_waivers_and_reopens()
    {
        // The email signed in here is the one the reopen history line must show at the end.
        FinanceRoutes.SignIn("jeton-essai", "essai@cyrenex.test", "Admin");
        var (_, vue) = await Ouvrir<PeriodCloseView>(ModuleId.MonthEndClose);
        // The view opens on the current year, and choosing 2023 lists that year's months as
        // buttons.
        await Until(() => A(vue, $"janvier {DateTime.Today.Year}"));
        Champ(vue, "Année").Text = "2023";
        Click(Bouton(vue, "Afficher l'année"));
        await Until(() => A(vue, "février 2023"));
        Click(Bouton(vue, "février 2023"));
        await Until(() => A(vue, "Fermer la période"));
        Click(Bouton(vue, "Fermer la période"));
        // Closing is refused while tasks remain, and the message lists what is left to do.
        await Until(() => Affiche(vue, "Impossible de fermer février 2023 : reste à faire"));

        Champ(vue, "Motif / note (dispense, réouverture)").Text = "Sans objet ce mois-ci";
        // The note set above is the reason sent with every waiver and later with the reopen.
        // Waiting for the count to drop after each click keeps the loop from clicking a task again
        // while the list reloads.
        while (A(vue, "Dispenser (motif)"))
        {
            var reste = Nb(vue, "Dispenser (motif)");
            Click(Bouton(vue, "Dispenser (motif)"));
            await Until(() => Nb(vue, "Dispenser (motif)") < reste);
        }
        Click(Bouton(vue, "Fermer la période"));
        await Until(() => Affiche(vue, "février 2023 — CLOSE le"));
        Click(Bouton(vue, "Rouvrir (motif obligatoire)"));
        // Reopening logs a "reopen" entry with the signed-in user's email and the note.
        await Until(() => Affiche(vue, "février 2023 — ouverte") && Affiche(vue, "— reopen — essai@cyrenex.test — Sans objet ce mois-ci"));
    }

    [AvaloniaFact]
    public async Task Consolidation_adds_a_company_and_flags_its_unbalanced_trial_balance()
    {
        var (_, vue) = await Ouvrir<ConsolidationView>(ModuleId.Consolidation);
        Champ(vue, "Nom de la société liée *").Text = "Filiale essai";
        Click(Bouton(vue, "Ajouter la société"));
        await Until(() => Affiche(vue, "Filiale essai — participation 100 %"));
        var api = new TenantApiClient(AppState.Current);
        // The new company is looked up by name through the API to get the id the trial-balance
        // import needs.
        var filiale = (await api.GetTenantAsync<List<JsonElement>>("consolidation/entities"))!.First(e => e.GetProperty("name").GetString() == "Filiale essai");
        // The imported balances add up to 500 − 400 = 100 instead of zero, so the consolidation
        // reports an imbalance of 100. The revenue account's −400 shows as revenues of 400,00 $.
        await api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"consolidation/entities/{filiale.GetProperty("id").GetString()}/import", new
        {
            asOf = new DateTime(2024, 12, 31),
            accounts = new[] { new { number = "1100", name = "Clients", type = 1, balance = 500m }, new { number = "4000", name = "Ventes", type = 4, balance = -400m } },
        });

        Champ(vue, "Date de clôture AAAA-MM-JJ").Text = "2024-12-31";
        Click(Bouton(vue, "Calculer"));
        await Until(() => Affiche(vue, "Une balance de vérification est déséquilibrée de 100"));
        Assert.True(Affiche(vue, "Revenus 400,00 $"));
    }

    [AvaloniaFact]
    public async Task Revenue_recognition_creates_a_straight_line_contract_runs_and_cancels_it()
    {
        await Seed("accounts", new Account { Number = "4000", Name = "Ventes", Type = AccountType.Revenue });
        var (_, vue) = await Ouvrir<RevenueRecognitionView>(ModuleId.RevenueRecognition);
        Champ(vue, "Nom du contrat *").Text = "Soutien annuel";
        Champ(vue, "Montant total *").Text = "1200";
        Click(Bouton(vue, "Créer le contrat et son échéancier"));
        // The 1 200 contract is spread over 12 months, and the whole amount starts as deferred
        // revenue on the balance sheet.
        await Until(() => Affiche(vue, "Contrat créé. Échéancier généré.") && Affiche(vue, "Soutien annuel  — 1 200,00 $ sur 12 mois"));
        await Until(() => Affiche(vue, "Revenus reportés au bilan : 1 200,00 $"));

        Click(Bouton(vue, "Reconnaître les périodes échues maintenant"));
        // Recognising now finds no past-due period for this contract, so cancelling leaves the
        // full 1 200 unrecognised.
        await Until(() => Affiche(vue, "Aucune période échue à reconnaître."));
        Click(Bouton(vue, "Annuler"));
        await Until(() => Affiche(vue, "Contrat annulé : 1 200,00 $ ne seront pas reconnus"));
    }

    /// <summary>
    /// Posts a vendor-bill approval request straight to the stub with a bare HttpClient and the
    /// given bearer token. The request therefore belongs to that token's user, not to the app
    /// session. EnsureSuccessStatusCode turns any non-2xx answer into an exception.
    /// </summary>
    private static async Task Soumettre(string jeton, string reference, decimal montant)
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new("Bearer", jeton);
        (await http.PostAsJsonAsync(await StubAsync() + "/api/tenant/approvals/requests",
            new { docType = "VendorBill", docId = Guid.NewGuid(), docRef = reference, amount = montant })).EnsureSuccessStatusCode();
    }

    [AvaloniaFact]
    public async Task Approvals_add_a_rule_and_another_admin_approves_while_the_requester_cannot()
    {
        FinanceRoutes.SignIn("jeton-essai", "essai@cyrenex.test", "Admin");
        // A second admin token exists so that one admin can approve what the other requested.
        FinanceRoutes.SignIn("jeton-autre", "autre@cyrenex.test", "Admin");
        var (shell, vue) = await Ouvrir<ApprovalWorkflowView>(ModuleId.ApprovalWorkflow);
        Champ(vue, "Nom de la règle *").Text = "Factures 5000+";
        Champ(vue, "Dès (montant $)").Text = "5000";
        Click(Bouton(vue, "Ajouter la règle"));
        await Until(() => Affiche(vue, "Facture fournisseur — Factures 5000+ — de "));

        // F-100 is requested by the other admin for 6 000, above the 5 000 threshold of the rule
        // just added.
        await Soumettre("jeton-autre", "F-100", 6000);
        // A vendor bill saved by this user opens its own request.
        await new TenantApiClient(AppState.Current).SaveVendorBillAsync(new VendorBill
        {
            VendorId = await Seed("vendors", new { name = "Acier Approbation" }), Number = "F-200", Subtotal = 7000, Total = 7000, Balance = 7000,
        });
        // After navigating to the module again, the view is found afresh so that the lookups below
        // act on the one now shown.
        shell.NavigateToModuleByKey("ApprovalWorkflow");
        vue = Find<ApprovalWorkflowView>(shell);
        // Finds the request row whose text mentions the reference; its first button is the approve
        // action.
        WrapPanel Ligne(string reference) => Find<WrapPanel>(vue, w => w.Children.OfType<TextBlock>().Any(t => t.Text!.Contains(reference)));
        await Until(() => Affiche(vue, "F-200"));
        Click(Ligne("F-200").Children.OfType<Button>().First());
        // F-200 was saved by the signed-in user, so approving it is refused and it stays pending,
        // while F-100 can be approved.
        await Until(() => Affiche(vue, "Vous ne pouvez pas approuver ce que vous avez vous-même créé ou demandé"));
        Click(Ligne("F-100").Children.OfType<Button>().First());
        await Until(() => Affiche(vue, "Approuvée (étape 1/1)"));
        Assert.Contains("En attente", Ligne("F-200").Children.OfType<TextBlock>().First().Text);
    }

    [AvaloniaFact]
    public async Task Expense_policy_installs_template_rules_and_rejects_a_flagged_expense_with_a_note()
    {
        FinanceRoutes.SignIn("jeton-essai", "essai@cyrenex.test", "Admin");
        // The 110 meals expense belongs to another user and is above the 75,00 $ per-expense cap
        // of the template rules. The policy check therefore raises a finding that can be rejected.
        await Seed("expenses", new { date = DateTime.Today.AddDays(-3), description = "Souper client", category = "Meals", amount = 110m, taxAmount = 16.47m, createdByEmail = "autre@cyrenex.test" });
        var (shell, vue) = await Ouvrir<ExpensesView>(ModuleId.ExpenseManagement);
        await Until(() => Affiche(vue, "Souper client"));
        Click(Bouton(vue, "Politique de dépenses…"));
        var dlg = await Dialogue<ExpensePolicyDialog>(shell);
        await dlg.LoadedTask;
        Click(Bouton(dlg, "Installer les règles de départ"));
        await Until(() => Affiche(dlg, "Repas d'affaires — Repas · Tous les rôles : plafond par dépense 75,00 $"));

        await Until(() => A(dlg, "Rejeter"));
        // The rejection note goes in the text box whose placeholder starts with "Note du
        // gestionnaire".
        Find<TextBox>(dlg, t => t.PlaceholderText!.StartsWith("Note du gestionnaire")).Text = "Au-delà du plafond des repas";
        Click(Bouton(dlg, "Rejeter"));
        await Until(() => Affiche(dlg, "Constat rejeté : le créateur est prévenu."));
        Click(Bouton(dlg, "Produire le rapport"));
        await Until(() => Affiche(dlg, "Conformité : 0"));
    }

    [AvaloniaFact]
    public async Task Project_costing_lists_profit_shows_the_dashboard_and_saves_a_budget()
    {
        var projet = await Seed("projects", new { code = "P-ESSAI", name = "Projet essai", budget = 1000m, budgetHours = 20m, status = "Active" });
        // Cost is 8 h × 50 = 400 and revenue is the invoice subtotal of 900. That gives a profit
        // of 500, within the 1 000 budget, so the status is "OK".
        await Seed("time-entries", new { projectId = projet, hours = 8m, costRate = 50m });
        await Seed("invoices", new { projectId = projet, customerId = Guid.NewGuid(), number = "F-P1", subtotal = 900m, status = "Sent" });
        var (_, vue) = await Ouvrir<ProjectCostingView>(ModuleId.ProjectAccounting);
        var liste = Named<ItemsControl>(vue, "ProjectsList");
        // The test also waits for the budget combo to be filled, because Choisir below needs its
        // items.
        await Until(() => liste.Items.OfType<ProjectCosting>().Any(p => p.Code == "P-ESSAI") && Named<ComboBox>(vue, "BudgetProjet").ItemCount > 0);
        Assert.NotEmpty(Named<TextBlock>(vue, "DashCout").Text!);
        var ligne = liste.Items.OfType<ProjectCosting>().Single(p => p.Code == "P-ESSAI");
        Assert.Equal((400m, 900m, 500m, "OK"), (ligne.TotalCost, ligne.Revenue, ligne.Profit, ligne.BudgetStatusText));

        Choisir(Named<ComboBox>(vue, "BudgetProjet"), "P-ESSAI");
        // Lowering the budget to 350, below the 400 cost, turns the status to "Dépassé".
        Named<TextBox>(vue, "BudgetDollars").Text = "350";
        Click(Bouton(vue, "Enregistrer le budget"));
        await Until(() => liste.Items.OfType<ProjectCosting>().Any(p => p.Code == "P-ESSAI" && p.BudgetMontant == 350m));
        Assert.Equal("Dépassé", liste.Items.OfType<ProjectCosting>().Single(p => p.Code == "P-ESSAI").BudgetStatusText);
    }

    [AvaloniaFact]
    public async Task Scheduled_reports_save_a_subscription_send_it_now_and_show_a_dashboard()
    {
        // The seeded user appears as a recipient checkbox whose label contains its email.
        await Seed("users", new { fullName = "Comptable essai", email = "compta@cyrenex.test" });
        var (_, vue) = await Ouvrir<ScheduledReportsView>(ModuleId.ScheduledReports);
        await Until(() => A(vue, "Enregistrer le tableau") && vue.GetLogicalDescendants().OfType<CheckBox>().Any(c => (c.Content as string)!.Contains("compta@cyrenex.test")));
        Champ(vue, "Nom de l'abonnement *").Text = "Paquet essai";
        // Ticks the aging report, the seeded recipient and the cash report. The pattern match
        // skips checkboxes whose content is not a string.
        foreach (var c in vue.GetLogicalDescendants().OfType<CheckBox>().Where(c => c.Content is string s && (s.StartsWith("Vieillissement") || s.Contains("compta@") || s == "Encaisse")))
            c.IsChecked = true;
        Click(Bouton(vue, "Enregistrer l'abonnement"));
        await Until(() => A(vue, "Envoyer maintenant"));
        Click(Bouton(vue, "Envoyer maintenant"));
        // A manual send logs one line for the recipient, marked as attempt 1.
        await Until(() => Affiche(vue, "Paquet essai — compta@cyrenex.test — ENVOYÉ (essai 1) — manuel"));

        Champ(vue, "Nom du tableau de bord *").Text = "Tableau essai";
        Click(Bouton(vue, "Enregistrer le tableau"));
        await Until(() => A(vue, "Afficher"));
        Click(Bouton(vue, "Afficher"));
        // Saving the dashboard adds a row with an "Afficher" button, and displaying it shows its
        // name followed by "— au ".
        await Until(() => Affiche(vue, "Tableau essai — au "));
    }
}
