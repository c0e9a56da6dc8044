using System;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Detail fields are nullable, so a result can carry only Success and Message.
/// </summary>
public sealed record SmartImportResult(
    bool Success,
    string Message,
    Guid? VendorBillId,
    string? VendorBillNumber,
    string? VendorName,
    decimal? Total,
    int? LineCount);

public sealed record MobileMonthlyTrendPoint(string Label, decimal Revenue, decimal Expenses);

public sealed record MobileSalesByProductRow(string Sku, string Name, decimal Quantity, decimal Revenue);
