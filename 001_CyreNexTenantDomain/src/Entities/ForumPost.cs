using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Réponse dans un thread. IsHidden = masqué par la modération.
/// HiddenReason renseigné quand IsHidden=true.
/// </summary>
public sealed class ForumPost
{
    public Guid Id { get; set; }
    public Guid ThreadId { get; set; }
    public Guid AuthorAccountId { get; set; }
    public string BodyMarkdown { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Stays null until the post is edited.
    /// </summary>
    public DateTime? EditedAtUtc { get; set; }
    public bool IsHidden { get; set; }
    public string HiddenReason { get; set; }
    /// <summary>
    /// LikeCount is stored apart from the reaction rows and must be updated with them.
    /// </summary>
    public int LikeCount { get; set; }
}
