/*
 * Immutable positional records, each keyed by a Guid; record equality compares every field, not
 * only Id.
 */
using System;

namespace CyreNex.Mobile.Services;

public sealed record SalonAppointment(Guid Id, string CustomerName, string ServiceName, DateTime StartUtc, string Status, decimal Price);

public sealed record DaycareChild(Guid Id, string FullName, DateTime BirthDate, string ParentName);

/// <summary>
/// LastVisit is nullable, so a patient can exist with no recorded visit.
/// </summary>
public sealed record MedicalPatient(Guid Id, string FullName, string Insurer, DateTime? LastVisit);

public sealed record CcqEntry(Guid Id, string TradeName, DateTime WeekOf, decimal Hours, decimal GrossPay);
