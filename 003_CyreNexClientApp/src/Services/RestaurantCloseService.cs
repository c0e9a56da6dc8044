/*
 * Declares two positional records: one pairs a restaurant order with an invoice number and
 * warnings, the other holds one bill line's amounts.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Record equality compares Warnings by list reference, not by its items.
/// </summary>
public sealed record RestaurantCloseResultDto(
    RestaurantOrder Order,
    string InvoiceNumber,
    List<string> Warnings);

public sealed record RestaurantBillLineDto(
    int LineNumber,
    string Description,
    string Modifiers,
    string Course,
    decimal Quantity,
    decimal UnitPrice,
    decimal Discount,
    decimal LineSubtotal,
    decimal LineTax,
    decimal LineTotal,
    bool SentToKitchen);
