using System;

namespace CyreNex.Client.App.Services;

// ---- 360° response DTOs ------------------------------
public sealed partial record Customer360PaymentDto(
    Guid Id, DateTime PaymentDate, decimal Amount, string Method, string? Reference, string InvoiceNumber);

/// <summary>
/// Credit note linked to its invoice by number; Description may be null, Reason not.
/// </summary>
public sealed partial record Customer360CreditNoteDto(
    Guid Id, string Number, DateTime IssueDate, decimal Amount, string Reason, string? Description, string InvoiceNumber);
