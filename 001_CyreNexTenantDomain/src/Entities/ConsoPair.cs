namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// A deliberate intercompany pairing: an account number in entity A and an account number
/// in entity B that mirror each other and are eliminated against each other on consolidation.
/// </summary>
public sealed class ConsoPair
{
    public Guid Id { get; set; }
    /// <summary>Display label, e.g. "Loan", "Expense Allocation", "Loan - Interest".</summary>
    public string Label { get; set; } = "";
    /// <summary>The account in entity A.</summary>
    public string AccountNumberA { get; set; } = "";
    /// <summary>The mirrored account in entity B.</summary>
    public string AccountNumberB { get; set; } = "";
    /// <summary>
    /// Each account number is read within its own entity, so the same number can appear on both
    /// sides.
    /// </summary>
    public Guid EntityAId { get; set; }
    public Guid EntityBId { get; set; }
}
