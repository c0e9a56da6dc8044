/*
 * Holds one bilingual blog post as plain data: each text field comes as a French and English pair,
 * with the status, publish date and audit timestamps alongside the content.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — blog post (FR/EN) with editorial content and SEO meta.</summary>
public sealed class BlogPost
{
    public Guid Id { get; set; }
    /// <summary>URL slug.</summary>
    public string Slug { get; set; } = "";
    public string TitleFr { get; set; } = "";
    public string TitleEn { get; set; } = "";
    public string ExcerptFr { get; set; } = "";
    public string ExcerptEn { get; set; } = "";
    public string ContentFr { get; set; } = "";
    public string ContentEn { get; set; } = "";
    public string CategoryFr { get; set; } = "";
    public string CategoryEn { get; set; } = "";
    public string Author { get; set; } = "";
    public string Emoji { get; set; } = "✨";
    /// <summary>URL of a cover image (media library or external).</summary>
    public string? CoverImageUrl { get; set; }
    /// <summary>
    /// New posts start as Draft, and PublishedAt stays null until something sets it.
    /// </summary>
    public BlogPostStatus Status { get; set; } = BlogPostStatus.Draft;
    public DateTime? PublishedAt { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Defaults to 1 minute rather than 0; nothing here derives it from the content.
    /// </summary>
    public int ReadTimeMinutes { get; set; } = 1;
    public string? UpdatedByEmail { get; set; }
}
