/*
 * Describes one rule for categorising bank transactions: a text pattern plus an optional category,
 * ledger account and vendor to assign, with an active flag, a priority and a count of times
 * applied.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Règle de catégorisation automatique des transactions bancaires (M16).</summary>
public sealed class BankRule
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Pattern { get; set; } = "";
    public string? CategoryToAssign { get; set; }
    public Guid? GlAccountToAssign { get; set; }
    public Guid? VendorToAssign { get; set; }
    public bool AutoCreateBill { get; set; }
    public bool IsActive { get; set; } = true;
    public int Priority { get; set; }
    public int TimesApplied { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
