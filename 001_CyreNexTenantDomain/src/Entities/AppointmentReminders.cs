using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Entities;

// Paramètres des rappels automatiques de RDV + offres de liste d'attente.
// Une seule ligne logique (singleton).
public sealed class AppointmentReminderSettings
{
    public Guid Id { get; set; }
    public bool Enabled { get; set; } = true;
    public int HoursBefore { get; set; } = 24;
    /// <summary>
    /// When set, this is a second send in hours before the appointment, logged under its own
    /// reminder kind.
    /// </summary>
    public int? SecondHoursBefore { get; set; }            // optionnel (ex 1h) — null = désactivé
    public bool IncludeConfirmLink { get; set; } = true;
    public string? ExtraMessage { get; set; }
    public bool WaitlistEnabled { get; set; } = true;
    /// <summary>
    /// This is in minutes; an offer's OfferExpiresAtUtc is OfferedAtUtc plus this value at the time
    /// of the offer.
    /// </summary>
    public int OfferMinutes { get; set; } = 120;           // durée réservée pour une offre de liste d'attente
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

// Jeton unique par envoi d'un rappel avec lien de confirmation/annulation.
// Le token brut n'est JAMAIS stocké : seulement son SHA-256.
public sealed class AppointmentLink
{
    public Guid Id { get; set; }
    public Guid AppointmentId { get; set; }
    public SalonAppointment? Appointment { get; set; }
    /// <summary>
    /// Only the hash is kept, so a lost link cannot be reissued from storage; a new token has to be
    /// generated.
    /// </summary>
    public string TokenHash { get; set; } = "";
    public DateTime ExpiresAtUtc { get; set; }
    public DateTime? ConfirmedAtUtc { get; set; }
    public DateTime? CancelledByClientAtUtc { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? ClientIp { get; set; }
}

// Trace de chaque envoi automatique — sert aussi d'anti-doublon : l'index unique
// (AppointmentId, Kind) garantit qu'on n'envoie jamais deux fois le même type de
// rappel pour un même RDV (le BackgroundService retente à chaque tour, l'index est
// le verrou courant).
public sealed class AppointmentReminderLog
{
    public Guid Id { get; set; }
    public Guid AppointmentId { get; set; }
    public SalonAppointment? Appointment { get; set; }
    public AppointmentReminderKind Kind { get; set; }
    public DateTime SentAtUtc { get; set; } = DateTime.UtcNow;
    public string Channel { get; set; } = "email";           // email | sms | both
    public string ToAddress { get; set; } = "";              // adresse effective envoyée (copie du client ou BCC d'origine)
    public string? SentByEmail { get; set; }                 // null = job automatique
}

// Entrée de liste d'attente. Note : un membre de liste d'attente N'EST PAS un prospect
// CRM (Lead), c'est un objet à part entière — bien distinct de Lead/Opportunity.
public sealed class WaitlistEntry
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public Guid ServiceId { get; set; }
    public SalonService? Service { get; set; }
    public Guid? PreferredEmployeeId { get; set; }           // null = n'importe qui
    public DateTime? EarliestUtc { get; set; }               // null = pas de borne basse
    public DateTime? LatestUtc { get; set; }                 // null = pas de borne haute
    public string? Notes { get; set; }
    public WaitlistStatus Status { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? CreatedByEmail { get; set; }

    // Offre en cours (Offered)
    public DateTime? OfferedAtUtc { get; set; }
    public DateTime? OfferExpiresAtUtc { get; set; }         // = OfferedAtUtc + OfferMinutes
    public DateTime? OfferStartUtc { get; set; }
    public int? OfferDurationMinutes { get; set; }
    public Guid? OfferEmployeeId { get; set; }
    public string? OfferTokenHash { get; set; }              // SHA-256 du jeton de l'offre, null hors Offered
    /// <summary>
    /// This counter is never reset when an offer is declined or expires; it counts every offer
    /// made.
    /// </summary>
    public int OfferCount { get; set; }                      // compte de fois offerte au total

    // Dernière offre déclinée (Pending + flag) — sautée au prochain tour de relance
    public DateTime? DeclinedStartUtc { get; set; }
    public Guid? DeclinedEmployeeId { get; set; }

    public Guid? BookedAppointmentId { get; set; }           // renseigné quand Booked
}
