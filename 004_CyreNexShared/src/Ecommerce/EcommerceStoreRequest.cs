/*
 * Immutable record holding one store's connection, credential and synchronization settings as a
 * single value.
 */
using System;

namespace CyreNex.Shared.Ecommerce;

/// <summary>
/// Records compare by value, so two requests are equal only when all thirteen parameters match.
/// </summary>
public sealed record EcommerceStoreRequest(
    string Name,
    string Provider,
    string StoreUrl,
    string? AccessToken,
    string? ApiSecret,
    string? ExternalLocationId,
    bool IsTestMode,
    bool AutoSyncEnabled,
    int SyncIntervalHours,
    bool AutoCreateCustomers,
    bool AutoCreateInvoices,
    DateTime? SyncSinceUtc,
    bool IsActive);
