/*
 * Account types numbered 1-5 and close-period kinds 1-2 carry no 0 member, while ClosePeriodStatus
 * makes Open = 0 the default.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum AccountType { Asset = 1, Liability = 2, Equity = 3, Revenue = 4, Expense = 5 }



public enum ClosePeriodKind { Month = 1, Quarter = 2 }

public enum ClosePeriodStatus { Open = 0, Closed = 1 }
