using System.ComponentModel.DataAnnotations;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Public API key for programmatic access. The plaintext key is shown to the
/// admin only once at creation; only its hash is stored. An optional expiry date can
/// be set.</summary>
public sealed class ApiKey
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Only a short prefix is kept in clear so the UI can tell keys apart. The full key cannot be
    /// rebuilt from it.
    /// </summary>
    public string Prefix { get; set; } = ""; // leading chars of the plaintext, for identification in the UI
    /// <summary>
    /// A presented key is checked by hashing it and comparing the result with this value.
    /// </summary>
    public string KeyHash { get; set; } = ""; // hash of the full plaintext — used only for verification
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Null means the key never expires. IsRevoked is checked separately from expiry.
    /// </summary>
    public DateTime? ExpiresAtUtc { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    public bool IsRevoked { get; set; }
    public string? CreatedByEmail { get; set; }
    public string? Notes { get; set; }
}
