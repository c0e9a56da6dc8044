/*
 * Looks up a color palette by key and keeps the one currently chosen; any unknown key falls back
 * to the "cyrenex" palette, the only entry defined.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Client.App.Services;

/// <summary>Palettes de couleurs des écrans construits en code.</summary>
public static class ThemeService
{
    public sealed record Palette(string SurfaceMuted, string SurfaceCard, string TextPrimary, string TextSecondary,
        string TextMuted, string Border, string BorderStrong);

    /// <summary>
    /// Keys compare case-insensitively, so "CyreNex" and "cyrenex" find the same palette.
    /// </summary>
    private static readonly Dictionary<string, Palette> Palettes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cyrenex"] = new Palette("#F4F6F8", "#FFFFFF", "#1B2733", "#5A6675", "#8A93B0", "#E2E5EA", "#A8B5C7"),
    };

    /// <summary>Palette choisie ; null tant qu'aucune ne l'est.</summary>
    public static Palette? Current { get; set; }

    /// <summary>
    /// An unregistered key such as "dark" yields the "cyrenex" palette rather than failing.
    /// </summary>
    public static Palette ByKey(string key) => Palettes.TryGetValue(key, out var p) ? p : Palettes["cyrenex"];
}
