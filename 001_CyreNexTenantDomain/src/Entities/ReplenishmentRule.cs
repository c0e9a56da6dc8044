namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Replenishment policy for one inventory item — EOQ inputs + the reorder point.
/// </summary>
public sealed class ReplenishmentRule
{
    public Guid Id { get; set; }
    /// <summary>
    /// Holds an InventoryItem.Id. The intent is one rule per item.
    /// </summary>
    public Guid ProductId { get; set; }          // InventoryItem.Id — one rule per item
    public decimal ReorderPoint { get; set; }
    /// <summary>Buffer stock kept on hand.</summary>
    public decimal SafetyStock { get; set; } = 0m;
    /// <summary>Standing stock target for the item.</summary>
    public decimal TargetStock { get; set; } = 0m;
    /// <summary>
    /// EOQ = sqrt(2·D·S / h), where h = unit cost × HoldingCostPercent / 100. Example: D=1200,
    /// S=50, unit cost 8 at 25%: h=2, EOQ=sqrt(60000)≈245.
    /// </summary>
    public decimal AnnualDemand { get; set; }    // D — units / year
    public decimal OrderingCost { get; set; }    // S — per order (currency)
    /// <summary>Carrying cost as a % of unit cost / year (the EOQ "h"). 25% default.</summary>
    public decimal HoldingCostPercent { get; set; } = 25m;
    public bool IsActive { get; set; } = true;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>One vendor offered for one item: price, minimums, lead time, preference.</summary>
public sealed class ProductSupplier
{
    public Guid Id { get; set; }
    public Guid ProductId { get; set; }          // InventoryItem.Id
    public Guid VendorId { get; set; }
    public bool IsPreferred { get; set; }
    public decimal UnitCost { get; set; }        // offered cost per unit
    /// <summary>
    /// Together with OrderMultiple, this limits the quantities that may be ordered from this
    /// vendor.
    /// </summary>
    public decimal MinOrderQty { get; set; }
    public decimal OrderMultiple { get; set; }   // case pack
    /// <summary>Supplier lead time in days.</summary>
    public int LeadTimeDays { get; set; } = 7;
    public string? VendorSku { get; set; }
}

/// <summary>Singleton tenant flag for the (off-by-default) auto-draft.</summary>
public sealed class ReplenishmentSettings
{
    public Guid Id { get; set; }
    /// <summary>
    /// Off by default, so no drafts are created until a tenant turns it on.
    /// </summary>
    public bool AutoDraftEnabled { get; set; } = false;
    public DateTime? LastScanUtc { get; set; }
    public int LastScanSuggestions { get; set; }
    public int LastScanDrafts { get; set; }
}
