/*
 * Tests RecuTaxes.Repartir, which splits a payment received on an invoice into its before-tax part
 * and each tax's share.
 */
using CyreNex.Tenant.Domain.Paiements;
using Xunit;

namespace CyreNex.Core.Tests;

public class RecuTaxesTests
{
    /// <summary>
    /// 30 of 120 is a quarter, so 5 → 1.25, 9.98 → 2.495 → 2.50 and 5.02 → 1.255 → 1.26, leaving 30
    /// − 5.01 = 24.99 before tax.
    /// </summary>
    [Fact]
    public void Paiement_partiel_ventile_les_taxes_au_prorata()
        => Assert.Equal(new RecuTaxes.Ventilation(30m, 24.99m, 1.25m, 2.50m, 1.26m), RecuTaxes.Repartir(30m, 120m, 5m, 9.98m, 5.02m));

    /// <summary>
    /// Overpaying a 114.98 invoice assigns the full taxes and 150 − 14.98 = 135.02 before tax; a
    /// zero invoice total or a negative payment carries no tax.
    /// </summary>
    [Theory]
    [InlineData(150, 114.98, 135.02, 5, 9.98)]
    [InlineData(50, 0, 50, 0, 0)]
    [InlineData(-10, 114.98, -10, 0, 0)]
    public void Trop_paye_ou_facture_sans_total(double paiement, double total, double horsTaxes, double tps, double tvq)
        => Assert.Equal(new RecuTaxes.Ventilation((decimal)paiement, (decimal)horsTaxes, (decimal)tps, (decimal)tvq, 0m),
            RecuTaxes.Repartir((decimal)paiement, (decimal)total, 5m, 9.98m));
}
