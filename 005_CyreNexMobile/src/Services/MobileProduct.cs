/*
 * Declares an immutable product record with pricing, stock quantities, reorder level and an active
 * flag.
 */
namespace CyreNex.Mobile.Services;

public sealed record MobileProduct(
    Guid Id,
    string? Sku,
    string Name,
    string? Description,
    decimal SalePrice,
    decimal CostPrice,
    bool TrackInventory,
    decimal QuantityOnHand,
    decimal ReorderLevel,
    string? Unit,
    bool IsActive);
