namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Ordre de fabrication tiré d'une nomenclature : quantité prévue et produite, dates prévues et réelles, statut.</summary>
public sealed class ManufacturingOrder
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public Product? Product { get; set; }
    public decimal QuantityToProduce { get; set; }
    public decimal QuantityProduced { get; set; }
    public DateTime? ScheduledStartUtc { get; set; }
    public DateTime? ActualStartUtc { get; set; }
    public DateTime? ActualEndUtc { get; set; }
    public WorkOrderStatus Status { get; set; }
}

/// <summary>Poste de travail : coût horaire et capacité en minutes par jour ouvrable.</summary>
public sealed class WorkCenter
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public decimal CostPerHour { get; set; }
    public decimal CapacityMinutesPerDay { get; set; }
}
