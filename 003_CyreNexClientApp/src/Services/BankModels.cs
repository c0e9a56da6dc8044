namespace CyreNex.Client.App.Services;

/// <summary>
/// Ligne d'écriture comptable. Une ligne peut porter un code de taxe.
/// </summary>
public sealed record SplitLineRequest(
    Guid AccountId,
    Guid? TaxCodeId,
    decimal Amount,
    string? Memo = null);

/// <summary>
/// Ecriture is optional and may be null.
/// </summary>
public sealed record SplitMessage(string Message, string? Ecriture);

/// <summary>
/// Résumé d'un prêt pour affichage.
/// </summary>
public sealed record LoanSummary(
    Guid Id,
    string Name,
    decimal Principal,
    decimal AnnualRate,
    decimal PaymentAmount,
    int TermPeriods,
    string Status,
    int VersementsPayes,
    decimal SoldeRestant,
    DateTime? ProchaineEcheance)
{
    /// <summary>
    /// Example: "Prêt · 1 234,50 $ restant · 3/60 versements · 250,00 $ / versement"; N2 follows
    /// current culture, date part omitted when ProchaineEcheance is null.
    /// </summary>
    public string Resume =>
        $"{Name} · {SoldeRestant:N2} $ restant · {VersementsPayes}/{TermPeriods} versements · {PaymentAmount:N2} $ / versement"
        + (ProchaineEcheance is { } d ? $" · prochain {d:yyyy-MM-dd}" : "");
}
