namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// A spend-control limit. Scoped to an expense category, a role name, or
/// both; a rule with neither is a tenant-wide default.
/// Any threshold left null means unlimited / not enforced.
/// </summary>
public sealed class ExpensePolicyRule
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>null = applies to every category.</summary>
    public ExpenseCategory? Category { get; set; }
    /// <summary>null = applies to every role.</summary>
    public string? RoleName { get; set; }
    /// <summary>Cap per expense. Null = unlimited.</summary>
    public decimal? MaxPerExpense { get; set; }
    /// <summary>Per-user-per-calendar-month cap, summed across expenses. Null = unlimited.</summary>
    public decimal? MonthlyCap { get; set; }
    /// <summary>A receipt is required at/above this amount. Null = never.</summary>
    public decimal? ReceiptRequiredAbove { get; set; }
    /// <summary>Approval is required at/above this amount. Null = not enforced.</summary>
    public decimal? ApprovalAbove { get; set; }
    /// <summary>Flag expenses dated on a weekend.</summary>
    public bool FlagWeekend { get; set; }
    /// <summary>Flag likely duplicate expenses.</summary>
    public bool FlagDuplicate { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAtUtc { get; set; }
    public string? CreatedByEmail { get; set; }
}

/// <summary>
/// A recorded policy breach on one expense, with its review trail.
/// </summary>
public sealed class ExpenseViolation
{
    public Guid Id { get; set; }
    public Guid ExpenseId { get; set; }
    /// <summary>
    /// The rule's Name is also copied into RuleName, so the name stays readable without loading the
    /// rule.
    /// </summary>
    public Guid RuleId { get; set; }
    public string RuleName { get; set; } = "";
    /// <summary>
    /// The text code for one of the checks defined on ExpensePolicyRule.
    /// </summary>
    public string Code { get; set; } = "";          // over_limit | monthly_cap | missing_receipt | approval_required | weekend | duplicate
    public string Message { get; set; } = "";
    public decimal ExpenseTotal { get; set; }
    /// <summary>
    /// The threshold that was broken. Null for checks with no amount, such as weekend or duplicate.
    /// </summary>
    public decimal? LimitAmount { get; set; }
    /// <summary>
    /// Starts as "open". The Reviewed* fields hold the review trail.
    /// </summary>
    public string Status { get; set; } = "open";
    public DateTime DetectedAtUtc { get; set; } = DateTime.UtcNow;
    public string? ReviewedByEmail { get; set; }
    public DateTime? ReviewedAtUtc { get; set; }
    public string? ReviewNote { get; set; }
    /// <summary>
    /// Whether this breach holds back the expense.
    /// </summary>
    public bool Blocking { get; set; }
    // Expense-context snapshot so violations can be searched/sorted/filtered
    // without re-fetching each parent expense.
    public string? ExpenseDescription { get; set; }   // parent expense title
    public DateTime? ExpenseDate { get; set; }        // parent expense date
    public string? ExpenseCreatedBy { get; set; }     // employee who submitted it
    public string? ExpenseCategory { get; set; }      // parent expense category as text
}
