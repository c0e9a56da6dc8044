namespace CyreNex.Tenant.Domain.Entities;

public sealed class Invoice
{
}
