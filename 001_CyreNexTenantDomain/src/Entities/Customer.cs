namespace CyreNex.Tenant.Domain.Entities;

public sealed class Customer
{
    public string Name { get; set; } = "";
}
