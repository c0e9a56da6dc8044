namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Note de crédit émise à un client, liée ou non à une facture.</summary>
public sealed class CreditRefund
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public Guid? InvoiceId { get; set; }
    public Invoice? Invoice { get; set; }
    public string DisplayNumber { get; set; } = "";
    public DateTime Date { get; set; } = DateTime.Today;
    public decimal Amount { get; set; }
    public string? Reason { get; set; }
}
