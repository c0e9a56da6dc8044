/*
 * Holds an invoice header with its lines, dates, tax flags and payment state; the only derived
 * member is the balance due, worked out from Total and AmountPaid on every read.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class Invoice
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string Number { get; set; } = "";
    public InvoiceStatus Status { get; set; }
    public DateTime IssueDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Evaluated when the object is built, so a fresh invoice falls due thirty days after today,
    /// whatever IssueDate is later set to.
    /// </summary>
    public DateTime DueDate { get; set; } = DateTime.Today.AddDays(30);
    /// <summary>
    /// Total and AmountPaid are stored; BalanceDue subtracts one from the other on each read, e.g.
    /// a total of 115 with 40 paid leaves 75.
    /// </summary>
    public decimal Total { get; set; }
    public decimal AmountPaid { get; set; }
    public string Currency { get; set; } = "CAD";
    public string? CustomerPo { get; set; }
    public string? QuoteNumber { get; set; }
    public string? Salesperson { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? ShippingMethod { get; set; }
    public string? ShipToName { get; set; }
    public string? ShipToAddress { get; set; }
    public string? Terms { get; set; }
    public string? Notes { get; set; }
    public bool ChargeGst { get; set; } = true;
    public bool ChargeQst { get; set; } = true;
    public List<InvoiceLine> Lines { get; set; } = new();
    public decimal Subtotal { get; set; }
    /// <summary>Solde dû : le total moins ce qui est payé.</summary>
    public decimal BalanceDue => Total - AmountPaid;
    /// <summary>Mode de remise de l'argent (nom d'InvoiceCashReceivedMethod) quand la facture a été réglée sans paiement saisi.</summary>
    public string? CashReceivedMethod { get; set; }
    public DateTime? CashReceivedAt { get; set; }
}
