/*
 * Describes a recurring invoice: a customer, a frequency, start, end and next-run dates, payment
 * terms, a currency and numbered lines with product, account and tax code links.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Modèle de facture récurrente : un client, des lignes et une fréquence ; la prochaine génération avance d'une période à chaque facture.</summary>
public sealed class RecurringInvoiceTemplate
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public Guid CustomerId { get; set; }
    public RecurringFrequency Frequency { get; set; } = RecurringFrequency.Monthly;
    public RecurringStatus Status { get; set; }
    public DateTime StartDate { get; set; } = DateTime.Today;
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// Defaults to today, so a new template's first run date is the day it is created.
    /// </summary>
    public DateTime NextRunDate { get; set; } = DateTime.Today;
    public DateTime? LastRunDate { get; set; }
    public int PaymentTermsDays { get; set; } = 30;
    public string Currency { get; set; } = "CAD";
    public string? Notes { get; set; }
    public List<RecurringInvoiceLine> Lines { get; set; } = new();
}

public sealed class RecurringInvoiceLine
{
    public Guid Id { get; set; }
    public int LineNumber { get; set; }
    public Guid? ProductId { get; set; }
    public Guid? AccountId { get; set; }
    public Guid? TaxCodeId { get; set; }
    public string Description { get; set; } = "";
    /// <summary>
    /// Defaults to one, so a new line bills one unit at UnitPrice.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
}
