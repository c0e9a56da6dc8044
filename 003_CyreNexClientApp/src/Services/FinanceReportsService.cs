using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

// ==================================================================
// DTOs
// ==================================================================

/// <summary>Cash projection report over a horizon, with its projection lines.</summary>
public sealed record CashProjectionReportDto(
    DateTime                       AsOf,
    DateTime                       Horizon,
    int                            DaysOut,
    decimal                        CurrentCash,
    decimal                        TotalExpectedInflows,
    decimal                        TotalExpectedOutflows,
    decimal                        ProjectedEndBalance,
    decimal                        MinimumProjectedBalance,
    List<CashProjectionLineDto>    Lines);

/// <summary>One vendor aging line (open AP grouped into buckets).</summary>
public sealed record AgingVendorLine(
    Guid     VendorId,
    string   VendorName,
    string   Email,
    string   Phone,
    int      OpenBillCount,
    decimal  Current,
    decimal  Aging1To30,
    decimal  Aging31To60,
    decimal  Aging61To90,
    decimal  Aging90Plus,
    decimal  TotalDue,
    string   OldestBillNumber,
    DateTime OldestDueDate,
    int      OldestDaysOverdue);
