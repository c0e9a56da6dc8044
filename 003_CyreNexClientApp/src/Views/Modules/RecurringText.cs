/*
 * Maps recurring-schedule frequency and status values to French display labels, and supplies fixed
 * option arrays that views can list as choices.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Shared French labels + option arrays for recurring schedules.</summary>
internal static class RecurringText
{
    /// <summary>
    /// Options are ordered from shortest to longest interval; callers share this one array
    /// instance.
    /// </summary>
    public static readonly RecurringFrequency[] Frequencies =
    {
        RecurringFrequency.Weekly, RecurringFrequency.Biweekly, RecurringFrequency.Monthly,
        RecurringFrequency.Quarterly, RecurringFrequency.Yearly
    };

    public static readonly RecurringStatus[] Statuses =
    {
        RecurringStatus.Active, RecurringStatus.Paused, RecurringStatus.Ended
    };

    /// <summary>
    /// Any value without a case here falls back to its enum name via ToString, so a new frequency
    /// still shows text.
    /// </summary>
    public static string FrequencyLabel(RecurringFrequency f) => f switch
    {
        RecurringFrequency.Weekly => "Hebdomadaire",
        RecurringFrequency.Biweekly => "Aux deux semaines",
        RecurringFrequency.Monthly => "Mensuel",
        RecurringFrequency.Quarterly => "Trimestriel",
        RecurringFrequency.Yearly => "Annuel",
        _ => f.ToString()
    };

    public static string StatusLabel(RecurringStatus s) => s switch
    {
        RecurringStatus.Active => "Actif",
        RecurringStatus.Paused => "En pause",
        RecurringStatus.Ended => "Terminé",
        _ => s.ToString()
    };
}
