/*
 * Extends the shared party record with a supplier's contact, address, currency, payment terms,
 * notes and tax number.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class Vendor : Party
{
    public string? ContactName { get; set; }
    public string? AddressLine1 { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string Currency { get; set; } = "CAD";
    public int PaymentTermsDays { get; set; } = 30;
    public string? Notes { get; set; }
    public string? TaxNumber { get; set; }
}
