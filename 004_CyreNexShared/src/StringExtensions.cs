namespace CyreNex.Shared;

/// <summary>Lecture des champs texte saisis : vide ou blanc compte comme absent.</summary>
public static class StringExtensions
{
    public static bool HasContent(this string? s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>Vide ou blanc → null ; sinon le texte sans espaces autour.</summary>
    public static string? EmNull(this string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
