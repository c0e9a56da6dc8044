/*
 * Holds one payment-plan installment for display, with computed strings for the title, the detail
 * line and the amount, plus an overdue flag.
 */
using System;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Vue d'une échéance (jalon planifié ou échéance facturée).</summary>
public sealed record EcheanceDto(
    Guid PlanId, string PlanNumber, string PlanName,
    PaymentPlanMode Mode,
    Guid CustomerId, string CustomerName,
    Guid JalonId, int Sequence, string? Label,
    DateTime DueDate, decimal Amount, decimal Solde,
    string Etat, string EtatFr,
    Guid? InvoiceId, string? InvoiceNumber)
{
    public string Titre => $"{CustomerName} — {Label}";
    public string Detail => $"{PlanNumber} · {(Mode == PaymentPlanMode.ProgressiveBilling ? "à facturer" : "à payer")} le {DueDate:yyyy-MM-dd} · {EtatFr}";
    /// <summary>
    /// Shows the remaining balance when it is positive, otherwise the full amount: Solde 0 with
    /// Amount 500 displays 500 as currency.
    /// </summary>
    public string MontantTexte => (Solde > 0 ? Solde : Amount).ToString("C2");
    /// <summary>
    /// Tests the raw state code, not the French label EtatFr.
    /// </summary>
    public bool EnRetard => Etat == "EnRetard";
}
