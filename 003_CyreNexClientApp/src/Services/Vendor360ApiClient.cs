/*
 * Immutable positional records hold one vendor's aggregated view: a summary of totals and
 * balances, plus separate lists of bill, payment and credit rows, all grouped by Vendor360Result.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Per-vendor summary: totals plus the vendor's bills, payments and credits.
/// </summary>
public sealed record Vendor360Result(
    Vendor360SummaryDto Summary,
    List<Vendor360BillDto> Bills,
    List<Vendor360PaymentDto> Payments,
    List<Vendor360CreditDto> Credits);

/// <summary>
/// Amounts are plain decimals, and the contact fields and LastPaymentDate are nullable.
/// </summary>
public sealed record Vendor360SummaryDto(
    Guid VendorId,
    string VendorName,
    string? VendorEmail,
    string? VendorPhone,
    int BillCount,
    decimal TotalBilled,
    decimal TotalPaid,
    decimal TotalCredited,
    decimal ApBalance,
    decimal OverdueBalance,
    DateTime? LastPaymentDate);

/// <summary>
/// Status is a free-form string, not an enum.
/// </summary>
public sealed record Vendor360BillDto(
    Guid Id,
    string Number,
    DateTime IssueDate,
    DateTime DueDate,
    decimal Total,
    decimal AmountPaid,
    decimal Balance,
    string Status);

/// <summary>
/// BillNumber is nullable, so a payment need not name a bill.
/// </summary>
public sealed record Vendor360PaymentDto(
    Guid Id,
    DateTime PaymentDate,
    decimal Amount,
    string? Method,
    string? Reference,
    string? BillNumber);
