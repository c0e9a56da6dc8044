/*
 * Carries an access token with its UTC expiry, the tenant, license tier, enabled modules and user
 * details, plus flags for required follow-up steps.
 */
using System.Text.Json.Serialization;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;

namespace CyreNex.Shared.Auth;

/// <summary>
/// EnabledModules goes through ModuleIdArrayConverter in JSON, and the three trailing flags are
/// false when a constructor call leaves them out.
/// </summary>
public sealed record LoginResponse(
    string AccessToken,
    DateTime ExpiresAtUtc,
    Guid TenantId,
    string TenantName,
    LicenseTier Tier,
    [property: JsonConverter(typeof(ModuleIdArrayConverter))] ModuleId[] EnabledModules,
    UserInfo User,
    bool IsOwner = false,
    bool MustChangePassword = false,
    bool TwoFactorSetupRequired = false);
