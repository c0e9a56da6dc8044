using System.Globalization;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Libellés français du restaurant : montants, heures et modes de paiement.</summary>
internal static class RestaurantFr
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>Montant à la québécoise : 1 234,50 $.</summary>
    public static string Money(decimal montant) => montant.ToString("C2", Fr);

    /// <summary>Heure locale (HH:mm) d'un instant UTC.</summary>
    public static string Heure(DateTime utc) => utc.ToLocalTime().ToString("HH:mm", Fr);

    /// <summary>Mode de paiement de l'API (anglais) en français ; un code inconnu est montré tel quel.</summary>
    public static string Mode(string? code) => code switch
    {
        "Cash" => "comptant",
        "Debit" => "débit",
        "Credit" => "crédit",
        "Other" => "autre",
        _ => code ?? ""
    };
}
