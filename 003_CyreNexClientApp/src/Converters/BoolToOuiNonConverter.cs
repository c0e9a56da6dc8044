/*
 * Shows a boolean binding as the word Oui or Non and reads the word back into a boolean.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace CyreNex.Client.App.Converters;

/// <summary>Vrai → « Oui », faux → « Non » (ressource BoolToOuiNon).</summary>
public sealed class BoolToOuiNonConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? "Oui" : "Non";

    /// <summary>
    /// Only the exact string Oui gives true; any other text, or null, gives false.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value as string == "Oui";
}
