namespace CyreNex.Tenant.Domain.Entities;


/// <summary>
/// A proposed pay-equity adjustment against one category's annual salary — the remediation the
/// mandatory review prompts when the gap between the male and female salary is material.
/// </summary>
public sealed class PayEquityAdjustment
{
    public Guid Id { get; set; }
    /// <summary>
    /// Refers to a PayEquityCategory by id. No navigation property is declared, so the link is by
    /// key only.
    /// </summary>
    public Guid CategoryId { get; set; }
    /// <summary>Additional annual salary to close the gap.</summary>
    public decimal AnnualAmount { get; set; }
    public PayEquityAdjustmentStatus Status { get; set; } = PayEquityAdjustmentStatus.Proposed;
    /// <summary>
    /// Null until a date is chosen. Nothing here requires a date once Status moves past Proposed.
    /// </summary>
    public DateTime? EffectiveDate { get; set; }
    public string? Note { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// A posted (snapshotted) pay-equity report — the signed-off exhibit of the review, with its
/// next periodic-review due date.
/// </summary>
public sealed class PayEquityPosting
{
    public Guid Id { get; set; }
    /// <summary>Frozen plain-text report as posted.</summary>
    public string ReportText { get; set; } = "";
    /// <summary>
    /// PostedAtUtc has no default, unlike most timestamps in this model, so the posting code must
    /// set it.
    /// </summary>
    public DateTime PostedAtUtc { get; set; }
    /// <summary>The mandatory recurrence anchor — the next periodic review is due by this date.</summary>
    public DateTime NextReviewDueUtc { get; set; }
    public string? PostedByEmail { get; set; }
}
