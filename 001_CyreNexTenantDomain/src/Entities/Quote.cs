/*
 * Holds a customer quote header that mirrors the invoice's fields, with an expiry date in place of
 * a due date and a customer reference in place of a PO.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class Quote
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string Number { get; set; } = "";
    public QuoteStatus Status { get; set; }
    public DateTime IssueDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Set at construction to thirty days after today, whatever IssueDate is assigned later.
    /// </summary>
    public DateTime ExpiryDate { get; set; } = DateTime.Today.AddDays(30);
    public decimal Subtotal { get; set; }
    /// <summary>
    /// Subtotal and Total are stored values and are not computed from Lines here.
    /// </summary>
    public decimal Total { get; set; }
    public string Currency { get; set; } = "CAD";
    public string? CustomerReference { get; set; }
    public string? Salesperson { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? ShippingMethod { get; set; }
    public string? ShipToName { get; set; }
    public string? ShipToAddress { get; set; }
    public string? Terms { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Both tax flags default to true, matching the invoice defaults.
    /// </summary>
    public bool ChargeGst { get; set; } = true;
    public bool ChargeQst { get; set; } = true;
    /// <summary>Lignes de la soumission : même forme que les lignes de facture, qu'elles deviennent à la conversion.</summary>
    public List<InvoiceLine> Lines { get; set; } = new();
}
