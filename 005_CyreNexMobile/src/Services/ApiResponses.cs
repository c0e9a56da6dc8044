/*
 * Immutable records carry vendor bill data in two shapes: a summary, and a full form that adds
 * currency, subtotal, tax, notes and line items.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Mobile.Services
{
    /// <summary>
    /// Summary shape, with the status as both a number and a label.
    /// </summary>
    public sealed record MobileVendorBill(
        Guid Id,
        string Number,
        Guid VendorId,
        string VendorName,
        DateTime IssueDate,
        DateTime DueDate,
        decimal Total,
        decimal AmountPaid,
        decimal Balance,
        int Status,
        string StatusLabel);

    /// <summary>
    /// Lines holds a mutable list even though the record is otherwise immutable.
    /// </summary>
    public sealed record MobileVendorBillFull(
        Guid Id,
        string Number,
        Guid VendorId,
        string VendorName,
        DateTime IssueDate,
        DateTime DueDate,
        string Currency,
        decimal Subtotal,
        decimal TaxTotal,
        decimal Total,
        decimal AmountPaid,
        decimal Balance,
        int Status,
        string StatusLabel,
        string? Notes,
        List<MobileVendorBillLineDto> Lines);
}
