namespace CyreNex.Tenant.Domain.Entities;

// Brique 14 : rapprochement à trois voies (bon d'achat ↔ réception ↔ facture fournisseur).

/// <summary>Résultat d'une évaluation de rapprochement 3 voies (entité séparée pour l'historique).</summary>
public sealed class ThreeWayMatch
{
    public Guid Id { get; set; }
    public Guid PurchaseOrderId { get; set; }
    /// <summary>
    /// A new row is kept for each evaluation, so one bill matched against one purchase order can
    /// have several rows. EvaluatedAtUtc is what orders them.
    /// </summary>
    public Guid VendorBillId { get; set; }
    public MatchStatus Status { get; set; }
    /// <summary>Somme des écarts constatés en devise (tolérés ou non), snapshot à l'évaluation.</summary>
    public decimal TotalVariance { get; set; }
    /// <summary>JSON des écarts par ligne : productId, poQty, receiptQty, billQty, poPrice, billPrice, variance.</summary>
    public string VarianceJson { get; set; } = "[]";
    public string? ReviewedByEmail { get; set; }
    public string? ReviewNote { get; set; }
    public DateTime? ReviewedAtUtc { get; set; }
    public DateTime EvaluatedAtUtc { get; set; } = DateTime.UtcNow;
}
