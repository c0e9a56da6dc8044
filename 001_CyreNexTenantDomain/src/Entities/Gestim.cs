/*
 * Domain entities for rental properties, leases and rent payments, receipt OCR, job postings,
 * email templates and signatures, sales representatives with their prospects and monthly
 * commission statements, sales calls, and a restaurant sales journal. They are property bags with
 * defaults and id/navigation pairs. RestaurantMath holds the only logic: Recalculer recomputes an
 * order's line subtotals, clamps its discount and tip, spreads the discount over lines through
 * RepartirRabais, taxes each discounted line through Taxes and DocumentMath.TaxFor, and writes
 * every total back onto the order and its items in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CyreNex.Tenant.Domain.Entities;

// ---------------------------------------------------------------------------
// Immobilier : immeubles, baux et loyers.
// ---------------------------------------------------------------------------
public sealed class RealEstateProperty
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public PropertyType Type { get; set; } = PropertyType.Residential;
    public string AddressLine1 { get; set; } = "";
    public string? AddressLine2 { get; set; }
    public string City { get; set; } = "";
    /// <summary>
    /// Defaults to "QC", and Country to "CA"; these are only initial values and nothing here
    /// rejects other codes.
    /// </summary>
    public string Province { get; set; } = "QC";  // verrou Québec
    public string PostalCode { get; set; } = "";
    public string Country { get; set; } = "CA";
    /// <summary>
    /// Defaults to one unit; it is a stored count, not derived from the leases that point at this
    /// property.
    /// </summary>
    public int UnitCount { get; set; } = 1;
    public bool IsActive { get; set; } = true;
    public decimal? PurchasePrice { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal? CurrentMarketValue { get; set; }
    public decimal? AnnualPropertyTax { get; set; }
    public decimal? AnnualInsurance { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class RealEstateLease
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public Guid PropertyId { get; set; }
    public RealEstateProperty? Property { get; set; }
    public string UnitLabel { get; set; } = "";
    public Guid TenantCustomerId { get; set; }
    public Customer? TenantCustomer { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal MonthlyRent { get; set; }
    public decimal SecurityDeposit { get; set; }
    /// <summary>
    /// Day of the month rent falls due, default 1; this class does no range check on it.
    /// </summary>
    public int RentDueDayOfMonth { get; set; } = 1;
    public bool IncludesHeating { get; set; }
    public bool IncludesElectricity { get; set; }
    public bool IncludesHotWater { get; set; }
    public bool IncludesInternet { get; set; }
    public bool IncludesParking { get; set; }
    public LeaseStatus Status { get; set; }
    public DateTime? TerminatedAtUtc { get; set; }
    public string? TerminationReason { get; set; }
    public bool Rl31Excluded { get; set; }
    public string? Rl31ExclusionReason { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class RealEstateRentPayment
{
    public Guid Id { get; set; }
    public Guid LeaseId { get; set; }
    public RealEstateLease? Lease { get; set; }
    /// <summary>
    /// Year and Month identify the rent period as plain integers beside the actual DueDate; nothing
    /// here keeps them consistent or checks that Month is 1 to 12.
    /// </summary>
    public int Year { get; set; }
    public int Month { get; set; }
    public DateTime DueDate { get; set; }
    public decimal AmountDue { get; set; }
    /// <summary>
    /// AmountPaid starts at zero and is kept apart from AmountDue, so a partial payment shows as
    /// the two differing; Status is stored, not derived from them.
    /// </summary>
    public decimal AmountPaid { get; set; }
    public DateTime? PaidDate { get; set; }
    public RentPaymentStatus Status { get; set; }
    /// <summary>
    /// Optional links to an invoice and a bank transaction, each as an id plus navigation property;
    /// either may be null.
    /// </summary>
    public Guid? InvoiceId { get; set; }
    public Invoice? Invoice { get; set; }
    public Guid? BankTransactionId { get; set; }
    public BankTransaction? BankTransaction { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

// F5 : ReceiptOcr / OCR-to-bill
public sealed class ReceiptOcr
{
    public Guid Id { get; set; }
    public string SourceFileName { get; set; } = "";
    public string? SourceFilePath { get; set; }
    public long FileSizeBytes { get; set; }
    public string? MimeType { get; set; }
    public string? RawText { get; set; }
    public string? ExtractedVendorName { get; set; }
    public DateTime? ExtractedDate { get; set; }
    public decimal? ExtractedSubtotal { get; set; }
    public decimal? ExtractedTaxes { get; set; }
    public decimal? ExtractedTotal { get; set; }
    public string? ExtractedInvoiceNumber { get; set; }
    public string? ExtractedCurrency { get; set; }
    /// <summary>
    /// Non-nullable and zero by default, unlike the extracted fields, which stay null when nothing
    /// was read.
    /// </summary>
    public decimal Confidence { get; set; }
    /// <summary>
    /// Holds a vendor bill id with no navigation property, so the bill needs a separate lookup.
    /// </summary>
    public Guid? ConvertedVendorBillId { get; set; }
    /// <summary>
    /// New records start as Pending; the status is stored, not derived from the extracted fields.
    /// </summary>
    public ReceiptOcrStatus Status { get; set; } = ReceiptOcrStatus.Pending;
    public string? ErrorMessage { get; set; }
    public string Source { get; set; } = "upload";
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ValidatedAtUtc { get; set; }
}

// M1 : JobPosting (OrientPro)
public sealed class JobPosting
{
    public Guid Id { get; set; }
    public string Title { get; set; } = "";
    public string Slug { get; set; } = "";
    public string? Department { get; set; }
    public string? Location { get; set; }
    /// <summary>
    /// EmploymentType and SalaryPeriod are free strings defaulting to "fulltime" and "yearly", not
    /// enums, so their spelling is not checked.
    /// </summary>
    public string EmploymentType { get; set; } = "fulltime";
    public string? DescriptionHtml { get; set; }
    public string? RequirementsHtml { get; set; }
    public decimal? SalaryMin { get; set; }
    public decimal? SalaryMax { get; set; }
    public string SalaryPeriod { get; set; } = "yearly";
    public JobPostingStatus Status { get; set; }
    /// <summary>
    /// Stored counter, not computed from any collection in this class.
    /// </summary>
    public int ApplicationCount { get; set; }
    public DateTime? PostedAtUtc { get; set; }
    public DateTime? ClosedAtUtc { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

// M3 : EmailGabarit + SignatureCourriel
public sealed class EmailGabarit
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
    public string Category { get; set; } = "";
    public bool IsHtml { get; set; } = true;
    public string? OwnerEmail { get; set; }  // null = partagé admin
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class SignatureCourriel
{
    public Guid Id { get; set; }
    public string UserEmail { get; set; } = "";  // 'default' = signature partagée admin
    public string? Html { get; set; }
    public string? Text { get; set; }
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

// F3 : Représentant + ProspectRepresentant + CommissionReleve.
// Un représentant commercial est un Vendor déjà existant dans ton modèle ;
// on lui greffe les contrôles de commission.
public sealed class Representante
{
    public Guid Id { get; set; }
    public Guid VendorId { get; set; }   // lien vers le Vendor de ton modèle
    public Vendor? Vendor { get; set; }
    public string FullName { get; set; } = "";
    public string? Email { get; set; }
    /// <summary>
    /// Defaults to the local DateTime.Today at construction, unlike the UTC timestamps used
    /// elsewhere in this file.
    /// </summary>
    public DateTime EffectiveDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Rates are stored as percentages (25 and 15), not fractions, next to Phase1Months (default
    /// 12); the entity only stores them.
    /// </summary>
    public decimal RatePhase1Percent { get; set; } = 25m;
    public decimal RatePhase2Percent { get; set; } = 15m;
    public int Phase1Months { get; set; } = 12;
    public bool IsActive { get; set; } = true;
    public string? Neq { get; set; }
    public string? GstNumber { get; set; }
    public string? QstNumber { get; set; }
    public string? ExpenseAccountNumber { get; set; }
    public string? OneTimeKeywords { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class ProspectRepresentant
{
    public Guid Id { get; set; }
    /// <summary>
    /// RepresentanteId has no navigation property here, unlike on CommissionReleve.
    /// </summary>
    public Guid RepresentanteId { get; set; }
    public string CompanyName { get; set; } = "";
    public string CompanyKey { get; set; } = "";  // pour matching anti-doublon
    public string? ContactName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? EmailDomain { get; set; }
    public DateTime RegisteredAtUtc { get; set; }
    public Guid? CustomerId { get; set; }  // lien vers Customer converti
    public DateTime? FirstBillingDate { get; set; }
    public DateTime? End25Date { get; set; }
    public DateTime? TerminatedDate { get; set; }
    /// <summary>
    /// Status is a free string defaulting to "Inscrit", not an enum.
    /// </summary>
    public string Status { get; set; } = "Inscrit";
}

public sealed class CommissionReleve
{
    public Guid Id { get; set; }
    public Guid RepresentanteId { get; set; }
    public Representante? Representante { get; set; }
    /// <summary>
    /// The statement month is stored as a full DateTime.
    /// </summary>
    public DateTime Month { get; set; }
    public decimal BaseAmount { get; set; }
    public decimal Commission { get; set; }
    public decimal Deductions { get; set; }
    public decimal CarriedIn { get; set; }
    public decimal NetPayable { get; set; }
    public decimal CarriedOut { get; set; }
    /// <summary>
    /// Per-line detail kept as JSON text, defaulting to an empty JSON array so it parses even
    /// before any line is written.
    /// </summary>
    public string LinesJson { get; set; } = "[]";
    public Guid? VendorBillId { get; set; }  // bill générée au versement
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

// M4 : AppelVente (5th_CallCenter intégré CRM)
public sealed class AppelVente
{
    public Guid Id { get; set; }
    public Guid? LeadId { get; set; }
    public Guid? CustomerId { get; set; }
    public string UserEmail { get; set; } = "";
    public string Number { get; set; } = "";
    /// <summary>
    /// Direction is a free string defaulting to "sortant"; LeadId and CustomerId are both optional
    /// ids without navigation properties.
    /// </summary>
    public string Direction { get; set; } = "sortant";
    public DateTime CalledAtUtc { get; set; } = DateTime.UtcNow;
    public int? DurationSec { get; set; }
    public string? Outcome { get; set; }
    public string? Notes { get; set; }
}

// R2 — restauration : calculs exacts. Le rabais du ticket est réparti au prorata des lignes
// (arrondi à 2 décimales) et le reliquat d'arrondi est porté sur la plus grande ligne.
// Les taxes sont calculées ligne par ligne sur la base après rabais.
public static class RestaurantMath
{
    public static decimal[] RepartirRabais(IReadOnlyList<decimal> lignes, decimal rabais)
    {
        var parts = new decimal[lignes.Count];
        decimal total = lignes.Sum();
        // A non-positive discount or total returns all-zero shares; this also covers an empty
        // list, where indexing parts afterwards would fail.
        if (rabais <= 0m || total <= 0m) return parts;
        decimal cumul = 0m;
        int plusGrande = 0;
        for (int i = 0; i < lignes.Count; i++)
        {
            parts[i] = Math.Round(rabais * lignes[i] / total, 2, MidpointRounding.AwayFromZero);
            cumul += parts[i];
            // Strict comparison keeps the earliest index among equal largest lines.
            if (lignes[i] > lignes[plusGrande]) plusGrande = i;
        }
        parts[plusGrande] = Math.Min(lignes[plusGrande], parts[plusGrande] + (rabais - cumul));
        return parts;
    }

    /// <summary>
    /// GST and QST are each rounded to cents away from zero on their own, and a disabled tax yields
    /// zero. Example: 10.00 at rates 0.05 and 0.09975 gives 0.50 and 1.00.
    /// </summary>
    public static (decimal gst, decimal qst) Taxes(decimal montant, decimal gstRate, decimal qstRate, bool chargeGst, bool chargeQst)
    {
        decimal gst = chargeGst ? Math.Round(montant * gstRate, 2, MidpointRounding.AwayFromZero) : 0m;
        decimal qst = chargeQst ? Math.Round(montant * qstRate, 2, MidpointRounding.AwayFromZero) : 0m;
        return (gst, qst);
    }

    public static void Recalculer(RestaurantOrder o, decimal gstRate, decimal qstRate, bool chargeGst, bool chargeQst)
    {
        // Sorting by LineNumber fixes which line receives the discount remainder, so the result
        // does not depend on the storage order of Items.
        var lignes = o.Items.OrderBy(i => i.LineNumber).ToList();
        decimal sousTotal = 0m;
        foreach (var it in lignes)
        {
            // Each line's own discount is subtracted before rounding to cents.
            it.LineSubtotal = Math.Round(it.UnitPrice * it.Quantity - it.Discount, 2, MidpointRounding.AwayFromZero);
            sousTotal += it.LineSubtotal;
        }
        o.Subtotal = Math.Round(sousTotal, 2, MidpointRounding.AwayFromZero);
        // The order discount is rounded and clamped to 0..Subtotal before it is spread, and the
        // clamped value is written back onto the order.
        o.Discount = Math.Min(Math.Round(Math.Max(0m, o.Discount), 2, MidpointRounding.AwayFromZero), o.Subtotal);
        // Tip is only floored at zero and rounded; it stays out of every taxable base and is added
        // to Total alone.
        o.Tip = Math.Round(Math.Max(0m, o.Tip), 2, MidpointRounding.AwayFromZero);

        decimal[] partRabais = RepartirRabais(lignes.Select(i => i.LineSubtotal).ToList(), o.Discount);
        decimal gstTot = 0m, qstTot = 0m;
        for (int i = 0; i < lignes.Count; i++)
        {
            decimal baseTaxable = lignes[i].LineSubtotal - partRabais[i];
            (decimal g, decimal q) = Taxes(baseTaxable, gstRate, qstRate, chargeGst, chargeQst);
            // LineTax comes from DocumentMath.TaxFor while the order GST and QST totals come from
            // Taxes; they are separate calls on the same base.
            lignes[i].LineTax = DocumentMath.TaxFor(baseTaxable, true, gstRate, qstRate, chargeGst, chargeQst);
            lignes[i].LineTotal = Math.Round(baseTaxable + lignes[i].LineTax, 2, MidpointRounding.AwayFromZero);
            gstTot += g;
            qstTot += q;
        }
        // Order tax totals sum per-line rounded amounts, so they can differ by a cent from taxing
        // the discounted subtotal in one go.
        o.GstTotal = gstTot;
        o.QstTotal = qstTot;
        o.TaxTotal = gstTot + qstTot;
        // Total is rebuilt from the clamped subtotal, discount and tip plus the summed taxes, not
        // from the LineTotal values.
        o.Total = Math.Round(o.Subtotal - o.Discount + o.TaxTotal + o.Tip, 2, MidpointRounding.AwayFromZero);
    }
}

// R2 — journal de ventes restaurant, chaîné SHA-256 (Seal-only : aucune suppression ; une
// correction ou un remboursement ajoute une écriture de type Correction / Remboursement qui
// référence le numéro de séquence d'origine).
public sealed class RestaurantSalesJournalEntry
{
    public Guid Id { get; set; }
    public long Sequence { get; set; }
    public Guid OrderId { get; set; }
    public string OrderNumber { get; set; } = "";
    public string? InvoiceNumber { get; set; }
    /// <summary>
    /// ServiceDay is kept apart from OccurredAtUtc, so a sale can be grouped by service day rather
    /// than by its UTC timestamp.
    /// </summary>
    public DateTime ServiceDay { get; set; }
    public DateTime OccurredAtUtc { get; set; }
    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Gst { get; set; }
    public decimal Qst { get; set; }
    public decimal Tip { get; set; }
    public decimal Total { get; set; }
    public string? PaymentMethod { get; set; }
    /// <summary>
    /// PreviousHash and Hash hold the chain links as strings; neither is computed in this class.
    /// </summary>
    public string PreviousHash { get; set; } = "";
    public string Hash { get; set; } = "";
    /// <summary>
    /// EntryType is a free string defaulting to "Vente"; ReversesSequence is nullable so a sale
    /// entry can leave it empty.
    /// </summary>
    public string EntryType { get; set; } = "Vente";
    public long? ReversesSequence { get; set; }
    public string? Reason { get; set; }
    public string? ActorEmail { get; set; }
}
