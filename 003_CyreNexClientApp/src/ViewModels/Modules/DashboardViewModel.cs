/*
 * Loads every dashboard section from the server and publishes them together. LoadAsync starts all
 * seven DashboardDataService requests at once and waits for all of them. Only when every request
 * succeeds does it copy the results into the properties. It then raises one PropertyChanged with
 * an empty name, so bound views reread every property, Status included. If any request fails,
 * Status shows the error and the sections keep their previous values.
 */
using System.ComponentModel;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Services.Api;

namespace CyreNex.Client.App.ViewModels.Modules;

/// <summary>Le tableau de bord : chaque section lue du serveur par DashboardDataService, puis un seul avis de changement.</summary>
public sealed class DashboardViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Built when the view model is constructed, from whatever AppState.Current holds at that
    /// moment.
    /// </summary>
    private readonly DashboardDataService _dataService = new(new TenantApiClient(AppState.Current));

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Status { get; private set; } = "";
    public DashboardKpis? Kpis { get; private set; }
    public AgingReport? Aging { get; private set; }
    public List<MonthlyTrendPoint> MonthlyRevenue { get; private set; } = [];
    public List<ActionItem> ActionItems { get; private set; } = [];
    public List<ActivityEntry> Activity { get; private set; } = [];
    public List<TopCustomer> TopCustomers { get; private set; } = [];
    public List<TopProduct> TopProducts { get; private set; } = [];
    public List<RecentInvoice> RecentInvoices { get; private set; } = [];
    /// <summary>
    /// This property has no notification of its own; it refreshes through the empty-name
    /// notification. For example, 3 items gives "3 action(s) à traiter".
    /// </summary>
    public string ActionItemsSummary => $"{ActionItems.Count} action(s) à traiter";

    public async Task LoadAsync()
    {
        Status = "Chargement...";
        Changed();
        try
        {
            // Every call is started before anything is awaited, so the seven requests run
            // concurrently.
            var kpis = _dataService.GetDashboardKpisAsync();
            var aging = _dataService.GetAgingSummaryAsync();
            var mois = _dataService.GetMonthlyRevenueAsync();
            var actions = _dataService.GetActionItemsAsync();
            var activite = _dataService.GetRecentActivityAsync();
            var top = _dataService.GetTopCardsAsync();
            var factures = _dataService.GetRecentInvoicesAsync();
            // Awaiting WhenAll rethrows a failure from any request, which skips both assignments
            // below.
            await Task.WhenAll(kpis, aging, mois, actions, activite, top, factures);
            (Kpis, Aging, MonthlyRevenue, ActionItems, Activity, RecentInvoices) = (kpis.Result, aging.Result, mois.Result, actions.Result, activite.Result, factures.Result);
            (TopCustomers, TopProducts) = top.Result;
            Status = "Prêt.";
        }
        catch (Exception ex)
        {
            // Only Status changes here; the sections still hold the data from the last successful
            // load.
            Status = $"❌ Erreur : {ex.Message}";
        }
        // Raised after both success and failure, so bindings pick up the final Status.
        Changed();
    }

    /// <summary>Un nom vide : toutes les propriétés ont changé.</summary>
    private void Changed() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
}
