namespace CyreNex.Tenant.Domain.Entities;

/// <summary>T4 slip of an employee, attached to a TaxFiling.</summary>
public sealed class T4Slip
{
    public Guid Id { get; set; }
    /// <summary>
    /// Many slips can point to one filing.
    /// </summary>
    public Guid TaxFilingId { get; set; }
    public string EmployeeName { get; set; } = "";
    /// <summary>
    /// SIN is held as text, so leading zeros are kept.
    /// </summary>
    public string EmployeeSin { get; set; } = "";
    public string? Address { get; set; }
    public decimal EmploymentIncome { get; set; }
    public decimal IncomeTaxDeducted { get; set; }
    public decimal CppContributions { get; set; }
    public decimal EiPremiums { get; set; }
    public decimal QppContributions { get; set; }
    public decimal QpipPremiums { get; set; }
    /// <summary>
    /// Pension adjustment is stored alongside the deductions above.
    /// </summary>
    public decimal PensionAdjustment { get; set; }
    /// <summary>Box 70 code.</summary>
    public string? Box70Code { get; set; }

    /// <summary>Navigation back to the TaxFiling (supports multiple T4 slips per filing).</summary>
    public TaxFiling? TaxFiling { get; set; }
}
