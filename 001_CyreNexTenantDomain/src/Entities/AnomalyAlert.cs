namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Pattern-based anomaly/duplication alert in the books: it decides nothing,
/// it only points the employee/admin to it (detect → show → human decides).
/// </summary>
public sealed class AnomalyAlert
{
    public Guid Id { get; set; }
    public AnomalyKind Kind { get; set; }
    public AnomalySeverity Severity { get; set; } = AnomalySeverity.Medium;
    /// <summary>
    /// Status tracks the review; the alert itself changes nothing in the books.
    /// </summary>
    public AnomalyStatus Status { get; set; }
    /// <summary>Type of the entity the anomaly concerns (e.g. "VendorBill").</summary>
    public string EntityType { get; set; } = "";
    /// <summary>
    /// EntityType tells which table this Id belongs to; there is no foreign key here.
    /// </summary>
    public Guid EntityId { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>Monetary value affected, for sorting in UI (never the source of truth).</summary>
    public decimal? Amount { get; set; }
    /// <summary>
    /// Time of detection, set when the alert is created.
    /// </summary>
    public DateTime DetectedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>Reviewer, note and timestamp of the review.</summary>
    public string? ReviewedByEmail { get; set; }
    public string? ReviewNotes { get; set; }
    /// <summary>
    /// The three review fields stay null until someone reviews the alert.
    /// </summary>
    public DateTime? ReviewedAtUtc { get; set; }
    /// <summary>JSON list of the other related entities (e.g. the second duplicated invoice),
    /// for traceability.</summary>
    public string? RelatedEntityIdsJson { get; set; }
}
