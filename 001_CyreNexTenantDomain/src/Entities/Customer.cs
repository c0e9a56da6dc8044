namespace CyreNex.Tenant.Domain.Entities;

public sealed class Customer : Party
{
    public string? ContactName { get; set; }
    public string? AddressLine1 { get; set; }
    public string? PostalCode { get; set; }
    public int PaymentTermsDays { get; set; } = 30;
}
