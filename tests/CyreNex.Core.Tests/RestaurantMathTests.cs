/*
 * Tests RestaurantMath on restaurant orders. Recalculer sets the line and order totals: it spreads
 * the order discount over the lines with RepartirRabais, taxes each line after its share, and adds
 * the tip untaxed. Taxes computes both taxes on a single amount.
 */
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class RestaurantMathTests
{
    [Fact]
    public void Ticket_rabais_reparti_taxes_par_ligne_pourboire_hors_taxes()
    {
        var o = new RestaurantOrder
        {
            Discount = 5m, Tip = 6.004m,
            Items =
            {
                new() { LineNumber = 3, UnitPrice = 4m, Quantity = 3, Discount = 1m },
                new() { LineNumber = 1, UnitPrice = 12.50m, Quantity = 2 },
                new() { LineNumber = 2, UnitPrice = 8.75m, Quantity = 1 },
            },
        };
        // Lines of 12 − 1 = 11, 25 and 8.75 give 44.75. The discount of 5 splits into 1.23, 2.79
        // and 0.98, so the taxes apply to 9.77, 22.21 and 7.77, each rounded per line.
        RestaurantMath.Recalculer(o, 0.05m, 0.09975m, true, true);

        // 44.75 − 5 + 5.96 + 6.00 = 51.71, where the tip, rounded from 6.004, adds to the total
        // without tax.
        Assert.Equal((44.75m, 5m, 6.00m, 1.99m, 3.97m, 5.96m, 51.71m), (o.Subtotal, o.Discount, o.Tip, o.GstTotal, o.QstTotal, o.TaxTotal, o.Total));
        // Line subtotals are taken before the order discount and follow the item list order, not
        // the line numbers.
        Assert.Equal(new[] { 11.00m, 25.00m, 8.75m }, o.Items.Select(i => i.LineSubtotal));
        Assert.Equal(new[] { 1.46m, 3.33m, 1.17m }, o.Items.Select(i => i.LineTax));
        // Each line total is the discounted amount plus its tax, for example 9.77 + 1.46 = 11.23.
        Assert.Equal(new[] { 11.23m, 25.54m, 8.94m }, o.Items.Select(i => i.LineTotal));
    }

    /// <summary>
    /// Shares are proportional and rounded: 10 and 20 give 1.67 and 3.33, and three equal lines
    /// give 0.33 each with the leftover cent on the first. No share exceeds its line.
    /// </summary>
    [Theory]
    [InlineData(new[] { 10.0, 20.0 }, 5, new[] { 1.67, 3.33 })]
    [InlineData(new[] { 1.0, 1.0, 1.0 }, 1, new[] { 0.34, 0.33, 0.33 })]
    [InlineData(new[] { 10.0 }, 15, new[] { 10.0 })]
    [InlineData(new[] { 10.0, 20.0 }, 0, new[] { 0.0, 0.0 })]
    public void Rabais_reparti_au_prorata_reliquat_sur_la_plus_grande_ligne(double[] lignes, double rabais, double[] parts)
        => Assert.Equal(parts.Select(p => (decimal)p), RestaurantMath.RepartirRabais(lignes.Select(l => (decimal)l).ToList(), (decimal)rabais));

    [Fact]
    public void Rabais_borne_au_sous_total_et_pourboire_negatif_ignore()
    {
        // A discount above the subtotal is capped at the subtotal, and a negative tip counts as 0.
        var o = new RestaurantOrder { Discount = 15m, Tip = -2m, Items = { new() { LineNumber = 1, UnitPrice = 10m, Quantity = 1 } } };
        RestaurantMath.Recalculer(o, 0.05m, 0.09975m, true, false);

        Assert.Equal((10m, 0m, 0m, 0m), (o.Discount, o.Tip, o.TaxTotal, o.Total));
        // With the second tax off, 100 yields 5.00 and 0.
        Assert.Equal((5.00m, 0m), RestaurantMath.Taxes(100m, 0.05m, 0.09975m, true, false));
    }
}
