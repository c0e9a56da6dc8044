namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — marketing page (FR/EN) of the public website: editable content.</summary>
public sealed class WebsitePage
{
    public Guid Id { get; set; }
    /// <summary>Key of the page (e.g. "home", "a-propos", "contact").</summary>
    public string Key { get; set; } = "";
    public string TitleFr { get; set; } = "";
    public string TitleEn { get; set; } = "";
    public string MetaDescriptionFr { get; set; } = "";
    public string MetaDescriptionEn { get; set; } = "";
    /// <summary>HTML content.</summary>
    public string ContentFr { get; set; } = "";
    public string ContentEn { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Both timestamps start equal at creation; UpdatedAtUtc only differs once something sets it.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? UpdatedByEmail { get; set; }
}
