/*
 * Stores lockable accounting periods with their close checklist and audit trail. ClosePeriodTask
 * and ClosePeriodLog rows point back to a period through ClosePeriodId, and the period itself
 * records who closed or reopened it, when, and why.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A lockable accounting period.</summary>
public sealed class ClosePeriod
{
    public Guid Id { get; set; }
    public ClosePeriodKind Kind { get; set; }
    public int Year { get; set; }
    public int Index { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// New periods start Open, and the closed and reopened stamps below stay null until something
    /// sets them.
    /// </summary>
    public ClosePeriodStatus Status { get; set; } = ClosePeriodStatus.Open;
    public DateTime? ClosedAtUtc { get; set; }
    public string? ClosedByEmail { get; set; }
    public DateTime? ReopenedAtUtc { get; set; }
    public string? ReopenedByEmail { get; set; }
    public string? ReopenReason { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>Checklist item attested (or waived) while closing a period.</summary>
public sealed class ClosePeriodTask
{
    public Guid Id { get; set; }
    public Guid ClosePeriodId { get; set; }
    public string TaskKey { get; set; } = "";
    /// <summary>
    /// Attested and Waived are independent flags, and nothing in this entity makes them mutually
    /// exclusive.
    /// </summary>
    public bool Attested { get; set; }
    public bool Waived { get; set; }
    public string? Note { get; set; }
    public string? ByEmail { get; set; }
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>Audit record for period close / reopen actions.</summary>
public sealed class ClosePeriodLog
{
    public Guid Id { get; set; }
    public Guid ClosePeriodId { get; set; }
    public string Action { get; set; } = ""; // "close" | "reopen" | "reattest"
    public string? ByEmail { get; set; }
    public string? Detail { get; set; }
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
}
