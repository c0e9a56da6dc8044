namespace CyreNex.Client.App.Views.Modules;

/// <summary>Petites règles d'écriture du français.</summary>
internal static class FrenchText
{
    /// <summary>« de » devant le mot, élidé devant une voyelle : « de mars 2026 », « d'avril 2026 ».</summary>
    public static string De(string mot) =>
        (mot.Length > 0 && "aàâeéèêiîoôuûy".Contains(char.ToLowerInvariant(mot[0])) ? "d'" : "de ") + mot;
}
