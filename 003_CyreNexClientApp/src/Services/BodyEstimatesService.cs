using System.Net.Http.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Counts and totals arrive precomputed; this summary derives only the vehicle and status labels.
/// </summary>
public sealed class BodyEstimateSummary
{
    public Guid Id { get; set; }
    public string EstimateNumber { get; set; } = "";
    public BodyEstimateStatus Status { get; set; }
    public string VehicleMake { get; set; } = "";
    public string VehicleModel { get; set; } = "";
    public int VehicleYear { get; set; }
    public string? Vin { get; set; }
    public string? InsurerName { get; set; }
    public string? ClaimNumber { get; set; }
    public decimal TotalLaborHours { get; set; }
    public decimal Total { get; set; }
    public int? AiConfidencePercent { get; set; }
    public bool RequiresTeardownInspection { get; set; }
    public DateTime CreatedAtUtc { get; set; }

    // Compteurs : photos, lignes, et lignes encore à revoir.
    public int PhotoCount { get; set; }
    public int LineCount { get; set; }
    public int UnreviewedCount { get; set; }

    /// <summary>
    /// Trim only strips outer spaces: year 2019 with an empty make and model "Civic" gives "2019
    /// Civic", and year 0 still prints "0".
    /// </summary>
    public string VehicleLabel => $"{VehicleYear} {VehicleMake} {VehicleModel}".Trim();

    /// <summary>
    /// Statuses without a French label fall back to the enum name rather than throwing, so every
    /// value gets a label.
    /// </summary>
    public string StatusLabel => Status switch
    {
        BodyEstimateStatus.Draft => "Brouillon",
        BodyEstimateStatus.Analyzing => "Analyse en cours",
        BodyEstimateStatus.ReadyForReview => "À valider",
        BodyEstimateStatus.Validated => "Validé",
        BodyEstimateStatus.SubmissionProduced => "Soumission produite",
        BodyEstimateStatus.Accepted => "Accepté",
        BodyEstimateStatus.Refused => "Refusé",
        BodyEstimateStatus.Cancelled => "Annulé",
        _ => Status.ToString()
    };
}
public sealed class CreateBodyEstimateDto
{
    public Guid? CustomerId { get; set; }
    public string VehicleMake { get; set; } = "";
    public string VehicleModel { get; set; } = "";
    public int VehicleYear { get; set; }
    public string? Vin { get; set; }
    public string? VehicleTrim { get; set; }
    public string? VehicleColor { get; set; }
    public string? PaintCode { get; set; }
    public int? OdometerKm { get; set; }
    public string? InsurerName { get; set; }
    public string? ClaimNumber { get; set; }
    public string? PolicyNumber { get; set; }
    public decimal? Deductible { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Only NameEn may be null; Code, NameFr and RateCategory start as empty strings rather than null.
/// </summary>
public sealed class BodyPanelDto
{
    public string Code { get; set; } = "";
    public string NameFr { get; set; } = "";
    public string? NameEn { get; set; }
    public string RateCategory { get; set; } = "";
    public bool Paintable { get; set; }
}
