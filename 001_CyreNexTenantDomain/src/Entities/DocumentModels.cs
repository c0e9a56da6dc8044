namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Selects how the line amount is derived from Quantity and Price.
/// </summary>
public enum DocPriceMode
{
    PerUnit = 0,           // Prix unitaire standard (qty × price)
    LumpSum = 1,           // Forfait : qty ignoré, on facture le price tel quel
}

public enum DocLineKind
{
    Item = 0,              // Ligne standard (produit ou service)
    Section = 1,           // Section intermédiaire du document
    Fee = 2,               // Ligne de frais (envoi, livraison, etc.)
}

/// <summary>
/// Contrat commun des lignes de document (facture/devis/bon) pour les calculs
/// partagés entre les différents types de lignes.
/// </summary>
public interface IDocumentLine
{
    /// <summary>
    /// The line kind; only Item has a stated meaning of product or service.
    /// </summary>
    DocLineKind Kind { get; }
    /// <summary>Taux sur ligne ; null ⇒ taxe du document / produit.</summary>
    Guid? TaxCodeId { get; }
    string Description { get; }
    string? ItemCode { get; }
    string? Unit { get; }
    string? Details { get; }
    decimal Quantity { get; }
    DocPriceMode PriceMode { get; }
    decimal Price { get; }
    decimal? DiscountPercent { get; }
    /// <summary>
    /// Settable, unlike the other inputs, so shared calculations can write back the computed
    /// discount.
    /// </summary>
    decimal Discount { get; set; }
    bool IsTaxExempt { get; }

    /// <summary>
    /// Output fields: the three totals are written by shared calculations rather than supplied by
    /// the line.
    /// </summary>
    decimal LineSubtotal { get; set; }
    decimal LineTax { get; set; }
    decimal LineTotal { get; set; }
}

/// <summary>
/// Entité portant un courriel propriétaire.
/// </summary>
public interface IProprietaire
{
    /// <summary>
    /// Nullable; an entity may have no owner email.
    /// </summary>
    string? OwnerEmail { get; set; }
}
