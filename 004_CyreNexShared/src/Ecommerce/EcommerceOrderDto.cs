/*
 * Carries one imported e-commerce order as an immutable record, with its store, provider and
 * external identifiers, customer details, statuses, monetary amounts, currency, optional invoice
 * link and its line items.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Shared.Ecommerce;

/// <summary>
/// The nullable members, such as CustomerId, InvoiceId and PaidAtUtc, can be null; the amounts are
/// decimals kept alongside a single Currency string.
/// </summary>
public sealed record EcommerceOrderDto(
    Guid Id,
    Guid StoreId,
    string StoreName,
    string Provider,
    string ExternalOrderId,
    string? ExternalOrderNumber,
    DateTime OrderDate,
    string? CustomerEmail,
    string? CustomerName,
    Guid? CustomerId,
    string Status,
    string FinancialStatus,
    string FulfillmentStatus,
    decimal Subtotal,
    decimal Discount,
    decimal Shipping,
    decimal Tax,
    decimal Total,
    string Currency,
    Guid? InvoiceId,
    string? InvoiceNumber,
    DateTime? PaidAtUtc,
    string? Warnings,
    DateTime ImportedAtUtc,
    List<EcommerceOrderLineDto> Lines);
