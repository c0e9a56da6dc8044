/*
 * Tests B3Consolidation. Per-entity account balances, with debits positive and credits negative,
 * are summed into one trial balance. Intercompany rules eliminate the opposite balances of two
 * accounts, and any leftover is reported as a variance. Notices flag unbalanced input and partial
 * ownership.
 */
using CyreNex.Tenant.Domain.B3;
using Xunit;
using static CyreNex.Tenant.Domain.B3.B3Consolidation;

namespace CyreNex.Core.Tests;

public class ConsolidationTests
{
    static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid();

    [Fact]
    public void Additionne_les_entites_et_elimine_les_reciproques()
    {
        var soldes = new[]
        {
            new Solde(A, "1000", "Encaisse", 1, 5000), new Solde(A, "1200", "Créance interco", 1, 1000),
            new Solde(A, "3000", "Capital", 3, -4000), new Solde(A, "4000", "Ventes", 4, -12000),
            new Solde(A, "5000", "Charges", 5, 10000),
            new Solde(B, "1000", "Encaisse", 1, 2000), new Solde(B, "2100", "Dette interco", 2, -800),
            new Solde(B, "3000", "Capital", 3, -1000), new Solde(B, "4000", "Ventes", 4, -3000),
            new Solde(B, "5000", "Charges", 5, 2800),
        };
        var r = Consolider(soldes, new[] { new Regle("Interco", A, "1200", B, "2100") });

        // The receivable of 1 000 and the payable of −800 are eliminated up to the smaller amount,
        // 800. This credits A's 1200 and debits B's 2100, leaving a variance of 200.
        var e = Assert.Single(r.Eliminations);
        Assert.Equal(800, e.Montant);
        Assert.Equal(new[] { new LigneElim(A, "1200", 0, 800), new LigneElim(B, "2100", 800, 0) }, e.Lignes);
        Assert.Equal(200, Assert.Single(r.Ecarts).Difference);
        Assert.Empty(r.Avis);
        Assert.Equal(new[] { "1000", "1200", "2100", "3000", "4000", "5000" }, r.Balance.Select(l => l.Compte));
        Assert.Equal(new LigneConso("1200", "Créance interco", 1, 1000, -800, 200), r.Balance[1]);
        // 7 200 is the cash of 5 000 + 2 000 plus the 200 left on 1200. The payable nets to 0 and
        // capital sums to 5 000. Sales of 15 000 against charges of 12 800 leave 2 200.
        Assert.Equal(new Etats(7200, 0, 5000, 15000, 12800, 2200, 0), r.Etats);
    }

    [Theory]
    [InlineData(500, 300, "Les deux soldes ont le même sens : rien n'est éliminé.")]
    [InlineData(500, 0, "Un seul côté porte un solde : rien n'est éliminé.")]
    [InlineData(0, 0, null)]
    public void Sans_soldes_opposes_rien_n_est_elimine(int a, int b, string? raison)
    {
        // Two balances of the same sign, or one side at zero, eliminate nothing and give a reason.
        // Two zero balances give no variance at all.
        var soldes = new[] { new Solde(A, "1200", "Créance", 1, a), new Solde(B, "2100", "Dette", 2, b) };
        var r = Consolider(soldes, new[] { new Regle("Interco", A, "1200", B, "2100") });

        Assert.Empty(r.Eliminations);
        Assert.Equal(raison, r.Ecarts.SingleOrDefault()?.Raison);
    }

    [Fact]
    public void Balance_desequilibree_et_participation_minoritaire_donnent_des_avis()
    {
        var r = Consolider(new[] { new Solde(A, "1000", "Encaisse", 1, 50) }, Array.Empty<Regle>(),
            new Dictionary<Guid, decimal> { [A] = 100m, [B] = 80m });

        // A lone debit of 50 leaves the trial balance unbalanced. Entity B holds 80 % and is
        // flagged even with no balances, while A at 100 % is not.
        Assert.Equal(2, r.Avis.Count);
        Assert.StartsWith("Une balance de vérification est déséquilibrée de 50", r.Avis[0]);
        Assert.Equal("Participation de 80 % : les intérêts minoritaires ne sont pas calculés.", r.Avis[1]);
    }
}
