using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Une alerte de fraude concernant un praticien.
/// </summary>
public sealed class FraudAlert
{
    public Guid Id { get; set; }

    public Guid PractitionerId { get; set; }
    public string PractitionerNameSnapshot { get; set; } = "";

    public FraudAlertSeverity Severity { get; set; }
    /// <summary>
    /// Every alert starts Open and waits for review.
    /// </summary>
    public FraudAlertStatus Status { get; set; } = FraudAlertStatus.Open;

    /// <summary>Code stable du pattern (ex. "fausse_source_cible_voisine") — machine-readable.</summary>
    public string PatternType { get; set; } = "";

    public string Title { get; set; } = "";
    public string Description { get; set; } = "";

    /// <summary>
    /// Preuves structurées (IDs de dossiers, métriques, etc.), sérialisées côté application.
    /// </summary>
    public string? EvidenceJson { get; set; }

    public DateTime DetectedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The three review fields stay null until someone reviews the alert.
    /// </summary>
    public DateTime? ReviewedAtUtc { get; set; }
    public string? ReviewedByEmail { get; set; }
    public string? ReviewerNote { get; set; }
}
