/*
 * Immutable records that System.Text.Json fills from a customer 360 response: one result holding a
 * summary plus invoice, payment and credit-note lists. Each JsonPropertyName attribute targets the
 * generated property and ties it to an exact camelCase JSON key, so renaming a C# parameter leaves
 * the wire format unchanged.
 */
using System.Text.Json.Serialization;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Top-level payload. The lists are non-nullable in the signature, but by default a response that
/// omits one of these keys still leaves that member null after deserialization.
/// </summary>
public sealed record Customer360Result(
    [property: JsonPropertyName("summary")]     Customer360SummaryDto Summary,
    [property: JsonPropertyName("invoices")]    List<Customer360InvoiceDto> Invoices,
    [property: JsonPropertyName("payments")]    List<Customer360PaymentDto> Payments,
    [property: JsonPropertyName("creditNotes")] List<Customer360CreditNoteDto> CreditNotes);

/// <summary>
/// Holds the per-customer totals exactly as the server sends them; no amount is computed here.
/// Email, phone and last payment date are nullable, so a missing or null JSON value becomes null.
/// </summary>
public sealed record Customer360SummaryDto(
    [property: JsonPropertyName("customerId")]      Guid CustomerId,
    [property: JsonPropertyName("customerName")]    string CustomerName,
    [property: JsonPropertyName("customerEmail")]   string? CustomerEmail,
    [property: JsonPropertyName("customerPhone")]   string? CustomerPhone,
    [property: JsonPropertyName("invoiceCount")]    int InvoiceCount,
    [property: JsonPropertyName("totalBilled")]     decimal TotalBilled,
    [property: JsonPropertyName("totalPaid")]       decimal TotalPaid,
    [property: JsonPropertyName("totalCredited")]   decimal TotalCredited,
    [property: JsonPropertyName("arBalance")]       decimal ArBalance,
    [property: JsonPropertyName("overdueBalance")]  decimal OverdueBalance,
    [property: JsonPropertyName("lastPaymentDate")] DateTime? LastPaymentDate);

public sealed partial record Customer360InvoiceDto(
    [property: JsonPropertyName("id")]         Guid Id,
    [property: JsonPropertyName("number")]     string Number,
    [property: JsonPropertyName("issueDate")]  DateTime IssueDate,
    [property: JsonPropertyName("dueDate")]    DateTime DueDate,
    [property: JsonPropertyName("total")]      decimal Total,
    [property: JsonPropertyName("amountPaid")] decimal AmountPaid,
    [property: JsonPropertyName("balance")]    decimal Balance,
    [property: JsonPropertyName("status")]     string Status);
