using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Jeton de connexion par courriel pour le forum. Durée de validité limitée
/// (ExpiresAtUtc), usage unique (ConsumedAtUtc renseigné).
/// </summary>
public sealed class MagicLinkToken
{
    public Guid Id { get; set; }
    /// <summary>
    /// A token is valid only before ExpiresAtUtc and while ConsumedAtUtc is still null.
    /// </summary>
    public string Token { get; set; } = "";
    public string Email { get; set; } = "";
    public DateTime ExpiresAtUtc { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ConsumedAtUtc { get; set; }
    /// <summary>
    /// Filled in together with ConsumedAtUtc when the link is used.
    /// </summary>
    public string ConsumedFromIp { get; set; }
}
