using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Saisie d'un jalon / tranche d'un plan d'échéancier.</summary>
public sealed record JalonInputDto(
    string? Label, InstallmentKind Kind, decimal? Percent, decimal? Amount, DateTime DueDate);

/// <summary>Saisie d'un plan d'échéancier et de ses jalons.</summary>
public sealed record PlanInputDto(
    PaymentPlanMode Mode, Guid? QuoteId, Guid? InvoiceId, string? Name,
    int? ReminderDaysBefore, bool? AutoInvoice, string? Notes, List<JalonInputDto> Jalons);
