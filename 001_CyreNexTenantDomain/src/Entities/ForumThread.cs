/*
 * Holds a forum thread as plain data, tied to its category and author only by Guid values, with
 * view and reply counters and pin, lock and archive flags.
 */
using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Sujet de discussion. LastActivityAtUtc permet un tri rapide sur l'index.
/// </summary>
public sealed class ForumThread
{
    public Guid Id { get; set; }
    public Guid CategoryId { get; set; }
    public Guid AuthorAccountId { get; set; }
    public string Slug { get; set; } = "";
    public string Title { get; set; } = "";
    public string BodyMarkdown { get; set; } = "";
    public int ViewCount { get; set; }
    public int ReplyCount { get; set; }
    public bool IsPinned { get; set; }
    public bool IsLocked { get; set; }
    public bool IsArchived { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Each timestamp default is a separate DateTime.UtcNow read, so on a new thread this one can
    /// differ from CreatedAtUtc by a tick.
    /// </summary>
    public DateTime LastActivityAtUtc { get; set; } = DateTime.UtcNow;
}
