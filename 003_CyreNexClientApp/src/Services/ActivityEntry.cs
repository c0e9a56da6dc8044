using System;

namespace CyreNex.Client.App.Services;

/// <summary>
/// A single activity log entry.
/// </summary>
public sealed record ActivityEntry(
    Guid Id,
    DateTime AtUtc,
    string UserEmail,
    string Action,
    string EntityType,
    string Description);
