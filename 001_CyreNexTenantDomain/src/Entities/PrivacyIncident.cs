/*
 * Tracks a confidentiality incident's serious-harm assessment, its two notification requirements
 * and the UTC time each notification went out.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A confidentiality incident (Law 25) as A2Conformite evaluates it.</summary>
public sealed class PrivacyIncident
{
    /// <summary>
    /// Starts as NotAssessed until an assessment is recorded.
    /// </summary>
    public SeriousHarmAssessment SeriousHarm { get; set; } = SeriousHarmAssessment.NotAssessed;
    public string? SeriousHarmNotes { get; set; }
    public DateTime? SeriousHarmAssessedAtUtc { get; set; }
    public bool RequiresCaiNotification { get; set; }
    public bool RequiresIndividualNotification { get; set; }
    public DateTime? CaiNotifiedAtUtc { get; set; }
    public DateTime? IndividualsNotifiedAtUtc { get; set; }
}
