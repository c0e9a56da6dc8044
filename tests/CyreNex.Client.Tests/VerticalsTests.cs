/*
 * Runs the industry-specific module views end to end, each inside a shell opened with one module.
 * Records are seeded in ApiStubHost and the view is reached by navigation. The test then types
 * into named fields or positional dialog fields, clicks captioned buttons, and polls with Until
 * until a list or a status text reflects the server's answer. Several tests read back through
 * TenantApiClient built on AppState.Current, the session the shell opened, to check stored
 * amounts. The helpers find controls in logical-tree order, so index-based lookups depend on each
 * dialog's layout order.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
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

/// <summary>Garderie, clinique médicale, immobilier (RL-31) et estimation carrosserie, depuis la coquille.</summary>
public class VerticalsTests
{
    /// <summary>
    /// Navigates using the module enum's name as the key, then waits for IsLoaded so the view's
    /// load handlers have started before the test touches it.
    /// </summary>
    private static async Task<(ShellWindow Shell, T Vue)> OuvrirAsync<T>(ModuleId module) where T : Control
    {
        var shell = await ShellAsync(module);
        shell.NavigateToModuleByKey(module.ToString());
        var vue = Find<T>(shell);
        await Until(() => vue.IsLoaded);
        return (shell, vue);
    }

    /// <summary>
    /// A list whose ItemsSource is still null yields no rows instead of throwing, which lets Until
    /// poll lists that are still loading.
    /// </summary>
    private static IEnumerable<T> Lignes<T>(Control vue, string liste) => (Named<ItemsControl>(vue, liste).ItemsSource ?? Array.Empty<T>()).OfType<T>();

    /// <summary>
    /// The result keeps logical-tree order, and tests index into it (champs[1], listes[0]), so a
    /// reordered dialog layout changes which field each index reaches.
    /// </summary>
    private static List<T> Tous<T>(Control racine) where T : Control => racine.GetLogicalDescendants().OfType<T>().ToList();

    [AvaloniaFact]
    public async Task Real_estate_property_and_lease_from_the_dialogs_then_the_month_rent_is_generated()
    {
        var url = await StubAsync();
        ApiStubHost.Seed(url, "customers", new { name = "Julie Fortin", email = "julie@exemple.ca" });
        var (shell, vue) = await OuvrirAsync<RealEstateView>(ModuleId.RealEstate);
        // The KPI text starts as a dash; waiting for it to change means the initial load has
        // finished before a dialog is opened.
        await Until(() => Named<TextBlock>(vue, "KpiPropertiesText").Text != "—");

        Click(Bouton(vue, "➕ Nouvelle propriété"));
        var boite = await DialogueAsync(shell);
        var champs = Tous<TextBox>(boite);
        champs[1].Text = "Duplex Fortin";
        champs[2].Text = "12 rue des Érables";
        champs[3].Text = "Québec";
        champs[4].Text = "G1A 1A1";
        champs[7].Text = "3 000";
        Click(Bouton(boite, "Enregistrer"));
        await Until(() => Lignes<RealEstateView.PropertyRow>(vue, "PropertiesList").Any(p => p.Name == "Duplex Fortin"));

        Click(Bouton(vue, "➕ Nouveau bail"));
        boite = await DialogueAsync(shell);
        var listes = Tous<ComboBox>(boite);
        // Each combo takes its last entry; the later check on the lease's tenant name depends on
        // these last entries being the new property and the seeded customer.
        listes[0].SelectedIndex = listes[0].ItemCount - 1;
        listes[1].SelectedIndex = listes[1].ItemCount - 1;
        var dates = Tous<DatePicker>(boite);
        // The lease starts two months back and ends ten months ahead, so it covers the current
        // month and its rent is among the missing payments to generate.
        dates[0].SelectedDate = DateTime.Today.AddMonths(-2);
        dates[1].SelectedDate = DateTime.Today.AddMonths(10);
        // The rent is typed as "1 250,00", with a space for grouping and a comma for decimals; the
        // final check on an amountDue of 1250 passes only if the dialog parses it that way.
        Tous<TextBox>(boite)[1].Text = "1 250,00";
        Click(Bouton(boite, "Enregistrer"));
        await Until(() => Lignes<RealEstateView.LeaseRow>(vue, "LeasesList").Any(b => b.TenantName == "Julie Fortin"));

        Click(Bouton(vue, "▶ Générer paiements manquants"));
        var api = new TenantApiClient(AppState.Current);
        // The lease is read back through the API to get its id, because the row in the view is
        // matched only by tenant name.
        var bail = (await api.GetTenantAsync<List<JsonElement>>("real-estate/leases"))!.Last();
        // Polls the stored rent payments until one carries this lease's id and the monthly rent as
        // its amount due.
        await Until(async () => (await api.GetTenantAsync<List<JsonElement>>("real-estate/rent-payments"))!
            .Any(p => p.GetProperty("leaseId").GetString() == bail.GetProperty("id").GetString() && p.GetProperty("amountDue").GetDecimal() == 1250m));
    }

    [AvaloniaFact]
    public async Task Rl31_dialog_lists_the_slip_of_a_lease_and_a_cotenant_raises_case_B()
    {
        var url = await StubAsync();
        // The property and lease are seeded directly, with no tenant customer, and the lease runs
        // from the start of the current year into the next, so it falls within the current slip
        // year.
        var propriete = ApiStubHost.Seed(url, "real-estate/properties", new { code = "RL-P", name = "Triplex", type = "Residential", addressLine1 = "40 rue Cartier", city = "Lévis", postalCode = "G6V 1A1", unitCount = 3 });
        ApiStubHost.Seed(url, "real-estate/leases", new { number = "RL-31-A", propertyId = propriete, unitLabel = "2", status = "Active", monthlyRent = 900,
            startDate = new DateTime(DateTime.Today.Year, 1, 1), endDate = new DateTime(DateTime.Today.Year + 1, 6, 30) });
        var (shell, vue) = await OuvrirAsync<RealEstateView>(ModuleId.RealEstate);

        Click(Bouton(vue, "📄 Relevé 31"));
        var boite = await DialogueAsync(shell);
        // This local function re-reads every text block in the dialog on each poll, so it sees
        // text added after the button click.
        string Texte() => string.Join("\n", Tous<TextBlock>(boite).Select(t => t.Text));
        // Before any cotenant is added, case B counts one holder for the lease, and case C carries
        // the unit label with the property address.
        await Until(() => Texte().Contains("Bail RL-31-A : case B = 1, C = app. 2 - 40 rue Cartier, Lévis G6V 1A1"));

        var baux = Tous<ComboBox>(boite)[0];
        // The lease combo's items are strings that begin with the lease number, so the index is
        // looked up rather than assumed.
        baux.SelectedIndex = ((IEnumerable<string>)baux.ItemsSource!).ToList().FindIndex(b => b.StartsWith("RL-31-A"));
        Tous<TextBox>(boite)[1].Text = "Roy";
        Tous<TextBox>(boite)[2].Text = "Luc";
        // Adds the name typed in the two text boxes as a cotenant of the selected lease, which
        // raises case B from 1 to 2.
        Click(Bouton(boite, "Ajouter le cotitulaire du bail"));
        await Until(() => Texte().Contains("Bail RL-31-A : case B = 2"));
        var export = Bouton(boite, "Exporter le CSV de saisie");
        await Until(() => export.IsEnabled);
        // Lowering the first numeric input by one disables export with no wait in between, so the
        // check must run synchronously on the value change.
        Tous<NumericUpDown>(boite)[0].Value -= 1;
        Assert.False(export.IsEnabled);
    }

    [AvaloniaFact]
    public async Task Daycare_enrols_a_child_records_the_day_and_builds_the_yearly_summary()
    {
        var url = await StubAsync();
        var parent = ApiStubHost.Seed(url, "customers", new { name = "Marie Gagnon", email = "marie@exemple.ca" });
        var (_, vue) = await OuvrirAsync<DaycareView>(ModuleId.Daycare);
        // The status reporting enrolled children appears once the first load is done.
        await Until(() => Named<TextBlock>(vue, "StatusText").Text?.Contains("inscrit") == true);

        Named<TextBox>(vue, "FirstNameBox").Text = "Léa";
        Named<TextBox>(vue, "LastNameBox").Text = "Gagnon";
        Named<DatePicker>(vue, "BirthPicker").SelectedDate = new DateTime(2022, 3, 4);
        Named<CheckBox>(vue, "SubsidizedBox").IsChecked = false;
        Named<NumericUpDown>(vue, "DailyRateBox").Value = 40m;
        Named<TextBox>(vue, "AllergiesBox").Text = "arachides";
        Click(Bouton(vue, "+ Inscrire l'enfant"));
        // The first attempt has no parent chosen, so enrolment is refused with a message naming
        // the paying parent.
        await Until(() => Named<TextBlock>(vue, "StatusText").Text!.StartsWith("Inscription refusée : Le parent payeur"));

        // The parent is picked by the seeded customer's id; the other fields entered above stay as
        // they are, and only the first name is re-entered before the retry.
        await Named<PartyPicker>(vue, "ParentPicker").SelectByIdAsync(parent);
        Named<TextBox>(vue, "FirstNameBox").Text = "Léa";
        Click(Bouton(vue, "+ Inscrire l'enfant"));
        await Until(() => Lignes<DaycareAttendanceRow>(vue, "AttendanceEntryList").Any(r => r.Title == "Léa Gagnon"));
        // The allergy entered on the form shows up as a safety alert line in the form "name :
        // allergies".
        Assert.Contains("Léa Gagnon : arachides", Named<TextBlock>(vue, "SafetyAlertText").Text);

        var ligne = Lignes<DaycareAttendanceRow>(vue, "AttendanceEntryList").Single(r => r.Title == "Léa Gagnon");
        (ligne.PendingEntryHour, ligne.PendingExitHour, ligne.PendingExitMinute) = (7m, 16m, 30m);
        // The attendance tab must be selected before the row's save button exists; that button is
        // found by its Tag being this row.
        Find<TabItem>(vue, t => t.Header as string == "Présences").IsSelected = true;
        await Until(() => Tous<Button>(vue).Any(b => b.Tag == ligne));
        Click(Tous<Button>(vue).First(b => b.Tag == ligne));
        // After saving, the list is re-read, and the row's CloseSummary shows the saved span as
        // 07:00 → 16:30.
        await Until(() => Lignes<DaycareAttendanceRow>(vue, "AttendanceEntryList").Any(r => r.CloseSummary == "Déjà saisi : 07:00 → 16:30"));

        Find<TabItem>(vue, t => t.Header as string == "Relevé annuel").IsSelected = true;
        Named<NumericUpDown>(vue, "YearBox").Value = DateTime.Today.Year;
        Click(Bouton(vue, "📄 Générer le relevé"));
        await Until(() => Lignes<DaycareChildSummaryDto>(vue, "SummaryList").Any(c => c.DisplayName == "Léa Gagnon"));
        var releve = Lignes<DaycareChildSummaryDto>(vue, "SummaryList").Single(c => c.DisplayName == "Léa Gagnon");
        // One recorded day at the 40 daily rate gives Days 1 and Total 40; MissingSin is true
        // because the seeded parent was given no SIN.
        Assert.Equal((1, 40m, true), (releve.Days, releve.Total, releve.MissingSin));
        Assert.Contains("Léa Gagnon", Named<TextBlock>(vue, "MissingSinText").Text);
    }

    [AvaloniaFact]
    public async Task Medical_clinic_adds_a_patient_and_a_visit_then_sums_revenue_by_payer()
    {
        var url = await StubAsync();
        var client = ApiStubHost.Seed(url, "customers", new { name = "Paul Côté", email = "paul@exemple.ca" });
        ApiStubHost.Seed(url, "payroll/employees", new { firstName = "Hélène", lastName = "Dupuis", status = "Active" });
        // A billed visit with the Saaq payer kind is seeded so the revenue summary later shows a
        // second payer line beside the visit created here.
        ApiStubHost.Seed(url, "medical/visits", new { visitNumber = "V-SAAQ", visitDate = DateTime.Today.ToString("yyyy-MM-dd"), payerKind = "Saaq", status = "Billed", totalAmount = 120m, paidByPayer = 100m });
        var (_, vue) = await OuvrirAsync<MedicalClinicView>(ModuleId.MedicalClinic);
        var etat = Named<TextBlock>(vue, "StatusText");
        await Until(() => etat.Text?.Contains("patient(s)") == true);
        // The act code list is already filled by the time the status reports patients.
        Assert.Contains(Lignes<MedicalActCode>(vue, "ActCodesList"), c => c.Code == "9162");

        await Named<PartyPicker>(vue, "PatientCustomerPicker").SelectByIdAsync(client);
        Named<TextBox>(vue, "RamqNumberBox").Text = "COTP12345678";
        Click(Bouton(vue, "+ Ajouter patient"));
        await Until(() => Lignes<MedicalPatient>(vue, "PatientsList").Any(p => p.FullName == "Paul Côté"));

        Click(Bouton(vue, "+ Créer visite"));
        // Without a patient and a professional, the view refuses before any API call, so the
        // status text is set synchronously and is checked without waiting.
        Assert.Equal("Patient et professionnel requis.", etat.Text);
        // The API refuses a visit without a patient too, which is checked by posting raw JSON that
        // holds only a payer kind.
        var refus = await new TenantApiClient(AppState.Current).SendJsonAsync(HttpMethod.Post, "/api/MedicalVisits", "{\"payerKind\":\"Ramq\"}");
        Assert.Contains("Choisissez le patient", await refus!.Content.ReadAsStringAsync());

        foreach (var (liste, texte) in new[] { ("VisitPatientCombo", "Paul Côté"), ("VisitProfessionalCombo", "Hélène Dupuis") })
        {
            var combo = Named<ComboBox>(vue, liste);
            // Items are matched by their ToString text containing the name, so each combo item's
            // display must include the person's name.
            combo.SelectedIndex = combo.Items.Cast<object>().ToList().FindIndex(o => o.ToString()!.Contains(texte));
        }
        // Index 3 of the payer combo corresponds to WorkersComp, as the next wait confirms.
        Named<ComboBox>(vue, "VisitPayerCombo").SelectedIndex = 3;
        Click(Bouton(vue, "+ Créer visite"));
        await Until(() => Lignes<MedicalVisit>(vue, "VisitsList").Any(v => v.PatientName == "Paul Côté" && v.ProfessionalName == "Hélène Dupuis"
            && v.PayerKind == MedicalPayerType.WorkersComp));

        Click(Bouton(vue, "📊 Calculer les revenus"));
        await Until(() => Tous<TextBlock>(Named<StackPanel>(vue, "RevenueDetailPanel")).Any(t => t.Text!.StartsWith("SAAQ : 1 visite(s)")));
        // The WorkersComp visit created here is expected on the first detail line, shown as
        // CNESST, and the seeded Saaq visit on another line.
        Assert.StartsWith("CNESST : 1 visite(s)", Tous<TextBlock>(Named<StackPanel>(vue, "RevenueDetailPanel"))[0].Text);
    }

    [AvaloniaFact]
    public async Task Body_shop_estimate_decoded_created_analysed_with_a_part_reviewed_and_quoted()
    {
        var url = await StubAsync();
        var client = ApiStubHost.Seed(url, "customers", new { name = "Carrosserie client", email = "client@exemple.ca" });
        var (shell, vue) = await OuvrirAsync<BodyShopEstimateView>(ModuleId.BodyShopEstimating);
        Named<TextBox>(vue, "VinBox").Text = "2HGFC2F59KH000001";
        Click(Named<Button>(vue, "DecodeVinBtn"));
        // Decoding the typed VIN fills in the make and the year; the model is not filled and is
        // typed next.
        await Until(() => Named<TextBox>(vue, "MakeBox").Text == "Honda" && Named<NumericUpDown>(vue, "YearBox").Value == 2019);
        Named<TextBox>(vue, "ModelBox").Text = "Civic";
        await Named<PartyPicker>(vue, "CustomerPicker").SelectByIdAsync(client);
        Click(Bouton(vue, "+ Créer le dossier"));
        // Once the file is created, the active vehicle line ends with year, make and model.
        await Until(() => Named<TextBlock>(vue, "ActiveVehicleText").Text!.EndsWith("2019 Honda Civic"));

        var api = new TenantApiClient(AppState.Current);
        // The new estimate is found by its VIN and Draft status, and its id is then used for the
        // direct photo upload.
        var id = (await api.ListBodyEstimatesAsync()).First(e => e.Vin == "2HGFC2F59KH000001" && e.Status == BodyEstimateStatus.Draft).Id;
        var envoi = await api.UploadBodyPhotosAsync(id, [("aile-avant.jpg", new byte[] { 1, 2, 3 }), ("devis.pdf", new byte[] { 4 })]);
        // Of the two files sent, one is counted as uploaded and one ends up in the skipped list.
        Assert.Equal((1, 1), (envoi!.Uploaded, envoi.Skipped!.Count));
        Click(Named<Button>(vue, "AnalyzeBtn"));
        // Analysis adds lines, and each line gets a 🔧 button, so the appearance of that button
        // marks the end of the analysis.
        await Until(() => Tous<Button>(vue).Any(b => b.Content as string == "🔧"));

        Click(Tous<Button>(vue).First(b => b.Content as string == "🔧"));
        var boite = await DialogueAsync(shell);
        Tous<TextBox>(boite)[0].Text = "71101-TBA-A00";
        // The dialog's text boxes are used by position: the first takes the part number, the third
        // takes the unit price of 200.
        Tous<TextBox>(boite)[2].Text = "200";
        Click(Bouton(boite, "Rattacher la pièce"));
        await Until(() => Lignes<EstimateLine>(vue, "LinesList").Any(l => l.PartNumber == "71101-TBA-A00"));

        Click(Named<Button>(vue, "ReviewAllBtn"));
        // "Review all" marks every line reviewed; the list is polled until All holds.
        await Until(() => Lignes<EstimateLine>(vue, "LinesList").All(l => l.IsReviewed));

        // The line unticked is saved excluded and the quote refused; ticked again, it is quoted.
        async Task Cocher(bool retenue)
        {
            var ligne = Lignes<EstimateLine>(vue, "LinesList").Single();
            await Until(() => Tous<CheckBox>(vue).Any(c => c.DataContext == ligne && c.IsLoaded));
            Tous<CheckBox>(vue).First(c => c.DataContext == ligne).IsChecked = retenue;
            // Saving reloads the list with new row objects, so the wait looks for an instance
            // other than ligne whose IsExcluded flag matches the tick.
            await Until(() => Lignes<EstimateLine>(vue, "LinesList").Single() is { } l && l != ligne && l.IsExcluded == !retenue);
        }
        await Cocher(false);
        Click(Named<Button>(vue, "QuoteBtn"));
        // With its only line excluded, the quote is refused and the API's message is shown after
        // the "Soumission non produite" prefix.
        await Until(() => Named<TextBlock>(vue, "ErrorBannerText").Text == "Soumission non produite : Aucune ligne retenue : la soumission ne peut pas être vide.");
        await Cocher(true);
        Click(Named<Button>(vue, "QuoteBtn"));
        await Until(() => Named<TextBlock>(vue, "StatusText").Text?.StartsWith("Soumission SOU-") == true);
        // 1 h × 95 $ + pièce 200 $ majorée de 25 % = 345 $ ; TPS 4,75 + 12,50 et TVQ 9,48 + 24,94, arrondies ligne par ligne.
        var soumission = (await api.GetTenantAsync<List<JsonElement>>("quotes"))!.Last(q => q.GetProperty("bodyEstimateId").GetString() == id.ToString());
        // The total checks per-line rounding: 345 plus the four rounded tax amounts, 51.67 in all,
        // gives 396.67.
        Assert.Equal((345m, 396.67m), (soumission.GetProperty("subtotal").GetDecimal(), soumission.GetProperty("total").GetDecimal()));
    }

    [AvaloniaFact]
    public async Task Stand_in_refuses_a_lease_ending_before_it_starts_and_prices_a_body_line_with_paint_materials_and_part_markup()
    {
        var url = await StubAsync();
        // Opening a shell sets AppState.Current, which the API client below is built from.
        await ShellAsync(ModuleId.RealEstate);
        var api = new TenantApiClient(AppState.Current);
        var propriete = ApiStubHost.Seed(url, "real-estate/properties", new { code = "ER-1", name = "Plex", addressLine1 = "1 rue A", city = "Québec" });
        // An end date one day before the start date makes the call throw ApiRefusException,
        // carrying the server's message.
        var bail = await Assert.ThrowsAsync<ApiRefusException>(() => api.SendTenantAsync<JsonElement>(HttpMethod.Post, "real-estate/leases", new
        {
            propertyId = propriete, tenantCustomerId = Guid.NewGuid(), monthlyRent = 800, startDate = new DateTime(2026, 7, 1), endDate = new DateTime(2026, 6, 30)
        }));
        Assert.Equal("La date de fin du bail précède sa date de début.", bail.Message);

        var dossier = await api.CreateBodyEstimateAsync(new CreateBodyEstimateDto { CustomerId = Guid.NewGuid(), VehicleMake = "Mazda", VehicleModel = "3", VehicleYear = 2020 });
        await api.AddBodyLineAsync(dossier.Id, new UpsertBodyLineDto { Description = "Pare-chocs", LaborHours = 2, PaintHours = 1, PartUnitPrice = 100, IsReviewed = true });
        // The line is read back from the saved estimate, so LineTotal and PartsCost are the values
        // the server computed; PartsCost is the marked-up part alone, 100 × 1.25.
        var ligne = (await api.GetBodyEstimateAsync(dossier.Id)).Lines.Single();
        // 2 h × 95 + peinture 1 h × 95 + matériaux 1 h × 42 + pièce 100 × 1,25 = 452 $.
        Assert.Equal((452m, 125m), (ligne.LineTotal, ligne.PartsCost));
    }
}
