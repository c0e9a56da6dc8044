/*
 * Holds one marketing campaign as plain settable properties with no logic: a planned budget beside
 * the actual cost, reach and conversion counts, optional dates and a creation stamp in UTC.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Campagne marketing : budget prévu, coût réel et résultats (joints, convertis).</summary>
public sealed class Campaign
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public CampaignType Type { get; set; } = CampaignType.Email;
    public CampaignStatus Status { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public decimal Budget { get; set; }
    public decimal ActualCost { get; set; }
    public string? TargetAudience { get; set; }
    public int Reached { get; set; }
    public int Converted { get; set; }
    public string? Description { get; set; }
    public string? OwnerEmail { get; set; }
    /// <summary>
    /// Set from DateTime.UtcNow when the object is built; any later assignment replaces it.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
