using System.Globalization;
using Avalonia.Media;
using CyreNex.Client.App.Converters;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services.Api;

/// <summary>Les indicateurs du tableau de bord, calculés par le serveur (santé, revenus, créances, dettes, compteurs, anomalies).</summary>
public sealed record DashboardKpis(
    decimal RevenueYtd, decimal RevenueMtd, decimal Receivable, decimal OverdueReceivable, decimal Payable, decimal OverduePayable,
    decimal UpcomingPayable, int TotalCustomers, int TotalVendors, int TotalProducts, int OpenInvoiceCount,
    int HealthScore, string HealthLabel, List<string> Concerns, List<string> Positives, int AnomalyCount, string AnomalyBreakdown);

public enum ActionPriority { Low, Medium, High, Critical }

/// <summary>Une action urgente ; NavigateTo est la clé du module qui la traite (ShellWindow.NavigateToModuleByKey).</summary>
public sealed record ActionItem(ActionPriority Priority, string Icon, string Title, string Detail, decimal Amount, string NavigateTo)
{
    public string AmountLabel => Amount.ToString("C2", CultureInfo.GetCultureInfo("fr-CA"));
    public IBrush AmountColor => Brush.Parse(Priority >= ActionPriority.High ? "#C0392B" : "#1B2733");
    public IBrush Background => Brush.Parse(Priority switch { ActionPriority.Critical => "#FDECEA", ActionPriority.High => "#FFF4E0", _ => "#FFFFFF" });
    public IBrush BorderColor => Brush.Parse(Priority switch { ActionPriority.Critical => "#C0392B", ActionPriority.High => "#D17B3F", _ => "#E2E5EA" });
}

public sealed record TopProduct(string Name, decimal Quantity, decimal Revenue);

/// <summary>Revenus et dépenses d'un mois (reports/monthly-trend).</summary>
public sealed record MonthlyTrendPoint(string Month, decimal Revenue, decimal Expenses);

/// <summary>Les données du tableau de bord, lues du serveur.</summary>
public sealed class DashboardDataService(TenantApiClient api)
{
    public Task<DashboardKpis?> GetDashboardKpisAsync() => api.GetTenantAsync<DashboardKpis>("dashboard/kpis");
    public Task<AgingReport?> GetAgingSummaryAsync() => api.GetAgingReportAsync();
    public async Task<List<MonthlyTrendPoint>> GetMonthlyRevenueAsync() => await api.GetTenantAsync<List<MonthlyTrendPoint>>("reports/monthly-trend") ?? [];
    public async Task<List<ActionItem>> GetActionItemsAsync() => await api.GetTenantAsync<List<ActionItem>>("dashboard/action-items") ?? [];
    public async Task<List<ActivityEntry>> GetRecentActivityAsync() => await api.GetTenantAsync<List<ActivityEntry>>("dashboard/activity") ?? [];

    public async Task<(List<TopCustomer> Clients, List<TopProduct> Produits)> GetTopCardsAsync()
    {
        var clients = await api.GetTenantAsync<List<TopCustomer>>("dashboard/top-customers") ?? [];
        // Les ventes par produit du mois en cours (du premier du mois à aujourd'hui), les 5 premières.
        var ventes = await api.GetTenantAsync<ProduitsVendus>($"reports/sales-by-product?from={DateTime.Today:yyyy-MM-01}&to={DateTime.Today:yyyy-MM-dd}&top=5");
        return (clients, ventes?.Rows ?? []);
    }

    /// <summary>Les 10 dernières factures (invoices/page), leur solde et leur statut en français.</summary>
    public async Task<List<RecentInvoice>> GetRecentInvoicesAsync()
    {
        var page = await api.GetTenantAsync<PageFactures>("invoices/page?skip=0&take=10");
        return page?.Items.Select(f => new RecentInvoice(f.Id, f.Number, f.CustomerName ?? "", f.IssueDate, f.Total, f.Total - f.AmountPaid,
            EnumFrConverter.Libelle(f.Status))).ToList() ?? [];
    }

    private sealed record ProduitsVendus(List<TopProduct> Rows);
    private sealed record PageFactures(List<FactureResume> Items);
    private sealed record FactureResume(Guid Id, string Number, string? CustomerName, DateTime IssueDate, decimal Total, decimal AmountPaid, InvoiceStatus Status);
}
