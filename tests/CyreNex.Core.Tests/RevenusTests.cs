/*
 * Tests B3Revenus. Echeancier spreads a contract amount over monthly periods, SoldeReporte gives
 * the amount still to be recognised, and Valider refuses bad amounts or durations with the same
 * message that Echeancier throws.
 */
using CyreNex.Tenant.Domain.B3;
using Xunit;

namespace CyreNex.Core.Tests;

public class RevenusTests
{
    [Fact]
    public void Echeancier_lineaire_le_reliquat_va_a_la_derniere_tranche()
    {
        // The afternoon time is dropped. Each period starts whole months after the original 31st,
        // clamped to the month's end, and ends the day before the next period begins; 100 / 3
        // leaves its extra cent on the last tranche.
        var p = B3Revenus.Echeancier(100m, new DateTime(2025, 1, 31, 15, 0, 0), 3);

        Assert.Equal(new[]
        {
            new B3Revenus.Periode(1, new(2025, 1, 31), new(2025, 2, 27), 33.33m),
            new B3Revenus.Periode(2, new(2025, 2, 28), new(2025, 3, 30), 33.33m),
            new B3Revenus.Periode(3, new(2025, 3, 31), new(2025, 4, 29), 33.34m),
        }, p);
        // Only the first tranche is flagged true, leaving 100 − 33.33 = 66.67.
        Assert.Equal(66.67m, B3Revenus.SoldeReporte(100m, new[] { (33.33m, true), (33.33m, false), (33.34m, false) }));
    }

    [Theory]
    [InlineData(0, 12, "Le montant du contrat doit être supérieur à zéro.")]
    [InlineData(1_000_000_000, 12, "Le montant du contrat est trop élevé.")]
    [InlineData(100, 0, "La durée doit être de 1 à 120 mois.")]
    [InlineData(100, 121, "La durée doit être de 1 à 120 mois.")]
    public void Contrat_invalide_refuse(double total, int mois, string message)
    {
        Assert.Equal(message, B3Revenus.Valider((decimal)total, mois));
        // Echeancier throws an ArgumentException carrying the same text.
        Assert.Equal(message, Assert.Throws<ArgumentException>(() => B3Revenus.Echeancier((decimal)total, DateTime.Today, mois)).Message);
    }
}
