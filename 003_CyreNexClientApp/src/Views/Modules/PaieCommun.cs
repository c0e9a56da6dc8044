using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

// Outillage partagé par les écrans de paie (planning d'équipe) — Slice 8. Centralise deux
// choses : (1) le contrôle de rôle UI (les actions qui modifient n'existent que pour Admin/Owner,
// en miroir du KtnAdmin serveur) et (2) un décodage d'erreur réutilisable qui montre le message
// explicite du KTN plutôt qu'un statut brut.
internal static class PaieCommun {
    public const string MessageAdmin = "Cette action est réservée à l'administrateur de l'entreprise.";

    // Le rôle de l'utilisateur courant. Owner traité comme administrateur. Si le rôle est
    // absent du jeton (entreprise sans contrôle de rôle), on retombe sur le serveur : le bouton
    // reste visible et un 403 explicite s'affiche au submit.
    public static bool PeutAdministrer() {
        var app = AppState.Current;
        if (app.IsOwner) {
            return true;
        }

        var roles = app.User?.Roles;
        // An empty or absent role list grants access on purpose: the server stays the authority
        // and answers 403, which DecrireAsync turns into MessageAdmin.
        if (roles is null || roles.Length == 0) {
            return true;
        }

        return roles.Any(r =>
            r.Equals("Admin", StringComparison.OrdinalIgnoreCase) ||
            r.Equals("Owner", StringComparison.OrdinalIgnoreCase));
    }

    // Cible d'un export pour les essais, sans dialogue d'enregistrement. Hors essai elle reste
    // nulle, et l'export reprend son appel habituel.
    public static Func<string, Task<Stream>>? DestinationExportPourEssais { get; set; }

    // Décode une réponse KTN : message serveur explicite si présent, sinon repli sur le statut.
    public static async Task<string> DecrireAsync(HttpResponseMessage resp) {
        // 403 and 401 are answered before the body is read, so any server message on these
        // statuses is never shown.
        if (resp.StatusCode == HttpStatusCode.Forbidden) {
            return MessageAdmin;
        }
        if (resp.StatusCode == HttpStatusCode.Unauthorized) {
            // Le jeton a expiré pendant la session (reconnexion auto impossible, ex. MFA
            // actif) : message actionnable, pas un HTTP 401 nu.
            return "Session expirée : reconnecte-toi, puis réessaie.";
        }
        string? erreur = null;
        var details = new List<string>();
        try {
            // Lecture manuelle : RequireSuccess consomme déjà le corps en cas d'erreur.
            var corps = await resp.Content.ReadAsStringAsync();
            if (!string.IsNullOrWhiteSpace(corps)) {
                using var doc = JsonDocument.Parse(corps);
                var racine = doc.RootElement;
                if (racine.ValueKind == JsonValueKind.Object) {
                    // Keys are tried in this order and the first non-blank string wins, so "error"
                    // takes priority over "message", "detail" and "title".
                    foreach (var cle in new[] { "error", "message", "detail", "title" }) {
                        if (racine.TryGetProperty(cle, out var val) &&
                            val.ValueKind == JsonValueKind.String &&
                            !string.IsNullOrWhiteSpace(val.GetString())) {
                            erreur = val.GetString();
                            break;
                        }
                    }

                    // Validations serveur du planning d'équipe : liste des exceptions
                    // structurées (KTN-1034 NO_SHIFT, KTN-1035 BLOCKING_ABSENCE…) — chacune
                    // porte son propre message, on les affiche sous l'erreur principale.
                    foreach (var cle in new[] { "validationErrors", "erreurs" }) {
                        if (racine.TryGetProperty(cle, out var tabErr) &&
                            tabErr.ValueKind == JsonValueKind.Array) {
                            foreach (var val in tabErr.EnumerateArray()) {
                                details.Add(val.ValueKind == JsonValueKind.String
                                    ? val.GetString() ?? ""
                                    : val.ToString());
                            }
                        }
                    }
                }
            }
        } catch (Exception) {
            // corps non JSON : on retombe sur le message de statut clair.
        }
        // The status-based fallback applies only when no non-blank "error", "message", "detail" or
        // "title" string was found; a JSON reply carrying one of those hides the HTTP code
        // entirely.
        int code = (int)resp.StatusCode;
        string principal = !string.IsNullOrWhiteSpace(erreur)
            ? erreur
            : code >= 500 ? $"Erreur du serveur (HTTP {code})."
            : resp.StatusCode == HttpStatusCode.NotFound ? "Introuvable côté serveur (HTTP 404)."
            : $"Le serveur a refusé la demande (HTTP {code}).";
        if (details.Count > 0) {
            // Each detail goes on its own bulleted line, e.g. "Refusé\n• A\n• B".
            principal += "\n" + string.Join("\n", details.Select(d => "• " + d));
        }
        return principal;
    }

    // Décode une erreur d'appel (HTTP / JSON / réseau) en message affichable.
    public static string Decrire(Exception ex) {
        // Only a 403 carried by the exception gets the admin message; every other status or
        // failure goes through the shared translation.
        if (ex is HttpRequestException hre && hre.StatusCode == HttpStatusCode.Forbidden) {
            return MessageAdmin;
        }
        // Traduction centralisée (ModuleFormParts.Friendly) : délai dépassé → message net,
        // réseau coupé → "serveur injoignable" ; plus de chaîne brute exposée.
        return ModuleFormParts.Friendly(ex);
    }

    // Contrôles de format des réglages de paie (numéros d'employeur, taux, coordonnées bancaires).
    public static bool NumEffectif(string? t) => !string.IsNullOrWhiteSpace(t);

    public static bool NeqValide(string? t) => Chiffres(t, 10, 10);

    // Taux en pourcentage entre 0 et 100, sinon null.
    public static decimal? TauxOptionnel(string? t) =>
        ModuleFormParts.TryParseDecimal(t, out var v) && v >= 0 && v <= 100 ? v : null;

    public static bool InstitutionValide(string? t) => Chiffres(t, 3, 3);

    public static bool TransitValide(string? t) => Chiffres(t, 5, 5);

    public static bool CompteValide(string? t) => Chiffres(t, 7, 12);

    private static bool Chiffres(string? t, int min, int max) {
        var s = (t ?? "").Trim();
        return s.Length >= min && s.Length <= max && s.All(char.IsAsciiDigit);
    }
}
