namespace CyreNex.Client.App.Services;

public sealed record PortalLink(string Url, string Token, DateTime ExpiresAtUtc);

/// <summary>Envoi du lien : MocMemail quand le serveur a seulement journalisé le courriel au lieu de l'envoyer.</summary>
public sealed record PortalMailResult(bool MocMemail, string? MailError, string Url);

/// <summary>Liens d'accès au portail client : génération d'un nouveau jeton et envoi par courriel.</summary>
public sealed class ClientPortalAdminClient(AppState state)
{
    private readonly TenantApiClient _api = new(state);

    public Task<PortalLink?> GenerateAsync(Guid customerId)
        => _api.SendTenantAsync<PortalLink?>(HttpMethod.Post, $"client-portal/customers/{customerId}/link");

    public Task<PortalMailResult?> SendMagicLinkMailAsync(Guid customerId)
        => _api.SendTenantAsync<PortalMailResult?>(HttpMethod.Post, $"client-portal/customers/{customerId}/send-link");
}
