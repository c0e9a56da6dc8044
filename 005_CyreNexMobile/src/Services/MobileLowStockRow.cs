/*
 * Immutable row pairing an item's Sku and name with its current quantity and reorder level.
 */
namespace CyreNex.Mobile.Services;

public sealed record MobileLowStockRow(string Sku, string Name, decimal Quantity, decimal ReorderLevel);
