using System;

namespace CyreNex.Client.App.Services;

/// <summary>Convertit les instants reçus de l'API (UTC) dans le fuseau de l'usager avant l'affichage.</summary>
/// <remarks>
/// Le serveur tourne en UTC (DateTime.UtcNow). Désérialisés tels quels, ces instants s'affichaient avec
/// une marque Z : au Québec (UTC-5/-4), les saisies du soir étaient datées du lendemain (16 h 41 le 19 juin
/// s'affichait « 2026-06-20 »). On ne convertit PAS dans HttpFr — réglage global qui toucherait aussi les
/// dates calendaires (impression) : la conversion se fait seulement à l'affichage des colonnes d'horodatage.
/// </remarks>
public static class Fuseau
{
    /// <summary>
    /// Unspecified and Utc are both treated as UTC; only Local passes through unchanged. Example:
    /// 20:41 UTC shows as 16:41 at UTC-4.
    /// </summary>
    public static DateTime Local(DateTime d)
        => d.Kind == DateTimeKind.Local ? d : DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Null stays null.
    /// </summary>
    public static DateTime? Local(DateTime? d) => d.HasValue ? Local(d.Value) : null;
}
