using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Lignes des documents saisis (factures, soumissions, bons de commande) : taxes du Québec et copie en ligne de facture.</summary>
internal static class DocumentLignes
{
    public const decimal TauxTps = 0.05m, TauxTvq = 0.09975m;

    /// <summary>Taxe et total de chaque ligne (TPS et TVQ arrondies séparément) ; rend la TPS et la TVQ du document.</summary>
    public static (decimal Tps, decimal Tvq) Taxer(IEnumerable<IDocumentLine> lignes, bool tps, bool tvq)
    {
        decimal gst = 0m, qst = 0m;
        foreach (var l in lignes)
        {
            var taxable = l.Kind != DocLineKind.Section && !l.IsTaxExempt;
            var g = DocumentMath.TaxFor(l.LineSubtotal, taxable, TauxTps, TauxTvq, tps, false);
            var q = DocumentMath.TaxFor(l.LineSubtotal, taxable, TauxTps, TauxTvq, false, tvq);
            l.LineTax = g + q;
            l.LineTotal = l.LineSubtotal + l.LineTax;
            gst += g;
            qst += q;
        }
        return (gst, qst);
    }

    /// <summary>La ligne saisie, en ligne de facture ou de soumission.</summary>
    public static InvoiceLine EnLigneFacture(DocumentLineRow l) => new()
    {
        Kind = l.Kind, TaxCodeId = l.TaxCodeId, Description = l.Description, ItemCode = l.ItemCode, Unit = l.Unit,
        Details = l.Details, Quantity = l.Quantity, PriceMode = l.PriceMode, Price = l.Price,
        DiscountPercent = l.DiscountPercent, Discount = l.Discount, IsTaxExempt = l.IsTaxExempt,
        LineSubtotal = l.LineSubtotal, LineTax = l.LineTax, LineTotal = l.LineTotal,
    };
}
