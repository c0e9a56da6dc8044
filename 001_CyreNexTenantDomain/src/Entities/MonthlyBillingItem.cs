using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Une ligne de frais mensuels engagée par un praticien (commission par RDV, etc.).
/// </summary>
public sealed class MonthlyBillingItem
{
    public Guid Id { get; set; }

    public Guid PractitionerId { get; set; }

    public MonthlyBillingItemType Type { get; set; }

    public string Description { get; set; } = "";

    /// <summary>
    /// The amount is in Currency. Lines with different currencies should not be summed into one
    /// run.
    /// </summary>
    public decimal Amount { get; set; }

    public string Currency { get; set; } = "CAD";

    public MonthlyBillingItemStatus Status { get; set; } = MonthlyBillingItemStatus.Pending;

    public int BillingYear { get; set; }
    /// <summary>
    /// This is paired with BillingYear to identify the billing month, with no date type to bound
    /// it.
    /// </summary>
    public int BillingMonth { get; set; }

    /// <summary>
    /// Regroupement mensuel qui contient cette ligne ; null tant qu'elle n'a pas été facturée.
    /// </summary>
    public Guid? MonthlyBillingRunId { get; set; }
    /// <summary>
    /// This stays null until the line has been paid.
    /// </summary>
    public DateTime? PaidAtUtc { get; set; }

    /// <summary>
    /// Confirmation de rendez-vous à l'origine de la ligne, le cas échéant.
    /// </summary>
    public Guid? BookingConfirmationId { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Regroupement mensuel des frais engagés par un praticien, prélevé en une fois.
/// </summary>
public sealed class MonthlyBillingRun
{
    public Guid Id { get; set; }

    public Guid PractitionerId { get; set; }

    public int BillingYear { get; set; }
    public int BillingMonth { get; set; }

    /// <summary>
    /// TotalAmount is stored, not computed, so it must be kept in step with the items attached to
    /// the run.
    /// </summary>
    public decimal TotalAmount { get; set; }

    public string Currency { get; set; } = "CAD";

    /// <summary>
    /// A run starts as InCharge, while its items start as Pending.
    /// </summary>
    public MonthlyBillingItemStatus Status { get; set; } = MonthlyBillingItemStatus.InCharge;

    public string? StripeChargeId { get; set; }

    public string? StripePaymentIntentId { get; set; }

    /// <summary>
    /// At most one of ChargedAtUtc or FailedAtUtc is expected to describe the run's outcome.
    /// </summary>
    public DateTime? ChargedAtUtc { get; set; }

    public DateTime? FailedAtUtc { get; set; }

    public string? FailureReason { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
