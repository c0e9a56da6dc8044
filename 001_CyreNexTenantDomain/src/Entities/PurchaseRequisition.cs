/*
 * Models procurement documents: a requisition with its lines, which once decided can reference a
 * vendor and a purchase order, and goods receipts whose lines record quantities against
 * purchase-order lines. Child lines point back to their parent by id and navigation; receipts
 * reference the order by id only.
 */
namespace CyreNex.Tenant.Domain.Entities;

// Brique 14 : procurement flow — demande d'achat (PR) et réception des marchandises (GR).

public sealed class PurchaseRequisition
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public string RequesterName { get; set; } = "";
    public string? RequesterEmail { get; set; }
    /// <summary>
    /// The default is 14 days after the local date at construction, at midnight, because
    /// DateTime.Today has no time part.
    /// </summary>
    public DateTime NeededByDate { get; set; } = DateTime.Today.AddDays(14);
    public string? Justification { get; set; }
    public RequisitionStatus Status { get; set; } = RequisitionStatus.Draft;
    public Guid? VendorId { get; set; }
    public string? DecidedByEmail { get; set; }
    public DateTime? DecidedAtUtc { get; set; }
    public string? DecisionNote { get; set; }
    public Guid? PurchaseOrderId { get; set; }
    public string? CreatedByAgent { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public ICollection<PurchaseRequisitionLine> Lines { get; set; } = new List<PurchaseRequisitionLine>();
}

public sealed class PurchaseRequisitionLine
{
    public Guid Id { get; set; }
    public Guid PurchaseRequisitionId { get; set; }
    public PurchaseRequisition PurchaseRequisition { get; set; } = null!;
    public int LineNumber { get; set; }
    public Guid? ProductId { get; set; }
    public string Description { get; set; } = "";
    /// <summary>
    /// Defaults to 1, so a line created without a quantity counts as a single unit.
    /// </summary>
    public decimal Quantity { get; set; } = 1m;
    public decimal EstimatedUnitCost { get; set; }
}

public sealed class GoodsReceipt
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    /// <summary>Réceptions partielles multiples permises par bon d'achat.</summary>
    public Guid PurchaseOrderId { get; set; }
    public DateTime ReceivedAtUtc { get; set; } = DateTime.UtcNow;
    public string ReceivedByName { get; set; } = "";
    public string? Notes { get; set; }
    public ICollection<GoodsReceiptLine> Lines { get; set; } = new List<GoodsReceiptLine>();
}

public sealed class GoodsReceiptLine
{
    public Guid Id { get; set; }
    public Guid GoodsReceiptId { get; set; }
    public GoodsReceipt GoodsReceipt { get; set; } = null!;
    public Guid PurchaseOrderLineId { get; set; }
    /// <summary>
    /// A partial quantity for one receipt; several receipts can each carry a line for the same
    /// purchase-order line.
    /// </summary>
    public decimal QuantityReceived { get; set; }
}
