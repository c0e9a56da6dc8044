/*
 * Holds a project's profitability figures as computed by the server and adds English display
 * properties for the project list. These are aliases for the list columns, formatted hour,
 * percentage, cost and revenue texts, and brushes chosen from profit and budget consumption.
 * Nothing is computed here except formatting and threshold choices.
 */
using Avalonia.Media;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Rentabilité d'un projet, calculée par le serveur (liste projects/costing et RPC app_get_rentabilite). Les
/// propriétés anglaises sont celles que lit la liste de ProjectCostingView.
/// </summary>
public sealed record ProjectCosting(
    string ProjetId, string Code, string NomProjet, string Statut, string Profil, decimal? RemupParHeure,
    decimal TotalEntrees, decimal HeuresTravaillees, decimal HeuresMateriaux, decimal HeuresMENO, decimal HeuresTotales,
    decimal CoutEntrees, decimal CoutTravail, decimal ImpactTheorique, decimal CoutSortiesReel, decimal CoutTotal,
    decimal BudgetMontant, decimal BudgetHeures, decimal RemainingBudgetMontant, decimal RemainingBudgetHeures,
    decimal ConsommationMontantPct, decimal ConsommationHeuresPct, decimal ConsommationGlobalePct,
    decimal MontantFacture, decimal ValeurContrat, decimal TravauxEnCours, decimal Profit, decimal MargePct,
    string ClientName = "")
{
    public string Name => NomProjet;
    public decimal Budget => BudgetMontant;
    public decimal TotalCost => CoutTotal;
    public decimal Revenue => MontantFacture;
    /// <summary>
    /// Hours are shown against the budget only when a budget in hours exists; for example, 12 used
    /// of 40 gives "12 h / 40 h", otherwise just "12 h".
    /// </summary>
    public string HoursText => BudgetHeures > 0 ? $"{HeuresTotales:0.##} h / {BudgetHeures:0.##} h" : $"{HeuresTotales:0.##} h";
    public string BudgetPctText => BudgetMontant > 0 ? $"{ConsommationMontantPct:0} %" : "—";
    public string CostDetail => $"Travail {CoutTravail:C2} · dépenses {CoutEntrees:C2}";
    public string RevenueDetail => $"Facturé {MontantFacture:C2} · travaux en cours {TravauxEnCours:C2}";
    public string MarginText => MontantFacture > 0 ? $"{MargePct:0.#} %" : "—";
    public IBrush ProfitBrush => Profit < 0 ? Brushes.Firebrick : Brushes.SeaGreen;
    /// <summary>
    /// Thresholds are checked from the top: above 100 is Dépassé, 80 to 100 is 80 %+, and below
    /// that OK only when a money budget exists. For example, 85 gives 80 %+ even with no budget.
    /// </summary>
    public string BudgetStatusText => ConsommationGlobalePct > 100 ? "Dépassé" : ConsommationGlobalePct >= 80 ? "80 %+" : BudgetMontant > 0 ? "OK" : "—";
    /// <summary>
    /// Uses the same thresholds as the status text but has no separate no-budget case, so a project
    /// without a budget below 80 is shown green.
    /// </summary>
    public IBrush BudgetStatusBrush => ConsommationGlobalePct > 100 ? Brushes.Firebrick : ConsommationGlobalePct >= 80 ? Brushes.DarkOrange : Brushes.SeaGreen;
}
