/*
 * Holds the data shapes for financial insights and the cross-entity search box: labelled monthly
 * profit-and-loss and cash-flow rows, month-keyed amounts, and search hits grouped by entity type.
 */
using System.Net.Http;
using System.Net.Http.Json;

namespace CyreNex.Client.App.Services;

/// <summary>Month-by-month P&amp;L row.</summary>
public sealed class PlMonthRow
{
    public string MonthLabel { get; init; } = "";
    public decimal Revenue { get; init; }
    public decimal Expenses { get; init; }
    /// <summary>
    /// Net is set on its own; nothing here derives it from Revenue minus Expenses.
    /// </summary>
    public decimal Net { get; init; }
}

public sealed class CashFlowMonthRow
{
    public string MonthLabel { get; init; } = "";
    public decimal Inflow { get; init; }
    public decimal Outflow { get; init; }
    public decimal Net { get; init; }
}

/// <summary>
/// Only the month of Month is implied; nothing here sets the day or time.
/// </summary>
public sealed record MonthlyAmount(DateTime Month, decimal Amount);

public sealed record CashFlowMonth(DateTime Month, decimal Inflow, decimal Outflow, decimal Net);

/// <summary>Type-tagged hit for the cross-entity search box.</summary>
public sealed record SearchHit(
    string Type,
    Guid Id,
    string Identifier,
    string? Name,
    string? Subtitle,
    decimal? Amount);

/// <summary>
/// TotalHits is stored separately, not counted from the seven lists.
/// </summary>
public sealed record GlobalSearchResult(
    List<SearchHit> Customers,
    List<SearchHit> Vendors,
    List<SearchHit> Invoices,
    List<SearchHit> Products,
    List<SearchHit> Projects,
    List<SearchHit> Leads,
    List<SearchHit> Employees,
    int TotalHits);
