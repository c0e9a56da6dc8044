using System.Net.Http;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class CustomFieldsView
{
    /// <summary>Le message français <c>{ error }</c> d'une réponse refusée (à défaut, son statut) ; vide sur un succès.</summary>
    public static async Task<string> HttpErrorAsync(HttpResponseMessage resp)
    {
        try { await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp); return ""; }
        catch (ApiRefusException ex) { return ex.Message; }
    }
}
