namespace CyreNex.Tenant.Domain.Entities;


/// <summary>
/// Numbered implicitly, so Draft is 0 and is the default for an unset value. Reordering these
/// members would shift stored values.
/// </summary>
public enum JournalStatus { Draft, Posted, Voided }

/// <summary>
/// Granular GAAP reporting classification (ASPE-leaning AccountSubType vocabulary).
/// Type stays the primary debit/credit-side classifier (and the value persisted with
/// historical accounts); SubType adds the finer section used by the balance sheet and
/// income statement. <see cref="Unspecified"/> means the account was not classified —
/// reports group those by their Type.
/// </summary>
public enum AccountSubType
{
    /// <summary>
    /// This is the only member with an explicit number. The rest count up from 1 in declaration
    /// order, so new members must be appended at the end, not inserted, or stored values shift.
    /// </summary>
    Unspecified = 0,

    // Assets
    Cash,
    AccountsReceivable,
    Inventory,
    PrepaidExpense,
    OtherCurrentAsset,
    PropertyPlantEquipment,
    AccumulatedDepreciation,
    IntangibleAsset,
    OtherNonCurrentAsset,

    // Liabilities
    AccountsPayable,
    AccruedLiability,
    CurrentPortionLongTermDebt,
    TaxesPayable,
    GstHstPayable,
    PstPayable,
    PayrollLiability,
    OtherCurrentLiability,
    LongTermDebt,
    OtherNonCurrentLiability,

    // Equity
    CommonShares,
    RetainedEarnings,
    CurrentYearEarnings,
    Dividends,
    OtherEquity,

    // Revenue
    OperatingRevenue,
    OtherIncome,

    // Expenses
    CostOfGoodsSold,
    CostOfServices,
    OperatingExpense,
    PayrollExpense,
    DepreciationAmortization,
    InterestExpense,
    IncomeTaxExpense,
    OtherExpense
}

/// <summary>
/// Chart-of-accounts entry. Financial postings (invoice, expense, journal, online payment)
/// write balanced debit/credit lines against accounts here.
/// </summary>
public sealed class Account
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public string Name { get; set; } = "";
    public string? NameEn { get; set; }
    public AccountType Type { get; set; }
    /// <summary>Granular GAAP section (balance sheet / income statement grouping).</summary>
    public AccountSubType SubType { get; set; } = AccountSubType.Unspecified;
    /// <summary>
    /// Defaults to "CAD". The code is a free string that is not validated here.
    /// </summary>
    public string Currency { get; set; } = "CAD";
    /// <summary>
    /// Parent link for an account hierarchy. Nothing here prevents a cycle.
    /// </summary>
    public Guid? ParentId { get; set; }
    public Account? Parent { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// IsLocked is separate from IsActive, and both can be true at once.
    /// </summary>
    public bool IsLocked { get; set; }
    public string? Description { get; set; }
}

public sealed class JournalEntry
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public DateTime Date { get; set; }
    public string Description { get; set; } = "";
    public string? Reference { get; set; }
    public JournalStatus Status { get; set; } = JournalStatus.Draft;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public Guid CreatedByUserId { get; set; }
    public Guid? PostedByUserId { get; set; }
    public DateTime? PostedAtUtc { get; set; }
    public string Currency { get; set; } = "CAD";
    /// <summary>
    /// Starts as an empty list. Debits equalling credits is not enforced by this type.
    /// </summary>
    public ICollection<JournalLine> Lines { get; set; } = new List<JournalLine>();
}

public sealed class JournalLine
{
    public Guid Id { get; set; }
    public Guid JournalEntryId { get; set; }
    public JournalEntry? JournalEntry { get; set; }
    public int LineNumber { get; set; }
    public Guid AccountId { get; set; }
    public Account? Account { get; set; }
    /// <summary>
    /// Debit and Credit are two separate columns. Nothing here stops a single line from carrying
    /// both.
    /// </summary>
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public string? Description { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? VendorId { get; set; }
    public Guid? ProjectId { get; set; }
    /// <summary>Optional tax-code attribution (GST/HST register totals, etc.).</summary>
    public Guid? TaxCodeId { get; set; }
}
