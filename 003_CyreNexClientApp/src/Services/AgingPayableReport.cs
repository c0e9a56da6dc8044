/*
 * Immutable snapshot of payables aging at a date: vendor lines plus per-bucket and overall totals.
 */
namespace CyreNex.Client.App.Services;

/// <summary>
/// Record equality compares Lines by list reference, not by the vendor lines it contains.
/// </summary>
public sealed record AgingPayableReport(
    DateTime AsOf,
    List<AgingVendorLine> Lines,
    decimal TotalCurrent,
    decimal Total1To30,
    decimal Total31To60,
    decimal Total61To90,
    decimal Total90Plus,
    decimal GrandTotal);
