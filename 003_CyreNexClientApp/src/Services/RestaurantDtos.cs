/*
 * Immutable records that carry restaurant sales-report data and the request bodies for closing or
 * voiding an order and for setting a table's status.
 */
using CyreNex.Tenant.Domain.Entities;
using System;
using System.Collections.Generic;

namespace CyreNex.Client.App.Services;

/// <summary>
/// One row per payment method: how many orders used it, with their total and tips.
/// </summary>
public sealed record RestaurantPaymentStatsDto(string PaymentMethod, int OrderCount, decimal Total, decimal Tips);

/// <summary>
/// The trailing parameters have defaults, so a report can be built without the tax split, void
/// count, payment breakdown or net sales. If it is, ByPaymentMethod is null rather than an empty
/// list, so readers must check for null.
/// </summary>
public sealed record RestaurantSalesReportDto(
    DateTime From,
    DateTime To,
    int OrderCount,
    int GuestCount,
    decimal TotalSubtotal,
    decimal TotalTax,
    decimal TotalTips,
    decimal TotalDiscounts,
    decimal TotalRevenue,
    decimal AvgPerGuest,
    List<RestaurantServerStatsDto> ByServer,
    List<RestaurantHourStatsDto> ByHour,
    decimal TotalGst = 0,
    decimal TotalQst = 0,
    int VoidedCount = 0,
    List<RestaurantPaymentStatsDto>? ByPaymentMethod = null,
    decimal TotalNetSales = 0);

// Close / Void DTOs
public sealed record CloseOrderRequestDto(string PaymentMethod, decimal Tip);
public sealed record VoidOrderRequestDto(string Reason);
/// <summary>
/// TableStatus is the domain entity enum from CyreNex.Tenant.Domain.Entities.
/// </summary>
public sealed record TableStatusRequestDto(TableStatus Status);
