namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Values are explicit and start at 1, so default(AccountType), which is 0, is not a named member.
/// </summary>
public enum AccountType { Asset = 1, Liability = 2, Equity = 3, Revenue = 4, Expense = 5 }

/// <summary>
/// Each code's tens digit matches the AccountType value of its family, for example 21 and 22 for
/// Liability = 2.
/// </summary>
public enum AccountSubType
{
    CurrentAsset = 11, FixedAsset = 12, OtherAsset = 13,
    CurrentLiability = 21, LongTermLiability = 22,
    Equity = 31, RetainedEarnings = 32,
    OperatingRevenue = 41, OtherRevenue = 42,
    CostOfGoodsSold = 51, OperatingExpense = 52, OtherExpense = 53
}

public enum JournalStatus { Draft = 0, Posted = 1, Reversed = 2 }

public enum ClosePeriodKind { Month = 1, Quarter = 2 }

public enum ClosePeriodStatus { Open = 0, Closed = 1 }
