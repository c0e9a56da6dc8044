namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CCQ monthly declaration: one per organization per month — hours, gross wages and
/// CCQ contributions, plus the generated XML file.</summary>
public sealed class CcqDeclaration
{
    public Guid Id { get; set; }
    /// <summary>
    /// Year and Month pick the declaration period; PeriodStart and PeriodEnd hold the same period
    /// as dates.
    /// </summary>
    public int Year { get; set; }
    public int Month { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public decimal TotalHours { get; set; }
    public decimal TotalGrossWages { get; set; }
    public decimal CcqUnionDues { get; set; }
    public decimal CcqInsuranceFund { get; set; }
    public decimal CcqVacationFund { get; set; }
    public decimal CcqPensionFund { get; set; }
    /// <summary>
    /// Stored as its own value, not computed here from the four CCQ amounts above.
    /// </summary>
    public decimal TotalRemittance { get; set; }
    public string? XmlPath { get; set; }
    public string? ConfirmationNumber { get; set; }
    public DateTime? SubmittedAtUtc { get; set; }
    /// <summary>
    /// Free-text status; only the four values in the trailing comment are meant, and a new record
    /// starts as draft.
    /// </summary>
    public string Status { get; set; } = "draft"; // draft | submitted | accepted | rejected
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
