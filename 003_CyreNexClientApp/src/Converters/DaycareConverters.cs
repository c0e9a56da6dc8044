using System.Collections;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CyreNex.Client.App.Converters;

// Convertisseurs des listes de la garderie (App.axaml) : texte absent en italique, booléen en libellé ou en
// couleur « vrai/faux » donnés par le paramètre, présence d'un texte.

/// <summary>Italique quand la valeur est nulle ou vide, sinon normal.</summary>
public sealed class NullToItalicConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        string.IsNullOrWhiteSpace(value?.ToString()) ? FontStyle.Italic : FontStyle.Normal;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Paramètre « Oui/Non » : la première partie pour vrai, la seconde pour faux.</summary>
public sealed class BoolToLabelConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Partie(value, parameter);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

    internal static string Partie(object? value, object? parameter)
    {
        var parts = (parameter as string ?? "/").Split('/');
        return value is true ? parts[0] : parts[^1];
    }
}

/// <summary>Paramètre « #couleurVrai/#couleurFaux » : le pinceau de la couleur choisie.</summary>
public sealed class BoolColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Brush.Parse(BoolToLabelConverter.Partie(value, parameter));

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Vrai quand le texte (ou un élément de la liste) contient le paramètre.</summary>
public sealed class ContainsConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        string s => parameter is string p && s.Contains(p, StringComparison.OrdinalIgnoreCase),
        IEnumerable e => e.Cast<object?>().Any(o => Convert(o?.ToString(), targetType, parameter, culture) is true),
        _ => false
    };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Vrai quand un numéro d'acte de naissance est inscrit.</summary>
public sealed class HasBirthConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value as string);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
