namespace CyreNex.Tenant.Domain.Paiements;

/// <summary>
/// Ventilation pure d'un reçu selon le ratio paiement/facture : taxes au
/// prorata, arrondies au cent ; un paiement complet reprend les taxes exactes
/// de la facture.
/// </summary>
public static class RecuTaxes
{
    public sealed record Ventilation(decimal Montant, decimal HorsTaxes, decimal Tps, decimal Tvq, decimal Autres);

    public static Ventilation Repartir(decimal paiement, decimal totalFacture, decimal tpsFacture, decimal tvqFacture, decimal autresFacture = 0)
    {
        if (totalFacture <= 0 || paiement <= 0)
        {
            // With a zero or negative total or payment, the whole amount is treated as pre-tax.
            return new Ventilation(paiement, paiement, 0, 0, 0);
        }
        // The share is capped at 1, so an overpayment never scales taxes above the invoice.
        var part = Math.Min(1m, paiement / totalFacture);
        // Example: invoice 114.98 with TPS 5.00 and TVQ 9.98; a payment of 57.49 gives a share of
        // 0.5, so TPS 2.50 and TVQ 4.99, leaving 50.00 pre-tax.
        decimal R(decimal v) => Math.Round(v * part, 2, MidpointRounding.AwayFromZero);
        decimal t = R(tpsFacture), q = R(tvqFacture), a = R(autresFacture);
        // Within half a cent of the total, the exact invoice taxes replace the rounded shares so
        // that full payments add up.
        if (paiement >= totalFacture - 0.004m)
        {
            t = tpsFacture;
            q = tvqFacture;
            a = autresFacture;
        }
        // Pre-tax absorbs any rounding remainder and any overpayment.
        var ht = Math.Round(paiement - t - q - a, 2, MidpointRounding.AwayFromZero);
        return new Ventilation(paiement, ht, t, q, a);
    }
}
