/*
 * Stores one transaction fetched for a BankAccount2, keyed by the provider's transaction id, with
 * its signed amount, a reconciliation status and nullable ids for the invoice payment, vendor bill
 * or journal entry it was matched to.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Transaction bancaire importée depuis Flinks/Plaid/Mock (M16).</summary>
public sealed class BankTransaction2
{
    public Guid Id { get; set; }
    public Guid BankAccountId { get; set; }
    public BankAccount2 BankAccount { get; set; } = null!;
    public string ExternalTxId { get; set; } = "";
    public DateTime PostedDate { get; set; }
    public DateTime? AuthorizedDate { get; set; }
    public BankTransactionType2 Type { get; set; }
    /// <summary>
    /// The sign carries the direction, so a 120.00 payment out is stored as -120.00.
    /// </summary>
    public decimal Amount { get; set; } // positif = crédit/revenu, négatif = débit/dépense
    public string? CounterpartyName { get; set; }
    public string Description { get; set; } = "";
    public string? Category { get; set; }
    public string Currency { get; set; } = "CAD";
    public BankReconciliationStatus ReconciliationStatus { get; set; }
    public Guid? MatchedInvoicePaymentId { get; set; }
    public Guid? MatchedVendorBillId { get; set; }
    public Guid? MatchedJournalEntryId { get; set; }
    /// <summary>
    /// A percentage on a 0 to 100 scale, not a 0 to 1 fraction; null when no automatic match score
    /// has been set.
    /// </summary>
    public double? AutoMatchConfidence { get; set; } // 0-100 (%)
    public string? ReconciledByEmail { get; set; }
    public DateTime? ReconciledAtUtc { get; set; }
    public DateTime FetchedAtUtc { get; set; } = DateTime.UtcNow;
}
