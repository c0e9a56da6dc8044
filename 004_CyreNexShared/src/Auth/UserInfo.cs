namespace CyreNex.Shared.Auth;

/// <summary>
/// The signed-in user as the login returns it; Roles may be empty when the tenant has no role control.
/// </summary>
public sealed record UserInfo(Guid Id, string Email, string[] Roles);
