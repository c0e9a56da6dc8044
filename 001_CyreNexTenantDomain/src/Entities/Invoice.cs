namespace CyreNex.Tenant.Domain.Entities;

public sealed class Invoice
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string Number { get; set; } = "";
    public InvoiceStatus Status { get; set; }
    public DateTime InvoiceDate { get; set; } = DateTime.Today;
    public DateTime DueDate { get; set; } = DateTime.Today.AddDays(30);
    public decimal Subtotal { get; set; }
    public decimal TotalTaxIncluded { get; set; }
    public decimal BalanceDue { get; set; }
    /// <summary>Mode de remise de l'argent (nom d'InvoiceCashReceivedMethod) quand la facture a été réglée sans paiement saisi.</summary>
    public string? CashReceivedMethod { get; set; }
    public DateTime? CashReceivedAt { get; set; }
}
