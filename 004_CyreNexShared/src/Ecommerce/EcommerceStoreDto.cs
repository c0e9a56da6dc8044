using System;

namespace CyreNex.Shared.Ecommerce;

/// <summary>
/// A connected store as the server lists it: never its secrets, only a hint of the credential, and the month's
/// imported orders (count and total) computed from its orders.
/// </summary>
public sealed record EcommerceStoreDto(
    Guid Id,
    string Name,
    string Provider,
    string StoreUrl,
    string? AccountLabel,
    string? CredentialHint,
    bool IsActive,
    bool AutoSyncEnabled,
    int SyncIntervalHours,
    DateTime? LastSyncedAtUtc,
    string LastSyncStatus,
    string? LastSyncError,
    int OrdersImported,
    int OrdersMonthCount,
    decimal OrdersMonthTotal);
