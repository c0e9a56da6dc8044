/*
 * Holds a forum category as plain data: a slug, names and descriptions in French and English, an
 * emoji, a sort position, an archived flag and a UTC creation time.
 */
using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Catégorie de forum.
/// </summary>
public sealed class ForumCategory
{
    public Guid Id { get; set; }
    public string Slug { get; set; } = "";
    public string NameFr { get; set; } = "";
    public string NameEn { get; set; } = "";
    public string DescriptionFr { get; set; }
    public string DescriptionEn { get; set; }
    public string Emoji { get; set; } = "💬";
    public int SortOrder { get; set; }
    public bool IsArchived { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
