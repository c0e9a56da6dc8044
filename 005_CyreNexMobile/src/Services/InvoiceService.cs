/*
 * Declares immutable records for an invoice with its totals and line items, one invoice line, and
 * one payment against an invoice.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Status is an integer code shown through StatusLabel, and Lines is a mutable list.
/// </summary>
public sealed record MobileInvoiceFull(
    Guid Id, string Number, Guid CustomerId, string CustomerName,
    DateTime IssueDate, DateTime DueDate, string Currency,
    decimal Subtotal, decimal TaxTotal, decimal Total,
    decimal AmountPaid, decimal Balance, int Status, string StatusLabel,
    string? Notes, string? Terms, List<MobileInvoiceLineDto> Lines);

public sealed record MobileInvoiceLineDto(
    Guid Id, int LineNumber, string Description,
    decimal Quantity, decimal UnitPrice, decimal Discount,
    decimal LineSubtotal, decimal LineTax, decimal LineTotal);

/// <summary>
/// InvoiceId ties a payment to an invoice's Id, and Method is an integer code paired with
/// MethodLabel.
/// </summary>
public sealed record MobileInvoicePaymentDto(
    Guid Id, Guid InvoiceId, DateTime PaymentDate,
    decimal Amount, int Method, string MethodLabel,
    string? Reference, string? Notes);
