/*
 * Purchase order entities: a PurchaseOrder header owning a list of PurchaseOrderLine rows, with
 * stored totals and free-text delivery and terms fields. Each line implements IDocumentLine and
 * exposes its UnitCost as the interface's Price, so code written against IDocumentLine can read
 * purchase lines; nothing in these classes computes subtotals, taxes or totals.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Entities;

public sealed class PurchaseOrder
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public DateTime IssueDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Both dates use the local DateTime.Today at construction, with the expected date set 14 days
    /// after the issue date.
    /// </summary>
    public DateTime ExpectedDate { get; set; } = DateTime.Today.AddDays(14);
    public Guid VendorId { get; set; }
    public Vendor? Vendor { get; set; }

    /// <summary>
    /// Stored amounts, not derived from Lines in this class.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal Total { get; set; }

    public string Currency { get; set; } = "CAD";
    public PurchaseOrderStatus Status { get; set; }
    public string? Notes { get; set; }
    public string? ShippingAddress { get; set; }

    // Commande d'achat : numéro de soumission fournisseur, acheteur, modes d'entrée, livraison et conditions.
    public string? VendorQuoteNumber { get; set; }
    public string? Buyer { get; set; }
    public string? ShippingMethod { get; set; }
    public string? ShipToName { get; set; }
    public string? Terms { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Starts as an empty list, so lines can be added to a new order without a null check.
    /// </summary>
    public ICollection<PurchaseOrderLine> Lines { get; set; } = new List<PurchaseOrderLine>();
}

public sealed class PurchaseOrderLine : IDocumentLine
{
    public Guid Id { get; set; }
    public Guid PurchaseOrderId { get; set; }
    public PurchaseOrder? PurchaseOrder { get; set; }
    public int LineNumber { get; set; }
    public string Description { get; set; } = "";
    /// <summary>
    /// Quantity defaults to 1 and QuantityReceived to 0, so a new line counts as entirely
    /// unreceived.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public decimal QuantityReceived { get; set; }
    public decimal UnitCost { get; set; }
    /// <summary>
    /// Explicit interface member: Price is visible only through IDocumentLine and always returns
    /// UnitCost, so a purchase line has no separate price to keep in step.
    /// </summary>
    decimal IDocumentLine.Price => UnitCost;
    public Guid? ProductId { get; set; }
    public Guid? TaxCodeId { get; set; }
    public decimal LineSubtotal { get; set; }
    public decimal LineTax { get; set; }
    public decimal LineTotal { get; set; }

    // Commande d'achat : code article, unité, remise, nature de la ligne (separator/subtotal).
    public decimal Discount { get; set; }
    public DocLineKind Kind { get; set; }
    public string? ItemCode { get; set; }
    public string? Unit { get; set; }
    public string? Details { get; set; }
    // Commande d'achat : prix unitaire, remise % et exoneration comme sur la facture client (DocumentMath).
    public DocPriceMode PriceMode { get; set; }
    public decimal? DiscountPercent { get; set; }
    public bool IsTaxExempt { get; set; }
}
