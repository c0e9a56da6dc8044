namespace CyreNex.Tenant.Domain.Entities;

/// <summary>D3 — Historical trace of an MRP engine run.</summary>
public sealed class MrpRunResult
{
    public Guid Id { get; set; }
    /// <summary>
    /// Stored in UTC, unlike the local InspectionDate used by quality inspections.
    /// </summary>
    public DateTime RunAtUtc { get; set; } = DateTime.UtcNow;
    public string RunByEmail { get; set; } = "";
    /// <summary>
    /// Planning horizon in days; a run with no explicit horizon looks 90 days ahead.
    /// </summary>
    public int HorizonDays { get; set; } = 90;
    public int ProductsAnalyzed { get; set; }
    public int ProposalsGenerated { get; set; }
    public int PurchaseOrdersProposed { get; set; }
    public int WorkOrdersProposed { get; set; }
    /// <summary>Full summary of the proposals generated, as a JSON string.</summary>
    public string? SummaryJson { get; set; }
    /// <summary>
    /// Null while the run has no recorded duration.
    /// </summary>
    public TimeSpan? Duration { get; set; }
}
