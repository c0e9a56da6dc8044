/*
 * Immutable records for API keys: the form a key is listed in, the request to create one, and the
 * reply once it is created.
 */
namespace CyreNex.Client.App.Services;

public sealed record ApiKeyDto(
    Guid Id,
    string Name,
    string Prefix,
    DateTime CreatedAtUtc,
    DateTime? ExpiresAtUtc,
    DateTime? LastUsedAtUtc,
    bool IsRevoked,
    string? CreatedByEmail,
    string? Notes);

public sealed record ApiKeyCreateRequest(
    string Name,
    DateTime? ExpiresAtUtc,
    string? Notes);

/// <summary>
/// Of these records, only this one carries PlaintextKey; ApiKeyDto holds just the Prefix.
/// </summary>
public sealed record ApiKeyCreatedResponse(
    Guid Id,
    string Name,
    string PlaintextKey,
    string Prefix,
    DateTime CreatedAtUtc,
    DateTime? ExpiresAtUtc);
