/*
 * Holds one account under a bank connection: the provider's account id, current and available
 * balances, currency, and an optional link to a general-ledger account.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Compte bancaire avec réconciliation automatique (M16).</summary>
public sealed class BankAccount2
{
    public Guid Id { get; set; }
    public Guid BankConnectionId { get; set; }
    /// <summary>
    /// Required parent connection; the null! default only satisfies the non-nullable type, and the
    /// property stays null until it is assigned.
    /// </summary>
    public BankConnection BankConnection { get; set; } = null!;
    public string ExternalAccountId { get; set; } = "";
    public string AccountName { get; set; } = "";
    public string? AccountNumberMasked { get; set; }
    public string AccountType { get; set; } = "checking"; // checking, savings, credit
    public decimal CurrentBalance { get; set; }
    public decimal AvailableBalance { get; set; }
    public string Currency { get; set; } = "CAD";
    public Guid? LinkedGlAccountId { get; set; }
    public DateTime LastUpdatedUtc { get; set; } = DateTime.UtcNow;
}
