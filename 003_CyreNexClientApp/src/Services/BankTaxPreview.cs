namespace CyreNex.Client.App.Services;

/// <summary>Famille TPS/TVQ d'un code de taxe d'après son taux (fraction), quand le serveur ne la donne pas.</summary>
public static class BankTaxPreview
{
    /// <summary>5 % → TPS, 9,975 % → TVQ, 14,975 % → TPS+TVQ ; null pour tout autre taux.</summary>
    public static string? KindOf(decimal taux) => taux switch
    {
        0.05m => "TPS",
        0.09975m => "TVQ",
        0.14975m => "TPS+TVQ",
        _ => null,
    };
}
