/*
 * Two positional records with value equality carry backup data, and neither adds any behavior.
 */
using System;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Nullable members such as CompletedAtUtc and ErrorMessage may be null, so readers must check
/// them.
/// </summary>
public sealed record BackupRecordDto(
    Guid Id,
    string Kind,
    string Status,
    string FileName,
    long FileSizeBytes,
    string? Sha256Hash,
    bool Encrypted,
    DateTime StartedAtUtc,
    DateTime? CompletedAtUtc,
    double? DurationSeconds,
    string? ErrorMessage,
    DateTime? RestoredAtUtc,
    string? RestoredByEmail,
    DateTime? PurgedAtUtc,
    bool Disponible);

/// <summary>
/// TermineeUtc and SauvegardePrealableId are nullable.
/// </summary>
public sealed record EtatRestaurationDto(
    Guid JobId,
    string Etape,
    string Message,
    DateTime DebuteeUtc,
    DateTime? TermineeUtc,
    Guid? SauvegardePrealableId,
    bool DonneesOrigineRetablies,
    Guid BackupId);
