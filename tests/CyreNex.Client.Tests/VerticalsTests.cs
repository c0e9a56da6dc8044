using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

/// <summary>Garderie, clinique médicale, immobilier (RL-31) et estimation carrosserie, depuis la coquille.</summary>
public class VerticalsTests
{
    private static async Task<(ShellWindow Shell, T Vue)> OuvrirAsync<T>(ModuleId module) where T : Control
    {
        var shell = await ShellAsync(module);
        shell.NavigateToModuleByKey(module.ToString());
        var vue = Find<T>(shell);
        await Until(() => vue.IsLoaded);
        return (shell, vue);
    }

    private static Button Bouton(Control racine, string texte) => Find<Button>(racine, b => b.Content as string == texte);

    /// <summary>La dernière boîte ouverte par la coquille, une fois affichée.</summary>
    private static async Task<Window> BoiteAsync(ShellWindow shell)
    {
        await Until(() => shell.OwnedWindows.Count > 0);
        return shell.OwnedWindows[^1];
    }

    private static async Task AttendreAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++) await Task.Delay(50);
        Assert.True(await condition());
    }

    private static IEnumerable<T> Lignes<T>(Control vue, string liste) => (Named<ItemsControl>(vue, liste).ItemsSource ?? Array.Empty<T>()).OfType<T>();

    private static List<T> Tous<T>(Control racine) where T : Control => racine.GetLogicalDescendants().OfType<T>().ToList();

    [AvaloniaFact]
    public async Task Real_estate_property_and_lease_from_the_dialogs_then_the_month_rent_is_generated()
    {
        var url = await StubAsync();
        ApiStubHost.Seed(url, "customers", new { name = "Julie Fortin", email = "julie@exemple.ca" });
        var (shell, vue) = await OuvrirAsync<RealEstateView>(ModuleId.RealEstate);
        await Until(() => Named<TextBlock>(vue, "KpiPropertiesText").Text != "—");

        Click(Bouton(vue, "➕ Nouvelle propriété"));
        var boite = await BoiteAsync(shell);
        var champs = Tous<TextBox>(boite);
        champs[1].Text = "Duplex Fortin";
        champs[2].Text = "12 rue des Érables";
        champs[3].Text = "Québec";
        champs[4].Text = "G1A 1A1";
        champs[7].Text = "3 000";
        Click(Bouton(boite, "Enregistrer"));
        await Until(() => Lignes<RealEstateView.PropertyRow>(vue, "PropertiesList").Any(p => p.Name == "Duplex Fortin"));

        Click(Bouton(vue, "➕ Nouveau bail"));
        boite = await BoiteAsync(shell);
        var listes = Tous<ComboBox>(boite);
        listes[0].SelectedIndex = listes[0].ItemCount - 1;
        listes[1].SelectedIndex = listes[1].ItemCount - 1;
        var dates = Tous<DatePicker>(boite);
        dates[0].SelectedDate = DateTime.Today.AddMonths(-2);
        dates[1].SelectedDate = DateTime.Today.AddMonths(10);
        Tous<TextBox>(boite)[1].Text = "1 250,00";
        Click(Bouton(boite, "Enregistrer"));
        await Until(() => Lignes<RealEstateView.LeaseRow>(vue, "LeasesList").Any(b => b.TenantName == "Julie Fortin"));

        Click(Bouton(vue, "▶ Générer paiements manquants"));
        var api = new TenantApiClient(AppState.Current);
        var bail = (await api.A2GetAsync<List<JsonElement>>("real-estate/leases"))!.Last();
        await AttendreAsync(async () => (await api.A2GetAsync<List<JsonElement>>("real-estate/rent-payments"))!
            .Any(p => p.GetProperty("leaseId").GetString() == bail.GetProperty("id").GetString() && p.GetProperty("amountDue").GetDecimal() == 1250m));
    }

    [AvaloniaFact]
    public async Task Rl31_dialog_lists_the_slip_of_a_lease_and_a_cotenant_raises_case_B()
    {
        var url = await StubAsync();
        var propriete = ApiStubHost.Seed(url, "real-estate/properties", new { code = "RL-P", name = "Triplex", type = "Residential", addressLine1 = "40 rue Cartier", city = "Lévis", postalCode = "G6V 1A1", unitCount = 3 });
        ApiStubHost.Seed(url, "real-estate/leases", new { number = "RL-31-A", propertyId = propriete, unitLabel = "2", status = "Active", monthlyRent = 900,
            startDate = new DateTime(DateTime.Today.Year, 1, 1), endDate = new DateTime(DateTime.Today.Year + 1, 6, 30) });
        var (shell, vue) = await OuvrirAsync<RealEstateView>(ModuleId.RealEstate);

        Click(Bouton(vue, "📄 Relevé 31"));
        var boite = await BoiteAsync(shell);
        string Texte() => string.Join("\n", Tous<TextBlock>(boite).Select(t => t.Text));
        await Until(() => Texte().Contains("Bail RL-31-A : case B = 1, C = app. 2 - 40 rue Cartier, Lévis G6V 1A1"));

        var baux = Tous<ComboBox>(boite)[0];
        baux.SelectedIndex = ((IEnumerable<string>)baux.ItemsSource!).ToList().FindIndex(b => b.StartsWith("RL-31-A"));
        Tous<TextBox>(boite)[1].Text = "Roy";
        Tous<TextBox>(boite)[2].Text = "Luc";
        Click(Bouton(boite, "Ajouter le cotitulaire du bail"));
        await Until(() => Texte().Contains("Bail RL-31-A : case B = 2"));
    }

    [AvaloniaFact]
    public async Task Daycare_enrols_a_child_records_the_day_and_builds_the_yearly_summary()
    {
        var url = await StubAsync();
        var parent = ApiStubHost.Seed(url, "customers", new { name = "Marie Gagnon", email = "marie@exemple.ca" });
        var (_, vue) = await OuvrirAsync<DaycareView>(ModuleId.Daycare);
        await Until(() => Named<TextBlock>(vue, "StatusText").Text?.Contains("inscrit") == true);

        Named<TextBox>(vue, "FirstNameBox").Text = "Léa";
        Named<TextBox>(vue, "LastNameBox").Text = "Gagnon";
        Named<DatePicker>(vue, "BirthPicker").SelectedDate = new DateTime(2022, 3, 4);
        Named<CheckBox>(vue, "SubsidizedBox").IsChecked = false;
        Named<NumericUpDown>(vue, "DailyRateBox").Value = 40m;
        Named<TextBox>(vue, "AllergiesBox").Text = "arachides";
        Click(Bouton(vue, "+ Inscrire l'enfant"));
        await Until(() => Named<TextBlock>(vue, "StatusText").Text!.StartsWith("Inscription refusée : Le parent payeur"));

        await Named<CyreNex.Client.App.Views.Controls.PartyPicker>(vue, "ParentPicker").SelectByIdAsync(parent);
        Named<TextBox>(vue, "FirstNameBox").Text = "Léa";
        Click(Bouton(vue, "+ Inscrire l'enfant"));
        await Until(() => Lignes<DaycareAttendanceRow>(vue, "AttendanceEntryList").Any(r => r.Title == "Léa Gagnon"));
        Assert.Contains("Léa Gagnon : arachides", Named<TextBlock>(vue, "SafetyAlertText").Text);

        var ligne = Lignes<DaycareAttendanceRow>(vue, "AttendanceEntryList").Single(r => r.Title == "Léa Gagnon");
        (ligne.PendingEntryHour, ligne.PendingExitHour, ligne.PendingExitMinute) = (7m, 16m, 30m);
        Find<TabItem>(vue, t => t.Header as string == "Présences").IsSelected = true;
        await Until(() => Tous<Button>(vue).Any(b => b.Tag == ligne));
        Click(Tous<Button>(vue).First(b => b.Tag == ligne));
        await Until(() => Lignes<DaycareAttendanceRow>(vue, "AttendanceEntryList").Any(r => r.CloseSummary == "Déjà saisi : 07:00 → 16:30"));

        Find<TabItem>(vue, t => t.Header as string == "Relevé annuel").IsSelected = true;
        Named<NumericUpDown>(vue, "YearBox").Value = DateTime.Today.Year;
        Click(Bouton(vue, "📄 Générer le relevé"));
        await Until(() => Lignes<DaycareChildSummaryDto>(vue, "SummaryList").Any(c => c.DisplayName == "Léa Gagnon"));
        var releve = Lignes<DaycareChildSummaryDto>(vue, "SummaryList").Single(c => c.DisplayName == "Léa Gagnon");
        Assert.Equal((1, 40m, true), (releve.Days, releve.Total, releve.MissingSin));
        Assert.Contains("Léa Gagnon", Named<TextBlock>(vue, "MissingSinText").Text);
    }
}
