namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Tax declaration generated from the accounting data.</summary>
public sealed class TaxFiling
{
    public Guid Id { get; set; }
    public TaxFilingType Type { get; set; }
    public TaxFilingStatus Status { get; set; }
    /// <summary>
    /// Year with either PeriodMonth or PeriodQuarter picks the period; PeriodStart and PeriodEnd
    /// hold the same span as dates.
    /// </summary>
    public int Year { get; set; }
    /// <summary>1..12 for monthly filings.</summary>
    public int? PeriodMonth { get; set; }
    /// <summary>1..4 for quarterly filings.</summary>
    public int? PeriodQuarter { get; set; }
    public DateTime PeriodStart { get; set; }
    /// <summary>End of period.</summary>
    public DateTime PeriodEnd { get; set; }
    public decimal TotalSales { get; set; }
    /// <summary>
    /// TPS is GST and TVQ is QST; each tax keeps its collected amount and its input credit
    /// separately.
    /// </summary>
    public decimal TpsCollected { get; set; }
    public decimal TvqCollected { get; set; }
    public decimal TpsItc { get; set; }
    public decimal TvqItr { get; set; }
    /// <summary>
    /// Net owed is stored, not computed here; for example 1,000.00 collected less 300.00 in credits
    /// gives 700.00.
    /// </summary>
    public decimal NetTpsOwed { get; set; }
    public decimal NetTvqOwed { get; set; }
    /// <summary>Generated files (relative paths under the files root).</summary>
    public string? XmlPath { get; set; }
    public string? PdfPath { get; set; }
    /// <summary>Number received from ministry e-services after the filing is transmitted.</summary>
    public string? ConfirmationNumber { get; set; }
    /// <summary>
    /// Null until the filing is transmitted.
    /// </summary>
    public DateTime? FiledAtUtc { get; set; }
    /// <summary>User who filed.</summary>
    public string? FiledByEmail { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
