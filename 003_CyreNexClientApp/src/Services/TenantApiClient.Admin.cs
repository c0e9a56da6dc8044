/*
 * Calls the tenant API for user accounts, access profiles and the company profile, each method
 * building a relative path and an anonymous request body for the shared GetTenantAsync and
 * SendTenantAsync helpers. The four flag setters all go through DrapeauAsync, so they differ only
 * in the last path segment. Methods with nothing to return still type the reply as JsonElement?
 * and discard it.
 */
using System.Net.Http;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Appels nommés de l'administration : utilisateurs et accès, profil de l'entreprise.</summary>
public partial class TenantApiClient
{
    /// <summary>
    /// The null-forgiving operator only silences the compiler: if the helper yields null, the
    /// caller gets null despite the non-nullable return type. The same holds for
    /// ListerProfilsAsync.
    /// </summary>
    public async Task<ListeUtilisateurs> ListerUtilisateursAsync() => (await GetTenantAsync<ListeUtilisateurs>("users"))!;
    public async Task<ProfilsUtilisateurs> ListerProfilsAsync() => (await GetTenantAsync<ProfilsUtilisateurs>("users/profiles"))!;

    /// <summary>Crée le compte ; le serveur refuse au-delà du nombre d'utilisateurs de la licence et rend le mot de passe provisoire.</summary>
    public Task<ResultatMotDePasse> CreerUtilisateurAsync(string nom, string courriel, string role, string? gabarit, int[]? modules, bool tous) =>
        SendTenantAsync<ResultatMotDePasse>(HttpMethod.Post, "users", new { fullName = nom, email = courriel, role, gabarit, modules, tousLesModules = tous });

    /// <summary>
    /// Role, module list, all-modules flag and active state are sent together in one PUT; the email
    /// address is not part of the body, so this call cannot change it.
    /// </summary>
    public Task ModifierUtilisateurAsync(Guid id, string nom, string role, int[] modules, bool tous, bool actif) =>
        SendTenantAsync<JsonElement?>(HttpMethod.Put, $"users/{id}", new { fullName = nom, role, modules, tousLesModules = tous, isActive = actif });

    public Task CreerGabaritAsync(string nom, string? description, int[] modules) =>
        SendTenantAsync<JsonElement?>(HttpMethod.Post, "users/templates", new { nom, description, modules });

    /// <summary>
    /// No body is sent: the user id in the path is all the server receives.
    /// </summary>
    public Task<ResultatMotDePasse> ReinitialiserMotDePasseAsync(Guid id) =>
        SendTenantAsync<ResultatMotDePasse>(HttpMethod.Post, $"users/{id}/reset-password");

    public Task DefinirActifUtilisateurAsync(Guid id, bool valeur) => DrapeauAsync(id, "active", valeur);
    public Task DefinirDeuxFacteursRequisAsync(Guid id, bool valeur) => DrapeauAsync(id, "two-factor-required", valeur);
    public Task DefinirJournalRenforceAsync(Guid id, bool valeur) => DrapeauAsync(id, "enhanced-journal", valeur);
    public Task DefinirVueRestreinteAsync(Guid id, bool valeur) => DrapeauAsync(id, "restricted-view", valeur);

    /// <summary>
    /// The flag name becomes the last path segment, so DefinirVueRestreinteAsync(id, true) sends a
    /// PUT to users/{id}/restricted-view with a body whose value property is true.
    /// </summary>
    private Task DrapeauAsync(Guid id, string drapeau, bool valeur) =>
        SendTenantAsync<JsonElement?>(HttpMethod.Put, $"users/{id}/{drapeau}", new { value = valeur });

    /// <summary>Le profil de l'entreprise ; null quand le serveur n'en tient aucun.</summary>
    public Task<CompanyProfile?> GetCompanyAsync() => GetTenantAsync<CompanyProfile>("company");

    /// <summary>
    /// Unlike GetCompanyAsync, the reply is typed non-nullable: the saved profile is expected back.
    /// </summary>
    public Task<CompanyProfile> SaveCompanyAsync(CompanyProfile profil) => SendTenantAsync<CompanyProfile>(HttpMethod.Put, "company", profil);
}
