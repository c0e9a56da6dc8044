/*
 * Declares three immutable records with value equality, carrying customer totals, invoice
 * summaries and monthly revenue amounts.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Client.App.Services
{
    /// <summary>
    /// Total is nullable here, unlike RecentInvoice.Total.
    /// </summary>
    public sealed record TopCustomer(Guid Id, string Name, decimal? Total, int InvoiceCount);
    public sealed record RecentInvoice(Guid Id, string Number, string Customer, DateTime Date, decimal Total, decimal Balance, string Status);
    public sealed record MonthlyRevenuePoint(DateTime Month, decimal Revenue);
}
