using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Calcule les statistiques du jour a partir de la liste des factures renvoyee par l'API,
/// filtree sur IssueDate == today.
/// </summary>
public static class DailyStatsService
{
    public static async Task<DailyStats> ComputeAsync()
    {
        // Captured once so every filter compares against the same date, even if the call runs
        // across midnight.
        var today = DateTime.Today;
        try
        {
            var invoices = await MobileExtClient.ListInvoicesAsync();
            var todays = invoices.Where(i => i.IssueDate.Date == today).ToList();
            // Both the accented and unaccented spellings count as paid. Revenue is the full Total
            // of these invoices, not amounts received today.
            var paid = todays.Where(i => i.Status is "Payee" or "Payée").ToList();
            var paidTotal = paid.Sum(i => i.Total);

            // Overdue : factures emises il y a plus de 30 jours avec balance > 0
            var overdueInv = invoices.Where(i =>
                (i.Status == "Envoyée" || i.Status == "Envoyee" || i.Status == "Partielle" || i.Status == "En retard")
                && i.IssueDate < today.AddDays(-30) && i.Balance > 0m).ToList();

            // NewCustomersToday is always 0 here because only invoices are read.
            return new DailyStats(
                InvoicesCreatedToday: todays.Count,
                InvoicesPaidToday: paid.Count,
                RevenueToday: paidTotal,
                NewCustomersToday: 0,
                OverdueCount: overdueInv.Count,
                OverdueTotal: overdueInv.Sum(i => i.Balance));
        }
        catch
        {
            // Fallback gracieux : 0 partout. Ne pas crasher le HomePage si l'API est en panne.
            return new DailyStats(0, 0, 0m, 0, 0, 0m);
        }
    }

    /// <summary>
    /// An all-zero value also stands for "API unreachable", because the catch returns exactly that.
    /// </summary>
    public sealed record DailyStats(
        int InvoicesCreatedToday,
        int InvoicesPaidToday,
        decimal RevenueToday,
        int NewCustomersToday,
        int OverdueCount,
        decimal OverdueTotal);
}
