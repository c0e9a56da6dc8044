/*
 * Tests DocumentMath on purchase-order lines. Compute derives each line's discount, subtotal and
 * total, and TaxFor computes two separately rounded taxes on a subtotal. Totals sums the lines
 * into DocumentTotals, and Validate returns a French message naming the faulty line, or null.
 * HasAdvancedLines tells a plain quantity-and-price list from one with richer lines. The first
 * test calls Compute both before and after setting the tax, because TaxFor needs the subtotal that
 * Compute produces.
 */
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class DocumentMathTests
{
    [Fact]
    public void Lignes_remise_taxe_et_totaux_du_document()
    {
        var piece = new PurchaseOrderLine { Description = "Pompe", Quantity = 1, UnitCost = 199.99m, DiscountPercent = 15 };
        var frais = new PurchaseOrderLine { Description = "Livraison", Kind = DocLineKind.Fee, PriceMode = DocPriceMode.LumpSum, Quantity = 3, UnitCost = 25, IsTaxExempt = true, LineTax = 3 };
        var section = new PurchaseOrderLine { Description = "Section", Kind = DocLineKind.Section, LineSubtotal = 9, LineTax = 1, LineTotal = 10, Discount = 2 };
        var lignes = new IDocumentLine[] { piece, frais, section };

        // Compute runs first so the subtotal exists for TaxFor; the later Compute over all lines
        // keeps the tax set here.
        DocumentMath.Compute(piece);
        piece.LineTax = DocumentMath.TaxFor(piece.LineSubtotal, true, 0.05m, 0.09975m, true, true);
        foreach (var l in lignes) DocumentMath.Compute(l);

        // 199.99 × 15 % = 29.9985 rounds to a 30.00 discount, leaving a 169.99 subtotal. Each tax
        // is rounded on its own, 8.4995 → 8.50 and 16.9565 → 16.96, giving 25.46 and a total of
        // 195.45.
        Assert.Equal((30.00m, 169.99m, 25.46m, 195.45m), (piece.Discount, piece.LineSubtotal, piece.LineTax, piece.LineTotal));
        // A lump-sum fee ignores its quantity of 3 and keeps 25; being tax-exempt, its preset tax
        // of 3 becomes 0.
        Assert.Equal((25m, 0m, 25m), (frais.LineSubtotal, frais.LineTax, frais.LineTotal));
        // Section lines carry no amounts, so their preset values are reset to zero.
        Assert.Equal((0m, 0m, 0m, 0m), (section.Discount, section.LineSubtotal, section.LineTax, section.LineTotal));
        // The first two totals split 194.99 into the taxed part line (169.99) and the exempt fee
        // (25); the tax of 25.46 brings the whole to 220.45.
        Assert.Equal(new DocumentTotals(169.99m, 25m, 194.99m, 25.46m, 220.45m), DocumentMath.Totals(lignes));
        Assert.Null(DocumentMath.Validate(lignes));
        // The mixed set counts as advanced, while a single line with only a description and a
        // quantity does not.
        Assert.True(DocumentMath.HasAdvancedLines(lignes));
        Assert.False(DocumentMath.HasAdvancedLines(new[] { new PurchaseOrderLine { Description = "Vis", Quantity = 2 } }));
    }

    [Fact]
    public void Taxe_tps_tvq_arrondies_separement()
    {
        // 10 × 0.05 = 0.50 and 10 × 0.09975 = 0.9975 → 1.00, for 1.50 in all. The last flag drops
        // the second tax, and a false taxable flag yields 0.
        Assert.Equal(1.50m, DocumentMath.TaxFor(10m, true, 0.05m, 0.09975m, true, true));
        Assert.Equal(0.50m, DocumentMath.TaxFor(10m, true, 0.05m, 0.09975m, true, false));
        Assert.Equal(0m, DocumentMath.TaxFor(10m, false, 0.05m, 0.09975m, true, true));
    }

    /// <summary>
    /// Each case changes one field of a valid line and gives the expected start of the refusal. A
    /// quantity and price of exactly one billion each pass the per-line limit, yet their product of
    /// 10^18 exceeds the document cap. The tax messages continue past the parenthesis, so only
    /// their start is matched.
    /// </summary>
    public static TheoryData<string, Action<PurchaseOrderLine>> Defauts => new()
    {
        { "Ligne 1 : la quantité et le prix doivent rester sous 1 000 000 000.", l => l.Quantity = 1_000_000_001m },
        { "Ligne 1 : la remise, la taxe et les totaux doivent rester sous 1 000 000 000 000 $.", l => l.LineTotal = 1_000_000_000_001m },
        { "Ligne 1 : le total du document dépasse 1 000 000 000 000 $.", l => { l.Quantity = 1_000_000_000m; l.UnitCost = 1_000_000_000m; } },
        { "Ligne 1 : la remise doit se situer entre 0 % et 100 %.", l => l.DiscountPercent = 101 },
        { "Ligne 1 : la description est requise.", l => l.Description = " " },
        { "Ligne 1 : la quantité ne peut pas être zéro.", l => l.Quantity = 0 },
        { "Ligne 1 : la taxe (", l => l.LineTax = 50.03m },
        { "Ligne 1 : la taxe (", l => l.LineTax = -1 },
        { "Ligne 1 : la description dépasse 500 caractères (utilisez les lignes de détail).", l => l.Description = new string('x', 501) },
        { "Ligne 1 : le numéro d'article dépasse 50 caractères.", l => l.ItemCode = new string('x', 51) },
        { "Ligne 1 : l'unité dépasse 20 caractères.", l => l.Unit = new string('x', 21) },
    };

    [Theory, MemberData(nameof(Defauts))]
    public void Ligne_invalide_refusee(string debutMessage, Action<PurchaseOrderLine> gater)
    {
        // The baseline is valid: 100 × 5 % = 5.00 plus 9.975 → 9.98 gives 14.98.
        var l = new PurchaseOrderLine { Description = "Vis", Quantity = 1, UnitCost = 100, LineSubtotal = 100, LineTax = 14.98m, LineTotal = 114.98m };
        gater(l);
        Assert.StartsWith(debutMessage, DocumentMath.Validate(new[] { l }));
    }
}
