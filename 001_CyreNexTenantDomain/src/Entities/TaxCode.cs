/*
 * Defines a sales-tax code with its rate and jurisdiction, plus optional links to payable and
 * recoverable accounts.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class TaxCode
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public decimal Rate { get; set; }
    public string Jurisdiction { get; set; } = "";
    /// <summary>
    /// New codes default to recoverable and active.
    /// </summary>
    public bool IsRecoverable { get; set; } = true;
    public Guid? PayableAccountId { get; set; }
    public Guid? RecoverableAccountId { get; set; }
    public bool IsActive { get; set; } = true;
}
