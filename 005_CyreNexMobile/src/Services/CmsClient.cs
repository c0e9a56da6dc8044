/*
 * Wraps the tenant CMS REST endpoints for the native admin app: listing posts, updating a post by
 * slug, sending AI chat messages and triggering publication. Each method builds its own client
 * from SecureHttpFactory and reads the base URL and bearer token from MobileApiClient's static
 * state on every call. Exceptions raised while sending or parsing, cancellation included, are
 * caught. Failures become an empty list, false or null rather than reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Client CMS / IA pour l'app admin native (tenant, JWT) : liste et mise a jour des articles,
/// chat IA et publication, via les endpoints REST /api/tenant/cms.
/// </summary>
public static class CmsClient
{
    /// <summary>
    /// Each method creates a client here and disposes it through its using declaration, so no
    /// connection or header state is kept between calls.
    /// </summary>
    static System.Net.Http.HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(120));
    static string Base() => MobileApiClient.BaseUrl ?? "https://api.tenant-admin.example";
    /// <summary>
    /// Null unless MobileApiClient reports an authenticated session with a token, in which case
    /// requests go out with no Authorization header.
    /// </summary>
    static System.Net.Http.Headers.AuthenticationHeaderValue? AuthHeader() =>
        MobileApiClient.IsAuthenticated && MobileApiClient.Token is not null ? new("Bearer", MobileApiClient.Token) : null;

    public static async Task<List<CmsBlogPost>> ListPostsAsync(CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/cms/posts", ct);
            // A non-success status gives the same empty list as a network or parse failure, so
            // callers cannot tell an empty CMS from an error.
            if (!resp.IsSuccessStatusCode) return [];
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await System.Text.Json.JsonDocument.ParseAsync(s, cancellationToken: ct);
            var list = new List<CmsBlogPost>();
            // The root must be a JSON array. If any required property is missing, the catch
            // returns an empty list and drops the posts already parsed. A JSON null emoji becomes
            // "✨". publishedAt is parsed only when it is a string, otherwise null.
            foreach (var x in doc.RootElement.EnumerateArray())
                list.Add(new CmsBlogPost(x.GetProperty("id").GetGuid(),
                    x.GetProperty("slug").GetString() ?? "", x.GetProperty("titleFr").GetString() ?? "",
                    x.GetProperty("titleEn").GetString() ?? "", x.GetProperty("excerptFr").GetString() ?? "",
                    x.GetProperty("excerptEn").GetString() ?? "", x.GetProperty("contentFr").GetString() ?? "",
                    x.GetProperty("contentEn").GetString() ?? "", x.GetProperty("categoryFr").GetString() ?? "",
                    x.GetProperty("categoryEn").GetString() ?? "", x.GetProperty("author").GetString() ?? "",
                    x.GetProperty("emoji").GetString() ?? "✨", x.GetProperty("status").GetInt32(),
                    x.TryGetProperty("publishedAt", out var pa) && pa.ValueKind == System.Text.Json.JsonValueKind.String
                        ? DateTime.Parse(pa.GetString()!) : null));
            return list;
        }
        catch { return []; }
    }

    public static async Task<bool> UpdatePostAsync(string slug, object body, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        // The body object is serialised to JSON as given. The result is true only for a 2xx
        // status.
        try { var resp = await http.PutAsJsonAsync($"{Base()}/api/tenant/cms/posts/{slug}", body, ct); return resp.IsSuccessStatusCode; }
        catch { return false; }
    }

    public static async Task<CmsAiResponse?> AiChatAsync(Guid? conversationId, string message, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/cms/ai-chat", new { conversationId, message }, ct);
            if (!resp.IsSuccessStatusCode) return null;
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await System.Text.Json.JsonDocument.ParseAsync(s, cancellationToken: ct);
            var root = doc.RootElement;
            var actions = new List<string>();
            // actionsExecuted is optional. If it is absent or not an array, the list stays empty,
            // and null entries become empty strings.
            if (root.TryGetProperty("actionsExecuted", out var arr) && arr.ValueKind == System.Text.Json.JsonValueKind.Array)
                foreach (var a in arr.EnumerateArray()) actions.Add(a.GetString() ?? "");
            // conversationId and reply are required. createdPostId is read only when it is a
            // string, and a malformed GUID throws into the catch, making the whole result null.
            return new CmsAiResponse(root.GetProperty("conversationId").GetGuid(),
                root.GetProperty("reply").GetString() ?? "", actions,
                root.TryGetProperty("createdPostId", out var cp) && cp.ValueKind == System.Text.Json.JsonValueKind.String
                    ? Guid.Parse(cp.GetString()!) : null);
        }
        catch { return null; }
    }

    public static async Task<bool> PublishAsync(string summary, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        // The summary is sent as a single-property JSON object. The result is true only for a 2xx
        // status.
        try { var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/cms/publish", new { summary }, ct); return resp.IsSuccessStatusCode; }
        catch { return false; }
    }
}
