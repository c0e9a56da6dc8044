/*
 * Drives the payroll, HR, remittance, record-of-employment, sales-rep, pay-equity and CCQ screens
 * inside a headless Avalonia shell. Each test first seeds records through the API, then opens a
 * module and works its controls as a user would. The private helpers wrap Session's Find, Click
 * and Until: they press buttons by caption text, wait for a text to be displayed and fetch owned
 * dialogs by title. Every step that depends on asynchronous loading is guarded by an Until poll
 * rather than a fixed delay, so each test keeps the order seed, open, wait, act, then wait for the
 * result.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

/// <summary>Payroll, HR (full payroll, remittances, ROE, sales reps), pay equity and CCQ, against the stand-in.</summary>
public class PayrollTests
{
    private static IEnumerable<T> All<T>(Control root) => root.GetLogicalDescendants().OfType<T>();

    /// <summary>
    /// Clicks the first button whose string caption contains the text. The match is partial, so
    /// "Ajouter" also finds "+ Ajouter", and the first button in tree order wins when several
    /// captions share the text.
    /// </summary>
    private static void Press(Control root, string texte) => Click(Find<Button>(root, b => b.Content is string s && s.Contains(texte)));

    /// <summary>
    /// Polls until the text is displayed somewhere under root, so a test can wait on a status
    /// message instead of sleeping.
    /// </summary>
    private static Task Shows(Control root, string texte) => Until(() => Affiche(root, texte));

    private static async Task<Window> Dialog(Window owner, string titre)
    {
        // Waits for a window owned by the shell whose title contains the text. If several match,
        // the last one is returned.
        await Until(() => owner.OwnedWindows.Any(w => w.Title?.Contains(titre) == true));
        return owner.OwnedWindows.Last(w => w.Title?.Contains(titre) == true);
    }

    /// <summary>
    /// Opens the full-payroll module and waits until a seeded employee or period number is shown,
    /// which confirms its lists have loaded before the caller acts on them.
    /// </summary>
    private static async Task<(Window, PayrollCompleteView)> FullPayroll(string attendu)
    {
        var shell = await ShellAsync(ModuleId.PayrollComplete);
        var v = Find<PayrollCompleteView>(shell);
        await Shows(v, attendu);
        return (shell, v);
    }

    [AvaloniaFact]
    public async Task Payroll_adds_an_employee()
    {
        var v = Find<PayrollView>(await ShellAsync(ModuleId.Payroll));
        // A status text starting with "(" is taken as the sign that the list has loaded. Pressing
        // Ajouter before that point could race the initial load.
        await Until(() => v.StatusText.Text?.StartsWith("(") == true);
        v.FirstNameBox.Text = "Léa"; v.LastNameBox.Text = "Tremblay";
        Press(v, "+ Ajouter");
        // Casting ItemsSource with "as" yields null instead of throwing while the list is unset,
        // so the poll simply keeps waiting.
        await Until(() => (v.EmployeesList.ItemsSource as IEnumerable<Employee>)?.Any(e => e.FullName == "Léa Tremblay") == true);
    }

    [AvaloniaFact]
    public async Task Payroll_deletes_an_employee_and_lists_and_deletes_a_paystub()
    {
        // The returned employee id ties the paystub to its owner and later singles out that
        // employee's delete button.
        var emp = await Seed("employees", new { firstName = "Zoé", lastName = "Paquette", hourlyRate = 22m });
        await Seed("paystubs", new { paystubNumber = "PS-Z1", employeeId = emp, payDate = "2026-03-05", grossPay = 880m, totalDeductions = 0m, netPay = 880m });
        var shell = await ShellAsync(ModuleId.Payroll);
        var v = Find<PayrollView>(shell);
        // Selects the tab, clicks the trash button whose Tag is the wanted row, and confirms the
        // dialog titled titre. It then waits until that button is gone, which shows the row left
        // the list.
        async Task Supprimer<T>(int onglet, Func<T, bool> ligne, string titre)
        {
            Find<TabControl>(v).SelectedIndex = onglet;
            // A forced render tick lets the newly selected tab build its rows; without it the
            // tagged trash buttons may never appear and the wait would time out.
            await Until(() => { AvaloniaHeadlessPlatform.ForceRenderTimerTick(); return All<Button>(v).Any(b => b.Content is "🗑" && b.Tag is T t && ligne(t)); });
            Click(All<Button>(v).First(b => b.Content is "🗑" && b.Tag is T t && ligne(t)));
            Press(await Dialog(shell, titre), "Supprimer");
            await Until(() => !All<Button>(v).Any(b => b.Content is "🗑" && b.Tag is T t && ligne(t)));
        }
        // Employees are on tab 0 and paystubs on tab 1.
        await Supprimer<Employee>(0, e => e.Id == emp, "Supprimer cet employé ?");
        await Supprimer<Paystub>(1, p => p.PaystubNumber == "PS-Z1", "Supprimer ce bulletin de paie ?");
    }

    [AvaloniaFact]
    public async Task Hr_opens_full_payroll_which_calculates_gross_pay_from_hours()
    {
        // A frequency of its own: the other tests' employees (weekly) are not listed for its period.
        await Seed("payroll/employees", new { employeeNumber = "E7", firstName = "Ana", lastName = "Roy", hourlyRate = 20m, frequency = "SemiMonthly", status = "Active" });
        // The period's SemiMonthly frequency matches the seeded employee's, so that employee is
        // the one listed for it.
        await Seed("payroll/periods", new { number = "P-7", frequency = "SemiMonthly", periodStart = "2026-03-01", periodEnd = "2026-03-15", payDate = "2026-03-19", status = "Draft" });
        var shell = await ShellAsync(ModuleId.Hr);
        var v = Find<PayrollCompleteView>(Find<HrView>(shell));
        await Shows(v, "P-7");
        Press(v, "Calculer la paie");
        var d = await Dialog(shell, "Calculer la paie");
        // The calculation dialog is ready once its 15 hour fields with placeholder "0" exist.
        // Champ then fills the first of them.
        await Until(() => { AvaloniaHeadlessPlatform.ForceRenderTimerTick(); return All<TextBox>(d).Count(t => t.PlaceholderText == "0") == 15; });
        Champ(d, "0").Text = "8";
        Press(d, "Calculer");
        // 8 hours at the seeded hourly rate of 20 $ gives the expected gross of 160 $. Deductions
        // are reported as not calculated.
        await Shows(v, "brut 160 $ — Retenues non calculées");
    }

    [AvaloniaFact]
    public async Task Remittance_applies_a_bank_debit_equal_to_a_net_pay()
    {
        // The period's pay date equals the debit's date, and the paystub's net pay equals the
        // debit's absolute amount (1234.56). Together these make the debit an exact match for the
        // remittance panel.
        var per = await Seed("payroll/periods", new { number = "P-R", frequency = "Monthly", periodStart = "2026-01-01", periodEnd = "2026-01-31", payDate = "2026-02-03", status = "Calculated" });
        await Seed("payroll/paystubs", new { periodId = per, netPay = 1234.56m });
        await Seed("bank-transactions", new { date = "2026-02-03", amount = -1234.56m, description = "Virement paie" });
        var (_, v) = await FullPayroll("P-R");
        var p = Find<RemittancePaymentsPanel>(v);
        await Until(() => p.ExactesCount > 0);
        // A Confirm callback that answers true lets the batch run without showing a confirmation
        // dialog.
        p.Confirm = (_, _) => Task.FromResult(true);
        Click(p.ApplyBtn);
        await Shows(p, "Résultat du lot : 1 comptabilisée(s) sur 1");
    }

    [AvaloniaFact]
    public async Task Roe_is_previewed_from_the_paystubs_and_saved()
    {
        var emp = await Seed("payroll/employees", new { employeeNumber = "E9", firstName = "Rémi", lastName = "Côté", frequency = "BiWeekly", status = "Active", hireDate = "2025-05-05" });
        // The preview's 70 insurable hours come from this single paystub's 70 hours.
        await Seed("payroll/paystubs", new { employeeId = emp, periodStart = "2026-02-01", periodEnd = "2026-02-14", hours = 70m, grossPay = 1400m });
        var (shell, v) = await FullPayroll("E9");
        Press(v, "Relevé d'emploi");
        var d = await Dialog(shell, "Relevé d'emploi");
        var emps = Find<ComboBox>(d);
        // Both combo boxes must be filled before selecting. The employee entry is then found by
        // its text starting with the employee number.
        await Until(() => All<ComboBox>(d).All(c => c.ItemCount > 0));
        emps.SelectedIndex = emps.Items.Cast<string>().ToList().FindIndex(n => n.StartsWith("E9"));
        // The date field receives the paystub period's last day.
        Champ(d, "AAAA-MM-JJ").Text = "2026-02-14";
        Press(d, "Calculer et valider");
        await Shows(d, "Bloc 15A heures assurables : 70,00");
        Press(d, "Enregistrer le ROE");
        await Shows(d, "ROE enregistré");
    }

    [AvaloniaFact]
    public async Task Full_payroll_refuses_a_bad_sin_and_a_period_ending_before_it_starts()
    {
        await Seed("payroll/employees", new { employeeNumber = "E8", firstName = "Zoé", lastName = "Gagné", frequency = "Weekly", status = "Active" });
        var (shell, v) = await FullPayroll("E8");
        // The NAS button is looked for only inside the row panel whose text starts with "E8 ", so
        // another employee's NAS button cannot be pressed.
        Press(Find<StackPanel>(v, s => s.Children.OfType<TextBlock>().Any(t => t.Text?.StartsWith("E8 ") == true)), "NAS");
        var nas = await Dialog(shell, "NAS — Zoé");
        // The SIN box is recognised by its masking character.
        Find<TextBox>(nas, t => t.PasswordChar == '•').Text = "123 456 789";
        Press(nas, "Enregistrer");
        await Shows(nas, "NAS invalide");
        nas.Close();

        Press(v, "Nouvelle période");
        var per = await Dialog(shell, "Nouvelle période");
        var dates = All<DatePicker>(per).ToList();
        // The first picker gets May 10 and the second May 1, which must produce the
        // end-before-start refusal.
        dates[0].SelectedDate = new DateTimeOffset(2026, 5, 10, 0, 0, 0, TimeSpan.Zero);
        dates[1].SelectedDate = new DateTimeOffset(2026, 5, 1, 0, 0, 0, TimeSpan.Zero);
        Press(per, "Créer la période");
        await Shows(per, "La fin de la période ne peut pas précéder son début.");
    }

    [AvaloniaFact]
    public async Task Sales_rep_earns_commission_on_a_referred_customer_invoice_then_bills_the_frozen_statement()
    {
        await Seed("vendors", new { name = "Julie Conseil inc." });
        var r = Find<RepresentanteView>(Find<HrView>(await ShellAsync(ModuleId.Hr)));
        // Vendors load asynchronously, and selecting before items arrive would leave no vendor
        // chosen.
        await Until(() => r.FournisseurBox.ItemCount > 0);
        r.FournisseurBox.SelectedIndex = r.FournisseurBox.Items.Cast<string>().ToList().IndexOf("Julie Conseil inc.");
        r.NomBox.Text = "Julie T."; r.DebutBox.Text = "2026-01-01";
        Click(r.EnregistrerBtn);
        // After the first save the new rep is selected at index 0. The second save under a changed
        // name must update that rep, so the list still holds exactly one entry, "Julie".
        await Until(() => r.RepCombo.SelectedIndex == 0);
        r.NomBox.Text = "Julie";
        Click(r.EnregistrerBtn);
        await Until(() => r.RepCombo.Items.Contains("Julie"));
        Assert.Equal(1, r.RepCombo.ItemCount);
        r.EntrepriseBox.Text = "Boulangerie Lévis";
        Click(r.InscrireBtn);
        await Until(() => r.StatusText.Text?.StartsWith("Prospect inscrit") == true);
        // The customer carries the name of the prospect just registered for the rep, and its
        // invoice is dated in March 2026, the month calculated below.
        var client = await Seed("customers", new { name = "Boulangerie Lévis" });
        await Seed("invoices", new { customerId = client, number = "F-1", invoiceDate = "2026-03-10", total = 1000m, totalTaxIncluded = 1149.75m });
        r.AnneeBox.Text = "2026"; r.MoisCalcBox.Text = "3";
        Click(r.CalculerBtn);
        await Until(() => r.ResumeText.Text?.Contains("Commission 250,00") == true);
        Click(r.FigerBtn);
        // The bill button is enabled only once the statement has been frozen. The vendor bill
        // number expected afterwards combines year, month and rep name.
        await Until(() => r.FactureBtn.IsEnabled);
        Click(r.FactureBtn);
        await Until(() => r.StatusText.Text?.Contains("Facture fournisseur COM-2026-03-Julie créée") == true);
    }

    [AvaloniaFact]
    public async Task Pay_equity_compares_with_a_male_category_and_proposes_the_gap()
    {
        var v = Find<PayEquityView>(await ShellAsync(ModuleId.PayEquity));
        await Shows(v, "employés actifs");
        // Fills the four category fields, presses the first "Ajouter" and waits for the category's
        // summary line.
        async Task Categorie(string nom, string f, string h, string salaire)
        {
            Champ(v, "Catégorie d'emplois *").Text = nom; Champ(v, "Femmes").Text = f; Champ(v, "Hommes").Text = h; Champ(v, "Salaire annuel moyen").Text = salaire;
            Press(v, "Ajouter");
            await Shows(v, nom + " — F " + f);
        }
        // Scores one category on the single factor with 10 points.
        async Task Pointage(int categorie)
        {
            var c = All<ComboBox>(v).ToList();
            // The category combo must hold one item per category added so far, and the factor
            // combo its one factor, before indices are set.
            await Until(() => c[1].ItemCount == categorie + 1 && c[2].ItemCount == 1);
            c[1].SelectedIndex = categorie; c[2].SelectedIndex = 0; Champ(v, "Points").Text = "10";
            Press(v, "Enregistrer le pointage");
            await Shows(v, "Pointage enregistré");
        }
        await Categorie("Secrétaires", "9", "1", "40000");
        Champ(v, "Facteur *").Text = "Qualifications requises";
        // The factor form's button also reads "Ajouter", and Press would hit the category form's
        // button first, so the last such button is clicked.
        Click(All<Button>(v).Last(b => b.Content is "Ajouter"));
        await Shows(v, "Qualifications requises (pondération 1)");
        await Pointage(0);
        // With only the female-dominated category scored, there is no comparator yet, hence "n/d"
        // and a gap of 0.
        await Shows(v, "comparaison n/d — écart 0");
        // Magasiniers (9 men of 10) receive the same 10 points as Secrétaires but a higher average
        // salary. That makes them the male comparator from which an adjustment for Secrétaires is
        // proposed.
        await Categorie("Magasiniers", "1", "9", "48000");
        await Pointage(1);
        Press(v, "Proposer les ajustements");
        await Shows(v, "Ajustement — Secrétaires — 8");
    }

    [AvaloniaFact]
    public async Task Ccq_sums_the_remittance_of_the_hours_by_trade()
    {
        // The employee only has to appear in the CCQ entry combo, so no rate or frequency is
        // seeded.
        await Seed("payroll/employees", new { employeeNumber = "E10", firstName = "Marc", lastName = "Ouellet", status = "Active" });
        var v = Find<CcqView>(await ShellAsync(ModuleId.ConstructionCcq));
        await Shows(v, "entrées ce mois-ci");
        Named<TextBox>(v, "TradeCodeBox").Text = "elec"; Named<TextBox>(v, "TradeNameBox").Text = "Électricien";
        Press(v, "Ajouter métier");
        await Shows(v, "Métier ajouté");
        var emp = Named<ComboBox>(v, "EntryEmployeeCombo");
        // The employee combo holds ComboBoxItem objects whose Content is the full name, so the
        // item is matched by Content.
        emp.SelectedItem = emp.Items.Cast<ComboBoxItem>().First(i => i.Content is "Marc Ouellet");
        Named<ComboBox>(v, "EntryTradeCombo").SelectedIndex = 0;
        Named<NumericUpDown>(v, "EntryOTHoursBox").Value = 2;
        Press(v, "Saisir heures");
        await Shows(v, "Heures saisies");
        Press(v, "Générer rapport");
        // The report total is computed from the 2 overtime hours entered under the single trade.
        await Until(() => Named<TextBlock>(v, "ReportCcqTotal").Text!.Contains("84"));
    }
}
