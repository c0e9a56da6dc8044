using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// White-label de logo + cores da UI mobile. Grupo B e7 (pós-MAUI rewrite).
///
/// Lê um `theme.json` de ApplicationData com schema:
/// {
///   "LogoPath": "C:/Users/.../logo.png",     (opcional — caminho absoluto pra imagem)
///   "PrimaryColor": "#0F2A47",               (cor primária — azul escuro padrão)
///   "AccentColor": "#27AE60",                (cor de destaque — verde padrão)
///   "CompanyName": "CyreNex"              (nome exibido na status bar)
/// }
///
/// Sem arquivo → usa defaults.
/// </summary>
public static class WhiteLabelTheme
{
    public sealed class ThemeConfig
    {
        public string? LogoPath { get; set; }
        public string PrimaryColor { get; set; } = "#0F2A47";
        public string AccentColor { get; set; } = "#27AE60";
        public string CompanyName { get; set; } = "CyreNex";
    }

    private static ThemeConfig? _cached;
    private static string FilePath
    {
        get
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Some platforms return an empty ApplicationData path; MyDocuments is the fallback
            // location.
            if (string.IsNullOrEmpty(root))
                root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(root, "cyrenex-theme.json");
        }
    }

    public static ThemeConfig Load()
    {
        if (_cached != null) return _cached;
        try
        {
            if (!File.Exists(FilePath)) { _cached = new ThemeConfig(); return _cached; }
            // A file containing the JSON literal null also falls back to defaults; keys missing
            // from the file keep the property defaults.
            _cached = JsonSerializer.Deserialize<ThemeConfig>(File.ReadAllText(FilePath)) ?? new ThemeConfig();
        }
        catch { _cached = new ThemeConfig(); }
        return _cached;
    }

    public static void Save(ThemeConfig t)
    {
        // The cache updates even if the write fails, so the session shows the new theme while the
        // file keeps the old one.
        _cached = t;
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(t)); } catch { }
    }

    public static void Reset()
    {
        // Clearing the cache makes the next Load reread the disk, which after the delete gives
        // defaults.
        _cached = null;
        try { if (File.Exists(FilePath)) File.Delete(FilePath); } catch { }
    }
}
