using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Garde client des actions réservées à l'administrateur.
/// </summary>
public static class AccesReserve
{
    /// <summary>
    /// Shown unchanged whenever Texte detects a 403, so every refusal reads the same; any other
    /// exception falls back to "Erreur : " followed by its own message. The null-conditional chain
    /// treats a missing user or missing role list as non-admin, and role names match "Admin" or
    /// "Owner" ignoring case.
    /// </summary>
    public const string Message = "Réservé à l'administrateur.";

    /// <summary>L'utilisateur courant est Admin (ou Owner).</summary>
    public static bool UtilisateurEstAdmin()
        => AppState.Current.IsOwner
           || (AppState.Current.User?.Roles?.Any(r =>
                   r.Equals("Admin", StringComparison.OrdinalIgnoreCase) ||
                   r.Equals("Owner", StringComparison.OrdinalIgnoreCase)) == true);

    /// <summary>Vrai si la signature peut être supprimée sans alerte : pas signée, ou utilisateur admin.</summary>
    public static bool SignatureSupprimable(SignatureStatus statut, bool estAdmin)
        => statut != SignatureStatus.Signed || estAdmin;

    /// <summary>Vrai si l'exception signale un refus 403 (membre qui tente une action Admin).</summary>
    public static bool Est(Exception ex)
        => ex is HttpRequestException { StatusCode: HttpStatusCode.Forbidden }
        || ex is ApiRefusException { Status: 403 };

    /// <summary>Message à afficher : message d'accès réservé si 403, sinon le message d'erreur.</summary>
    public static string Texte(Exception ex)
        => Est(ex) ? Message : $"Erreur : {ex.Message}";
}
