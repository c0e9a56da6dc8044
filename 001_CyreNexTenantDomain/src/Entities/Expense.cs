/*
 * Carries one expense's date, amounts, tax split, payee, category and account links as plain
 * properties, with no logic of its own.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>An expense as ExpenseMath normalises, compares and validates it.</summary>
public sealed class Expense
{
    public DateTime Date { get; set; }
    public string Description { get; set; } = "";
    public string? VendorName { get; set; }
    public Guid? VendorId { get; set; }
    public ExpenseCategory Category { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    /// <summary>
    /// Nullable, unlike TaxAmount: null leaves the GST share unset rather than zero, and QstAmount
    /// follows the same rule.
    /// </summary>
    public decimal? GstAmount { get; set; }
    public decimal? QstAmount { get; set; }
    public string? PaymentMethod { get; set; }
    public string Currency { get; set; } = "CAD";
    public bool IsReimbursable { get; set; }
    public string? ReimbursableTo { get; set; }
    public Guid? ProjectId { get; set; }
    public Guid? AccountId { get; set; }
    public Guid? PaidFromAccountId { get; set; }
}
