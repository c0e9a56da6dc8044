/*
 * Immutable records carrying project, paystub, bank transaction, employee and time entry data,
 * compared by value rather than by reference.
 */
using System;

namespace CyreNex.Mobile.Services;

public sealed record ProjectSummary(Guid Id, string Name, string Status, decimal Budget, decimal Spent, DateTime? StartDate);
public sealed record Paystub(Guid Id, string EmployeeName, DateTime PeriodEnd, decimal Gross, decimal Net);
public sealed record BankTx(Guid Id, DateTime Date, string Description, decimal Amount, bool Reconciled);
/// <summary>
/// Department and Salary are nullable, so callers must handle an employee without them.
/// </summary>
public sealed record Employee(Guid Id, string FullName, string Title, string? Department, decimal? Salary);
public sealed record TimeEntry(Guid Id, string Project, DateTime Date, decimal Hours, string? Description);
