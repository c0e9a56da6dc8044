using System.Globalization;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Un abonnement dans la liste, et les libellés partagés avec l'historique de ses factures.</summary>
public sealed class SubscriptionRow
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public Subscription Subscription { get; }

    public SubscriptionRow(Subscription s) { Subscription = s; }

    public override string ToString()
    {
        var s = Subscription;
        var etat = s.Status switch { SubscriptionStatus.Active => "Actif", SubscriptionStatus.Paused => "En pause", SubscriptionStatus.Cancelled => "Annulé", _ => "Expiré" };
        return $"{s.Name} — {s.Customer?.Name} — {Money(s.MonthlyPrice, s.Currency)} par mois, {CycleLabel(s.BillingCycleMonths)} — {etat}"
            + (s.EndDate is { } fin ? $" (fin le {fin:yyyy-MM-dd})" : s.NextBillingDate is { } nd ? $" (prochaine facture le {nd:yyyy-MM-dd})" : "");
    }

    /// <summary>Montant à la québécoise ; une autre devise que le dollar canadien est nommée.</summary>
    public static string Money(decimal v, string? devise) => v.ToString("#,##0.00", Fr) + (devise is null or "" or "CAD" ? " $" : " " + devise);

    public static string CycleLabel(int mois) => mois switch
    {
        1 => "cycle mensuel",
        3 => "cycle trimestriel",
        12 => "cycle annuel",
        _ => $"cycle de {mois} mois",
    };

    /// <summary>Statut de la facture ; sans statut, la facture a été supprimée.</summary>
    public static string InvoiceStatusLabel(InvoiceStatus? s) => s switch
    {
        InvoiceStatus.Draft => "Brouillon",
        InvoiceStatus.Sent => "Envoyée",
        InvoiceStatus.PartiallyPaid => "Payée en partie",
        InvoiceStatus.Paid => "Payée",
        InvoiceStatus.Overdue => "En retard",
        InvoiceStatus.Cancelled => "Annulée",
        _ => "Supprimée",
    };
}
