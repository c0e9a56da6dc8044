namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Produit du catalogue (menu du restaurant, articles vendus).</summary>
public sealed class Product
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public decimal SalePrice { get; set; }
}
