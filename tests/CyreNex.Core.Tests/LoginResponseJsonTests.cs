/*
 * Checks how LoginResponse passes through System.Text.Json with web defaults. Enabled modules are
 * written as names under a camelCase property, and they are read back from names in any case or
 * from numbers, with unknown values skipped. A modules value that is not an array is refused.
 */
using System.Text.Json;
using CyreNex.Shared.Auth;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;
using Xunit;

namespace CyreNex.Core.Tests;

public class LoginResponseJsonTests
{
    /// <summary>
    /// The web defaults give camelCase names and case-insensitive property matching, which the
    /// literal JSON below depends on.
    /// </summary>
    static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    [Fact]
    public void Aller_retour_json_des_modules_par_leur_nom()
    {
        var user = new UserInfo(Guid.NewGuid(), "julie@acme.ca", new[] { "Owner" });
        var r = new LoginResponse("jeton", new DateTime(2025, 3, 1, 0, 0, 0, DateTimeKind.Utc), Guid.NewGuid(), "Acme", default(LicenseTier),
            new[] { ModuleId.Invoicing, ModuleId.Crm }, user, IsOwner: true);

        var json = JsonSerializer.Serialize(r, Web);
        var lu = JsonSerializer.Deserialize<LoginResponse>(json, Web)!;

        // Modules appear as names, not numbers, and keep their order.
        Assert.Contains("\"enabledModules\":[\"Invoicing\",\"Crm\"]", json);
        Assert.Equal(r.EnabledModules, lu.EnabledModules);
        Assert.Equal((r.AccessToken, r.ExpiresAtUtc, r.TenantId, r.TenantName, r.Tier, r.IsOwner), (lu.AccessToken, lu.ExpiresAtUtc, lu.TenantId, lu.TenantName, lu.Tier, lu.IsOwner));
        Assert.Equal((user.Id, user.Email), (lu.User.Id, lu.User.Email));
        Assert.Equal(user.Roles, lu.User.Roles);
    }

    /// <summary>
    /// "crm" matches Crm regardless of case, and both 5 and "5" map to Invoicing; unknown names,
    /// undefined numbers and true are dropped. A null list reads as an empty array.
    /// </summary>
    [Theory]
    [InlineData("[\"crm\", 5, \"5\", \"ModuleFutur\", \"9999\", 9999, true]", new[] { ModuleId.Crm, ModuleId.Invoicing, ModuleId.Invoicing })]
    [InlineData("null", new ModuleId[0])]
    public void Noms_en_toute_casse_ou_numeros_les_inconnus_ignores(string modules, ModuleId[] attendus)
        => Assert.Equal(attendus, JsonSerializer.Deserialize<LoginResponse>("{\"enabledModules\":" + modules + "}", Web)!.EnabledModules);

    /// <summary>
    /// A bare string in place of an array throws JsonException.
    /// </summary>
    [Fact]
    public void Modules_hors_tableau_refuses()
        => Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<LoginResponse>("{\"enabledModules\":\"Crm\"}", Web));
}
