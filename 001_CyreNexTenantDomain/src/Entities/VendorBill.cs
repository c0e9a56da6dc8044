/*
 * Holds a vendor bill as plain data: header, amounts, status and optional lines, with a
 * status-to-colour mapping for list badges that falls back to grey for any status it does not
 * name.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class VendorBill
{
    public Guid Id { get; set; }
    public Guid VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public string Number { get; set; } = "";
    public DateTime IssueDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Both defaults are taken when the object is created, so changing IssueDate afterwards leaves
    /// DueDate where it was.
    /// </summary>
    public DateTime DueDate { get; set; } = DateTime.Today.AddDays(30);
    public string Currency { get; set; } = "CAD";
    public VendorBillStatus Status { get; set; }
    public decimal Subtotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal Total { get; set; }
    /// <summary>
    /// Stored as given; nothing in this class derives it from Total.
    /// </summary>
    public decimal Balance { get; set; }
    public string? Notes { get; set; }
    /// <summary>Document du fournisseur importé avec la facture (PDF, CSV, image), chemin local.</summary>
    public string? PdfPath { get; set; }
    /// <summary>
    /// Nullable, so null must be handled apart from an empty list.
    /// </summary>
    public List<VendorBillLine>? Lines { get; set; }
    /// <summary>Couleur de la pastille de statut dans les listes.</summary>
    public string StatusColor => Status switch
    {
        VendorBillStatus.Paid => "#27AE60",
        VendorBillStatus.Approved => "#2980B9",
        VendorBillStatus.Pending => "#E67E22",
        VendorBillStatus.Disputed => "#E74C3C",
        _ => "#7F8C8D",
    };
}

/// <summary>Ligne d'une facture fournisseur : quantité × prix unitaire.</summary>
public sealed class VendorBillLine
{
    public int LineNumber { get; set; }
    public string Description { get; set; } = "";
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Stored, not computed here from Quantity and UnitPrice.
    /// </summary>
    public decimal LineTotal { get; set; }
}
