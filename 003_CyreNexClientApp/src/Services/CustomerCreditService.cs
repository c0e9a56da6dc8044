/*
 * Declares positional records that carry customer credit data: a check of adding an amount against
 * a credit limit, a per-customer summary row, and a set of totals with a list of those rows.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Client.App.Services;

public sealed record CustomerCreditStatusDto(
    Guid CustomerId,
    string CustomerName,
    decimal CreditLimit,
    bool HasLimit,
    decimal CurrentOutstanding,
    decimal AddingAmount,
    decimal ProjectedOutstanding,
    decimal PctUsedCurrent,
    decimal PctUsedAfter,
    bool WouldExceed,
    bool AlreadyExceeds,
    decimal ExceedBy,
    string Status);

public sealed record CustomerCreditSummaryDto(
    Guid CustomerId,
    string CustomerName,
    decimal CreditLimit,
    bool HasLimit,
    decimal CurrentOutstanding,
    decimal PctUsed,
    string Status);

/// <summary>
/// The positional properties are init-only, but Customers is a List whose items can still be
/// changed.
/// </summary>
public sealed record CreditSummaryResultDto(
    DateTime GeneratedAtUtc,
    int TotalCustomers,
    int OverLimitCount,
    int NearLimitCount,
    decimal TotalOutstanding,
    decimal TotalCreditLimit,
    List<CustomerCreditSummaryDto> Customers);
