namespace CyreNex.Tenant.Domain.Entities;


/// <summary>
/// ASC 606 / IFRS 15 revenue-recognition contract: revenue paid in advance (e.g. an
/// annual SaaS/support prepayment) sits in deferred revenue and is recognised month by
/// month. Posting a schedule line moves one month's straight-line amount out of the
/// contract's deferred-revenue (liability) account into its recognised-revenue account.
/// </summary>
public sealed class RevenueContract
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? CustomerName { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? SubscriptionId { get; set; }
    public Guid? InvoiceId { get; set; }

    public decimal TotalAmount { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// Months is the schedule length. A value of zero would leave no line to divide the total
    /// across.
    /// </summary>
    public int Months { get; set; }

    /// <summary>Liability account the receipt was booked into (credited at contract setup).</summary>
    public Guid DeferredAccountId { get; set; }
    /// <summary>Account each month's slice is recognised into.</summary>
    public Guid RevenueAccountId { get; set; }
    /// <summary>When true, the full amount is reclassified deferred → revenue at contract start.</summary>
    public bool ReclassifyAtStart { get; set; }
    /// <summary>
    /// Set only when ReclassifyAtStart produces a single reclassification entry.
    /// </summary>
    public Guid? ReclassJournalEntryId { get; set; }

    public RevenueContractStatus Status { get; set; } = RevenueContractStatus.Active;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? Notes { get; set; }
    public DateTime? CancelledAtUtc { get; set; }
}

/// <summary>One month of the straight-line recognition schedule.</summary>
public sealed class RevenueScheduleLine
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    /// <summary>
    /// Sequence numbers the monthly lines in order.
    /// </summary>
    public int Sequence { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime RecognitionDate { get; set; }
    /// <summary>
    /// This is the straight-line slice. For example, 1200 over 12 months gives 100 per line. A
    /// total that does not divide evenly, such as 1000 over 12, leaves a remainder that has to go
    /// somewhere.
    /// </summary>
    public decimal Amount { get; set; }

    public RevenueLineStatus Status { get; set; } = RevenueLineStatus.Pending;
    /// <summary>
    /// Filled in once the line is posted, together with PostedAtUtc.
    /// </summary>
    public Guid? JournalEntryId { get; set; }
    public DateTime? PostedAtUtc { get; set; }
}
