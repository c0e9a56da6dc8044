namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Lignes de ventilation d'une transaction bancaire (M17, ADR-0035) : une transaction peut
/// être répartie sur plusieurs comptes du grand livre, chacun avec sa taxe éventuelle. La
/// somme des montants signés doit égaler celle de la transaction bancaire.
/// </summary>
public sealed class BankSplitLine
{
    public Guid Id { get; set; }
    public Guid BankTransactionId { get; set; }
    public int LineNumber { get; set; }
    /// <summary>Compte de revenu ou de dépense.</summary>
    public Guid AccountId { get; set; }
    public Guid? TaxCodeId { get; set; }
    /// <summary>
    /// Montant signé de la ligne, avec la convention de la transaction (positif = dépôt,
    /// négatif = sortie).
    /// </summary>
    public decimal Amount { get; set; }
    public string? Memo { get; set; }
    /// <summary>L'écriture générée pour cette ligne.</summary>
    public Guid? JournalEntryId { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>Modèle de ventilation appliqué aux marchands reconnus (M17).</summary>
public sealed class BankSplitTemplate
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// MerchantKey is what connects a transaction to this template. Amounts are not stored in the
    /// template and must be provided each time it is applied.
    /// </summary>
    public string MerchantKey { get; set; } = "";
    /// <summary>Lignes modèles en JSON : [{ "accountId": "...", "taxCodeId": "..." }, ...].</summary>
    public string LinesJson { get; set; } = "[]";
    public bool IsActive { get; set; } = true;
    public int TimesApplied { get; set; }
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
