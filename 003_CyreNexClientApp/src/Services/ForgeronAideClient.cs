/*
 * Submits a request to a server that works in the background, then lets the caller poll, stop or
 * settle the result through one HTTP API. StartAsync returns a job id and session id, GetAsync
 * reads the job state, and CancelJobAsync asks the job to stop. A proposal from a job is then
 * confirmed or dropped with ConfirmAsync or CancelActionAsync. Each call builds its own HttpClient
 * from the base URL and token in AppState.Current at that moment. Failures become null or false,
 * and StartAsync and GetAsync also put a readable message in the shared LastError.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

/// <summary>Contexte de l'écran sur lequel se trouve le client.</summary>
public sealed record ForgeronEcran(
    int? ModuleId,
    string? ModuleLabel,
    string? RecordType,
    string? RecordId,
    string? RecordLabel,
    Dictionary<string, string>? Fields,
    Dictionary<string, string>? Filters);

/// <summary>Une proposition d'action : rien n'est exécuté tant que l'employé n'a pas cliqué confirmer.</summary>
public sealed record ForgeronAideProposal(string Id, string Title, List<string> Lines);

/// <summary>
/// État d'un travail Forgeron côté client.
/// Le serveur travaille EN ARRIÈRE-PLAN et le client interroge.
/// </summary>
public sealed record ForgeronAideJob(
    string JobId,
    string Status,
    List<string> Progress,
    string? Text,
    string? Error,
    ForgeronAideProposal? Proposal,
    string? Partial,
    string? SessionId);

/// <summary>
/// Client du module Forgeron : traduit les codes d'erreur de l'API en messages compréhensibles.
/// Le client ne connaît JAMAIS la clé du moteur d'IA : tout passe par le serveur.
///
/// Orchestrateur V3 : la soumission part aussitôt et la réponse se recueille ensuite.
/// </summary>
public static class ForgeronAideClient
{
    /// <summary>
    /// Relative path, resolved against the BaseAddress each client gets.
    /// </summary>
    private const string Api = "/api/forgeron-v3";
    /// <summary>
    /// Shared by all calls and overwritten by each failure. Only StartAsync clears it, so read it
    /// right after a null return.
    /// </summary>
    public static string? LastError { get; private set; }

    /// <summary>
    /// A missing access token still sends a Bearer header, with an empty value. The caller owns the
    /// client and disposes it with using.
    /// </summary>
    private static HttpClient Http(int seconds) => new()
    {
        BaseAddress = new Uri(AppState.Current.ApiBaseUrl),
        Timeout = TimeSpan.FromSeconds(seconds),
        DefaultRequestHeaders = { Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AppState.Current.AccessToken ?? "") }
    };

    /// <summary>
    /// Web defaults read camelCase JSON names case-insensitively into the PascalCase record
    /// parameters.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Returns the server's own error text when it has one, and otherwise a message chosen by
    /// status code.
    /// </summary>
    private static string? Message(string body, HttpStatusCode code)
    {
        // A body that is empty, HTML or otherwise not JSON makes Parse throw. The empty catch then
        // hands the choice to the status code.
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String) return e.GetString();
        }
        catch { }
        // For example, a 503 with an HTML body gives the "occupé" message, while a 500 falls to
        // the default and reads "indisponible (500)".
        return code switch
        {
            HttpStatusCode.PaymentRequired => "Le module Forgeron IA n'est pas actif sur votre licence.",
            HttpStatusCode.Unauthorized => "Votre session a expiré : reconnectez-vous.",
            HttpStatusCode.Forbidden => "Votre compte n'a pas accès à Forgeron IA. Demandez à votre administrateur.",
            HttpStatusCode.Conflict => "Forgeron travaille déjà sur votre demande précédente.",
            HttpStatusCode.ServiceUnavailable => "Le serveur est occupé. Réessayez dans une minute.",
            _ => $"Forgeron est indisponible ({(int)code})."
        };
    }

    /// <summary>Soumet la demande et rend aussitôt un identifiant. Aucune attente réseau longue.</summary>
    public static async Task<(string jobId, string sessionId)?> StartAsync(string message, string? sessionId, ForgeronEcran ecran, CancellationToken ct)
    {
        LastError = null;
        try
        {
            using var http = Http(90);
            using var resp = await http.PostAsJsonAsync($"{Api}/jobs", new { message, sessionId, mode = "polyvalent", ecran }, Json, ct);
            var body = await resp.Content.ReadAsStringAsync(ct);
            // Only 202 Accepted counts as a started job, so even a 200 is reported as an error.
            if (resp.StatusCode != HttpStatusCode.Accepted)
            {
                LastError = Message(body, resp.StatusCode);
                return null;
            }
            using var doc = JsonDocument.Parse(body);
            var job = doc.RootElement.GetProperty("jobId").GetString()!;
            // When the server omits sessionId, the caller's own id is kept. That id may be null on
            // a first request.
            var sid = doc.RootElement.TryGetProperty("sessionId", out var s) ? s.GetString()! : sessionId;
            return (job, sid!);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            LastError = "Le serveur ne répond pas : " + ex.Message;
            return null;
        }
    }

    /// <summary>Interroge l'état. Renvoie null si la lecture échoue (réseau coupé, jeton expiré).</summary>
    public static async Task<ForgeronAideJob?> GetAsync(string jobId, CancellationToken ct)
    {
        try
        {
            using var http = Http(30);
            using var resp = await http.GetAsync($"{Api}/jobs/{Uri.EscapeDataString(jobId)}", ct);
            // Non-2xx responses, such as an expired token, leave a message and return null, so the
            // polling loop can decide whether to stop.
            if (!resp.IsSuccessStatusCode) { LastError = Message(await resp.Content.ReadAsStringAsync(ct), resp.StatusCode); return null; }
            return await resp.Content.ReadFromJsonAsync<ForgeronAideJob>(Json, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            LastError = "Réponse illisible : " + ex.Message;
            return null;
        }
    }

    /// <summary>Demande l'arrêt ; sans effet s'il est déjà terminé.</summary>
    public static async Task CancelJobAsync(string jobId)
    {
        try
        {
            using var http = Http(15);
            // The response is disposed unread and all errors are ignored, so stopping is best
            // effort only.
            using var _ = await http.PostAsync($"{Api}/jobs/{Uri.EscapeDataString(jobId)}/cancel", null);
        }
        catch { }
    }

    /// <summary>
    /// Returns the server's ok and verified flags with its message. A body missing any of these
    /// properties throws, and the catch returns the "ne répond pas" text. LastError is left
    /// unchanged.
    /// </summary>
    public static async Task<(bool ok, bool verified, string message)> ConfirmAsync(string actionId)
    {
        try
        {
            using var http = Http(90);
            using var resp = await http.PostAsync($"{Api}/actions/{Uri.EscapeDataString(actionId)}/confirm", null);
            var body = await resp.Content.ReadAsStringAsync();
            if (!resp.IsSuccessStatusCode) return (false, false, Message(body, resp.StatusCode) ?? "");
            using var doc = JsonDocument.Parse(body);
            var r = doc.RootElement;
            return (r.GetProperty("ok").GetBoolean(), r.GetProperty("verified").GetBoolean(), r.GetProperty("message").GetString() ?? "");
        }
        catch (Exception ex) { return (false, false, "Le serveur ne répond pas : " + ex.Message); }
    }

    /// <summary>
    /// True only for a 2xx status. Network failures return false without any message.
    /// </summary>
    public static async Task<bool> CancelActionAsync(string actionId)
    {
        try
        {
            using var http = Http(30);
            using var resp = await http.PostAsync($"{Api}/actions/{Uri.EscapeDataString(actionId)}/cancel", null);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }
}
