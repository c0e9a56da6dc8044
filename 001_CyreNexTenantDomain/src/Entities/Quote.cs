namespace CyreNex.Tenant.Domain.Entities;

public sealed class Quote
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string Number { get; set; } = "";
    public QuoteStatus Status { get; set; }
    public DateTime IssueDate { get; set; } = DateTime.Today;
    public DateTime ExpiryDate { get; set; } = DateTime.Today.AddDays(30);
    public decimal Subtotal { get; set; }
    public decimal Total { get; set; }
}
