namespace CyreNex.Shared.Auth;

/// <summary>
/// First-step login: license key + username + password.
/// </summary>
public sealed record LoginRequest(
    string LicenseKey,
    string Email,
    string Password);
