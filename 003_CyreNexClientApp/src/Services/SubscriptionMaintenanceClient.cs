using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Résultat d'un lot de facturation des abonnements : nombre de factures créées.</summary>
public sealed record SubscriptionRunResult(int InvoicesCreated);

/// <summary>Résultat de la facturation d'un abonnement : la facture enregistrée et l'état du mail.</summary>
public sealed record SubscriptionBillResponse(
    Guid InvoiceId,
    string InvoiceNumber,
    InvoiceStatus InvoiceStatus,
    decimal Subtotal,
    decimal TaxTotal,
    decimal Total,
    DateTime PeriodStart,
    DateTime PeriodEnd,
    bool EmailSent,
    string EmailStatus,
    Subscription? Subscription);
