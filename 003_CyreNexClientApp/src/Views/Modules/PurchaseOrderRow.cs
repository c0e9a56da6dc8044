/*
 * Wraps one purchase order for the list views and computes display values on each read from that
 * order: a French status label, a colour string and brush chosen by status, a yyyy-MM-dd date, the
 * supplier name and a currency-formatted total.
 */
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Ligne d'un bon de commande dans les listes : numéro, date, statut en français et sa couleur, montant.</summary>
public sealed class PurchaseOrderRow(PurchaseOrder po)
{
    public PurchaseOrder Order { get; } = po;
    public Guid Id => Order.Id;
    public string Number => Order.Number;
    public DateTime Date => Order.IssueDate;
    public decimal Amount => Order.Total;
    /// <summary>
    /// A status with no French label here falls back to its enum name, so the row still shows text.
    /// </summary>
    public string Status => Order.Status switch
    {
        PurchaseOrderStatus.Draft => "Brouillon",
        PurchaseOrderStatus.Sent => "Envoyé",
        PurchaseOrderStatus.PartiallyReceived => "Reçu en partie",
        PurchaseOrderStatus.Received => "Reçu",
        PurchaseOrderStatus.Cancelled => "Annulé",
        _ => Order.Status.ToString(),
    };
    /// <summary>
    /// Sent and partially received share one colour, and Draft takes the default branch.
    /// </summary>
    public string StatusColor => Order.Status switch
    {
        PurchaseOrderStatus.Received => "#27AE60",
        PurchaseOrderStatus.PartiallyReceived or PurchaseOrderStatus.Sent => "#2980B9",
        PurchaseOrderStatus.Cancelled => "#E74C3C",
        _ => "#7F8C8D",
    };
    public string OrderDateText => Date.ToString("yyyy-MM-dd");
    public string StatusFr => Status;
    /// <summary>
    /// Brush.Parse runs on every read, so each access builds a new brush from StatusColor.
    /// </summary>
    public IBrush StatusBrush => Brush.Parse(StatusColor);
    /// <summary>
    /// An order without a loaded Vendor shows an empty supplier name.
    /// </summary>
    public string SupplierName => Order.Vendor?.Name ?? "";
    public string TotalText => Amount.ToString("C2");
}
