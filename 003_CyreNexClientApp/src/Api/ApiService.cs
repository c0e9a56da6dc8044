using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Api;

/// <summary>Compte connecté vers lequel un post peut partir (CanPublish : publication automatique possible).</summary>
public sealed record SocialTarget(string AccountId, string DisplayName, string Network, bool CanPublish);

/// <summary>Un post du gestionnaire, tel que la liste l'affiche.</summary>
public sealed record SocialPostSummary(string Id, string Title, string Status, DateTime CreatedAt);

/// <summary>
/// Routes du gestionnaire de réseaux sociaux (api/tenant/social/…). Chaque appel part hors du fil de l'interface :
/// la vue en attend parfois le résultat de façon bloquante.
/// </summary>
public static class ApiService
{
    private static TenantApiClient Api => new(AppState.Current);

    public static Task<List<SocialTarget>> ListSocialMediaSupportedAccountsAsync() =>
        Task.Run(async () => await Api.GetTenantAsync<List<SocialTarget>>("social/accounts/supported") ?? new());

    public static Task<List<SocialPostSummary>> ListSocialMediaManagerPostsAsync() =>
        Task.Run(async () => await Api.GetTenantAsync<List<SocialPostSummary>>("social/posts") ?? new());

    public static Task<List<SocialMediaManagerAccount>> ListSocialMediaManagerAccountsAsync() =>
        Task.Run(async () => await Api.GetTenantAsync<List<SocialMediaManagerAccount>>("social/accounts") ?? new());

    /// <summary>
    /// Crée le post ; « queued » le publie tout de suite vers les comptes cibles, « scheduled » le garde pour l'heure dite.
    /// <paramref name="targets"/> : les libellés « Nom (réseau) » des comptes visés.
    /// </summary>
    public static Task CreateSocialMediaManagerPostAsync(string host, string source, string title, string content,
        string hashtags, string[] targets, string status, DateTime when) =>
        Task.Run(() => Api.SendTenantAsync<object?>(HttpMethod.Post, "social/posts",
            new { host, source, title, content, hashtags, targets, status, scheduledAt = when }));

    public static Task SaveSocialMediaManagerAccountAsync(string displayName, string platformKey, string accessToken) =>
        Task.Run(() => Api.SendTenantAsync<object?>(HttpMethod.Post, "social/accounts", new { displayName, platformKey, accessToken }));

    public static Task DeleteSocialMediaManagerAccountAsync(CommandActor actor, string id) =>
        Task.Run(() => Api.SendTenantAsync<object?>(HttpMethod.Delete, $"social/accounts/{id}?by={Uri.EscapeDataString(actor.Email ?? "")}"));
}
