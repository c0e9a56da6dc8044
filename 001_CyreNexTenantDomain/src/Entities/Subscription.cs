/*
 * Holds a customer subscription: a monthly price, a billing cycle in months, a status, start and
 * end dates and an optional cancellation reason.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Abonnement d'un client : un prix par mois, facturé tous les <see cref="BillingCycleMonths"/> mois.</summary>
public sealed class Subscription
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public decimal MonthlyPrice { get; set; }
    public int BillingCycleMonths { get; set; } = 1;
    public string Currency { get; set; } = "CAD";
    public SubscriptionStatus Status { get; set; }
    public DateTime StartDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Nullable with no default, unlike StartDate, which is set to today at construction.
    /// </summary>
    public DateTime? NextBillingDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? CancellationReason { get; set; }
}
