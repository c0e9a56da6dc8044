using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Demande de réservation soumise depuis la page publique du praticien.
/// </summary>
public sealed class BookingRequest
{
    public Guid Id { get; set; }

    /// <summary>Code humain stable (format BK-XXXXXXXX), utilisé dans les QR codes.</summary>
    public string Code { get; set; } = "";

    public string CodeSignature { get; set; } = "";

    public Guid PractitionerId { get; set; }
    /// <summary>Snapshot du Nom d'usage au moment de la soumission.</summary>
    public string PractitionerNameSnapshot { get; set; } = "";

    /// <summary>Coordonnées du client saisies sur la page publique.</summary>
    public string? ClientName { get; set; }
    public string? ClientPhone { get; set; }
    /// <summary>
    /// ClientEmail is non-null and defaults to an empty string, while ClientName and ClientPhone
    /// can be null.
    /// </summary>
    public string ClientEmail { get; set; } = "";

    /// <summary>
    /// Compétence DEMANDÉE par le client, choisie parmi les disciplines du
    /// praticien lors de la soumission sur la page publique.
    /// </summary>
    public string? RequestedDisciplineId { get; set; }

    /// <summary>Date souhaitée (yyyy-MM-dd).</summary>
    public string? RequestedDate { get; set; }
    public string? ClientNote { get; set; }

    public string? ClientIpAddress { get; set; }
    public string? ClientUserAgent { get; set; }

    /// <summary>
    /// A new request starts in PendingPresentation, whatever path creates it.
    /// </summary>
    public BookingStatus Status { get; set; } = BookingStatus.PendingPresentation;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// This is evaluated separately from CreatedAtUtc, so the two can differ by a few ticks. The
    /// window is 48 hours from construction unless it is set explicitly.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; } = DateTime.UtcNow.AddHours(48);

    /// <summary>
    /// Token d'accès anonyme pour le client afin de répondre de son téléphone.
    /// </summary>
    public string ClientConfirmationToken { get; set; } = "";

    /// <summary>
    /// This stays null until the practitioner confirms. There is at most one confirmation per
    /// request.
    /// </summary>
    public BookingConfirmation? Confirmation { get; set; }
}

/// <summary>
/// Confirmation saisie par le praticien (montant chargé, compétence exécutée,
/// note). UNE SEULE par demande.
/// </summary>
public sealed class BookingConfirmation
{
    public Guid Id { get; set; }
    public Guid BookingRequestId { get; set; }
    /// <summary>
    /// The null-forgiving default assumes the ORM fills this navigation. It is null on a newly
    /// constructed instance.
    /// </summary>
    public BookingRequest BookingRequest { get; set; } = null!;

    public decimal AmountChargedToClient { get; set; }
    public string Currency { get; set; } = "CAD";

    /// <summary>
    /// Compétence EFFECTIVEMENT exécutée, choisie par le praticien ; peut
    /// différer de la discipline demandée.
    /// </summary>
    public string PerformedDisciplineId { get; set; } = "";

    public string? PractitionerNote { get; set; }

    public decimal CommissionAmount { get; set; }
    /// <summary>
    /// The rate is stored as a fraction, so 0.07 means 7 percent. It is kept alongside
    /// CommissionAmount so the rate applied at confirmation survives later default changes.
    /// </summary>
    public decimal CommissionRate { get; set; } = 0.07m;

    public DateTime PractitionerConfirmedAtUtc { get; set; } = DateTime.UtcNow;

    // --- Retour client ---
    public DateTime? ClientResponseAtUtc { get; set; }
    /// <summary>
    /// Null means the client has not answered yet. False records a negative answer, as distinct
    /// from no answer.
    /// </summary>
    public bool? ClientConfirmedReceipt { get; set; }
    public bool WasAutoConfirmed { get; set; }
    public string? DisputeReason { get; set; }
    public string? ClientResponseIpAddress { get; set; }

    // --- Facturation mensuelle ---
    public Guid? MonthlyBillingItemId { get; set; }
    public MonthlyBillingItem? MonthlyBillingItem { get; set; }
}
