/*
 * Holds the public website's single settings row: bilingual site name and tagline, contact email,
 * brand colours, Cloudflare deploy details and publish and update timestamps.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — general public website settings (singleton row).</summary>
public sealed class WebsiteSettings
{
    public Guid Id { get; set; }
    public string Domain { get; set; } = "";
    public string SiteNameFr { get; set; } = "";
    public string SiteNameEn { get; set; } = "";
    public string TaglineFr { get; set; } = "";
    public string TaglineEn { get; set; } = "";
    public string ContactEmail { get; set; } = "";
    /// <summary>
    /// Colours are stored as hex strings with a leading '#', as in the defaults.
    /// </summary>
    public string PrimaryColorHex { get; set; } = "#2D7BA3";
    public string AccentColorHex { get; set; } = "#D17B3F";
    /// <summary>Cloudflare Pages deploy hook URL (managed from the portal).</summary>
    public string? CloudflareDeployHook { get; set; }
    public string? CloudflareProjectName { get; set; }
    /// <summary>
    /// Null on a new row, since no default is set.
    /// </summary>
    public DateTime? LastPublishedAtUtc { get; set; }
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
