namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Compte de réseau social connecté au gestionnaire de publications.</summary>
public sealed class SocialMediaManagerAccount
{
    public string Id { get; set; } = "";
    public string? DisplayName { get; set; }
    /// <summary>Réseau du compte : bluesky, mastodon, facebook, instagram, linkedin, threads, x…</summary>
    public string? PlatformKey { get; set; }
    /// <summary>active / publishable, pending / credential_missing / token_expired.</summary>
    public string Status { get; set; } = "pending";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
