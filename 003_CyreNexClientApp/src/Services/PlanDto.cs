using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyreNex.Client.App.Services;

// ============================================================= DTOs

public sealed record PlanDto(
    Guid Id,
    string Number,
    string Name,
    CyreNex.Tenant.Domain.Entities.PaymentPlanMode Mode,
    CyreNex.Tenant.Domain.Entities.PaymentPlanStatus Status,
    Guid CustomerId,
    string CustomerName,
    Guid? QuoteId,
    string? QuoteNumber,
    Guid? InvoiceId,
    string? InvoiceNumber,
    string Currency,
    decimal BaseAmount,
    decimal Facture,
    decimal ResteAFacturer,
    decimal Encaisse,
    decimal ResteAEncaisser,
    int ReminderDaysBefore,
    bool AutoInvoice,
    string? Notes,
    DateTime CreatedAtUtc,
    DateTime? ProchaineDate,
    string? ProchainLibelle,
    decimal? ProchainMontant,
    int EnRetard,
    List<JalonDto> Jalons)
{
    /// <summary>
    /// Display label joining number and name with a middle dot, e.g. "PP-12 · Travaux".
    /// </summary>
    public string Libelle => $"{Number} · {Name}";
    /// <summary>
    /// Only Active and Completed get their own labels; every other status value, including any added
    /// to the enum later, displays as "Annulé".
    /// </summary>
    public string StatutFr => Status switch
    {
        CyreNex.Tenant.Domain.Entities.PaymentPlanStatus.Active => "Actif",
        CyreNex.Tenant.Domain.Entities.PaymentPlanStatus.Completed => "Terminé",
        _ => "Annulé"
    };
    /// <summary>
    /// True only for the ProgressiveBilling (milestones) mode; any other mode reads as not milestone-based.
    /// </summary>
    public bool ParJalons => Mode == CyreNex.Tenant.Domain.Entities.PaymentPlanMode.ProgressiveBilling;
}
