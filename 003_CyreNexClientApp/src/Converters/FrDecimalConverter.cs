/*
 * Parses an amount typed the French-Canadian way: it strips dollar signs and spaces, then reads
 * the comma as the decimal point.
 */
using System.Globalization;

namespace CyreNex.Client.App.Converters;

/// <summary>Montant saisi à la française : « 95 », « 95,50 », « 1 234,50 $ ».</summary>
public static class FrDecimalConverter
{
    /// <summary>
    /// For example, "1 234,50 $" becomes "1234.50" and parses as 1234.50; null text is treated as
    /// empty, so parsing fails.
    /// </summary>
    public static bool TryParse(string? texte, out decimal valeur) =>
        decimal.TryParse(
            (texte ?? "").Replace("$", "").Replace("\u00A0", "").Replace("\u202F", "").Replace(" ", "").Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out valeur);
}
