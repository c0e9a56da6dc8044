/*
 * One dated row of expected cash inflow and outflow with a running balance.
 */
namespace CyreNex.Client.App.Services;

public sealed record CashProjectionLineDto(
    DateTime Date,
    decimal ExpectedInflow,
    decimal ExpectedOutflow,
    decimal RunningBalance);
