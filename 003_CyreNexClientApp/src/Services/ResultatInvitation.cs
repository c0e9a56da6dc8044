/*
 * Records how many invitations were sent out of how many and whether the server was reached, and
 * turns that into a user status message.
 */
using System.Net.Http;
using System.Net.Http.Json;
using CyreNex.Tenant.Domain;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Résultat de l'envoi des invitations : portée d'un message d'état honnête.
/// </summary>
public sealed record ResultatInvitation(int Envoyes, int Total, bool Joint)
{
    /// <summary>
    /// An empty batch (Total 0) is never a success, even when reached.
    /// </summary>
    public bool Reussi => Joint && Total > 0 && Envoyes == Total;

    /// <summary>
    /// Unreachable beats counts; then zero sent, all sent (returns succes), else partial, e.g. 3 of
    /// 5.
    /// </summary>
    public string Message(string succes)
        => Joint
            ? (Envoyes == 0
                ? "❌  Aucun courriel n'est parti : le serveur courriel a refusé l'envoi (configuration courriel à vérifier)."
                : Envoyes >= Total
                    ? succes
                    : $"⚠  {Envoyes} courriel(s) sur {Total} envoyé(s) ; les autres ont été refusés.")
            : "❌  Serveur injoignable : aucun courriel n'est parti.";
}
