using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Chargement des métiers, des heures du mois en cours et des employés de la paie.</summary>
public partial class CcqView
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>Client HTTP du locataire ; les routes s'écrivent depuis la racine du serveur (« /api/tenant/… »).</summary>
    private static HttpClient NewClient()
    {
        var http = A1Commun.NewHttp();
        http.BaseAddress = new Uri(AppState.Current.ApiBaseUrl.TrimEnd('/') + "/");
        return http;
    }

    private void OnRefresh(object? sender, RoutedEventArgs e) => _ = LoadAsync();

    private async Task LoadAsync()
    {
        try
        {
            using var http = NewClient();
            var from = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var trades = await http.GetFromJsonFrAsync<List<JsonElement>>("/api/tenant/ccq/trades") ?? new();
            var entries = await http.GetFromJsonFrAsync<List<JsonElement>>(
                $"/api/tenant/ccq/entries?from={from:yyyy-MM-dd}&to={DateTime.Today:yyyy-MM-dd}") ?? new();
            var employees = await http.GetFromJsonFrAsync<List<JsonElement>>("/api/tenant/payroll/employees") ?? new();

            TradesList.ItemsSource = trades.Select(t => new TradeRow(Guid.Parse(A1Commun.Str(t, "id")), A1Commun.Str(t, "code"), A1Commun.Str(t, "name"),
                SectorLabel(A1Commun.Str(t, "sector")), $"{A1Commun.Dec(t, "baseRate"):C2}", A1Commun.Dec(t, "contribution").ToString("P2", Fr))).ToList();
            EntriesList.ItemsSource = entries.Select(x => new EntryRow(Guid.Parse(A1Commun.Str(x, "id")), A1Commun.Str(x, "workDate").Split('T')[0],
                A1Commun.Str(x, "employeeName"), A1Commun.Str(x, "tradeName"), $"{A1Commun.Dec(x, "regularHours"):0.0}", $"{A1Commun.Dec(x, "overtimeHours"):0.0}",
                $"{A1Commun.Dec(x, "grossPay"):C2}", $"{A1Commun.Dec(x, "ccqContribution"):C2}")).ToList();
            EntryTradeCombo.ItemsSource = trades.Select(t => new ComboBoxItem
            { Content = $"{A1Commun.Str(t, "code")} — {A1Commun.Str(t, "name")}", Tag = Guid.Parse(A1Commun.Str(t, "id")) }).ToList();
            EntryEmployeeCombo.ItemsSource = employees.Select(x => new ComboBoxItem
            { Content = $"{A1Commun.Str(x, "firstName")} {A1Commun.Str(x, "lastName")}", Tag = Guid.Parse(A1Commun.Str(x, "id")) }).ToList();
            StatusText.Text = $"({trades.Count} métiers · {entries.Count} entrées ce mois-ci)";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex); }
    }

    /// <summary>Libellé français du secteur, repris de la liste du formulaire.</summary>
    private string SectorLabel(string sector) =>
        TradeSectorCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => Equals(i.Tag, sector))?.Content as string ?? sector;

    private IDataTemplate BuildTradeRowTemplate() => new FuncDataTemplate<TradeRow>((_, _) => BuildTradeRow());

    private IDataTemplate BuildEntryRowTemplate() => new FuncDataTemplate<EntryRow>((_, _) => BuildEntryRow());

    private sealed record TradeRow(Guid Id, string Code, string Name, string SectorLabel, string HourlyRateText, string ContribRateText);

    private sealed record EntryRow(Guid Id, string WorkDateText, string EmployeeName, string TradeName, string RegularHoursText,
        string OvertimeHoursText, string GrossPayText, string CcqContributionText);
}
