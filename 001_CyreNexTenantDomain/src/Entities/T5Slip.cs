/*
 * Holds one recipient's T5 amounts for a TaxFiling: eligible dividends and other dividends each
 * have actual, taxable and tax-credit figures, with interest income beside them.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>T5 slip (dividends/interest) of a recipient, attached to a TaxFiling.</summary>
public sealed class T5Slip
{
    public Guid Id { get; set; }
    /// <summary>
    /// Foreign key to the owning TaxFiling; several slips can point to the same filing.
    /// </summary>
    public Guid TaxFilingId { get; set; }
    public string RecipientName { get; set; } = "";
    public string RecipientSin { get; set; } = "";
    public decimal ActualEligibleDividends { get; set; }
    public decimal TaxableEligibleDividends { get; set; }
    public decimal DividendTaxCreditEligible { get; set; }
    public decimal ActualOtherDividends { get; set; }
    public decimal TaxableOtherDividends { get; set; }
    public decimal DividendTaxCreditOther { get; set; }
    public decimal InterestIncome { get; set; }

    /// <summary>Navigation back to the TaxFiling.</summary>
    public TaxFiling? TaxFiling { get; set; }
}
