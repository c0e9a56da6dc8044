namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Emprunt à amortissement constant (M17, ADR-0035) : les versements périodiques sont
/// constatés en deux lignes (intérêt en charge, capital en diminution de l'emprunt) dès
/// qu'un relevé bancaire apporte un mouvement compatible.
/// </summary>
public sealed class BankLoan
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? Lender { get; set; }
    public decimal Principal { get; set; }
    /// <summary>Taux annuel nominal, en fraction (0.045 = 4,5 %).</summary>
    public decimal AnnualRate { get; set; }
    public int PaymentsPerYear { get; set; } = 12;
    public int TermPeriods { get; set; }
    public DateTime FirstPaymentDate { get; set; }
    /// <summary>
    /// For a constant payment, a principal of 10000, an AnnualRate of 0.06, 12 periods a year and
    /// 12 periods in total give a rate of 0.005 per period and a payment of about 860.66.
    /// </summary>
    public decimal PaymentAmount { get; set; }
    public Guid LoanAccountId { get; set; }
    public Guid InterestAccountId { get; set; }
    /// <summary>
    /// MatchText is the text looked for in a bank statement line to recognise a loan payment.
    /// </summary>
    public string? MatchText { get; set; }
    public BankLoanStatus Status { get; set; } = BankLoanStatus.Active;
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public ICollection<BankLoanInstallment> Installments { get; set; } = new List<BankLoanInstallment>();
}

/// <summary>Versement du tableau d'amortissement d'un emprunt.</summary>
public sealed class BankLoanInstallment
{
    public Guid Id { get; set; }
    public Guid LoanId { get; set; }
    public int Number { get; set; }
    public DateTime DueDate { get; set; }
    public decimal Payment { get; set; }
    /// <summary>
    /// Payment is split into Interest plus Principal. For example, 860.66 splits into 50.00 of
    /// interest (10000 × 0.005) and 810.66 of principal, leaving a BalanceAfter of 9189.34.
    /// </summary>
    public decimal Principal { get; set; }
    public decimal Interest { get; set; }
    public decimal BalanceAfter { get; set; }
    /// <summary>
    /// BankTransactionId and JournalEntryId are filled in when the payment is recognised.
    /// PostedAtUtc records the time it was posted.
    /// </summary>
    public Guid? BankTransactionId { get; set; }
    public Guid? JournalEntryId { get; set; }
    public DateTime? PostedAtUtc { get; set; }
}
