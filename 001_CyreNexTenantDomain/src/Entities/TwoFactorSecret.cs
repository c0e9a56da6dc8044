namespace CyreNex.Tenant.Domain.Entities;

/// <summary>SP-4 — 2FA TOTP secret of a user plus their single-use recovery codes.</summary>
public sealed class TwoFactorSecret
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string SecretBase32 { get; set; } = "";
    /// <summary>
    /// A secret can be stored before it is enabled; EnabledAtUtc stays null until then.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>JSON list of the hashed recovery codes.</summary>
    public string? RecoveryCodesJson { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? EnabledAtUtc { get; set; }
    /// <summary>
    /// Null until the first successful use.
    /// </summary>
    public DateTime? LastUsedAtUtc { get; set; }
}
