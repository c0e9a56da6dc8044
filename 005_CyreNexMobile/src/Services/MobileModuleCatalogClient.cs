/*
 * Fetches the tenant's module catalog over HTTP and posts subscription requests, turning every
 * outcome into a CrudResult instead of throwing. Each call builds its own client with a 60-second
 * timeout and targets MobileApiClient.BaseUrl or a fallback host. It adds a bearer token only when
 * MobileApiClient reports an authenticated session. Catalog JSON is read leniently, so a partial
 * response still yields a Catalog. Failed subscriptions surface the server's "error" string, a
 * trimmed raw body or a status-code message.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Client for the per-tenant module marketplace : browse + subscribe.
/// </summary>
public static class MobileModuleCatalogClient
{
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(60));

    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.vendor.example";

    private static AuthenticationHeaderValue? AuthHeader()
    {
        // Returning null leaves the request without an Authorization header, so it goes out
        // anonymously.
        if (!MobileApiClient.IsAuthenticated || MobileApiClient.Token == null) return null;
        return new AuthenticationHeaderValue("Bearer", MobileApiClient.Token);
    }

    public sealed record CatalogEntry(
        string Slug,
        string Kind,
        string NameFr,
        string DescriptionFr,
        string Icon,
        decimal MonthlyPriceCad,
        int ModuleCount,      // for bundles : how many modules included
        bool IsSubscribed,
        bool IsIncludedInTier // from current tier
    );

    public sealed record Catalog(
        string CurrentTier,
        decimal CurrentTierPriceCad,
        CatalogEntry BaseInclus,
        List<CatalogEntry> Packages,
        List<CatalogEntry> IndividualModules,
        decimal TotalMonthlyCommitmentCad
    );

    private static CatalogEntry ParseEntry(JsonElement e)
    {
        // Each local reader falls back to "", 0m or false when the key is absent or has another
        // JSON kind, so a price sent as the string "9.99" reads as 0.
        string S(string k) => e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
        decimal D(string k) => e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
        // Checking the kind before GetBoolean avoids the InvalidOperationException it throws on
        // non-boolean values.
        bool B(string k) => e.TryGetProperty(k, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) && v.GetBoolean();

        // ModuleCount is the length of the moduleIds array, so ["a","b","c"] gives 3, and no array
        // gives 0.
        var moduleCount = 0;
        if (e.TryGetProperty("moduleIds", out var mid) && mid.ValueKind == JsonValueKind.Array)
            moduleCount = mid.GetArrayLength();

        return new CatalogEntry(
            Slug: S("slug"),
            Kind: S("kind"),
            NameFr: S("nameFr"),
            DescriptionFr: S("descriptionFr"),
            Icon: S("icon"),
            MonthlyPriceCad: D("monthlyPriceCad"),
            ModuleCount: moduleCount,
            IsSubscribed: B("isSubscribed"),
            IsIncludedInTier: B("isIncludedInTier"));
    }

    public static async Task<CrudResult<Catalog>> GetCatalogAsync(CancellationToken ct = default)
    {
        using var http = Http();
        // The header is set per client, and a null value sends the request without one.
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(Base() + "/api/tenant/modules/catalog", ct);
            // The numeric status goes into the message, so a 503 reads "Catalogue indisponible
            // (503).".
            if (!resp.IsSuccessStatusCode)
                return CrudResult<Catalog>.Fail($"Catalogue indisponible ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            // Every value is copied into records before the document is disposed, so the returned
            // Catalog holds no reference to it.
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var root = doc.RootElement;

            var pkgs = new List<CatalogEntry>();
            if (root.TryGetProperty("packages", out var p) && p.ValueKind == JsonValueKind.Array)
                foreach (var x in p.EnumerateArray()) pkgs.Add(ParseEntry(x));

            var mods = new List<CatalogEntry>();
            if (root.TryGetProperty("individualModules", out var m) && m.ValueKind == JsonValueKind.Array)
                foreach (var x in m.EnumerateArray()) mods.Add(ParseEntry(x));

            // Without a baseInclus object, a default free entry marked as subscribed and included
            // in the tier stands in.
            var baseInclus = root.TryGetProperty("baseInclus", out var bi) && bi.ValueKind == JsonValueKind.Object
                ? ParseEntry(bi)
                : new CatalogEntry("base", "base", "Base", "", "⭐", 0m, 0, true, true);

            // The out variable is named ct2 because ct is already the cancellation token
            // parameter.
            var curTier = root.TryGetProperty("currentTier", out var ct2) && ct2.ValueKind == JsonValueKind.String
                ? ct2.GetString() ?? "" : "";
            var curPrice = root.TryGetProperty("currentTierPriceCad", out var cp) && cp.ValueKind == JsonValueKind.Number ? cp.GetDecimal() : 0m;
            var totalCommit = root.TryGetProperty("totalMonthlyCommitmentCad", out var tc) && tc.ValueKind == JsonValueKind.Number ? tc.GetDecimal() : 0m;

            return CrudResult<Catalog>.Ok(new Catalog(curTier, curPrice, baseInclus, pkgs, mods, totalCommit));
        }
        catch (Exception ex)
        {
            // Network failures, timeouts, cancellation and malformed JSON all land here and become
            // a failed result rather than an exception.
            return CrudResult<Catalog>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>
    /// Subscribe to a module / package. Returns true on success, or the
    /// error message.
    /// </summary>
    public static async Task<CrudResult<bool>> SubscribeAsync(string slug, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var body = new { moduleSlug = slug };
            using var resp = await http.PostAsJsonAsync(Base() + "/api/tenant/modules/subscribe", body, ct);
            if (!resp.IsSuccessStatusCode)
            {
                // The status-code message is used only when TryReadErrorAsync finds nothing
                // readable.
                var err = await TryReadErrorAsync(resp, ct) ?? $"Souscription échouée ({(int)resp.StatusCode}).";
                return CrudResult<bool>.Fail(err);
            }
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return CrudResult<bool>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>
    /// Returns null for an empty or unreadable body, so the caller can use its own message.
    /// </summary>
    private static async Task<string?> TryReadErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        try
        {
            var body = await resp.Content.ReadAsStringAsync(ct);
            if (string.IsNullOrWhiteSpace(body)) return null;
            try
            {
                // Invalid JSON throws here and is swallowed below, falling through to the raw
                // body.
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String)
                    return e.GetString();
            }
            catch { /* not JSON — surface raw body */ }
            // Valid JSON without a string "error" also reaches this line, and a 500-character HTML
            // page comes back as its first 200 characters.
            return body.Length > 200 ? body[..200] : body;
        }
        catch { return null; }
    }
}
