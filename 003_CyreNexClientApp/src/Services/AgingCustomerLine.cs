/*
 * Holds one customer's receivables aging row: contact details, open invoice count, amounts per
 * overdue bucket, total due and oldest invoice.
 */
using System;

namespace CyreNex.Client.App.Services;

/// <summary>
/// As a positional record, its properties are init-only and two instances are equal when every
/// field matches.
/// </summary>
public sealed record AgingCustomerLine(
    Guid CustomerId,
    string CustomerName,
    string Email,
    string Phone,
    int OpenInvoiceCount,
    decimal Current,
    decimal Aging1To30,
    decimal Aging31To60,
    decimal Aging61To90,
    decimal Aging90Plus,
    decimal TotalDue,
    string OldestInvoiceNumber,
    DateTime OldestDueDate,
    int OldestDaysOverdue);
