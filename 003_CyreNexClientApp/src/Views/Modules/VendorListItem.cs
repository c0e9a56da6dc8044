using System;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Row wrapper for the fournisseurs list so we can show an activity-colored pill alongside
/// the vendor name. The actual <see cref="Vendor"/> entity stays intact so existing code
/// keeps reading <c>v.Name</c> etc. just fine.
/// </summary>
public sealed class VendorListItem
{
    public Vendor Vendor { get; init; } = null!;

    /// <summary>Sum of UNPAID supplier bills (bills created, not totally paid). Used to drive a (—) when zero.</summary>
    public decimal Balance { get; init; }

    public string BalanceDisplay
    {
        get
        {
            // A zero or negative balance shows the dash, not an amount.
            return Balance > 0m ? Balance.ToString("C2") : "—";
        }
    }

    public IBrush BalanceBrush => Balance > 0m
        ? Brush.Parse("#E74C3C")
        : Brush.Parse("#5A6675");

    /// <summary>Creation date of the most recent SupplierBill for this vendor, or null when never billed.</summary>
    public DateTime? LastBillDate { get; init; }

    public string LastActivityDisplay
    {
        get
        {
            if (LastBillDate is not { } date) return "Jamais facturé";
            // Only calendar dates are compared, so a bill from late yesterday still counts as 1
            // day. A future bill date gives a negative count and the "Prévue" text.
            var days = (int)(DateTime.Today - date.Date).TotalDays;
            // Integer division truncates, so 8 days shows "1 sem.", 31 shows "4 sem.", 32 shows "1
            // mois" and 365 shows "12 mois".
            return days switch
            {
                < 0 => $"Prévue dans {-days} jour{(days == -1 ? "" : "s")}",
                0 => "Aujourd'hui",
                1 => "Hier",
                <= 7 => $"Il y a {days} jours",
                <= 31 => $"Il y a {days / 7} sem.",
                <= 365 => $"Il y a {days / 30} mois",
                _ => date.ToString("yyyy-MM-dd"),
            };
        }
    }

    public IBrush LastActivityBrush
    {
        get
        {
            if (LastBillDate is not { } date) return Brush.Parse("#95A5A6");
            // These colour bands do not line up with the text bands above, so 31 days reads "4
            // sem." but is no longer green.
            var days = (int)(DateTime.Today - date.Date).TotalDays;
            return days switch
            {
                <= 30 => Brush.Parse("#27AE60"),
                <= 90 => Brush.Parse("#1B2733"),
                <= 180 => Brush.Parse("#F39C12"),
                _ => Brush.Parse("#E74C3C"),
            };
        }
    }
}
