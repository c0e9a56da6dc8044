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
        return (shell, Find<T>(shell));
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
}
