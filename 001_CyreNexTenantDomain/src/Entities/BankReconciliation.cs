namespace CyreNex.Tenant.Domain.Entities;

// =============================================================================
// Brique 6 — Rapprochement bancaire
// =============================================================================

public sealed class BankAccount
{
    public Guid Id { get; set; }
    /// <summary>Compte GL auquel est rattaché ce compte bancaire.</summary>
    public Guid? GlAccountId { get; set; }
    public Account? GlAccount { get; set; }
    public string Name { get; set; } = "";
    public string? Institution { get; set; }
    public string? Transit { get; set; }
    public string? AccountNumber { get; set; }
    public string Currency { get; set; } = "CAD";
    /// <summary>Solde d'ouverture saisi à la main (si non alimenté par l'import).</summary>
    public decimal OpeningBalance { get; set; }
    public DateTime? OpeningDate { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public ICollection<BankTransaction> Transactions { get; set; } = new List<BankTransaction>();
}

public sealed class BankTransaction
{
    public Guid Id { get; set; }
    public Guid BankAccountId { get; set; }
    public BankAccount BankAccount { get; set; } = null!;

    /// <summary>Date de l'opération tel qu'indiquée par la banque.</summary>
    public DateTime Date { get; set; }
    /// <summary>Positif = dépôt / crédit, négatif = chèque / débit.</summary>
    public decimal Amount { get; set; }
    public string? ExternalRef { get; set; }
    public string Description { get; set; } = "";
    public string? Memo { get; set; }
    /// <summary>
    /// Nature comptable de l'opération (ADR-0026) : distingue intérêts, frais, virements.
    /// </summary>
    public BankTransactionType Type { get; set; } = BankTransactionType.Other;

    public Guid? ReconciledInvoiceId { get; set; }
    public Invoice? ReconciledInvoice { get; set; }
    public Guid? ReconciledVendorBillId { get; set; }
    public VendorBill? ReconciledVendorBill { get; set; }
    /// <summary>
    /// IsReconciled is computed and not stored. A journal-only match does not count, because only
    /// the invoice link and the vendor bill link are checked.
    /// </summary>
    public bool IsReconciled => ReconciledInvoiceId.HasValue || ReconciledVendorBillId.HasValue;
    /// <summary>
    /// Clearing both reconciliation links makes IsReconciled false, but ReconciledAtUtc keeps its
    /// value unless it is reset as well.
    /// </summary>
    public DateTime? ReconciledAtUtc { get; set; }

    /// <summary>Identifiant de l'import groupé (pour pouvoir le retirer en une fois si erreur).</summary>
    public string? ImportBatchId { get; set; }
    public DateTime ImportedAtUtc { get; set; } = DateTime.UtcNow;
}
