using System.Net.Http.Headers;
using System.Text;

namespace CyreNex.Client.App.Services;

/// <summary>Adresse et jeton de la session pour les appels RPC (ProjectDashboardService) : ceux d'AppState.</summary>
public static class SessionEndpoints
{
    public static string BaseUrl => AppState.Current.ApiBaseUrl;

    /// <summary>Pose le corps JSON et le jeton de la session sur la requête.</summary>
    public static void ApplyJsonAuth(HttpRequestMessage req, string body, string contentType)
    {
        req.Content = new StringContent(body, Encoding.UTF8, contentType);
        if (!string.IsNullOrEmpty(AppState.Current.AccessToken))
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AppState.Current.AccessToken);
    }
}
