/*
 * A static client for a chat assistant's server API. It sends a message either as one JSON request
 * or as a streamed server-sent-events exchange, lists, reads, renames, deletes and clears
 * conversations, and lists stored memory items. Every method builds its own HttpClient through
 * Http, attaches the bearer header from MobileApiClient when one is available, and appends a fixed
 * path to Base(). Most failures are absorbed: list methods return empty or partial lists, boolean
 * methods return false, and ChatAsync returns null. ChatStreamAsync also writes a readable reason
 * into the shared static LastError and lets cancellation propagate.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

// Client de l'assistant Le Forgeron V2 (outils + mémoire côté serveur). Le jeton
// est celui de MobileApiClient.
public static class MobileForgeronV2Client
{
    /// <summary>
    /// Each call creates and disposes its own client. The default timeout is 120 seconds, streaming
    /// uses 300, and conversation and memory calls use 30.
    /// </summary>
    private static HttpClient Http(int seconds = 120) =>
        SecureHttpFactory.Create(TimeSpan.FromSeconds(seconds));
    /// <summary>
    /// When MobileApiClient.BaseUrl is null, the fixed fallback host is used. Paths are appended
    /// starting with "/", so a base ending in a slash would produce a double slash.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.atelier-demo.example";
    /// <summary>
    /// Returns null unless the client is authenticated and the token is non-null, so the request
    /// then goes out with no Authorization header at all.
    /// </summary>
    private static System.Net.Http.Headers.AuthenticationHeaderValue? AuthHeader() =>
        MobileApiClient.IsAuthenticated && MobileApiClient.Token != null
            ? new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", MobileApiClient.Token)
            : null;

    /// <summary>Envoie un message ; renvoie la réponse ForgeronV2, ou null en cas d'erreur.</summary>
    public static async Task<ForgeronV2Reply?> ChatAsync(string sessionId, string message,
        bool memory = true, CancellationToken ct = default)
    {
        using var http = Http();
        // Setting the header on DefaultRequestHeaders only affects this call, because the client
        // instance is never shared.
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var body = new { sessionId, message, memory };
            using var resp = await http.PostAsJsonAsync(Base() + "/api/forgeron-v2/chat", body, ct);
            // A non-success status returns null without reading the body, and unlike
            // ChatStreamAsync it leaves LastError untouched.
            if (!resp.IsSuccessStatusCode) return null;
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var root = doc.RootElement;
            var tools = new List<string>();
            // A toolsUsed entry that is not a string makes GetString throw. The catch then turns
            // the whole reply into null.
            if (root.TryGetProperty("toolsUsed", out var tu) && tu.ValueKind == JsonValueKind.Array)
                foreach (var t in tu.EnumerateArray()) tools.Add(t.GetString() ?? "");
            // Missing fields default to an empty string or 0. A field that is present with the
            // wrong JSON type, such as iterations sent as a string, throws and the call returns
            // null.
            return new ForgeronV2Reply(
                root.TryGetProperty("reply", out var r) ? r.GetString() ?? "" : "",
                root.TryGetProperty("model", out var m) ? m.GetString() ?? "" : "",
                root.TryGetProperty("intent", out var i) ? i.GetString() ?? "" : "",
                tools,
                root.TryGetProperty("iterations", out var it) ? it.GetInt32() : 0,
                root.TryGetProperty("memoriesRecalled", out var mr) ? mr.GetInt32() : 0,
                root.TryGetProperty("elapsedMs", out var em) ? em.GetInt64() : 0);
        }
        catch { return null; }
    }

    /// <summary>Dernier message d'erreur lisible (renseigné par ChatStreamAsync quand false est renvoyé).</summary>
    public static string? LastError { get; private set; }

    // Remonte le message d'erreur du corps JSON (champs error, message, detail ou title).
    private static string? ExtraireMessage(string body)
    {
        // A blank body yields null, which lets the caller fall back to its status-code message.
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            // The first non-blank string wins, checked in this order. For example,
            // {"error":"","message":"Quota"} returns "Quota". Non-object JSON and invalid JSON,
            // such as an HTML error page, end in null.
            foreach (var cle in new[] { "error", "message", "detail", "title" })
                if (root.TryGetProperty(cle, out var v) && v.ValueKind == JsonValueKind.String
                    && !string.IsNullOrWhiteSpace(v.GetString()))
                    return v.GetString();
        }
        catch { }
        return null;
    }

    /// <summary>Version streaming de ChatAsync : consomme le flux SSE (POST /chat-stream)
    /// et invoque <paramref name="onChunk"/> pour chaque morceau de texte reçu, au fil de l'eau.
    /// <paramref name="onDone"/> est rappelé une fois le flux terminé, avec la réponse finale.
    /// Renvoie <c>true</c> si la réponse a abouti, <c>false</c> en cas d'erreur
    /// (le motif lisible est alors dans <see cref="LastError"/>).</summary>
    public static async Task<bool> ChatStreamAsync(string sessionId, string message,
        Action<string> onChunk, Action<ForgeronV2Reply>? onDone = null, bool memory = true, string? model = null,
        List<ForgeronAttachment>? attachments = null, CancellationToken ct = default)
    {
        // The 300-second timeout is reused below as the deadline for reading the whole stream.
        using var http = Http(300);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        // The value is reset so a message left by an earlier call is not reported for this one.
        LastError = null;
        try
        {
            // Default serializer options keep the property names exactly as written. A null model
            // or a null attachments list is sent as JSON null.
            var bodyJson = JsonSerializer.Serialize(new
            {
                sessionId,
                message,
                memory,
                model,
                attachments = attachments?.ConvertAll(a => new
                {
                    mediaType = a.MediaType,
                    dataBase64 = a.DataBase64,
                    fileName = a.FileName
                })
            });
            using var req = new HttpRequestMessage(HttpMethod.Post, Base() + "/api/forgeron-v2/chat-stream")
            {
                Content = new StringContent(bodyJson, Encoding.UTF8, "application/json")
            };

            // ResponseHeadersRead returns as soon as the headers arrive, so the body can be read
            // line by line as the server writes it instead of being buffered whole.
            using var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
            if (!resp.IsSuccessStatusCode)
            {
                // Le serveur peut renvoyer un corps JSON d'erreur : on en remonte le message lisible.
                var errBody = await resp.Content.ReadAsStringAsync(ct);
                var apiErr = ExtraireMessage(errBody);
                if (apiErr == null)
                {
                    var code = (int)resp.StatusCode;
                    // For example, 503 with an empty body gives the "busy" text. 500 with
                    // {"title":"Oops"} gives "Oops" through ExtraireMessage. 404 with an HTML page
                    // gives "indisponible (HTTP 404)".
                    apiErr = code == 429 || code == 503
                        ? "L'assistant est occupé. Réessaie dans un instant."
                        : $"L'assistant est indisponible (HTTP {code}).";
                }
                LastError = apiErr;
                return false;
            }

            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var reader = new StreamReader(stream);
            var accumulated = new StringBuilder();
            ForgeronV2Reply? final = null;

            string? line;
            using var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The deadline counts from here for the whole stream, not per line, so a reply that
            // keeps streaming past 300 seconds is cut as well. The resulting
            // OperationCanceledException reaches the caller instead of producing false.
            readCts.CancelAfter(http.Timeout);
            while ((line = await reader.ReadLineAsync(readCts.Token)) != null)
            {
                // ReadLineAsync gets a token linked to ct and to the client timeout, so a stalled
                // stream is interrupted by cancellation or by the 300-second timeout.
                ct.ThrowIfCancellationRequested();
                // Only "data:" lines are handled; event, id, comment and blank lines are skipped.
                // For "data: {\"type\":\"chunk\",\"content\":\"Bon\"}", the five-character prefix
                // is dropped and surrounding spaces are trimmed before parsing.
                if (!line.StartsWith("data:")) continue;
                var payload = line[5..].Trim();
                if (payload.Length == 0) continue;

                try
                {
                    using var doc = JsonDocument.Parse(payload);
                    var root = doc.RootElement;
                    // A missing type or an unknown type leaves the line without effect.
                    var type = root.TryGetProperty("type", out var tEl) ? tEl.GetString() : null;

                    if (type == "chunk")
                    {
                        // Chunks are concatenated in arrival order, so "Bon" then "jour" produce
                        // the final text "Bonjour".
                        var text = root.TryGetProperty("content", out var cEl) ? cEl.GetString() ?? "" : "";
                        accumulated.Append(text);
                        // Exceptions thrown by onChunk are swallowed, and the text stays in the
                        // accumulator.
                        try { onChunk(text); } catch { /* callback UI ne doit pas casser le flux */ }
                    }
                    else if (type == "done")
                    {
                        // The done event does not end the loop; reading continues until the server
                        // closes the stream, and a later done event replaces final.
                        var tools = new List<string>();
                        if (root.TryGetProperty("toolsUsed", out var tu) && tu.ValueKind == JsonValueKind.Array)
                            foreach (var t in tu.EnumerateArray()) tools.Add(t.GetString() ?? "");
                        // The reply text is rebuilt from the accumulated chunks rather than read
                        // from the done event. Iterations and memoriesRecalled are fixed at 0
                        // here.
                        var finalText = accumulated.ToString();
                        final = new ForgeronV2Reply(
                            finalText,
                            root.TryGetProperty("model", out var mEl) ? mEl.GetString() ?? "" : "",
                            root.TryGetProperty("intent", out var iEl) ? iEl.GetString() ?? "" : "",
                            tools,
                            0,
                            0,
                            root.TryGetProperty("elapsedMs", out var emEl) ? emEl.GetInt64() : 0);
                    }
                    else if (type == "error")
                    {
                        // The message field is preferred, then the error field, then a generic
                        // text. The method returns at once, so onDone is not called even if chunks
                        // were already delivered.
                        LastError = (root.TryGetProperty("message", out var em) && em.ValueKind == JsonValueKind.String
                            ? em.GetString() : null)
                            ?? (root.TryGetProperty("error", out var er) && er.ValueKind == JsonValueKind.String
                                ? er.GetString() : null)
                            ?? "L'assistant a signalé une erreur.";
                        return false;
                    }
                }
                catch { /* ligne SSE malformée : on l'ignore */ }
            }

            // onDone runs only if a done event was seen. A stream that closes without one still
            // returns true, so true does not guarantee a final reply.
            if (final != null && onDone != null)
                try { onDone(final); } catch { /* callback UI ne doit pas casser le retour */ }
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation from the caller's token or from the read deadline propagates instead of
            // turning into false.
            throw;
        }
        catch (Exception ex)
        {
            // Repli de sécurité : on remonte le message d'exception technique tel quel.
            LastError ??= "Connexion à l'assistant impossible : " + ex.Message;
            // Other failures, such as network errors or a response that cannot be read, return
            // false with the exception text.
            return false;
        }
    }

    /// <summary>Conversations du compte ; liste vide si hors ligne.</summary>
    public static async Task<List<ForgeronConversation>> ListConversationsAsync(
        CancellationToken ct = default)
    {
        // Items are added one by one. An element that fails partway, for example one with no
        // sessionId so that GetProperty throws, ends parsing and returns the items collected
        // before it.
        var list = new List<ForgeronConversation>();
        using var http = Http(30);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(Base() + "/api/forgeron-v2/conversations", ct);
            if (!resp.IsSuccessStatusCode) return list;
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            // The root must be a JSON array; otherwise EnumerateArray throws and the list stays
            // empty.
            foreach (var el in doc.RootElement.EnumerateArray())
            {
                // A missing or non-string title becomes "(sans titre)", and a missing lastAtUtc
                // becomes the current UTC time. GetDateTime only accepts an ISO 8601 string.
                list.Add(new ForgeronConversation(
                    el.GetProperty("sessionId").GetString() ?? "",
                    el.TryGetProperty("title", out var t) && t.ValueKind == JsonValueKind.String
                        ? t.GetString() ?? "" : "(sans titre)",
                    el.TryGetProperty("lastAtUtc", out var d) ? d.GetDateTime() : DateTime.UtcNow,
                    el.TryGetProperty("messageCount", out var mc) ? mc.GetInt32() : 0));
            }
        }
        catch { }
        return list;
    }

    /// <summary>Messages d'une conversation ; liste vide si hors ligne.</summary>
    public static async Task<List<ForgeronMessage>> GetMessagesAsync(string sessionId,
        CancellationToken ct = default)
    {
        var list = new List<ForgeronMessage>();
        using var http = Http(30);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // The session id is escaped, so "a/b" becomes "a%2Fb" and stays a single path segment.
            var url = Base() + "/api/forgeron-v2/conversations/" + Uri.EscapeDataString(sessionId) + "/messages";
            using var resp = await http.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode) return list;
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            foreach (var el in doc.RootElement.EnumerateArray())
            {
                // Messages keep the server's order. A missing role or content becomes an empty
                // string, and a missing createdAtUtc becomes the current UTC time.
                list.Add(new ForgeronMessage(
                    el.TryGetProperty("role", out var r) ? r.GetString() ?? "" : "",
                    el.TryGetProperty("content", out var c) ? c.GetString() ?? "" : "",
                    el.TryGetProperty("createdAtUtc", out var d) ? d.GetDateTime() : DateTime.UtcNow));
            }
        }
        catch { }
        return list;
    }

    /// <summary>Supprime une conversation ; <c>true</c> si le serveur a confirmé.</summary>
    public static async Task<bool> DeleteConversationAsync(string sessionId,
        CancellationToken ct = default)
    {
        using var http = Http(30);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var url = Base() + "/api/forgeron-v2/conversations/" + Uri.EscapeDataString(sessionId);
            // Only the status code matters here; the response body is ignored.
            using var resp = await http.DeleteAsync(url, ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    /// <summary>Renomme une conversation ; <c>true</c> si le serveur a confirmé.</summary>
    public static async Task<bool> RenameConversationAsync(string sessionId, string title,
        CancellationToken ct = default)
    {
        using var http = Http(30);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var url = Base() + "/api/forgeron-v2/conversations/" + Uri.EscapeDataString(sessionId) + "/title";
            // The title is sent as a JSON object with a single title property in a PUT request.
            using var req = new HttpRequestMessage(HttpMethod.Put, url)
            {
                Content = JsonContent.Create(new { title })
            };
            using var resp = await http.SendAsync(req, ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    /// <summary>Vide une session côté serveur ; <c>true</c> si le serveur a confirmé.</summary>
    public static async Task<bool> ClearSessionAsync(string sessionId,
        CancellationToken ct = default)
    {
        using var http = Http(30);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var url = Base() + "/api/forgeron-v2/clear/" + Uri.EscapeDataString(sessionId);
            // The POST carries no body; the session id travels only in the path.
            using var resp = await http.PostAsync(url, null, ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    /// <summary>Souvenirs renvoyés par le serveur ; liste vide si hors ligne.</summary>
    public static async Task<List<ForgeronMemoryItem>> ListMemoryAsync(CancellationToken ct = default)
    {
        var list = new List<ForgeronMemoryItem>();
        using var http = Http(30);
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(Base() + "/api/forgeron-v2/memory", ct);
            if (!resp.IsSuccessStatusCode) return list;
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            foreach (var el in doc.RootElement.EnumerateArray())
            {
                // A missing id becomes Guid.Empty, which is not unique, and category stays null
                // unless it is a JSON string.
                list.Add(new ForgeronMemoryItem(
                    el.TryGetProperty("id", out var i) ? i.GetGuid() : Guid.Empty,
                    el.TryGetProperty("content", out var c) ? c.GetString() ?? "" : "",
                    el.TryGetProperty("category", out var k) && k.ValueKind == JsonValueKind.String
                        ? k.GetString() : null,
                    el.TryGetProperty("createdAtUtc", out var d) ? d.GetDateTime() : DateTime.UtcNow));
            }
        }
        catch { }
        return list;
    }
}
