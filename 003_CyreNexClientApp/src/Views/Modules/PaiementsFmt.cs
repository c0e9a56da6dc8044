using System.Globalization;
using System.Text.Json;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Mise en forme (français canadien) partagée par les écrans de paiements :
/// lots de paiement (module Paiements côté tenant) et demandes de paiement
/// (portail client). Valeurs stockées inchangées — seulement l'affichage.
/// </summary>
internal static class PaiementsFmt
{
    public static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>
    /// Returns "" when the element isn't an object or the property is missing or null. Non-string
    /// values such as numbers come back as their raw JSON text.
    /// </summary>
    public static string Txt(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString()
            : "";

    /// <summary>
    /// Missing, null, non-numeric or out-of-range values give 0, so a displayed zero can also mean
    /// the value is absent.
    /// </summary>
    public static decimal Dec(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out var d)
            ? d
            : 0;

    /// <summary>
    /// fr-CA N2 uses a space for grouping and a comma for decimals, with the dollar sign placed
    /// after. For example, 1234.5 becomes "1 234,50 $".
    /// </summary>
    public static string Argent(decimal d) => $"{d.ToString("N2", Fr)} $";

    /// <summary>Montant du journal en cents → dollars lisibles.</summary>
    public static string Cents(decimal cents) => Argent(cents / 100m);

    public static string Date(string iso) => ModuleUi.Jour(iso);

    /// <summary>Date-heure UTC stockée → heure locale du poste.</summary>
    public static string Instant(string iso) => ModuleUi.Local(iso, false);

    /// <summary>Montant saisi (accepte espaces fines, $, virgule décimale).</summary>
    public static bool Montant(string s, out decimal d) =>
        decimal.TryParse((s ?? "")
            .Replace("$", "").Replace("\u00A0", "").Replace("\u202F", "").Replace(" ", "")
            .Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out d);

    /// <summary>
    /// Unknown statuses pass through unchanged, so new server values still display.
    /// </summary>
    public static string StatutLot(string s) => s switch
    {
        "Generated" => "Généré, à déposer à la banque",
        "Sent" => "Envoyé à la banque",
        "Cancelled" => "Annulé",
        _ => s,
    };

    public static string TypeLot(string s) => s switch
    {
        "Vendors" => "Fournisseurs",
        "Payroll" => "Paie",
        _ => s,
    };

    public static string StatutDemande(string s) => s switch
    {
        "Requested" => "Demandé",
        "Paid" => "Payé",
        "Failed" => "Échoué",
        "Cancelled" => "Annulé",
        _ => s,
    };

    /// <summary>
    /// The match ignores case, and unknown ids are shown as given. A null id throws.
    /// </summary>
    public static string FournisseurPaiement(string id) => id.ToLowerInvariant() switch
    {
        "stripe" => "Carte de crédit (Stripe)",
        "interac" => "Virement Interac",
        "moneris" => "Carte de crédit (Moneris)",
        _ => id,
    };
}
