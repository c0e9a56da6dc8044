/*
 * Wraps an Invoice for display in a list, turning its fields into formatted text plus a status
 * badge label and colour. Both the label and the colour use a computed late check: a Sent or
 * PartiallyPaid invoice whose due date is before today and whose amount paid is below its total is
 * shown as late, without changing its stored status. Each value is recomputed from the wrapped
 * invoice every time it is read.
 */
using System.Globalization;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Ligne d'affichage pour une facture, exposée comme classe nommée.</summary>
public sealed class InvoiceRow
{
    public Invoice Invoice { get; }
    public string  Number       => Invoice.Number;
    /// <summary>
    /// Shows an em dash when there is no customer or the name is null, so the column is never
    /// empty.
    /// </summary>
    public string? CustomerName => Invoice.Customer?.Name ?? "—";
    public string  IssueDateText => Invoice.IssueDate.ToString("yyyy-MM-dd");
    /// <summary>
    /// Always formats with the fr-CA culture, whatever the current UI culture is.
    /// </summary>
    public string  TotalText    => Invoice.Total.ToString("C2", CultureInfo.GetCultureInfo("fr-CA"));

    /// <summary>True si la facture est en retard : non-payée + dateEchéance passée.</summary>
    private bool EnRetard => (Invoice.Status == InvoiceStatus.Sent || Invoice.Status == InvoiceStatus.PartiallyPaid)
                             && Invoice.DueDate.Date < DateTime.Today
                             && Invoice.AmountPaid < Invoice.Total;

    /// <summary>Libellé FR du statut avec traitement spécial "En retard" calculé.</summary>
    public string StatusFr
    {
        get
        {
            // Any status not listed falls back to its enum name.
            return Invoice.Status switch
            {
                InvoiceStatus.Draft          => "Brouillon",
                InvoiceStatus.Sent           => EnRetard ? "En retard" : "Envoyée",
                InvoiceStatus.PartiallyPaid  => EnRetard ? "Partielle · en retard" : "Partielle",
                InvoiceStatus.Paid           => "Payée",
                InvoiceStatus.Overdue        => "En retard",
                InvoiceStatus.Cancelled           => "Annulée",
                _ => Invoice.Status.ToString(),
            };
        }
    }

    /// <summary>Couleur de fond du badge statut.</summary>
    public IBrush StatusBrush
    {
        get
        {
            // The late check runs first, so a late Sent or PartiallyPaid invoice turns red instead
            // of blue or orange.
            if (EnRetard) return Brush.Parse("#E74C3C");
            return Invoice.Status switch
            {
                InvoiceStatus.Paid          => Brush.Parse("#27AE60"),
                InvoiceStatus.Overdue       => Brush.Parse("#E74C3C"),
                InvoiceStatus.PartiallyPaid => Brush.Parse("#E67E22"),
                InvoiceStatus.Sent          => Brush.Parse("#2980B9"),
                InvoiceStatus.Cancelled          => Brush.Parse("#95A5A6"),
                _ => Brush.Parse("#7F8C8D"),
            };
        }
    }

    public InvoiceRow(Invoice i) { Invoice = i; }
}
