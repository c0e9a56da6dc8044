namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// One imported trial-balance row for an entity: the balance of a single account as of a
/// specific snapshot date.
/// </summary>
public sealed class ConsoBalance
{
    public Guid Id { get; set; }
    public Guid EntityId { get; set; }
    public string AccountNumber { get; set; } = "";
    public string AccountName { get; set; } = "";
    public DateTime AsOfDate { get; set; }
    /// <summary>Numeric equivalent of the account-type classification.</summary>
    public int AccountType { get; set; }
    /// <summary>
    /// A single signed balance, not separate debit and credit columns.
    /// </summary>
    public decimal Balance { get; set; }
    public DateTime ImportedAtUtc { get; set; } = DateTime.UtcNow;
}
