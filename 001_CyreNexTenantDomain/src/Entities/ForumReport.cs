using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Signalement d'un thread ou post. Soit l'un soit l'autre est renseigné.
/// Le résolveur renseigne ResolvedAtUtc + ResolutionNote.
/// </summary>
public sealed class ForumReport
{
    public Guid Id { get; set; }
    /// <summary>
    /// Exactly one of ThreadId and PostId is expected to be set.
    /// </summary>
    public Guid? ThreadId { get; set; }
    public Guid? PostId { get; set; }
    public Guid ReporterAccountId { get; set; }
    public string Reason { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// The report stays open while ResolvedAtUtc is null.
    /// </summary>
    public DateTime? ResolvedAtUtc { get; set; }
    public string ResolutionNote { get; set; }
}
