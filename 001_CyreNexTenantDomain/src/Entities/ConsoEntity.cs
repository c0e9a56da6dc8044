namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// One entity in a consolidation. The entity marked IsSelf represents this organization;
/// the other entities are related corporations whose trial-balance snapshots get imported
/// and rolled up.
/// </summary>
public sealed class ConsoEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Defaults to 100 on a 0..100 percent scale.
    /// </summary>
    public decimal OwnershipPercent { get; set; } = 100;
    /// <summary>True for the entity representing this organization.</summary>
    public bool IsSelf { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
