namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — audit trail of each publish to the public website.</summary>
public sealed class PublishLog
{
    public Guid Id { get; set; }
    public DateTime TriggeredAtUtc { get; set; } = DateTime.UtcNow;
    public string TriggeredByEmail { get; set; } = "";
    /// <summary>Short description of what was published.</summary>
    public string Summary { get; set; } = "";
    /// <summary>Whether the trigger to Cloudflare succeeded.</summary>
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Null when the trigger failed or no deployment id came back.
    /// </summary>
    public string? CloudflareDeploymentId { get; set; }
}
