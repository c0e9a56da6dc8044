using System.Globalization;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Pièces des formulaires de modules construits en code : champ libellé, colonnes, boîtes modales,
/// lecture des montants saisis (virgule ou point) et message d'erreur lisible.</summary>
internal static class ModuleFormParts
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public static StackPanel Field(string label, Control input)
    {
        var p = new StackPanel { Spacing = 4 };
        p.Children.Add(new TextBlock { Text = label, Classes = { "label" }, TextWrapping = TextWrapping.Wrap });
        p.Children.Add(input);
        return p;
    }

    /// <summary>Montant saisi à la québécoise ou non : « 52 000,50 », « 25.5 ». Vide ou illisible → faux.</summary>
    public static bool TryParseDecimal(string? text, out decimal value) =>
        decimal.TryParse((text ?? "").Replace(" ", "").Replace("\u00A0", "").Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out value);

    /// <summary>Montant affiché à la québécoise : « 1 234,50 $ ».</summary>
    public static string Money(decimal value) => value.ToString("#,##0.00", Fr) + " $";

    /// <summary>Nombre remis dans une saisie, avec la virgule décimale (ex. « 0.####» donne « 2,5 »).</summary>
    public static string FormatDecimal(decimal value, string format) => value.ToString(format, Fr);

    /// <summary>Message d'erreur montrable : délai dépassé, serveur injoignable, sinon le message lui-même.</summary>
    public static string Friendly(Exception ex) => ex switch
    {
        TaskCanceledException => "Le serveur n'a pas répondu à temps. Réessaie dans un instant.",
        HttpRequestException { StatusCode: null } => "Serveur injoignable : vérifie la connexion, puis réessaie.",
        _ => ex.Message
    };

    public static DateTimeOffset? ToOffset(DateTime? d) => d is { } v ? new DateTimeOffset(v.Date) : null;
}
