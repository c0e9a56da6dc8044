/*
 * Stores one invoice or quote line and exposes it through IDocumentLine; the pricing inputs and
 * the three stored results sit side by side, with nothing computed here.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Ligne de facture : les champs de calcul sont ceux de <see cref="DocumentMath"/>.</summary>
public sealed class InvoiceLine : IDocumentLine
{
    public DocLineKind Kind { get; set; }
    public Guid? TaxCodeId { get; set; }
    public string Description { get; set; } = "";
    public string? ItemCode { get; set; }
    public string? Unit { get; set; }
    public string? Details { get; set; }
    /// <summary>
    /// Defaults to one unit, so a new line prices as a single item.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public DocPriceMode PriceMode { get; set; }
    public decimal Price { get; set; }
    public decimal? DiscountPercent { get; set; }
    public decimal Discount { get; set; }
    public bool IsTaxExempt { get; set; }
    public decimal LineSubtotal { get; set; }
    public decimal LineTax { get; set; }
    public decimal LineTotal { get; set; }
}
