using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Aide sans EF pour la logique pure des dépenses : taxes (partagée avec les factures via
/// <see cref="ComputeTaxes"/>), suggestion de compte, normalisation des champs, validation.
/// </summary>
public static class ExpenseMath
{
    /// <summary>
    /// TPS et TVQ pour un montant avant taxes. Délègue à
    /// <see cref="DocumentMath.TaxFor"/> et ne retourne que GST + QST.
    /// </summary>
    public static (decimal gst, decimal qst) ComputeTaxes(decimal amountBeforeTax, decimal gstRate, decimal qstRate)
    {
        var gst = DocumentMath.TaxFor(amountBeforeTax, true, gstRate, qstRate, chargeGst: true, chargeQst: false);
        var qst = DocumentMath.TaxFor(amountBeforeTax, true, gstRate, qstRate, chargeGst: false, chargeQst: true);
        return (gst, qst);
    }

    /// <summary>
    /// Décompose un total de TAXES + montant avant taxes pour identifier la part TPS
    /// et la part TVQ.
    ///
    /// Stratégie : on calcule la composition attendue par <see cref="ComputeTaxes"/> puis
    /// on accepte la décomposition si le total matche à ±0,02 $ (TPS + TVQ, TPS seule
    /// ou TVQ seule). Sinon, aucune décomposition n'est retenue.
    ///
    /// Retourne (tpsAmount, tvqAmount, isDecomposed).
    /// isDecomposed=false signifie qu'on n'a pas réussi à identifier la part exacte.
    /// </summary>
    public static (decimal tpsAmount, decimal tvqAmount, bool isDecomposed) SplitTaxTotal(
        decimal amountBeforeTax,
        decimal taxTotal,
        decimal gstRate,
        decimal qstRate)
    {
        // A zero or negative tax total counts as fully decomposed with both parts at zero, so
        // callers post no tax lines rather than treating it as a failure.
        if (taxTotal <= 0m)
        {
            return (0m, 0m, true); // rien à débiter/créditer côté taxes
        }

        // Without a positive base no expected composition can be computed, so a positive tax total
        // is reported as not decomposed.
        if (amountBeforeTax <= 0m)
        {
            return (0m, 0m, false);
        }

        // Composition attendue à partir des taux réels.
        var (expectedTps, expectedTvq) = ComputeTaxes(amountBeforeTax, gstRate, qstRate);

        // Tolerance of two cents absorbs per-component rounding on receipts; the comparisons below
        // are strict, so a gap of exactly 0.02 is rejected.
        const decimal tol = 0.02m;

        // Cas idéal : les deux composantes attendues > 0 et le total matche.
        if (expectedTps > 0m && expectedTvq > 0m
            && Math.Abs(taxTotal - (expectedTps + expectedTvq)) < tol)
        {
            // QST takes the remainder so the two parts always add back to the given total.
            // Example: base 100, rates 5% and 9.975% give 5.00 + 9.98 = 14.98; a total of 14.99 is
            // accepted as 5.00 + 9.99.
            return (expectedTps, Math.Round(taxTotal - expectedTps, 2, MidpointRounding.AwayFromZero), true);
        }

        // Cas TPS seule (TVQ non applicable, ex. achat hors Québec) :
        // on accepte si le total colle à la TPS attendue.
        if (expectedTps > 0m && Math.Abs(taxTotal - expectedTps) < tol)
        {
            // GST-only wins over QST-only when both would match, because this test runs first.
            return (Math.Round(taxTotal, 2, MidpointRounding.AwayFromZero), 0m, true);
        }

        // Cas TVQ seule : on accepte si le total colle à la TVQ attendue.
        if (expectedTvq > 0m && Math.Abs(taxTotal - expectedTvq) < tol)
        {
            return (0m, Math.Round(taxTotal, 2, MidpointRounding.AwayFromZero), true);
        }

        // Any other total, such as a different rate or a partial exemption, is left to the caller
        // to split by hand.
        return (0m, 0m, false);
    }

    /// <summary>Mots-clés (sans accents, minuscules) recherchés dans le nom d'un compte pour une catégorie.</summary>
    public static string[] CategoryKeywords(ExpenseCategory c) => c switch
    {
        ExpenseCategory.Rent => new[] { "loyer", "location" },
        ExpenseCategory.Utilities => new[] { "internet", "telephon", "electric", "chauffage", "services publics" },
        ExpenseCategory.Software => new[] { "logiciel", "abonnement" },
        ExpenseCategory.Marketing => new[] { "marketing", "publicite" },
        ExpenseCategory.OfficeSupplies => new[] { "bureau", "fourniture", "papeterie" },
        ExpenseCategory.Bank => new[] { "bancaire" },
        ExpenseCategory.Professional => new[] { "honoraire" },
        ExpenseCategory.Travel => new[] { "voyage", "deplacement" },
        ExpenseCategory.Meals => new[] { "repas", "representation" },
        ExpenseCategory.Insurance => new[] { "assurance" },
        ExpenseCategory.Equipment => new[] { "petit equipement", "outillage" },
        _ => new[] { "divers", "autre" },
    };

    /// <summary>Accent-insensible, minuscules — compare un nom de compte à une catégorie.</summary>
    public static string Plain(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }

        // FormD splits each accented letter into base letter plus combining mark, so dropping the
        // marks turns "é" into "e".
        var normalized = s.Normalize(NormalizationForm.FormD);   // sépare lettre et accent
        var sb = new StringBuilder(normalized.Length);
        foreach (var ch in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(ch);
            }
        }
        // The keyword tables hold unaccented lowercase text, so names must be reduced the same way
        // before Contains can match.
        return sb.ToString().Normalize(NormalizationForm.FormC).ToLowerInvariant();
    }

    /// <summary>Vue minimale d'un compte (id, numéro, nom) pour la suggestion.</summary>
    public sealed record AccountRef(Guid Id, string Number, string Name);

    /// <summary>
    /// Choisit le compte de charge selon la catégorie. Pour « Autre » et « Fournitures de bureau »,
    /// le compte 6300 est pris en priorité (pour les fournitures, seulement si son nom contient un
    /// mot-clé). Sinon, le compte usuel de la catégorie si son nom contient un mot-clé ; puis le premier
    /// compte dont le NOM contient un mot-clé du poste. null si rien — le propriétaire saisit le compte
    /// à la main. Logique pure, donc testée.
    /// </summary>
    public static AccountRef PickCategoryAccount(ExpenseCategory c, IEnumerable<AccountRef> expenseAccounts)
    {
        // Ordinal sort on the number makes the pick deterministic when several accounts match;
        // note "700" sorts after "6999" as text.
        var candidats = expenseAccounts.OrderBy(a => a.Number, StringComparer.Ordinal).ToList();
        var usuel = AccountNumberFor(c);
        var mots = CategoryKeywords(c);
        // Only the account name is tested; the usual number alone is never enough to select an
        // account.
        bool p(AccountRef a) => mots.Any(m => Plain(a.Name).Contains(m));

        if (c is ExpenseCategory.Other or ExpenseCategory.OfficeSupplies)
        {
            // For Other, account 6300 is taken whatever its name; for OfficeSupplies it must also
            // carry an office keyword.
            var diverse = candidats.FirstOrDefault(a => a.Number == "6300" && (c == ExpenseCategory.Other || p(a)));
            if (diverse != null) return diverse;
        }

        // Falls back to the first keyword match in number order; null when nothing matches, and an
        // empty list also gives null.
        return candidats.FirstOrDefault(a => a.Number == usuel && p(a))
            ?? candidats.FirstOrDefault(p);
    }

    /// <summary>Numéro du compte de charge usuel pour une catégorie.</summary>
    public static string AccountNumberFor(ExpenseCategory c) => c switch
    {
        ExpenseCategory.Rent => "6000",
        ExpenseCategory.Utilities => "6010",
        ExpenseCategory.Software => "6020",
        ExpenseCategory.Marketing => "6200",
        ExpenseCategory.OfficeSupplies => "6300",
        ExpenseCategory.Bank => "6400",
        ExpenseCategory.Professional => "6500",
        ExpenseCategory.Travel => "6700",
        ExpenseCategory.Meals => "6710",
        ExpenseCategory.Insurance => "6800",
        ExpenseCategory.Equipment => "6900",
        _ => "6300",   // Other
    };

    /// <summary>Libellé français d'une catégorie. Repli : « Autre ».</summary>
    public static string CategoryLabel(ExpenseCategory c) => c switch
    {
        ExpenseCategory.Rent => "Loyer",
        ExpenseCategory.Utilities => "Services publics",
        ExpenseCategory.OfficeSupplies => "Fournitures de bureau",
        ExpenseCategory.Software => "Logiciels",
        ExpenseCategory.Travel => "Voyages",
        ExpenseCategory.Meals => "Repas",
        ExpenseCategory.Marketing => "Marketing",
        ExpenseCategory.Professional => "Honoraires professionnels",
        ExpenseCategory.Equipment => "Équipement",
        ExpenseCategory.Insurance => "Assurances",
        ExpenseCategory.Bank => "Frais bancaires",
        _ => "Autre",
    };

    /// <summary>Libellé français d'un mode de paiement. Chaîne vide si le mode est inconnu.</summary>
    public static string PaymentMethodLabel(string name)
    {
        // Unknown or null names give an empty string, unlike CategoryLabel, which falls back to
        // "Autre".
        if (!Enum.TryParse<PaymentMethod>(name, ignoreCase: true, out var pm))
            return "";
        return pm switch
        {
            PaymentMethod.Cash => "Comptant",
            PaymentMethod.Cheque => "Chèque",
            PaymentMethod.Etransfer => "Virement Interac",
            PaymentMethod.BankTransfer => "Virement bancaire",
            PaymentMethod.CreditCard => "Carte de crédit",
            PaymentMethod.DebitCard => "Carte de débit",
            _ => "Autre",
        };
    }

    /// <summary>Normalise les champs libres avant enregistrement.</summary>
    public static void Normalize(Expense x)
    {
        x.Description = (x.Description ?? "").Trim();
        x.VendorName = string.IsNullOrWhiteSpace(x.VendorName) ? null : x.VendorName.Trim();
        x.ReimbursableTo = string.IsNullOrWhiteSpace(x.ReimbursableTo) ? null : x.ReimbursableTo.Trim();
        // Amounts are rounded half away from zero to cents so that 0.125 becomes 0.13, matching
        // how the tax split rounds.
        x.Amount = Math.Round(x.Amount, 2, MidpointRounding.AwayFromZero);
        x.TaxAmount = Math.Round(x.TaxAmount, 2, MidpointRounding.AwayFromZero);

        // GST/QST — arrondi 2 décimales, puis recalcul du total de référence.
        if (x.GstAmount.HasValue)
            x.GstAmount = Math.Round(x.GstAmount.Value, 2, MidpointRounding.AwayFromZero);
        if (x.QstAmount.HasValue)
            x.QstAmount = Math.Round(x.QstAmount.Value, 2, MidpointRounding.AwayFromZero);
        // When either part is present, TaxAmount is rebuilt from GST + QST (a missing part counts
        // as zero) and any typed total is overwritten.
        if (x.GstAmount.HasValue || x.QstAmount.HasValue)
            x.TaxAmount = Math.Round((x.GstAmount ?? 0m) + (x.QstAmount ?? 0m), 2, MidpointRounding.AwayFromZero);

        // PaymentMethod — normalisé vers l'enum. Null = non spécifié.
        if (string.IsNullOrWhiteSpace(x.PaymentMethod))
            x.PaymentMethod = null;
        else if (Enum.TryParse<PaymentMethod>(x.PaymentMethod.Trim(), ignoreCase: true, out var pm))
            x.PaymentMethod = pm.ToString();

        // Currency — en majuscules, fallback CAD.
        x.Currency = string.IsNullOrWhiteSpace(x.Currency) ? "CAD" : x.Currency.Trim().ToUpperInvariant();
        // Clearing the payee when the expense is not reimbursable keeps stale names out of
        // SameAccountingEffect comparisons.
        if (!x.IsReimbursable)
        {
            x.ReimbursableTo = null;
        }
    }

    /// <summary>
    /// Vrai si deux dépenses ont le même effet comptable : tous les champs qui alimentent
    /// l'écriture (date, montants, taxes, catégorie, tiers, projet, comptes, remboursement,
    /// mode de paiement, devise) sont identiques.
    /// </summary>
    public static bool SameAccountingEffect(Expense a, Expense b)
    {
        // Only the calendar day is compared, and Currency ignores case, so run Normalize on both
        // sides first for a consistent result.
        return a.Date.Date == b.Date.Date
            && a.Description == b.Description
            && a.Amount == b.Amount
            && a.TaxAmount == b.TaxAmount
            && a.GstAmount == b.GstAmount
            && a.QstAmount == b.QstAmount
            && a.Category == b.Category
            && a.VendorId == b.VendorId
            && a.ProjectId == b.ProjectId
            && a.AccountId == b.AccountId
            && a.PaidFromAccountId == b.PaidFromAccountId
            && a.IsReimbursable == b.IsReimbursable
            && a.ReimbursableTo == b.ReimbursableTo
            && a.PaymentMethod == b.PaymentMethod
            && string.Equals(a.Currency, b.Currency, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Message d'erreur de validation, ou null si OK.</summary>
    public static string Validate(Expense x)
    {
        if (string.IsNullOrWhiteSpace(x.Description))
            return "La description de la dépense est requise.";
        // The length check uses the trimmed text, so surrounding spaces do not count toward the
        // 500-character limit.
        if (x.Description.Trim().Length > 500)
            return "La description dépasse 500 caractères.";
        // The default DateTime is checked before ControlesDates so a missing date gets its own
        // message.
        if (x.Date == default)
            return "La date de la dépense est requise.";
        // Date comptable plausible (bornes centralisées).
        var erreurDate = ControlesDates.Valider(x.Date, "La date de la dépense");
        if (erreurDate != null)
            return erreurDate;
        if (x.Amount < 0m)
            return "Le montant de la dépense ne peut pas être négatif.";
        if (x.TaxAmount < 0m)
            return "Le montant des taxes ne peut pas être négatif.";
        if (x.GstAmount.HasValue && x.GstAmount.Value < 0m)
            return "La TPS ne peut pas être négative.";
        if (x.QstAmount.HasValue && x.QstAmount.Value < 0m)
            return "La TVQ ne peut pas être négative.";
        // GST and QST are not bounded here; only Amount and TaxAmount have the ceiling.
        if (x.Amount > 99999999m || x.TaxAmount > 99999999m)
            return "Montant trop élevé.";
        if (!string.IsNullOrWhiteSpace(x.PaymentMethod) &&
            !Enum.TryParse<PaymentMethod>(x.PaymentMethod.Trim(), ignoreCase: true, out _))
            return "Mode de paiement inconnu.";
        // Only the length is checked, so any three characters pass; an empty currency is allowed
        // and becomes CAD in Normalize.
        if (!string.IsNullOrWhiteSpace(x.Currency) && x.Currency.Trim().Length != 3)
            return "La devise doit être un code de trois lettres (ex. CAD).";
        // Casting an integer to the enum can produce undefined values; this check rejects them.
        if (!Enum.IsDefined(typeof(ExpenseCategory), x.Category))
            return "Catégorie inconnue.";
        if (x.VendorName is not null && x.VendorName.Length > 200)
            return "Le nom du fournisseur dépasse 200 caractères.";
        if (x.ReimbursableTo is not null && x.ReimbursableTo.Length > 256)
            return "Le nom de la personne à rembourser dépasse 256 caractères.";
        // This runs after the length checks, so a reimbursable expense must name a non-blank
        // payee.
        if (x.IsReimbursable && string.IsNullOrWhiteSpace(x.ReimbursableTo))
            return "Indiquez à qui la dépense doit être remboursée.";
        return null;
    }
}
