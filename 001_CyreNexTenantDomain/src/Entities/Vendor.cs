namespace CyreNex.Tenant.Domain.Entities;

public sealed class Vendor : Party
{
    public string? ContactName { get; set; }
}
