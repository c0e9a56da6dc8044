using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Lecture JSON des réponses du client API <em>avec les erreurs métier en clair</em>.
/// </summary>
/// <remarks>
/// <c>GetFromJsonAsync</c> lève un <c>HttpRequestException</c> générique sur le moindre statut non-2xx
/// — or l'API explique ses refus en français dans <c>{ error }</c> (ex. « Aucun exercice actif ne couvre
/// la date du 2026-06-30. »). En passant par <see cref="TenantApiClient.EnsureOkOrFrenchErrorAsync"/>,
/// l'usager lit la vraie raison au lieu d'un message anonyme. Les <em>overloads</em> reprennent la forme
/// exacte de <c>GetFromJsonAsync</c> → changement de namespace seulement aux appelants.
/// </remarks>
public static class HttpFr
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching, as GetFromJsonAsync uses
    /// without options.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    public static Task<T?> GetFromJsonFrAsync<T>(this HttpClient http, string url, CancellationToken ct = default)
        => Lire<T>(http, url, null, ct);

    /// <summary>
    /// The Uri is turned into a string so all overloads share one path.
    /// </summary>
    public static Task<T?> GetFromJsonFrAsync<T>(this HttpClient http, System.Uri url, CancellationToken ct = default)
        => Lire<T>(http, url.ToString(), null, ct);

    public static Task<T?> GetFromJsonFrAsync<T>(this HttpClient http, string url, JsonSerializerOptions? options, CancellationToken ct = default)
        => Lire<T>(http, url, options, ct);

    private static async Task<T?> Lire<T>(HttpClient http, string url, JsonSerializerOptions? options, CancellationToken ct)
    {
        // The response is disposed once the body has been read.
        using var r = await http.GetAsync(url, ct);
        // Must run before reading: a non-2xx body holds { error }, not a T.
        await TenantApiClient.EnsureOkOrFrenchErrorAsync(r, ct);
        // Null options fall back to the web defaults, not to the serializer's plain defaults.
        return await r.Content.ReadFromJsonAsync<T>(options ?? Web, ct);
    }
}
