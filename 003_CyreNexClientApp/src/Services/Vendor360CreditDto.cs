/*
 * Immutable record that System.Text.Json fills with one vendor credit, each property bound to its
 * camelCase JSON key.
 */
using System.Text.Json.Serialization;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Description and bill number are nullable, so absent values arrive as null; Number and Reason are
/// not marked nullable.
/// </summary>
public sealed record Vendor360CreditDto(
    [property: JsonPropertyName("id")]          Guid Id,
    [property: JsonPropertyName("number")]      string Number,
    [property: JsonPropertyName("issueDate")]   DateTime IssueDate,
    [property: JsonPropertyName("amount")]      decimal Amount,
    [property: JsonPropertyName("reason")]      string Reason,
    [property: JsonPropertyName("description")] string? Description,
    [property: JsonPropertyName("billNumber")]  string? BillNumber);
