namespace CyreNex.Tenant.Domain.Entities;

public sealed class Quote
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public QuoteStatus Status { get; set; }
    public decimal Subtotal { get; set; }
}
