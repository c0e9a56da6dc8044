namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A restaurant ticket as RestaurantMath recomputes it.</summary>
public sealed class RestaurantOrder
{
    public List<RestaurantOrderItem> Items { get; set; } = new();
    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tip { get; set; }
    public decimal GstTotal { get; set; }
    public decimal QstTotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal Total { get; set; }
}

public sealed class RestaurantOrderItem
{
    public int LineNumber { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Quantity { get; set; }
    public decimal Discount { get; set; }
    public decimal LineSubtotal { get; set; }
    public decimal LineTax { get; set; }
    public decimal LineTotal { get; set; }
}
