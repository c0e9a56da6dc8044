namespace CyreNex.Shared.Ecommerce;

/// <summary>
/// One line of an imported shop order, as the entity EcommerceOrderLine holds it.
/// </summary>
public sealed record EcommerceOrderLineDto(
    Guid Id,
    string? ExternalLineId,
    string? Sku,
    string Title,
    decimal Quantity,
    decimal UnitPrice,
    decimal Discount,
    decimal LineSubtotal,
    decimal LineTax,
    string? TaxTitles,
    bool IsShipping,
    Guid? ProductId);
