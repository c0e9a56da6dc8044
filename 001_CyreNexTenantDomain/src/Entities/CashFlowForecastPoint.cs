namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// M16 — Cash flow forecast: a point-in-time projection for a given day. A derived snapshot,
/// never the source of truth.
/// </summary>
public sealed class CashFlowForecastPoint
{
    public Guid Id { get; set; }
    /// <summary>
    /// One row per forecast day; rows can be recalculated and replaced.
    /// </summary>
    public DateTime ForecastDate { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal ExpectedInflows { get; set; }
    public decimal ExpectedOutflows { get; set; }
    /// <summary>
    /// NetChange equals inflows less outflows, and ProjectedBalance equals the opening balance plus
    /// NetChange; for example 10,000 + 4,000 − 6,000 gives a net of −2,000 and a balance of 8,000.
    /// </summary>
    public decimal NetChange { get; set; }
    public decimal ProjectedBalance { get; set; }
    /// <summary>
    /// Low and high bounds around ProjectedBalance.
    /// </summary>
    public decimal ConfidenceLow { get; set; }
    public decimal ConfidenceHigh { get; set; }
    /// <summary>Projection method used, e.g. "linear".</summary>
    public string Method { get; set; } = "linear";
    public DateTime CalculatedAtUtc { get; set; } = DateTime.UtcNow;
}
