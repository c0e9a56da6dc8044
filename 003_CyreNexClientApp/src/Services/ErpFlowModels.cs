/*
 * Declares immutable records that carry the result of an Mrp run with its proposals, and a profit
 * and loss report with monthly breakdowns.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CyreNex.Tenant.Domain;

namespace CyreNex.Client.App.Services;

/// <summary>
/// RunAtUtc is nullable, so an outcome can exist without a recorded run time.
/// </summary>
public sealed record MrpRunOutcome(
    DateTime? RunAtUtc,
    int       Generated,
    int       OpenOrders,
    List<MrpProposalDto> Proposals);

/// <summary>
/// BomId is nullable, so a proposal need not reference one.
/// </summary>
public sealed record MrpProposalDto(
    Guid Id, DateTime RunAtUtc, Guid ProductId, string Sku, string ProductName,
    string Unit, decimal ShortageQuantity, string ProposalType, string Status,
    string Notes, Guid? BomId);

/// <summary>
/// Source and Warnings default to null, so callers may omit them, and NetIncome is stored as given
/// rather than derived from the totals.
/// </summary>
public sealed record ProfitLossReport(
    DateTime From, DateTime To,
    decimal TotalRevenue, decimal TotalExpenses, decimal NetIncome,
    List<MonthlyAmount> RevenueByMonth,
    List<MonthlyAmount> ExpensesByMonth,
    string? Source = null,
    List<string>? Warnings = null);
