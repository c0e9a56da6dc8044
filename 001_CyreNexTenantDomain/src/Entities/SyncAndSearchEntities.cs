/*
 * Defines plain data entities for manufacturing: bill-of-materials nodes that link a product to a
 * child product, production work orders, and the operations carried out within a work order. An
 * operation points to its work order both by WorkOrderId and by an optional WorkOrder object
 * reference. Statuses are free strings, starting as planned for work orders and pending for
 * operations, so nothing here limits which values they can take.
 */
using System.Text.Json.Serialization;

namespace CyreNex.Tenant.Domain.Entities;

// ═════════════════════════ BOM ═════════════════════════

/// <summary>Arbre de nomenclature version-à-version. Level=0 = racine one-level (ligne directe),
/// Level>0 = sous-composants (récursif). Snapshot versionné pour traçabilité production.</summary>
public sealed class BillOfMaterialsNode
{
    public Guid Id { get; set; }
    public Guid ProductId { get; set; }
    /// <summary>
    /// Each node is one edge from ProductId to the component ChildProductId, carrying that
    /// component's Quantity, Unit and cost; Level tells root lines from nested sub-components.
    /// </summary>
    public Guid ChildProductId { get; set; }
    public BomLevel Level { get; set; }
    public int Position { get; set; }
    public decimal Quantity { get; set; }
    public string Unit { get; set; } = "unit";
    public decimal UnitCost { get; set; }
    public decimal WastageRate { get; set; }
    public string? Operation { get; set; }
    public int? StandardOperationMinutes { get; set; }
    public Guid? PreferredVendorId { get; set; }
    public int LeadTimeDays { get; set; }
    /// <summary>
    /// DateTime.Today gives the local date at midnight when the node is created, unlike the UTC
    /// timestamps used on the other entities.
    /// </summary>
    public DateTime EffectiveFromDate { get; set; } = DateTime.Today;
    public DateTime? EffectiveToDate { get; set; }
    public bool IsActive { get; set; } = true;
}

// ═════════════════════════ Production ═════════════════════════

/// <summary>Ordre de fabrication — planification, suivi, coûts réel vs estimé.</summary>
public sealed class ProductionWorkOrder
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public Guid ProductId { get; set; }
    public decimal QuantityPlanned { get; set; }
    public decimal QuantityProduced { get; set; }
    public decimal QuantityScrap { get; set; }
    public ProductionPriority Priority { get; set; } = ProductionPriority.Normal;
    public string Status { get; set; } = "planned";
    public DateTime ScheduledStart { get; set; }
    public DateTime ScheduledEnd { get; set; }
    /// <summary>
    /// The actual dates stay null until set, while the scheduled dates are non-nullable and hold
    /// DateTime.MinValue if never assigned.
    /// </summary>
    public DateTime? ActualStart { get; set; }
    public DateTime? ActualEnd { get; set; }
    public Guid? CustomerOrderId { get; set; }
    public decimal EstimatedCost { get; set; }
    public decimal ActualCost { get; set; }
    public decimal LaborHoursEstimated { get; set; }
    public decimal LaborHoursActual { get; set; }
    public string? AssignedToEmail { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>Opération à une station de travail dans un ordre de fabrication.</summary>
public sealed class ProductionOperation
{
    public Guid Id { get; set; }
    public Guid WorkOrderId { get; set; }
    public ProductionWorkOrder? WorkOrder { get; set; }
    public int Sequence { get; set; }
    public string Description { get; set; } = "";
    /// <summary>
    /// WorkCenter is a non-nullable enum, so an unset value falls back to the enum's zero member.
    /// </summary>
    public ProductionWorkCenter WorkCenter { get; set; }
    public decimal StandardMinutes { get; set; }
    public decimal ActualMinutes { get; set; }
    public string Status { get; set; } = "pending";
    public DateTime? StartedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public string? OperatorEmail { get; set; }
}
