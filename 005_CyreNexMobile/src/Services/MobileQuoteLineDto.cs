/*
 * Immutable record with value equality that carries one quote line's id, position, description,
 * quantity and prices.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// LineTotal is stored as supplied, not computed from Quantity and UnitPrice.
/// </summary>
public sealed record MobileQuoteLineDto(
    Guid Id,
    int LineNumber,
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal LineTotal);
