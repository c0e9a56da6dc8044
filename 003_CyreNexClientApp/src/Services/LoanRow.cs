namespace CyreNex.Client.App.Services;

/// <summary>Amortization line for a Form N4 (repayment of borrowed money).</summary>
public sealed record LoanRow(int Number, DateTime DueDate, decimal Payment,
    decimal Principal, decimal Interest, decimal BalanceAfter)
{
    /// <summary>Line rendered as in the form worksheet.</summary>
    public string Ligne => $"{Number,3}  {DueDate:yyyy-MM-dd}  {Payment,12:N2}  {Principal,12:N2}  {Interest,10:N2}  {BalanceAfter,14:N2}";
}
