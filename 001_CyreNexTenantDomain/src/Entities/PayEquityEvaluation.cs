namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// One Pay Equity job category (catégorie d'emplois) — a cluster of positions deemed equal
/// under the Act.
/// </summary>
public sealed class PayEquityCategory
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// These are head counts. Both can be zero, so any ratio built from them has to handle a zero
    /// total.
    /// </summary>
    public int FemaleCount { get; set; }
    public int MaleCount { get; set; }
    /// <summary>Annual average pay for the category, in dollars.</summary>
    public decimal AnnualSalary { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// A gender-neutral comparison factor for job evaluation. Global (the same factors score
/// every category) — the analytical method's factors, not per-category ones.
/// </summary>
public sealed class PayEquityFactor
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>Qualifications | Effort | Responsibility | Working conditions.</summary>
    public string Dimension { get; set; } = "Qualifications";
    /// <summary>
    /// Defaults to 1, so unweighted factors count equally. For example, 10 points on a factor with
    /// weight 1.5 contributes 15.
    /// </summary>
    public decimal Weight { get; set; } = 1m;
    public string? Description { get; set; }
}

/// <summary>The points one category scores on one factor (the job-evaluation sub-score).</summary>
public sealed class PayEquityScore
{
    public Guid Id { get; set; }
    public Guid CategoryId { get; set; }
    public Guid FactorId { get; set; }
    /// <summary>
    /// One row per category and factor pair is intended. No uniqueness is declared here.
    /// </summary>
    public decimal Points { get; set; }
}
