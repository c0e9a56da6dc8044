/*
 * Models a restaurant ticket and its items: each item keeps its own stored subtotal, tax and
 * total, and the order keeps discount, tip, GST, QST, combined tax and grand total as separate
 * stored amounts.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A restaurant ticket as RestaurantMath recomputes it.</summary>
public sealed class RestaurantOrder
{
    public Guid Id { get; set; }
    public string OrderNumber { get; set; } = "";
    /// <summary>Null : commande au comptoir.</summary>
    public Guid? TableId { get; set; }
    public string? TableLabel { get; set; }
    public int Covers { get; set; }
    public Guid? ServerId { get; set; }
    public string? ServerName { get; set; }
    /// <summary>
    /// A new ticket starts Open.
    /// </summary>
    public RestaurantOrderStatus Status { get; set; } = RestaurantOrderStatus.Open;
    public DateTime OpenedAtUtc { get; set; }
    public string? Notes { get; set; }
    public string? PaymentMethod { get; set; }
    public List<RestaurantOrderItem> Items { get; set; } = new();
    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tip { get; set; }
    public decimal GstTotal { get; set; }
    public decimal QstTotal { get; set; }
    /// <summary>
    /// Stored, not derived: TaxTotal sits beside GstTotal and QstTotal without being computed from
    /// them here.
    /// </summary>
    public decimal TaxTotal { get; set; }
    public decimal Total { get; set; }
}

public sealed class RestaurantOrderItem
{
    public int LineNumber { get; set; }
    public Guid? ProductId { get; set; }
    public string Description { get; set; } = "";
    /// <summary>Entrée, Plat, Dessert, Boisson… ; null si non précisé.</summary>
    public string? Course { get; set; }
    public string? Modifiers { get; set; }
    /// <summary>
    /// SentToKitchen and SentAtUtc record whether and when the item went to the kitchen, in UTC.
    /// </summary>
    public bool SentToKitchen { get; set; }
    public DateTime? SentAtUtc { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Decimal, so fractional quantities can be stored.
    /// </summary>
    public decimal Quantity { get; set; }
    public decimal Discount { get; set; }
    public decimal LineSubtotal { get; set; }
    public decimal LineTax { get; set; }
    public decimal LineTotal { get; set; }
}
