/*
 * Holds one depreciation run row as display-ready strings, set only during initialization and
 * empty by default.
 */
namespace CyreNex.Client.App.Views.Modules;

public sealed class DepreciationRunRow
{
    public string PeriodText { get; init; } = "";
    public string JournalNumber { get; init; } = "";
    public string DateText { get; init; } = "";
    public string CountText { get; init; } = "";
    public string TotalText { get; init; } = "";
}
