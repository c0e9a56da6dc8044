using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Fonctions partagées : lecture et présentation des vues de lecture métier.</summary>
internal static class LectureUi
{
    /// <summary>
    /// Keys match in any case, so "draft" and "DRAFT" both give "Brouillon".
    /// </summary>
    static readonly Dictionary<string, string> NomsFr = new(StringComparer.OrdinalIgnoreCase)
    {
        // Cycle des DI, BDT et BC (Enums.cs).
        ["Draft"] = "Brouillon", ["Submitted"] = "Soumise", ["Approved"] = "Approuvée",
        ["Rejected"] = "Refusée", ["Converted"] = "Convertie en bon de commande",
        // BT (Enums.cs).
        ["Pending"] = "En attente", ["Expired"] = "Expirée",
        // FNC (NonConformite.cs).
        ["Mineure"] = "Mineure", ["Majeure"] = "Majeure", ["Critique"] = "Critique",
        ["Ouverte"] = "Ouverte", ["EnAnalyse"] = "En analyse",
        ["ActionEnCours"] = "Actions en cours", ["Fermee"] = "Fermée",
        // CAPA (CapaAction.cs).
        ["EnCours"] = "En cours", ["Terminee"] = "Terminée", ["Verifiee"] = "Vérifiée",
        // Rapprochement de réception (ReceptionApprovisionnement.cs).
        ["Matched"] = "Conforme", ["Variance"] = "En écart", ["Overridden"] = "Écart accepté",
    };

    /// <summary>Libellé métier : les listes de référence sont en anglais à l'API, la langue métier est le français.</summary>
    public static string Etat(JsonElement e, string p, params string[] libelles)
    {
        if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(p, out var v)) return "";
        // A number is read as an index into the given labels. With Gravites, 2 gives "Critique"
        // and 5 gives "5", shown as is.
        if (v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int entier))
        {
            // L'énumération sérialisée en nombre : on prend le libellé à sa place.
            return entier >= 0 && entier < libelles.Length ? libelles[entier] : entier.ToString();
        }
        string nom = v.GetString() ?? "";
        // An English name not in the table is shown untranslated rather than blanked.
        return NomsFr.TryGetValue(nom, out var fr) ? fr : nom;
    }

    /// <summary>
    /// These arrays are indexed by the serialized enum value, so their order must follow the
    /// numeric order of the values they stand for.
    /// </summary>
    public static readonly string[] Gravites = { "Mineure", "Majeure", "Critique" };
    public static readonly string[] StatutsNc = { "Ouverte", "En analyse", "Actions en cours", "Fermée" };
    public static readonly string[] StatutsAction = { "Ouverte", "En cours", "Terminée", "Vérifiée" };
    public static readonly string[] StatutsDemande = { "Brouillon", "Soumise", "Approuvée", "Refusée", "Convertie en bon de commande" };
    public static readonly string[] StatutsRapprochement = { "Conforme", "En écart", "Écart accepté" };

    /// <summary>Texte d'une propriété, vide si absente.</summary>
    public static string Txt(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString())
            : "";

    /// <summary>Date à l'heure du poste : toutes les dates sont stockées en UTC, on les présente en local.</summary>
    public static string Dt(JsonElement e, string p) => ModuleUi.Local(Txt(e, p), false);

    /// <summary>Montant à partir du texte JSON (décimal porté en texte pour éviter les pertes).</summary>
    public static decimal Nb(JsonElement e, string p) =>
        decimal.TryParse(Txt(e, p), System.Globalization.NumberStyles.Any,
            CultureInfo.InvariantCulture, out decimal d) ? d : 0m;

    /// <summary>Booléen, faux si absent.</summary>
    public static bool Bool(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v)
        && v.ValueKind == JsonValueKind.True;

    /// <summary>Montant saisi à la française : « 95 », « 95,50 », « 1 234,50 $ ». Invariant et véridique.</summary>
    public static bool Saisie(string s, out decimal d) =>
        decimal.TryParse(
            (s ?? "").Replace("$", "").Replace("\u00A0", "").Replace("\u202F", "")
                .Replace(" ", "").Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out d);

    /// <summary>Montant saisi, zéro si invalide.</summary>
    public static decimal SaisieOuZero(string s) => Saisie(s, out decimal d) ? d : 0m;

    /// <summary>
    /// An absent or malformed id gives Guid.Empty, so callers compare against it instead of
    /// catching an error.
    /// </summary>
    public static Guid Id(JsonElement e, string p = "id") =>
        Guid.TryParse(Txt(e, p), out var g) ? g : Guid.Empty;

    /// <summary>Titre + note.</summary>
    public static StackPanel Racine(string titre, string note) => new()
    {
        Margin = new Avalonia.Thickness(32, 24),
        Spacing = 8,
        MaxWidth = 1100,
        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
        Children = { ModuleUi.Titre(titre), ModuleUi.Note(note) },
    };

    public static TextBlock Texte(string t, bool alerte = false)
    {
        var b = new TextBlock { Text = t, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        // Only the alert case overrides the colour; otherwise the inherited foreground applies.
        if (alerte) b.Foreground = Brushes.Firebrick;
        return b;
    }
}
