/*
 * Records one link to a financial institution: which provider, the stored login and access-token
 * fields, a status that starts at Pending, and sync timing with the last sync error.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Connexion à une institution financière (Flinks/Plaid/Mock). Brique 16.</summary>
public sealed class BankConnection
{
    public Guid Id { get; set; }
    public BankProvider Provider { get; set; } = BankProvider.Mock;
    public string InstitutionName { get; set; } = "";
    public string InstitutionId { get; set; } = "";
    public string LoginIdEncrypted { get; set; } = "";
    public string AccessTokenEncrypted { get; set; } = "";
    public BankConnectionStatus Status { get; set; } = BankConnectionStatus.Pending;
    public DateTime? LastSyncAtUtc { get; set; }
    public DateTime? NextSyncAtUtc { get; set; }
    public string? LastSyncError { get; set; }
    public string ConnectedByEmail { get; set; } = "";
    /// <summary>
    /// Defaults to 6 hours between syncs; NextSyncAtUtc is a separately stored value and is not
    /// computed from this here.
    /// </summary>
    public int SyncIntervalHours { get; set; } = 6;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
