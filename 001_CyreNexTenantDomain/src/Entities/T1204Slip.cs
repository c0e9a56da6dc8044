namespace CyreNex.Tenant.Domain.Entities;

/// <summary>T1204 information slip per subcontractor and year: boxes 82 (construction services),
/// 84 (other services), 86 (goods) and 88 (total), plus the generated XML file.</summary>
public sealed class T1204Slip
{
    public Guid Id { get; set; }
    public int Year { get; set; }
    public Guid SubcontractorVendorId { get; set; }
    public string SubcontractorName { get; set; } = "";
    public string SubcontractorBn { get; set; } = "";
    /// <summary>
    /// Box amounts are stored separately; nothing here ties Box88_Total to the sum of the other
    /// three.
    /// </summary>
    public decimal Box82_ConstructionService { get; set; }
    public decimal Box84_OtherService { get; set; }
    public decimal Box86_Goods { get; set; }
    public decimal Box88_Total { get; set; }
    public string? XmlPath { get; set; }
    /// <summary>
    /// Free-text status with the three values listed; a new slip starts as draft.
    /// </summary>
    public string Status { get; set; } = "draft"; // draft | generated | transmitted
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
