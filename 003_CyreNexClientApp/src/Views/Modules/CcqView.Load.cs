/*
 * Loads the CCQ screen's data as raw JSON: trades, hour entries from the first of the current
 * month through today, and payroll employees. Each list is then projected into display rows or
 * combo items. Trades feed both the trades list and the trade combo, while employees feed only the
 * employee combo. Any failure, in a request or in Guid.Parse on an id, stops the load at that
 * point and shows a friendly message in the status line. Lists assigned before the failure keep
 * their new items.
 */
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
    /// <summary>
    /// Only the contribution percentage uses this culture; the C2 amounts are formatted with the
    /// current culture.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>Client HTTP du locataire ; les routes s'écrivent depuis la racine du serveur (« /api/tenant/… »).</summary>
    private static HttpClient NewClient()
    {
        var http = ModuleCommun.NewHttp();
        // Trims trailing slashes and adds exactly one, so the base always ends in a single slash;
        // the routes start with "/" and resolve from the server root.
        http.BaseAddress = new Uri(AppState.Current.ApiBaseUrl.TrimEnd('/') + "/");
        return http;
    }

    /// <summary>
    /// Fire-and-forget is acceptable because LoadAsync catches every exception itself.
    /// </summary>
    private void OnRefresh(object? sender, RoutedEventArgs e) => _ = LoadAsync();

    private async Task LoadAsync()
    {
        try
        {
            // A fresh client is created for each load and disposed when the load ends.
            using var http = NewClient();
            // On day 17 of a month, the request covers days 1 to 17 of that same month.
            var from = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // A null response becomes an empty list, so the counts show 0 instead of failing.
            var trades = await http.GetFromJsonFrAsync<List<JsonElement>>("/api/tenant/ccq/trades") ?? new();
            var entries = await http.GetFromJsonFrAsync<List<JsonElement>>(
                $"/api/tenant/ccq/entries?from={from:yyyy-MM-dd}&to={DateTime.Today:yyyy-MM-dd}") ?? new();
            var employees = await http.GetFromJsonFrAsync<List<JsonElement>>("/api/tenant/payroll/employees") ?? new();

            // Contribution is a fraction that P2 multiplies by 100: 0.0725 shows as 7,25 with a
            // percent sign in fr-CA.
            TradesList.ItemsSource = trades.Select(t => new TradeRow(Guid.Parse(ModuleCommun.Str(t, "id")), ModuleCommun.Str(t, "code"), ModuleCommun.Str(t, "name"),
                SectorLabel(ModuleCommun.Str(t, "sector")), $"{ModuleCommun.Dec(t, "baseRate"):C2}", ModuleCommun.Dec(t, "contribution").ToString("P2", Fr))).ToList();
            // Splitting at 'T' keeps only the date part of an ISO timestamp.
            EntriesList.ItemsSource = entries.Select(x => new EntryRow(Guid.Parse(ModuleCommun.Str(x, "id")), ModuleCommun.Str(x, "workDate").Split('T')[0],
                ModuleCommun.Str(x, "employeeName"), ModuleCommun.Str(x, "tradeName"), $"{ModuleCommun.Dec(x, "regularHours"):0.0}", $"{ModuleCommun.Dec(x, "overtimeHours"):0.0}",
                $"{ModuleCommun.Dec(x, "grossPay"):C2}", $"{ModuleCommun.Dec(x, "ccqContribution"):C2}")).ToList();
            // Tag holds the trade's Guid, so the selected item gives the id directly.
            EntryTradeCombo.ItemsSource = trades.Select(t => new ComboBoxItem
            { Content = $"{ModuleCommun.Str(t, "code")} — {ModuleCommun.Str(t, "name")}", Tag = Guid.Parse(ModuleCommun.Str(t, "id")) }).ToList();
            EntryEmployeeCombo.ItemsSource = employees.Select(x => new ComboBoxItem
            { Content = $"{ModuleCommun.Str(x, "firstName")} {ModuleCommun.Str(x, "lastName")}", Tag = Guid.Parse(ModuleCommun.Str(x, "id")) }).ToList();
            // Counts come from the raw lists, so they match the rows just built.
            StatusText.Text = $"({trades.Count} métiers · {entries.Count} entrées ce mois-ci)";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex); }
    }

    /// <summary>Libellé français du secteur, repris de la liste du formulaire.</summary>
    private string SectorLabel(string sector) =>
        TradeSectorCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => Equals(i.Tag, sector))?.Content as string ?? sector;

    /// <summary>
    /// The row object is not passed to BuildTradeRow; the built controls receive it through their
    /// DataContext.
    /// </summary>
    private IDataTemplate BuildTradeRowTemplate() => new FuncDataTemplate<TradeRow>((_, _) => BuildTradeRow());

    private IDataTemplate BuildEntryRowTemplate() => new FuncDataTemplate<EntryRow>((_, _) => BuildEntryRow());

    /// <summary>
    /// Holds text that is already formatted, so the row templates only display strings.
    /// </summary>
    private sealed record TradeRow(Guid Id, string Code, string Name, string SectorLabel, string HourlyRateText, string ContribRateText);

    private sealed record EntryRow(Guid Id, string WorkDateText, string EmployeeName, string TradeName, string RegularHoursText,
        string OvertimeHoursText, string GrossPayText, string CcqContributionText);
}
