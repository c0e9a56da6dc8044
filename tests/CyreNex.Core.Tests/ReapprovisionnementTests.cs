/*
 * Tests Reapprovisionnement, which suggests purchase quantities. Calculer takes one product entry
 * with an optional rule and suppliers, and returns a suggestion or null. ChoisirFournisseur picks
 * the supplier, QuantiteEconomique and Arrondir size the order, and Regrouper gathers suggestions
 * per vendor. ValiderRegle and ValiderFournisseur return French messages for bad input.
 */
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.N3;
using Xunit;
using static CyreNex.Tenant.Domain.N3.Reapprovisionnement;

namespace CyreNex.Core.Tests;

public class ReapprovisionnementTests
{
    static readonly Guid Produit = Guid.NewGuid();
    /// <summary>
    /// A supplier offer for the shared test product, with a fresh vendor id so that each offer is
    /// distinct.
    /// </summary>
    static ProductSupplier F(decimal cout, int delai, bool prefere = false, decimal multiple = 0) =>
        new() { ProductId = Produit, VendorId = Guid.NewGuid(), UnitCost = cout, LeadTimeDays = delai, IsPreferred = prefere, OrderMultiple = multiple };
    /// <summary>
    /// Reorder point 20 plus safety stock 5 gives a threshold of 25; demand, ordering cost and
    /// holding percent feed the economic quantity.
    /// </summary>
    static ReplenishmentRule Regle() => new() { ProductId = Produit, ReorderPoint = 20, SafetyStock = 5, AnnualDemand = 1200, OrderingCost = 50, HoldingCostPercent = 20 };
    /// <summary>
    /// The figures in these tests work out with the 5 after stock taken off the need, 10 as the
    /// product's own threshold, and 3 as the fallback unit cost.
    /// </summary>
    static EntreeProduit Entree(ReplenishmentRule? regle, decimal stock, params ProductSupplier[] f) =>
        new(Produit, "VIS-8", "Vis 8 mm", "boîte", stock, 5, 10, 3m, regle, f);

    [Fact]
    public void Sous_le_seuil_commande_la_quantite_economique_chez_le_moins_cher()
    {
        var moinsCher = F(10, 5, multiple: 12);
        // The zero-cost offer is skipped, and the supplier at 10 per unit wins over the one at 12.
        var s = Calculer(Entree(Regle(), 10, F(12, 2), moinsCher, F(0, 1)))!;

        // The economic quantity is √(2 × 1200 × 50 / (10 × 20 %)) = √60000 ≈ 244.95, so the target
        // is 25 + 244.95 = 269.95. The need of 269.95 − 10 − 5 = 254.95 rises to the next multiple
        // of 12, which is 264, costing 2640 at 10 each.
        Assert.Equal((25m, 269.95m, 264m, "quantité économique"), (s.Seuil, s.Cible, s.Quantite, s.Methode));
        Assert.Equal((moinsCher.VendorId, 5, 10m, 2640m), (s.VendorId, s.DelaiJours, s.CoutUnitaire, s.Montant));

        // The suggestion without a vendor is dropped, and the two with the same vendor merge into
        // one group.
        var g = Assert.Single(Regrouper(new[] { s, s with { Nom = "Boulon", DelaiJours = 9, Quantite = 1 }, s with { VendorId = null } }));
        // The group takes the longest lead time, 9, and sums 2640 + 1 × 10 = 2650, so each line's
        // amount follows its quantity.
        Assert.Equal((moinsCher.VendorId, 9, 2650m), (g.VendorId, g.DelaiJours, g.Montant));
        // Lines in the group are ordered by name.
        Assert.Equal(new[] { "Boulon", "Vis 8 mm" }, g.Lignes.Select(l => l.Nom));
    }

    [Fact]
    public void Autres_politiques_et_cas_sans_commande()
    {
        var cible = Regle(); cible.TargetStock = 100;
        // With a target stock of 100, the order is 100 − 10 − 5 = 85.
        Assert.Equal((85m, "cible"), (Calculer(Entree(cible, 10))!.Quantite, Calculer(Entree(cible, 10))!.Methode));
        var sansRegle = Calculer(Entree(null, 4))!;
        // Without a rule the target is twice the threshold of 10, and 20 − 4 − 5 = 11 units are
        // bought at the fallback cost of 3.
        Assert.Equal((20m, 11m, "double du seuil", 3m), (sansRegle.Cible, sansRegle.Quantite, sansRegle.Methode, sansRegle.CoutUnitaire));
        var pleine = Regle(); pleine.TargetStock = 25;
        // When stock plus the 5 reaches the target of 25, the suggestion is still one unit.
        Assert.Equal(1m, Calculer(Entree(pleine, 20))!.Quantite);

        var inactive = Regle(); inactive.IsActive = false;
        // There is no suggestion for an inactive rule, for 21 + 5 above the threshold of 25, or
        // for a zero product threshold without a rule.
        Assert.Null(Calculer(Entree(inactive, 0)));
        Assert.Null(Calculer(Entree(Regle(), 21)));
        Assert.Null(Calculer(Entree(null, 0) with { SeuilProduit = 0 }));
    }

    [Fact]
    public void Fournisseur_quantite_economique_et_arrondi()
    {
        var prefere = F(20, 9, prefere: true);
        // A preferred supplier beats a cheaper one, and between preferred offers at the same cost
        // the shorter lead time wins.
        Assert.Same(prefere, ChoisirFournisseur(new[] { F(10, 1), F(20, 12, prefere: true), prefere }));
        var rapide = F(0, 2);
        // When every offer costs 0, the fastest one is taken.
        Assert.Same(rapide, ChoisirFournisseur(new[] { F(0, 4), rapide }));
        Assert.Null(ChoisirFournisseur(Array.Empty<ProductSupplier>()));
        // A zero holding cost leaves the formula undefined, so the result is null.
        Assert.Equal(244.95m, QuantiteEconomique(1200, 50, 10, 20));
        Assert.Null(QuantiteEconomique(1200, 50, 10, 0));
        // 7 is raised to 10 and then to the next multiple of 6, giving 12; 7.5 with 0 and 1 stays
        // unchanged.
        Assert.Equal(12m, Arrondir(7, 10, 6));
        Assert.Equal(7.5m, Arrondir(7.5m, 0, 1));
    }

    /// <summary>
    /// Each case breaks one field of a rule that is first checked valid; a target of 24 is below 20
    /// + 5.
    /// </summary>
    public static TheoryData<string, Action<ReplenishmentRule>> Regles => new()
    {
        { "Produit requis.", r => r.ProductId = Guid.Empty },
        { "Les valeurs ne peuvent pas être négatives.", r => r.SafetyStock = -1 },
        { "Une valeur est invraisemblable.", r => r.AnnualDemand = 1_000_000_001m },
        { "Le coût de possession doit être entre 0 et 200 %.", r => r.HoldingCostPercent = 201 },
        { "Le stock cible doit être au moins égal au point de commande plus le stock de sécurité.", r => r.TargetStock = 24 },
    };

    [Theory, MemberData(nameof(Regles))]
    public void Regle_invalide_refusee(string message, Action<ReplenishmentRule> gater)
    {
        var r = Regle();
        Assert.Null(ValiderRegle(r));
        gater(r);
        Assert.Equal(message, ValiderRegle(r));
    }

    /// <summary>
    /// Each case breaks one field of an offer that is first checked valid.
    /// </summary>
    public static TheoryData<string, Action<ProductSupplier>> Fournisseurs => new()
    {
        { "Produit et fournisseur requis.", s => s.VendorId = Guid.Empty },
        { "Le délai de livraison doit être entre 0 et 365 jours.", s => s.LeadTimeDays = 366 },
        { "Le coût unitaire est invraisemblable.", s => s.UnitCost = -1 },
        { "Minimum ou multiple de commande invraisemblable.", s => s.OrderMultiple = 10_000_001m },
        { "Le code fournisseur ne peut pas dépasser 100 caractères.", s => s.VendorSku = new string('x', 101) },
    };

    [Theory, MemberData(nameof(Fournisseurs))]
    public void Fournisseur_invalide_refuse(string message, Action<ProductSupplier> gater)
    {
        var s = F(10, 5);
        Assert.Null(ValiderFournisseur(s));
        gater(s);
        Assert.Equal(message, ValiderFournisseur(s));
    }
}
