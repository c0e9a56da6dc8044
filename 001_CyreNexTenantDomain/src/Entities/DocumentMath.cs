using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Totals math for document lines: any combination of part sales / services / fees, a line
/// discount percent, &amp; per-line tax.
/// </summary>
public static class DocumentMath
{
    /// <summary>Quantity×price or lump-sum price, depending on pricing mode.</summary>
    public static decimal Gross(IDocumentLine l)
        => l.PriceMode == DocPriceMode.LumpSum ? l.Price : l.Price * l.Quantity;

    /// <summary>Derive one line's money fields from its pricing inputs &amp; its tax flags being set.</summary>
    public static void Compute(IDocumentLine l)
    {
        // Section lines carry no money; every derived field is zeroed so stale values never reach
        // Totals or Validate.
        if (l.Kind == DocLineKind.Section)
        {
            l.Discount = 0m; l.LineSubtotal = 0m; l.LineTax = 0m; l.LineTotal = 0m;
            return;
        }
        var gross = Gross(l);
        // A percent, when set, overrides any stored amount: gross 199.99 at 15% gives 29.9985,
        // rounded to 30.00. With no percent, the stored Discount amount is kept.
        l.Discount = l.DiscountPercent is { } pct
            ? Math.Round(gross * pct / 100m, 2, MidpointRounding.AwayFromZero) : l.Discount;
        l.LineSubtotal = Math.Round(gross - l.Discount, 2, MidpointRounding.AwayFromZero);
        // tax fields are normally computed by the owning app (it knows its own rates &amp; proven
        // rounding); only a tax-exempt line is decided here.
        l.LineTax = l.IsTaxExempt ? 0m : Math.Round(l.LineTax, 2, MidpointRounding.AwayFromZero);
        // Rounded again after summing, so the total is always a 2-decimal value even if LineTax
        // came in unrounded.
        l.LineTotal = Math.Round(l.LineSubtotal + l.LineTax, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>Tax for one line — GST + QST off the line subtotal, each rounded separately.</summary>
    public static decimal TaxFor(decimal lineSubtotal, bool taxable, decimal gstRate, decimal qstRate,
        bool chargeGst, bool chargeQst)
    {
        // Each tax is rounded on its own before adding: 10.00 at 5% and 9.975% gives 0.50 + 1.00 =
        // 1.50.
        if (!taxable) return 0m;
        return (chargeGst ? Math.Round(lineSubtotal * gstRate, 2, MidpointRounding.AwayFromZero) : 0m)
             + (chargeQst ? Math.Round(lineSubtotal * qstRate, 2, MidpointRounding.AwayFromZero) : 0m);
    }

    /// <summary>True when this document uses anything beyond a plain list of per-unit part lines
    /// (other kinds, lump sums, discounts, tax exemption, details, item codes or units).</summary>
    public static bool HasAdvancedLines(IEnumerable<IDocumentLine> lines)
        => lines.Any(l => l.Kind != DocLineKind.Item || l.PriceMode != DocPriceMode.PerUnit
             || l.DiscountPercent is not null || l.IsTaxExempt
             || !string.IsNullOrWhiteSpace(l.Details) || !string.IsNullOrWhiteSpace(l.ItemCode)
             || !string.IsNullOrWhiteSpace(l.Unit));

    /// <summary>The standard document totals, from already-computed line fields.</summary>
    public static DocumentTotals Totals(IEnumerable<IDocumentLine> lines)
    {
        // Only fee lines go into fees; every other non-section kind counts as parts.
        decimal parts = 0, fees = 0, tax = 0;
        foreach (var l in lines)
        {
            if (l.Kind == DocLineKind.Section) continue;
            if (l.Kind == DocLineKind.Fee) fees += l.LineSubtotal; else parts += l.LineSubtotal;
            tax += l.LineTax;
        }
        var subtotal = parts + fees;
        // Only the grand total is re-rounded, because the line fields are assumed already rounded
        // by Compute.
        return new DocumentTotals(parts, fees, subtotal, tax, Math.Round(subtotal + tax, 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Caps keep products and sums well inside decimal range, so later multiplication never
    /// overflows.
    /// </summary>
    private const decimal MaxQuantitePrix = 1_000_000_000m;
    private const decimal MaxTotalDocument = 1_000_000_000_000m;

    /// <summary>Null when every line is valid; otherwise, a message describing the first problem found.</summary>
    public static string? Validate(IEnumerable<IDocumentLine> lines)
    {
        // Checks run in order and stop at the first failure; index is 1-based for the message.
        int index = 0; decimal gross = 0m;
        foreach (var l in lines)
        {
            index++;
            if (Math.Abs(l.Quantity) > MaxQuantitePrix || Math.Abs(l.Price) > MaxQuantitePrix)
                return $"Ligne {index} : la quantité et le prix doivent rester sous 1 000 000 000.";
            if (Math.Abs(l.Discount) > MaxTotalDocument || Math.Abs(l.LineTax) > MaxTotalDocument
                || Math.Abs(l.LineSubtotal) > MaxTotalDocument || Math.Abs(l.LineTotal) > MaxTotalDocument)
                return $"Ligne {index} : la remise, la taxe et les totaux doivent rester sous 1 000 000 000 000 $.";
            // Absolute values are summed, so negative lines never offset positive ones when
            // checking the document cap.
            gross += Math.Abs(Gross(l));
            if (gross > MaxTotalDocument)
                return $"Ligne {index} : le total du document dépasse 1 000 000 000 000 $.";
            if (l.DiscountPercent is { } discount && (discount < 0m || discount > 100m))
                return $"Ligne {index} : la remise doit se situer entre 0 % et 100 %.";
            if (string.IsNullOrWhiteSpace(l.Description))
                return $"Ligne {index} : la description est requise.";
            // Zero quantity is rejected only for per-unit part lines; lump sums, services and fees
            // may carry zero.
            if (l.Kind == DocLineKind.Item && l.PriceMode == DocPriceMode.PerUnit && l.Quantity == 0m)
                return $"Ligne {index} : la quantité ne peut pas être zéro.";
            if (l.Kind != DocLineKind.Section)
            {
                var lineGross = Math.Abs(Gross(l));
                // Tax may not exceed half the line gross plus two cents of rounding slack, and
                // must share its sign. Example: gross 100.00 allows at most 50.02.
                if (Math.Abs(l.LineTax) > lineGross * 0.5m + 0.02m
                    || (l.LineTax != 0m && Math.Sign(l.LineTax) != Math.Sign(Gross(l))))
                    return $"Ligne {index} : la taxe ({l.LineTax:0.00} $) est invraisemblable pour un montant de {lineGross:0.00} $.";
            }
            // field length caps
            if (l.Description is not null && l.Description.Length > 500)
                return $"Ligne {index} : la description dépasse 500 caractères (utilisez les lignes de détail).";
            if (l.ItemCode is not null && l.ItemCode.Length > 50)
                return $"Ligne {index} : le numéro d'article dépasse 50 caractères.";
            if (l.Unit is not null && l.Unit.Length > 20)
                return $"Ligne {index} : l'unité dépasse 20 caractères.";
        }
        return null;
    }
}
