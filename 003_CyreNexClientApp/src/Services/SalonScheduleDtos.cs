using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Journée d'un(e) employé(e) du salon : ses rendez-vous du jour et leurs totaux.</summary>
public sealed record SalonEmployeeScheduleDto(
    string Label,
    int AppointmentCount,
    int TotalMinutes,
    decimal TotalRevenue,
    List<SalonCalendarSlotDto> Slots);

/// <summary>Un rendez-vous dans la journée (heures locales du salon).</summary>
public sealed record SalonCalendarSlotDto(
    DateTime StartTime,
    DateTime EndTime,
    string CustomerName,
    string ServiceName,
    int DurationMinutes,
    SalonAppointmentStatus Status,
    decimal Price);
