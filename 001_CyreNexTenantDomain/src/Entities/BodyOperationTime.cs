namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Temps alloué standard par poste (panneau + opération + gravité), carrosserie (spec 3.A).
/// Alimente le temps suggéré dans le devis.
/// </summary>
public sealed class BodyOperationTime
{
    public Guid Id { get; set; }
    public string PanelCode { get; set; } = "";
    public string PanelNameFr { get; set; } = "";
    public string? PanelNameEn { get; set; }
    public DamageSeverity Severity { get; set; } = DamageSeverity.Moderate;
    public BodyOperationType Operation { get; set; }
    /// <summary>
    /// Hours and PaintHours are suggested defaults. The estimate line keeps its own copies, which
    /// can then be edited.
    /// </summary>
    public decimal Hours { get; set; }
    /// <summary>0 si non applicable au poste.</summary>
    public decimal PaintHours { get; set; }
    /// <summary>
    /// RateCategory is free text, with "Body" as the default. It selects which labour rate from the
    /// settings applies.
    /// </summary>
    public string RateCategory { get; set; } = "Body";
    public string? VehicleClass { get; set; }
    public bool IsCustom { get; set; }
    public string? Notes { get; set; }
}
