namespace CyreNex.Client.App.Views;

using System.Globalization;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Transforme les valeurs de la politique de dépenses en langage courant.
///   L'API renvoie des codes techniques ("user", "approved", "MealsOut") : l'administrateur,
///   lui, doit voir « Repas d'affaires » et « Approuvé ». Les montants s'écrivent
///   « 0,01 $ » et non « 0.01 $ ». La lecture du montant tient compte du signe « $ ».
/// </summary>
public static class PolitiqueDepensesUi
{
    /// <summary>
    /// fr-CA formatting puts the symbol after the amount with a comma decimal, so 0.01 shows as
    /// "0,01 $".
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>Montant saisi : accepte « 150 », « 150,50 », « 150.50 », « $150 », « 150 $ ». Null = vide.</summary>
    public static decimal? LireMontant(string? texte, string champ)
    {
        // Strips the dollar sign, non-breaking spaces and plain spaces before parsing, so "150 $"
        // and "$150" both become "150". Thousands separators written as spaces disappear here too.
        var brut = (texte ?? "").Replace("$", "").Replace("\u00A0", "").Replace(" ", "").Trim();
        if (brut.Length == 0) return null;
        // Accepte la virgule décimale avant la lecture invariante qui suit.
        brut = brut.Replace(',', '.');

        // NumberStyles.Number also accepts a leading sign. A negative value therefore parses and
        // only gets rejected on the check below, not here.
        if (!decimal.TryParse(brut, NumberStyles.Number, CultureInfo.InvariantCulture, out var v))
            throw new FormatException("« " + champ + " » n'est pas un montant lisible : écrivez par exemple 150 ou 150,50.");
        if (v < 0) throw new ArgumentException("« " + champ + " » ne peut pas être négatif.");
        return v;
    }

    /// <summary>Toujours deux décimales, sans ambiguïté : « 0,01 $ », jamais « 0.01 $ ».</summary>
    public static string Argent(decimal v) => v.ToString("C2", Fr);

    /// <summary>Rôle tel qu'on le désigne normalement (pas « user »).</summary>
    public static string RoleFr(string? role)
        => (role ?? "").Trim().ToLowerInvariant() switch
        {
            "user"  => "Utilisateur",
            "admin" => "Administrateur",
            "owner" => "Propriétaire",
            _       => "Tous les rôles",
        };

    /// <summary>Catégorie telle qu'elle est présentée sur les reçus (pas « MealsOut »).</summary>
    public static string CategorieFr(string? code)
        => Enum.TryParse<ExpenseCategory>(code, true, out var c)
            ? ExpenseMath.CategoryLabel(c) : "Toutes les catégories";

    /// <summary>Statut d'une dépense.</summary>
    public static string StatutFr(string s) => s switch
    {
        "open"     => "À examiner",
        "approved" => "Approuvé",
        "rejected" => "Rejeté",
        _          => s ?? "",
    };

    /// <summary>Une ligne de règle, lisible d'un coup d'œil.</summary>
    public static string ResumeRegle(JsonElement r)
    {
        // The local readers return null or false when a property is absent or has the wrong JSON
        // kind, so a malformed rule gives a shorter summary instead of throwing.
        string? S(string p) => r.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        // GetDecimal can still throw when a number falls outside the decimal range.
        decimal? N(string p) => r.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : null;
        bool B(string p) => r.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.True;

        var parts = new List<string>();
        if (N("maxPerExpense") is { } a) parts.Add("plafond par dépense " + Argent(a));
        if (N("monthlyCap") is { } b) parts.Add("plafond mensuel " + Argent(b));
        if (N("receiptRequiredAbove") is { } c) parts.Add("reçu obligatoire au-dessus de " + Argent(c));
        if (N("approvalAbove") is { } d) parts.Add("approbation au-dessus de " + Argent(d));
        if (B("flagWeekend")) parts.Add("fin de semaine signalée");
        if (B("flagDuplicate")) parts.Add("doublons signalés");

        // When no caps or flags are set, the line ends with " : " followed by nothing. A missing
        // category or role falls back to "Toutes les catégories" and "Tous les rôles".
        return $"{CategorieFr(S("category"))} · {RoleFr(S("roleName"))} : {string.Join(", ", parts)}";
    }
}
