namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A depreciable asset as DepreciationCalculator reads it.</summary>
public sealed class FixedAsset
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Depreciation posted so far; the next month's amount is computed from it.</summary>
    public decimal AccumulatedDepreciation { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime AcquisitionDate { get; set; }
    public DateTime? DisposalDate { get; set; }
    public decimal AcquisitionCost { get; set; }
    public decimal ResidualValue { get; set; }
    public DepreciationMethod Method { get; set; } = DepreciationMethod.StraightLine;
    public int UsefulLifeYears { get; set; }
    /// <summary>Annual rate for the declining-balance methods (0.20 = 20 %).</summary>
    public decimal DecliningRate { get; set; }
}
