namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Paiement reçu d'un client, rattaché ou non à une facture.</summary>
public sealed class PaymentReceived
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public Guid? InvoiceId { get; set; }
    public Invoice? Invoice { get; set; }
    public DateTime Date { get; set; } = DateTime.Today;
    public PaymentMethod Method { get; set; }
    public decimal Amount { get; set; }
    public string? TransactionId { get; set; }
    public string? Notes { get; set; }
}

/// <summary>Mode de remise de l'argent d'une facture réglée sans paiement saisi.</summary>
public enum InvoiceCashReceivedMethod { Cash = 0, Check = 1, BankDeposit = 2, CreditAdjustment = 3, InterAccountTransfer = 4 }
