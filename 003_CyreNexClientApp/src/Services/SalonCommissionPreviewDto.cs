using System;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Preview-DTO für die Provisionsvorschau eines Mitarbeiters im Abrechnungszeitraum.
/// </summary>
public sealed record SalonCommissionPreviewDto(
 Guid EmployeeId,
 DateTime PeriodStart,
 DateTime PeriodEnd,
 int AppointmentCount,
 decimal ServicesRevenue,
 decimal CommissionAmount,
 decimal TipsTotal,
 decimal TotalPayout);
