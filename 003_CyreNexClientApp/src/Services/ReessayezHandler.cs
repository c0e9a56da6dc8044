using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Signale les conflits à réessayer : le serveur les répond en 409 avec <c>{"code":"RETRY"}</c>.
/// On prévient l'utilisateur qu'il suffit de réessayer, et on laisse la réponse telle quelle
/// (rien n'a été enregistré).
/// Traite aussi la connexion qui échoue sans réponse du serveur : message clair.
/// </summary>
public sealed class ReessayezHandler(HttpMessageHandler inner) : DelegatingHandler(inner)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        HttpResponseMessage resp;
        try
        {
            resp = await base.SendAsync(request, ct);
        }
        catch (HttpRequestException ex) when (ex.StatusCode is null) // réseau tombé ou connexion close
        {
            // This applies only when no HTTP status came back. The original exception is kept as
            // the inner one.
            throw new HttpRequestException(
                "Impossible de joindre le serveur CyreNex. Vérifiez votre connexion Internet, puis réessayez.", ex);
        }
        if (resp.StatusCode != HttpStatusCode.Conflict)
        {
            return resp;
        }
        try
        {
            // Buffering lets the caller read the body again after it has been read here.
            await resp.Content.LoadIntoBufferAsync();
            if (EstRetry(await resp.Content.ReadAsStringAsync(ct)))
            {
                ToastService.Warning("Le serveur était occupé : réessayez dans un instant. Rien n'a été enregistré pour ce geste.");
            }
        }
        catch
        {
            // corps illisible : l'appelant gère la réponse normalement
        }
        // The 409 still reaches the caller unchanged. The toast is only a warning.
        return resp;
    }

    public static bool EstRetry(string corps)
    {
        // Empty or non-object bodies, such as an HTML page, are rejected before parsing.
        // Whitespace-only bodies are already excluded, so indexing [0] is safe.
        if (string.IsNullOrWhiteSpace(corps) || corps.TrimStart()[0] != '{')
        {
            return false;
        }
        try
        {
            using var doc = JsonDocument.Parse(corps);
            // "code" must be a JSON string equal to "RETRY", case-sensitive.
            return doc.RootElement.TryGetProperty("code", out var code)
                && code.ValueKind == JsonValueKind.String
                && code.GetString() == "RETRY";
        }
        catch (JsonException)
        {
            return false; // JSON mal formé : on laisse l'erreur habituelle
        }
    }
}
