/*
 * Defines the data shapes the client uses for body-repair estimates. BodyEstimateSummary holds one
 * row of an estimate list and derives its display text and status colours from its own properties.
 * CreateBodyEstimateDto carries the vehicle, insurance and note fields for a new estimate, and
 * BodyPanelDto describes one panel entry.
 */
using System.Net.Http.Json;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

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
    /// Trim only removes spaces at the ends, so empty inner parts still leave gaps: year 2019, make
    /// "", model "Civic" gives "2019  Civic" with two spaces, while an empty model gives "2019
    /// Honda".
    /// </summary>
    public string VehicleLabel => $"{VehicleYear} {VehicleMake} {VehicleModel}".Trim();

    /// <summary>
    /// Any status not listed, including values added to the enum later, falls back to the enum
    /// member name instead of a French label.
    /// </summary>
    public string StatusLabel => Status switch
    {
        BodyEstimateStatus.Draft => "Brouillon",
        BodyEstimateStatus.Analyzing => "Analyse en cours",
        BodyEstimateStatus.AwaitingReview => "À valider",
        BodyEstimateStatus.Reviewed => "Validé",
        BodyEstimateStatus.Quoted => "Soumission produite",
        BodyEstimateStatus.Approved => "Accepté",
        BodyEstimateStatus.Declined => "Refusé",
        BodyEstimateStatus.Cancelled => "Annulé",
        _ => Status.ToString()
    };

    /// <summary>Pastille d'état de la liste des dossiers : bleu en cours, ambre à valider, vert validé ou plus loin, gris sinon.</summary>
    public IBrush StatusBackground => Brush.Parse(Status switch
    {
        BodyEstimateStatus.Draft or BodyEstimateStatus.Analyzing => "#FFE8F0F9",
        BodyEstimateStatus.AwaitingReview => "#FFFEF3C7",
        BodyEstimateStatus.Reviewed or BodyEstimateStatus.Quoted or BodyEstimateStatus.Approved => "#FFDCFCE7",
        _ => "#FFF3F4F6"
    });

    /// <summary>
    /// Uses the same status groups as StatusBackground, so the text and fill colours stay paired.
    /// Both properties parse a new brush on every read.
    /// </summary>
    public IBrush StatusForeground => Brush.Parse(Status switch
    {
        BodyEstimateStatus.Draft or BodyEstimateStatus.Analyzing => "#FF163A5F",
        BodyEstimateStatus.AwaitingReview => "#FF92400E",
        BodyEstimateStatus.Reviewed or BodyEstimateStatus.Quoted or BodyEstimateStatus.Approved => "#FF166534",
        _ => "#FF5A6675"
    });
}
/// <summary>
/// Only the make, model and year fields default to non-null values. CustomerId, the insurance
/// fields, the odometer and the deductible stay null when the user leaves them blank.
/// </summary>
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
/// NameFr defaults to an empty string, while NameEn may be null.
/// </summary>
public sealed class BodyPanelDto
{
    public string Code { get; set; } = "";
    public string NameFr { get; set; } = "";
    public string? NameEn { get; set; }
    public string RateCategory { get; set; } = "";
    public bool Paintable { get; set; }
}
