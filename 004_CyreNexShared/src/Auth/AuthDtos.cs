using CyreNex.Shared.Licensing;

namespace CyreNex.Shared.Auth;

/// <summary>
/// Payload d'inscription publique.
/// </summary>
/// <param name="CompanyName">Nom légal de l'entreprise.</param>
/// <param name="FullName">Prénom et nom du propriétaire ou administrateur principal.</param>
/// <param name="Email">Courriel professionnel du propriétaire.</param>
/// <param name="Password">Mot de passe du propriétaire.</param>
/// <param name="Phone">Téléphone de l'entreprise ou du contact administratif.</param>
/// <param name="Country">Pays du compte, par exemple CA pour le Canada.</param>
/// <param name="Tier">Palier de licence choisi par le prospect.</param>
/// <param name="TurnstileToken">Jeton Cloudflare Turnstile facultatif.</param>
public sealed record SignupRequest(
    string CompanyName,
    string FullName,
    string Email,
    string Password,
    string Phone,
    string Country,
    LicenseTier Tier,
    string? TurnstileToken = null);

/// <summary>
/// Réponse retournée après la création d'un trial.
/// </summary>
/// <param name="LicenseKey">Clé de licence attribuée.</param>
/// <param name="Email">Adresse du propriétaire associée à la licence.</param>
/// <param name="TenantName">Nom du tenant CyreNex créé au tier demandé.</param>
/// <param name="TrialDays">Durée d'essai offerte, en jours.</param>
/// <param name="TrialExpiresAtUtc">Date UTC d'expiration du trial.</param>
/// <param name="DownloadUrl">Lien vers le téléchargement du client.</param>
/// <param name="EspaceEnPreparation">True quand l'espace du tenant est encore en préparation.</param>
public sealed record SignupResponse(
    string LicenseKey,
    string Email,
    string TenantName,
    int TrialDays,
    DateTime TrialExpiresAtUtc,
    string DownloadUrl,
    bool EspaceEnPreparation = false);

/// <summary>
/// Demande de renvoi du courriel de vérification CyreNex.
/// </summary>
/// <param name="Email">Courriel du propriétaire.</param>
public sealed record ResendVerificationRequest(
    string Email);
