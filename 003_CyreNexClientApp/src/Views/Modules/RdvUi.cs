using System;
using System.Globalization;
using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Petites briques d'UI partagées par les vues RDV et Files d'attente :
/// saisie de date, libellés de statut, sélecteurs.
/// </summary>
internal static class RdvUi
{
    /// <summary>Convertit une date ISO (UTC) en texte court lisible (heure locale).</summary>
    public static string Quand(string? iso)
    {
        // A null, empty or whitespace-only value gives an empty label rather than the raw text.
        if (string.IsNullOrWhiteSpace(iso)) return "";
        // AssumeLocal reads a string without an offset as local time. Text that does not parse is
        // returned unchanged instead of being blanked.
        return DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal,
                   out var d)
            ? d.LocalDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
            : iso;
    }

    /// <summary>Libellés français des statuts (API anglaise).</summary>
    public static string Statut(string? s) => s switch
    {
        "Waiting"      => "En attente",
        "Offered"      => "Place offerte",
        "Booked"       => "Réservé",
        "Cancelled"    => "Retiré",
        "Expired"      => "Expiré",
        "Scheduled"    => "Pris",
        "Confirmed"    => "Confirmé",
        "InProgress"   => "En cours",
        "Completed"    => "Terminé",
        "NoShow"       => "Absent",
        _              => s ?? ""
    };

    /// <summary>Sélecteur étroit pour les listes déroulantes (employé, service, créneau…).</summary>
    public static ComboBox Liste(double largeur = 220) => new ComboBox { Width = largeur };

    /// <summary>
    /// Lit une date saisie. Accepte "yyyy-MM-dd" ou "yyyy-MM-dd HH:mm"/"… H:mm"
    /// (heure locale). Vide = null. Retourne false si le format est invalide.
    /// </summary>
    public static bool LireDate(string? s, out DateTime? d)
    {
        d = null;
        // An empty entry counts as valid, so callers must check d for null and not only the return
        // value.
        if (string.IsNullOrWhiteSpace(s)) return true; // vide = pas de date
        var t = s.Trim();
        // "H:mm" also accepts a one-digit hour such as 9:05. With DateTimeStyles.None the result
        // has an Unspecified Kind and is treated as local time.
        var formats = new[] { "yyyy-MM-dd HH:mm", "yyyy-MM-dd H:mm", "yyyy-MM-dd" };
        if (DateTime.TryParseExact(t, formats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var parsed))
        {
            d = parsed;
            return true;
        }
        return false; // format invalide
    }
}
