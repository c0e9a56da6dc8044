namespace CyreNex.Client.App.Services;

/// <summary>Brouillon du Forgeron IA pour un post : texte proposé, mots-clics et mises en garde.</summary>
public sealed record ForgeronDraft(string? TextSuggestion, string[]? Hashtags, string[]? Warnings);

/// <summary>Le Forgeron IA vu des écrans : une rédaction demandée au serveur et attendue sur place.</summary>
public sealed class ForgeronService
{
    /// <summary>Brouillon tiré du titre et du texte ; null quand le serveur ne répond pas.</summary>
    public ForgeronDraft? Draft(string title, string body, string? tone)
    {
        try
        {
            return Task.Run(() => new TenantApiClient(AppState.Current)
                .SendTenantAsync<ForgeronDraft>(HttpMethod.Post, "social/ai-draft", new { title, body, tone })).GetAwaiter().GetResult();
        }
        catch (Exception) { return null; }
    }
}

/// <summary>Services partagés par les écrans.</summary>
public static class AppServices
{
    public static ForgeronService Forgeron { get; } = new();
}
