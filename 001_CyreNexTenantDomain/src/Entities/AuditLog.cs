namespace CyreNex.Tenant.Domain.Entities;

/// <summary>SP-3 — Security audit trail: actor, timestamp, action, entity, before/after
/// in JSON and origin IP.</summary>
public sealed class AuditLog
{
    /// <summary>
    /// One row per recorded action.
    /// </summary>
    public Guid Id { get; set; }
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
    public string ActorEmail { get; set; } = "";
    public string Action { get; set; } = "";
    public string EntityType { get; set; } = "";
    /// <summary>
    /// String rather than Guid, so entities with any key type can be logged; null for actions on no
    /// single entity.
    /// </summary>
    public string? EntityId { get; set; }
    public string? Summary { get; set; }
    /// <summary>SP-3 — info | warning | critical, for sensitive actions (login failures,
    /// deletions, status changes, imports, closing).</summary>
    public string Severity { get; set; } = "info";
    /// <summary>JSON snapshot before.</summary>
    public string? BeforeJson { get; set; }
    /// <summary>JSON snapshot after.</summary>
    public string? AfterJson { get; set; }
    /// <summary>
    /// Origin of the request, null when it is not known.
    /// </summary>
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
}
