/*
 * Builds small Avalonia controls with fixed styling for module screens, saves byte arrays to a
 * file chosen in the save dialog, and formats API date strings and English codes for French
 * display. Each control factory is independent, and Ligne only arranges controls the other
 * factories produce. The two date helpers differ: Local shifts UTC or zone-less times to local
 * time, while Jour keeps the parsed calendar day.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Helpers d'UI partagés par les modules (titre, note, champ, bouton, ligne) + export, dates et fr().</summary>
internal static class ModuleUi
{
    public static TextBlock Titre(string t) => new() { Text = t, FontSize = 20, FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 8, 0, 2) };
    public static TextBlock Note(string t) => new() { Text = t, TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.75 };
    public static TextBox Champ(string filigrane, double largeur = 180) => new() { PlaceholderText = filigrane, Width = largeur };

    public static Button Bouton(string t, EventHandler<Avalonia.Interactivity.RoutedEventArgs> clic, bool primaire = false)
    {
        // Exactly one style class is added, "primary" or "ghost", so styles can target either kind
        // of button.
        var b = new Button { Content = t, Padding = new Thickness(10, 4) }; if (primaire) b.Classes.Add("primary"); else b.Classes.Add("ghost"); b.Click += clic; return b;
    }

    /// <summary>
    /// Each control's own margin is overwritten to give uniform right and bottom spacing inside the
    /// wrap.
    /// </summary>
    public static WrapPanel Ligne(params Control[] c) { var p = new WrapPanel { Orientation = Orientation.Horizontal }; foreach (var x in c) { x.Margin = new Thickness(0, 0, 8, 6); p.Children.Add(x); } return p; }

    /// <summary>Invite bureau (PDF, CSV…).</summary>
    public static async Task EnregistrerAsync(Control source, string nom, byte[] octets)
    {
        var top = TopLevel.GetTopLevel(source);
        // Nothing is written, and no toast is shown, when the control is not attached to a window
        // or the dialog is cancelled.
        if (top == null) return;
        var f = await top.StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions { Title = "Enregistrer", SuggestedFileName = nom });
        if (f == null) return;
        await using var s = await f.OpenWriteAsync();
        await s.WriteAsync(octets);
        // Integer division plus one never shows zero: 0 bytes gives 1 Ko, and 2048 bytes gives 3
        // Ko.
        Services.ToastService.Success($"Fichier enregistré ({octets.Length / 1024 + 1} Ko)");
    }

    /// <summary>ISO UTC (renvoyé par l'API) → date locale, format invariant. heure:false = yyyy-MM-dd.</summary>
    public static string Local(string? iso, bool heure = false)
    {
        if (string.IsNullOrWhiteSpace(iso)) return "";
        // Unparseable text falls back to its first ten characters, or the whole string if shorter.
        if (!DateTime.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var d))
            return iso.Length >= 10 ? iso[..10] : iso;
        // A time without a zone is treated as UTC, so it is shifted like an explicit UTC value,
        // while a Local value is kept as is.
        if (d.Kind == DateTimeKind.Unspecified) d = DateTime.SpecifyKind(d, DateTimeKind.Utc);
        if (d.Kind == DateTimeKind.Utc) d = d.ToLocalTime();
        return d.ToString(heure ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Date pure (DueDate = minuit UTC côté API) → jour tel quel, sans conversion de fuseau.</summary>
    public static string Jour(string? iso)
        => string.IsNullOrWhiteSpace(iso) ? "" : (DateTime.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : iso);

    /// <summary>
    /// Unknown codes pass through unchanged and null becomes an empty string, so callers can use
    /// this on any status field.
    /// </summary>
    public static string Fr(string? s) => s switch
    {
        "Access" => "Accès", "Rectification" => "Rectification", "Portability" => "Portabilité", "Deletion" => "Suppression",
        "Received" => "Reçue", "InProgress" => "En cours", "Completed" => "Terminée", "Refused" => "Refusée",
        "Customer" => "Client", "Employee" => "Employé", "Vendor" => "Fournisseur",
        "Female" => "féminine", "Male" => "masculine", "Mixed" => "mixte",
        "Proposed" => "Proposé", "Approved" => "Approuvé", "Applied" => "Appliqué",
        _ => s ?? ""
    };
}
