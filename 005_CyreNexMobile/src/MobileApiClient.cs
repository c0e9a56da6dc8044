using System.Net.Http.Json;
using System.Text.Json;
using CyreNex.Mobile.Services;
using CyreNex.Shared.Auth;

namespace CyreNex.Mobile;

/// <summary>
/// The session every mobile client reads: server address, bearer token, tenant. The login posts the
/// shared LoginRequest; only a server's yes (a LoginResponse) starts a session.
/// </summary>
public static class MobileApiClient
{
    public static string? BaseUrl { get; set; }
    public static string? Token { get; private set; }
    public static bool IsAuthenticated { get; private set; }
    public static string? TenantName { get; private set; }

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>POST /api/auth/login. Returns the server's response, or its French error.</summary>
    public static async Task<(LoginResponse? Response, string? Error)> LoginAsync(
        string server, string licenseKey, string email, string password, CancellationToken ct = default)
    {
        BaseUrl = server.Trim().TrimEnd('/');
        using var http = SecureHttpFactory.Create(TimeSpan.FromSeconds(30));
        try
        {
            using var resp = await http.PostAsJsonAsync(BaseUrl + "/api/auth/login",
                new LoginRequest(licenseKey.Trim(), email.Trim(), password), Json, ct);
            if (resp.IsSuccessStatusCode)
                return (await resp.Content.ReadFromJsonAsync<LoginResponse>(Json, ct), null);
            try
            {
                using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
                if (doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String)
                    return (null, e.GetString());
            }
            catch { }
            return (null, $"Connexion refusée ({(int)resp.StatusCode}).");
        }
        catch (Exception ex)
        {
            return (null, "Serveur injoignable : " + ex.Message);
        }
    }

    /// <summary>Starts the session from a server's login response.</summary>
    public static void StartSession(LoginResponse response)
    {
        Token = response.AccessToken;
        TenantName = response.TenantName;
        IsAuthenticated = true;
    }
}
