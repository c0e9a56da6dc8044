using System;
using System.Collections.Generic;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Balance Sheet snapshot as reported by the server. The figures are kept
/// exactly as sent.
/// </summary>
public sealed record BalanceSheetReport(
    DateTime AsOf,
    decimal CashBalance,
    decimal Receivables,
    decimal Inventory,
    decimal TotalAssets,
    decimal Payables,
    decimal TotalLiabilities,
    decimal Equity,
    string Source = null,
    decimal OtherAssets = 0m,
    decimal OtherLiabilities = 0m,
    decimal ShareholdersEquity = 0m,
    decimal CumulativeResult = 0m,
    decimal Imbalance = 0m,
    bool Balanced = true,
    List<string> Warnings = null);

/// <summary>
/// Cash Flow for a period as reported by the server.
/// </summary>
public sealed record CashFlowReport(
    DateTime From,
    DateTime To,
    decimal TotalInflow,
    decimal TotalOutflow,
    decimal Net,
    List<CashFlowMonth> Months,
    string Source = null,
    CashFlowCategory Operating = null,
    CashFlowCategory Investing = null,
    CashFlowCategory Financing = null,
    decimal OpeningCash = 0m,
    decimal ClosingCash = 0m,
    decimal ActualCashChange = 0m,
    decimal Imbalance = 0m,
    List<string> Warnings = null);
