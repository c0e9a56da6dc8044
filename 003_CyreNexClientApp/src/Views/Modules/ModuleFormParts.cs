using System.Net.Http;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Pièces des formulaires de modules construits en code : message d'erreur lisible.</summary>
internal static class ModuleFormParts
{
    /// <summary>Message d'erreur montrable : délai dépassé, serveur injoignable, sinon le message lui-même.</summary>
    public static string Friendly(Exception ex) => ex switch
    {
        TaskCanceledException => "Le serveur n'a pas répondu à temps. Réessaie dans un instant.",
        HttpRequestException { StatusCode: null } => "Serveur injoignable : vérifie la connexion, puis réessaie.",
        _ => ex.Message
    };
}
