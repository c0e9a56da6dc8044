using System.Net.Http;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

public partial class TenantApiClient
{
    /// <summary>Change le mot de passe de l'utilisateur connecté (l'ancien est vérifié par le serveur).</summary>
    public Task ChangerMonMotDePasseAsync(string ancien, string nouveau)
        => SendTenantAsync<JsonElement?>(HttpMethod.Post, "me/password", new { currentPassword = ancien, newPassword = nouveau });
}
