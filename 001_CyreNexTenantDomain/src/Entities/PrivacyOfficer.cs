namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Québec Law 25 (s.3.1) — the person responsible for protection of personal information,
/// contactable by data subjects. A Québec business is required to designate this function and
/// publish it. One designated officer per tenant.
/// </summary>
public sealed class PrivacyOfficer
{
    /// <summary>
    /// Nothing in this type limits a tenant to one officer row. The one-officer rule has to be kept
    /// by the code that writes these rows.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? Title { get; set; }
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    /// <summary>
    /// DesignatedAtUtc and UpdatedAtUtc both start at construction time. An edit has to refresh
    /// UpdatedAtUtc itself.
    /// </summary>
    public DateTime DesignatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
