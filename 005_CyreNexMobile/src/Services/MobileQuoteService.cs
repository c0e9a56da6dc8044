/*
 * Declares immutable record types for quote data in the mobile client: a summary form, a full form
 * with money totals, notes and line items, and a purchase-order line shape.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace CyreNex.Mobile.Services;

// ── DTOs ─────────────────────────────────────────────────────────────────────

public sealed record MobileQuote(
    Guid Id,
    string Number,
    Guid CustomerId,
    string CustomerName,
    DateTime IssueDate,
    DateTime ExpiryDate,
    decimal Total,
    int Status,
    string StatusLabel);

/// <summary>
/// Adds currency, subtotal, tax, notes, terms and lines to the summary fields; ConvertedInvoiceId
/// is nullable, so null is a valid value.
/// </summary>
public sealed record MobileQuoteFull(
    Guid Id,
    string Number,
    Guid CustomerId,
    string CustomerName,
    DateTime IssueDate,
    DateTime ExpiryDate,
    string Currency,
    decimal Subtotal,
    decimal TaxTotal,
    decimal Total,
    int Status,
    string StatusLabel,
    string Notes,
    string Terms,
    Guid? ConvertedInvoiceId,
    List<MobileQuoteLineDto> Lines);

/// <summary>
/// LineTotal is a stored field here, not computed from Quantity and UnitCost by this record.
/// </summary>
public sealed record MobilePOLineDto(
    Guid Id,
    int LineNumber,
    string Description,
    decimal Quantity,
    decimal UnitCost,
    decimal LineTotal);
