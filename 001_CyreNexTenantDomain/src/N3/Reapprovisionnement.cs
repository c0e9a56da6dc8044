namespace CyreNex.Tenant.Domain.N3;

using CyreNex.Tenant.Domain.Entities;

/// <summary>
/// N3 — réapprovisionnement. Deux questions essentiellement en commerce :
/// <list type="number">
///   <item>Quand commander ? — quand le disponible (en stock + en commande) tombe au point de
///         commande augmenté du stock de sécurité. Le point de commande vient de la règle, sinon
///         du seuil de la fiche produit.</item>
///   <item>Quelle quantité ? — le stock cible de la règle s'il est donné, sinon la quantité
///         économique de commande (Wilson) : la quantité qui minimise commande + possession,
///         sinon le double du seuil. La quantité respecte ensuite le minimum de commande et le
///         multiple de conditionnement du fournisseur.</item>
/// </list>
/// Pur calcul, aucun accès donnée.
/// </summary>
public static class Reapprovisionnement
{
    /// <summary>
    /// Quantité économique de commande. Null si un paramètre manque (demande annuelle à 0, coût de
    /// commande à 0, coût unitaire à 0, coût de possession à 0) : l'appelant retombe alors sur une
    /// autre politique, qui ne suppose pas Wilson.
    /// </summary>
    public static decimal? QuantiteEconomique(
        decimal demandeAnnuelle, decimal coutCommande, decimal coutUnitaire, decimal pctPossession)
    {
        // Every input must be strictly positive. A zero holding cost would divide by zero on the
        // next lines, and the other zeros make the formula meaningless.
        if (demandeAnnuelle <= 0 || coutCommande <= 0 || coutUnitaire <= 0 || pctPossession <= 0) return null;
        var possession = coutUnitaire * pctPossession / 100m;
        // The square root has to go through double because decimal has none. Example: demand 1200,
        // order cost 50, unit cost 10 and holding 20 % give a holding cost of 2. Then 2·1200·50/2
        // = 60000, whose root rounds to 244.95.
        return Math.Round((decimal)Math.Sqrt((double)(2m * demandeAnnuelle * coutCommande / possession)),
            2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Choisit le fournisseur d'un produit : le préféré si un est désigné, sinon le moins cher, sinon
    /// le plus rapide. Ordre stable pour qu'une relance produise la même suggestion.
    /// </summary>
    public static ProductSupplier? ChoisirFournisseur(IReadOnlyList<ProductSupplier> lesFournisseurs)
    {
        // Among preferred suppliers the shortest lead time wins. OrderBy is stable, so ties keep
        // list order and a rerun gives the same choice.
        var pref = lesFournisseurs.Where(f => f.IsPreferred)
            .OrderBy(f => f.LeadTimeDays).FirstOrDefault();
        if (pref is not null) return pref;
        // Suppliers with a cost of 0 are left out of the cheapest search. If all are, the fastest
        // is taken. An empty list returns null.
        return lesFournisseurs.Where(f => f.UnitCost > 0)
                   .OrderBy(f => f.UnitCost).ThenBy(f => f.LeadTimeDays).FirstOrDefault()
               ?? lesFournisseurs.OrderBy(f => f.LeadTimeDays).FirstOrDefault();
    }

    /// <summary>
    /// Respecte le minimum de commande et le multiple de conditionnement : on ne commande pas moins
    /// qu'il n'est livrable, ni autrement qu'il n'est conditionné.
    /// </summary>
    public static decimal Arrondir(decimal quantite, decimal minimum, decimal multiple)
    {
        // The minimum is applied first and the multiple last, so the result is always a whole
        // number of packs. Example: 7 with minimum 10 and multiple 6 gives 10, then ceil(10/6)·6 =
        // 12.
        if (minimum > 0 && quantite < minimum) quantite = minimum;
        // A multiple of 0 or 1 means no pack constraint.
        if (multiple > 1) quantite = Math.Ceiling(quantite / multiple) * multiple;
        return Math.Round(quantite, 4, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Calcule la suggestion d'un produit, ou null s'il n'y a pas à commander.
    /// </summary>
    public static Suggestion? Calculer(EntreeProduit e)
    {
        // Only an inactive rule stops the calculation. Without a rule, the product threshold and
        // the fallback quantity still apply.
        if (e.Regle is { IsActive: false }) return null;

        // la règle a le pas sur le seuil de la fiche : c'est elle qui sait la politique du magasin.
        var seuil = e.Regle is { ReorderPoint: > 0 } ? e.Regle.ReorderPoint : e.SeuilProduit;
        if (seuil <= 0) return null; // pas de seuil : on ne sait pas quand commander

        // Without a rule there is no safety stock, so the threshold alone is used.
        var seuilAvecSecurite = seuil + (e.Regle?.SafetyStock ?? 0);
        // Stock already on order counts as available, so a product is not ordered twice while a
        // delivery is pending.
        var disponible = e.EnStock + e.EnCommande;
        if (disponible > seuilAvecSecurite) return null; // pas sous le seuil : rien à faire

        var fournisseur = ChoisirFournisseur(e.Fournisseurs);
        // If the chosen supplier has no usable cost, the product's own cost is used. It then feeds
        // both the EOQ and the amount.
        var cout = fournisseur is { UnitCost: > 0 } ? fournisseur.UnitCost : e.CoutProduit;

        // The EOQ is only computed when a rule exists. It stays null if any of its parameters is
        // zero.
        var eoq = e.Regle is null
            ? null
            : QuantiteEconomique(e.Regle.AnnualDemand, e.Regle.OrderingCost, cout, e.Regle.HoldingCostPercent);

        decimal cible;
        string methode;
        // A target stock overrides the EOQ even when the EOQ could be computed.
        if (e.Regle is { TargetStock: > 0 })
        {
            cible = e.Regle.TargetStock;
            methode = "cible";
        }
        else if (eoq is not null)
        {
            // remonter au seuil avec le stock de sécurité, plus la quantité économique :
            // sans le stock de sécurité on sous-commanderait et dès la première vente du lot
            // on repasserait dessous.
            cible = seuilAvecSecurite + eoq.Value;
            methode = "quantité économique";
        }
        else
        {
            cible = seuilAvecSecurite * 2m; // repli : remonter au double du seuil réellement visé
            methode = "double du seuil";
        }

        var quantiteBrute = cible - disponible;
        // The product is at or under its threshold here, so something must be ordered. A target at
        // or below the available stock still yields a quantity of 1 before rounding.
        if (quantiteBrute <= 0) quantiteBrute = 1m;
        // With no supplier there is no minimum or multiple, and the raw quantity is only rounded.
        var quantite = Arrondir(quantiteBrute, fournisseur?.MinOrderQty ?? 0, fournisseur?.OrderMultiple ?? 0);

        return new Suggestion(e.ProductId, e.Sku, e.Nom, e.Unite, e.EnStock, e.EnCommande,
            seuilAvecSecurite, cible, quantite, fournisseur?.VendorId, fournisseur?.LeadTimeDays ?? 0,
            cout, methode);
    }

    /// <summary>
    /// Regroupe les suggestions par fournisseur pour in fine produire un bon de commande par
    /// fournisseur au lieu d'un par produit. Les produits sans fournisseur restent à part (on les
    /// propose mais on ne peut pas les regrouper sans savoir à qui commander).
    /// </summary>
    public static List<Groupe> Regrouper(IEnumerable<Suggestion> suggestions)
        => (from s in suggestions
            where s.VendorId.HasValue
            group s by s.VendorId!.Value into g
            select new Groupe(
                g.Key,
                g.Max(x => x.DelaiJours),
                g.OrderBy(x => x.Nom, StringComparer.CurrentCultureIgnoreCase).ToList())
           ).OrderBy(g => g.VendorId).ToList();

    /// <summary>
    /// Returns null when the rule is valid, otherwise the message to display.
    /// </summary>
    public static string? ValiderRegle(ReplenishmentRule r)
    {
        if (r.ProductId == Guid.Empty) return "Produit requis.";
        if (r.ReorderPoint < 0 || r.SafetyStock < 0 || r.TargetStock < 0 || r.AnnualDemand < 0
            || r.OrderingCost < 0) return "Les valeurs ne peuvent pas être négatives.";
        // garde-fou sur l'invraisemblable : un stock de 10 000 tonnes ou une demande annuelle
        // d'un milliard n'est ni une erreur de saisie ni une politique de stock réaliste.
        if (r.ReorderPoint > 10_000_000m || r.TargetStock > 10_000_000m
            || r.AnnualDemand > 1_000_000_000m || r.OrderingCost > 1_000_000m)
            return "Une valeur est invraisemblable.";
        if (r.HoldingCostPercent < 0 || r.HoldingCostPercent > 200)
            return "Le coût de possession doit être entre 0 et 200 %.";
        // This check applies only when a target is set, since a target of 0 means none.
        if (r.TargetStock > 0 && r.TargetStock < r.ReorderPoint + r.SafetyStock)
            return "Le stock cible doit être au moins égal au point de commande plus le stock de sécurité.";
        return null;
    }

    public static string? ValiderFournisseur(ProductSupplier s)
    {
        if (s.ProductId == Guid.Empty || s.VendorId == Guid.Empty) return "Produit et fournisseur requis.";
        // Returns null when the supplier settings are valid.
        if (s.LeadTimeDays < 0 || s.LeadTimeDays > 365) return "Le délai de livraison doit être entre 0 et 365 jours.";
        if (s.UnitCost < 0 || s.UnitCost > 10_000_000m) return "Le coût unitaire est invraisemblable.";
        if (s.MinOrderQty < 0 || s.MinOrderQty > 10_000_000m
            || s.OrderMultiple < 0 || s.OrderMultiple > 10_000_000m) return "Minimum ou multiple de commande invraisemblable.";
        if (s.VendorSku is { Length: > 100 }) return "Le code fournisseur ne peut pas dépasser 100 caractères.";
        return null;
    }

    // ---------------------------------------------------------------- contrats

    public sealed record EntreeProduit(
        Guid ProductId, string Sku, string Nom, string? Unite,
        decimal EnStock, decimal EnCommande, decimal SeuilProduit, decimal CoutProduit,
        ReplenishmentRule? Regle,
        IReadOnlyList<ProductSupplier> Fournisseurs);

    public sealed record Suggestion(
        Guid ProductId, string Sku, string Nom, string? Unite,
        decimal EnStock, decimal EnCommande,
        decimal Seuil, decimal Cible, decimal Quantite,
        Guid? VendorId, int DelaiJours, decimal CoutUnitaire, string Methode)
    {
        /// <summary>
        /// The line amount is rounded to cents at this point.
        /// </summary>
        public decimal Montant => Math.Round(Quantite * CoutUnitaire, 2, MidpointRounding.AwayFromZero);
    }

    public sealed record Groupe(Guid VendorId, int DelaiJours, IReadOnlyList<Suggestion> Lignes)
    {
        /// <summary>
        /// The group total adds line amounts that are already rounded. It therefore equals the sum
        /// of the displayed lines.
        /// </summary>
        public decimal Montant => Math.Round(Lignes.Sum(l => l.Montant), 2, MidpointRounding.AwayFromZero);
    }
}
