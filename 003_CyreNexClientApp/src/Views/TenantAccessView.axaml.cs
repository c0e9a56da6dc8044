/*
 * Shared helpers that build text blocks and windows coloured from the current theme palette, fit a
 * dialog to the screen it opens on, and copy text to the clipboard. Colours are read from P on
 * each call, so each control takes the palette that is current when it is created. Preparer reads
 * the window's Width and Height to set its minimum size and to shrink it on open, so those must be
 * set before it is called.
 */
using System;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Helpers UI partagés.
/// </summary>
internal static class AccesUi
{
    /// <summary>
    /// Falls back to the "cyrenex" palette when no theme is current, so helpers called before a
    /// theme is set still get colours.
    /// </summary>
    public static ThemeService.Palette P => ThemeService.Current ?? ThemeService.ByKey("cyrenex");
    /// <summary>
    /// Each call parses the colour string into a new brush.
    /// </summary>
    public static IBrush Br(string c) => Brush.Parse(c);

    public static TextBlock Titre(string t) => new()
    {
        Text = t, FontSize = 20, FontWeight = FontWeight.Bold,
        Foreground = Br(P.TextPrimary), TextWrapping = TextWrapping.Wrap
    };

    public static TextBlock Note(string t) => new()
    {
        Text = t, FontSize = 12, Foreground = Br(P.TextSecondary), TextWrapping = TextWrapping.Wrap
    };

    public static TextBlock Etiquette(string t) => new()
    {
        Text = t, FontSize = 12, FontWeight = FontWeight.SemiBold,
        Foreground = Br(P.TextSecondary), Margin = new Thickness(0, 6, 0, 2)
    };

    /// <summary>
    /// Starts hidden; MontrerErreur fills in the text and makes it visible.
    /// </summary>
    public static TextBlock Erreur() => new()
    {
        FontSize = 13, Foreground = Br("#E74C3C"), FontWeight = FontWeight.SemiBold,
        IsVisible = false, TextWrapping = TextWrapping.Wrap
    };

    public static void MontrerErreur(TextBlock tb, string msg)
    {
        tb.Text = msg;
        tb.IsVisible = true;
    }

    /// <summary>
    /// The window starts fixed in size; Preparer later makes it resizable.
    /// </summary>
    public static Window Fenetre(string titre, double largeur, double hauteur) => new()
    {
        Title = titre, Width = largeur, Height = hauteur, CanResize = false,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        Background = Br(P.SurfaceMuted)
    };

    /// <summary>Met le contenu dans un ScrollViewer + redimensionnable + centré,
    /// pour que rien ne soit hors écran selon la résolution (2j).</summary>
    public static void Preparer(Window w, Control contenu)
    {
        // Turning off horizontal scrolling makes wrapping text fit the window width, and vertical
        // scrolling appears only when the content is taller than the window.
        w.Content = new ScrollViewer
        {
            Content = contenu,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        w.CanResize = true;
        // The minimum is at most 420 by 320, but never more than the window's own size. For
        // example, a 380-wide window gets MinWidth 380.
        w.MinWidth = Math.Min(w.Width, 420);
        w.MinHeight = Math.Min(w.Height, 320);
        w.Opened += (_, _) =>
        {
            // Sizing failures are logged instead of being thrown out of the Opened handler.
            try
            {
                var screen = w.Screens?.ScreenFromWindow(w) ?? w.Screens?.Primary;
                if (screen is null) return;
                // WorkingArea is in physical pixels, so it is divided by scaling to compare it
                // with Width and Height. A scaling of zero or less is treated as 1. For example,
                // 1080 px at scaling 1.5 gives 720 − 24 = 696 as the height limit.
                var mise = screen.Scaling <= 0 ? 1 : screen.Scaling;
                var maxH = screen.WorkingArea.Height / mise - 24;
                var maxW = screen.WorkingArea.Width / mise - 24;
                // The window shrinks no further than its minimum, so on a very small screen it can
                // still be larger than the working area.
                if (maxH < w.Height) w.Height = Math.Max(w.MinHeight, maxH);
                if (maxW < w.Width) w.Width = Math.Max(w.MinWidth, maxW);
                // Position is in physical pixels, so the size is multiplied back by scaling. For
                // example, (1920 − 760 × 1.5) / 2 = 390. Math.Max keeps the top-left corner inside
                // the working area when the window is the larger of the two.
                w.Position = new PixelPoint(
                    screen.WorkingArea.X + Math.Max(0, (int)((screen.WorkingArea.Width - w.Width * mise) / 2)),
                    screen.WorkingArea.Y + Math.Max(0, (int)((screen.WorkingArea.Height - w.Height * mise) / 2)));
            }
            catch (Exception ex) { CrashGuard.Log("Dialogue : dimensionnement", ex); }
        };
    }

    public static async Task CopierAsync(Control source, string texte)
    {
        var top = TopLevel.GetTopLevel(source);
        // When there is no top level or no clipboard, nothing is copied and no error is raised.
        if (top?.Clipboard is not null)
            await top.Clipboard.SetTextAsync(texte);
    }
}
