/*
 * Declares immutable records for a vendor bill import outcome, monthly revenue and expense points,
 * and per-product sales rows.
 */
using System;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Every field after Message defaults to null, so a result can be built from Success and Message
/// alone.
/// </summary>
public sealed record SmartImportResult(
    bool Success,
    string Message,
    Guid? VendorBillId = null,
    string? VendorBillNumber = null,
    string? VendorName = null,
    decimal? Total = null,
    int? LineCount = null);

public sealed record MobileMonthlyTrendPoint(string Label, decimal Revenue, decimal Expenses);

public sealed record MobileSalesByProductRow(string Sku, string Name, decimal Quantity, decimal Revenue);
