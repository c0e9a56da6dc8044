using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CyreNex.Client.App.Services;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Utilitaires partagés des modules : palette, HTTP authentifié,
/// lecture tolérante des JSON du serveur, éléments d'interface communs.</summary>
internal static class ModuleCommun
{
    public static readonly IBrush Gris = Brush.Parse("#5A6675");
    public static readonly IBrush Rouge = Brush.Parse("#C0392B");
    public static readonly IBrush Encre = Brush.Parse("#0F2A47");

    /// <summary>Libellé français de la fréquence de paie, reçue par son nom ou par son numéro
    /// (0 Weekly, 1 BiWeekly, 2 SemiMonthly, 3 Monthly).</summary>
    public static string FrequenceFr(string? t) => (t ?? "") switch
    {
        "Weekly" or "0" => "Hebdomadaire",
        "BiWeekly" or "1" => "Aux deux semaines",
        "SemiMonthly" or "2" => "Deux fois par mois",
        "Monthly" or "3" => "Mensuelle",
        "" => "—",
        var s => s
    };

    /// <summary>Essai automatisé (sans fenêtre) : si non nul, les fichiers s'écrivent ici
    /// (nom suggéré par le serveur) au lieu d'ouvrir le sélecteur de fichier natif.</summary>
    public static Func<string, Task<Stream?>>? DestinationPourEssais { get; set; }

    /// <summary>Client HTTP portant le jeton d'accès courant.</summary>
    public static HttpClient NewHttp()
    {
        // A fresh client per call; the 90-second timeout allows slow server replies such as
        // generated files.
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
        // Without a token no Authorization header is sent, so the request goes out anonymous.
        if (!string.IsNullOrEmpty(AppState.Current.AccessToken))
            http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", AppState.Current.AccessToken);
        return http;
    }

    /// <summary>
    /// Trailing slashes on the base URL are trimmed so the joined path never holds a double slash.
    /// </summary>
    public static string Api(string path) =>
        AppState.Current.ApiBaseUrl.TrimEnd('/') + "/api/tenant/" + path;

    /// <summary>
    /// A non-object element or an absent property yields a default element (kind Undefined), so
    /// callers can chain without checks.
    /// </summary>
    public static JsonElement Prop(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v : default;

    /// <summary>
    /// Null, absent or non-string values all read as the empty string.
    /// </summary>
    public static string Str(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.String } v ? (v.GetString() ?? "") : "";

    /// <summary>
    /// Numbers too large for decimal, and non-numbers, read as 0.
    /// </summary>
    public static decimal Dec(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.Number } v && v.TryGetDecimal(out var d) ? d : 0m;

    /// <summary>
    /// Array items that are not strings throw from GetString; a missing or non-array property
    /// yields an empty sequence.
    /// </summary>
    public static IEnumerable<string> Textes(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.Array } a
            ? a.EnumerateArray().Select(x => x.GetString() ?? "")
            : [];

    /// <summary>Propose d'enregistrer le fichier renvoyé (sélecteur de fichier natif, nom fourni par le
    /// serveur via Content-Disposition) ; vrai si enregistré.</summary>
    public static async Task<bool> EnregistrerAsync(Avalonia.Controls.Window fenetre,
        HttpResponseMessage resp, string nomParDefaut, string extension, string libelleType)
    {
        // The body is read fully before asking for a destination, so a cancelled picker still
        // consumes the response.
        byte[] bytes = await resp.Content.ReadAsByteArrayAsync();
        // FileNameStar (RFC 5987, may carry non-ASCII names) wins over FileName, whose quotes are
        // stripped; otherwise the caller's default name is used.
        string nom = resp.Content.Headers.ContentDisposition?.FileNameStar
                     ?? resp.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? nomParDefaut;
        Stream? flux;
        if (DestinationPourEssais != null)
            flux = await DestinationPourEssais(nom);
        else
        {
            var fichier = await fenetre.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Enregistrer",
                SuggestedFileName = nom,
                DefaultExtension = extension,
                FileTypeChoices = new[] { new FilePickerFileType(libelleType) { Patterns = ["*." + extension] } }
            });
            flux = fichier == null ? null : await fichier.OpenWriteAsync();
        }
        // A cancelled picker or a null test stream means nothing was written.
        if (flux == null) return false;
        await using (flux)
        {
            // Truncating first keeps leftover bytes of a longer existing file from trailing the
            // new content.
            if (flux.CanSeek) flux.SetLength(0);
            await flux.WriteAsync(bytes);
        }
        return true;
    }

    public static Border Avertissement(string texte) => new()
    {
        Background = Brush.Parse("#FFF4E0"), BorderBrush = Brush.Parse("#E67E22"),
        BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8),
        Padding = new Thickness(12, 8),
        Child = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = Brush.Parse("#7A4300"), Text = texte }
    };

    public static TextBlock Etiquette(string t) => new()
    {
        Text = t, FontSize = 12, Foreground = Gris, VerticalAlignment = VerticalAlignment.Center
    };
}
