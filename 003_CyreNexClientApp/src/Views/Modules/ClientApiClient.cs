using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>La session vue des écrans qui appellent le serveur avec leur propre client HTTP.</summary>
internal static class ClientApiClient
{
    /// <summary>Jeton de la session ouverte ; null avant la connexion.</summary>
    public static string? TenantAccessToken => AppState.Current.AccessToken;
}

/// <summary>Devises de l'entreprise.</summary>
internal static class CurrencyHelper
{
    /// <summary>Devise de tenue des livres : le dollar canadien.</summary>
    public static string PrimaryCode() => "CAD";
}
