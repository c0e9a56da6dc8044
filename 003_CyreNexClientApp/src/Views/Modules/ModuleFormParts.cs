using System.Globalization;
using System.Net.Http;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Pièces des formulaires de modules construits en code : lecture des montants saisis (virgule ou point)
/// et message d'erreur lisible.</summary>
internal static class ModuleFormParts
{
    /// <summary>Montant saisi à la québécoise ou non : « 52 000,50 », « 25.5 ». Vide ou illisible → faux.</summary>
    public static bool TryParseDecimal(string? text, out decimal value) =>
        decimal.TryParse((text ?? "").Replace(" ", "").Replace("\u00A0", "").Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out value);

    /// <summary>Message d'erreur montrable : délai dépassé, serveur injoignable, sinon le message lui-même.</summary>
    public static string Friendly(Exception ex) => ex switch
    {
        TaskCanceledException => "Le serveur n'a pas répondu à temps. Réessaie dans un instant.",
        HttpRequestException { StatusCode: null } => "Serveur injoignable : vérifie la connexion, puis réessaie.",
        _ => ex.Message
    };
}
