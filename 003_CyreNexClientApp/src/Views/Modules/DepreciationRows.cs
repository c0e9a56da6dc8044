namespace CyreNex.Client.App.Views.Modules;

/// <summary>Une immobilisation de l'aperçu du mois ; textes déjà formatés.</summary>
public sealed class DepreciationPreviewRow
{
    public string DisplayNumber { get; init; } = "";
    public string Description { get; init; } = "";
    public string TypeAndMonths { get; init; } = "";
    public string MethodLabel { get; init; } = "";
    public string BookValueBefore { get; init; } = "";
    public string MonthlyAmount { get; init; } = "";
}

/// <summary>Un mois du tableau d'une immobilisation ; EntryLabel ne s'affiche que si le mois est passé.</summary>
public sealed class DepreciationScheduleRow
{
    public string PeriodLabel { get; init; } = "";
    public string OpeningLabel { get; init; } = "";
    public string MonthlyLabel { get; init; } = "";
    public string AccumulatedLabel { get; init; } = "";
    public string ClosingLabel { get; init; } = "";
    public string StatusLabel { get; init; } = "";
    public string EntryLabel { get; init; } = "";
    public bool HasEntry { get; init; }
}
