/*
 * Declares immutable records for vendor documents: a summary shape and a fuller one.
 */
namespace CyreNex.Mobile.Services;

public sealed record MobilePO(
    Guid Id,
    string Number,
    Guid VendorId,
    string VendorName,
    DateTime IssueDate,
    DateTime ExpectedDate,
    decimal Total,
    int Status,
    string StatusLabel);

/// <summary>
/// Extends the summary fields with currency, subtotal, tax total, notes and a mutable list of
/// lines.
/// </summary>
public sealed record MobilePOFull(
    Guid Id,
    string Number,
    Guid VendorId,
    string VendorName,
    DateTime IssueDate,
    DateTime ExpectedDate,
    string? Currency,
    decimal Subtotal,
    decimal TaxTotal,
    decimal Total,
    int Status,
    string StatusLabel,
    string? Notes,
    List<MobilePOLineDto> Lines);
