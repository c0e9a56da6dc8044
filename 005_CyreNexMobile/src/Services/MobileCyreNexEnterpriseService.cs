/*
 * Declares three immutable records that carry a mobile audit entry, 30/60/90-day cashflow
 * projections and a financial coaching reply, with data only and no logic.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Mobile.Services;

public sealed record MobileAuditEntry(string Action, string Target, string Detail, DateTime AtUtc);
/// <summary>
/// Net figures are stored as given; nothing here derives them from the expected and outgoing
/// amounts.
/// </summary>
public sealed record CashflowForecast(decimal Expected30d, decimal Expected60d, decimal Expected90d, decimal OutgoingScheduled30d, decimal OutgoingScheduled60d, decimal OutgoingScheduled90d, decimal NetProjected30d, decimal NetProjected60d, decimal NetProjected90d, string Insight);
/// <summary>
/// Recommendations is a mutable list, so record equality compares its reference, not its items.
/// </summary>
public sealed record FinancialCoachReply(string Summary, List<string> Recommendations, decimal HealthScore, string Grade);
