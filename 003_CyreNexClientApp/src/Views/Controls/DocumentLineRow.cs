/*
 * An editable row for the lines editor that implements IDocumentLine. From builds a separate
 * object carrying each property this class declares, so edits change the row rather than the line
 * it came from. The editor writes user input into these properties, and DocumentMath.Compute fills
 * in the computed amounts.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Controls;

/// <summary>Une ligne en saisie dans <see cref="DocumentLinesEditor"/> (facture, soumission…).</summary>
public sealed class DocumentLineRow : IDocumentLine
{
    public DocLineKind Kind { get; set; }
    public Guid? TaxCodeId { get; set; }
    public string Description { get; set; } = "";
    public string? ItemCode { get; set; }
    public string? Unit { get; set; }
    public string? Details { get; set; }
    /// <summary>
    /// Defaults to 1, so a freshly added line counts once.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public DocPriceMode PriceMode { get; set; }
    public decimal Price { get; set; }
    public decimal? DiscountPercent { get; set; }
    public decimal Discount { get; set; }
    public bool IsTaxExempt { get; set; }
    /// <summary>
    /// LineSubtotal, LineTax and LineTotal are filled in by DocumentMath.Compute whenever the
    /// editor recalculates.
    /// </summary>
    public decimal LineSubtotal { get; set; }
    public decimal LineTax { get; set; }
    public decimal LineTotal { get; set; }

    public static DocumentLineRow From(IDocumentLine l) => new()
    {
        Kind = l.Kind, TaxCodeId = l.TaxCodeId, Description = l.Description, ItemCode = l.ItemCode, Unit = l.Unit,
        Details = l.Details, Quantity = l.Quantity, PriceMode = l.PriceMode, Price = l.Price,
        DiscountPercent = l.DiscountPercent, Discount = l.Discount, IsTaxExempt = l.IsTaxExempt,
        LineSubtotal = l.LineSubtotal, LineTax = l.LineTax, LineTotal = l.LineTotal,
    };
}
