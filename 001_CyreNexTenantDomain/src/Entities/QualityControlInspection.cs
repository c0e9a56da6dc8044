namespace CyreNex.Tenant.Domain.Entities;

/// <summary>D4 — Quality-control inspection against a work order.</summary>
public sealed class QualityControlInspection
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public Guid WorkOrderId { get; set; }
    public ProductionWorkOrder? WorkOrder { get; set; }
    /// <summary>
    /// DateTime.Today is local server time with no time zone, unlike the UTC stamps on other
    /// records, so the default date follows the host's clock.
    /// </summary>
    public DateTime InspectionDate { get; set; } = DateTime.Today;
    public string InspectorEmail { get; set; } = "";
    /// <summary>
    /// Decimal rather than int, so a sample can be measured in fractional units; DefectsFound uses
    /// the same unit.
    /// </summary>
    public decimal SampleSize { get; set; }
    public decimal DefectsFound { get; set; }
    /// <summary>QC inspection result.</summary>
    public QcInspectionResult Result { get; set; }
    public string? ChecklistJson { get; set; }
    public string? Photos { get; set; }
    public string? Notes { get; set; }
    /// <summary>Standard the sample is compared against.</summary>
    public string Standard { get; set; } = "";
    /// <summary>True when QA approved a deviation against the standard.</summary>
    public bool DeviationApprovedByQa { get; set; }
}
