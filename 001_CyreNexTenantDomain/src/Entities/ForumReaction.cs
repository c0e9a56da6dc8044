using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Réaction d'un membre sur un message du forum.
/// </summary>
public sealed class ForumReaction
{
    public Guid Id { get; set; }
    public Guid PostId { get; set; }
    /// <summary>
    /// One row per member and reaction type on a post.
    /// </summary>
    public Guid AccountId { get; set; }
    /// <summary>Clé du type de réaction (ex: "like").</summary>
    public string ReactionType { get; set; } = "like";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
