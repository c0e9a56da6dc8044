using System.Net.Http;
using Avalonia.Controls;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Écran des champs personnalisés (module CustomFields) : ici, la lecture des refus du serveur que le panneau partage.</summary>
public partial class CustomFieldsView : UserControl
{
    /// <summary>Le message français <c>{ error }</c> d'une réponse refusée, sinon son statut ; vide pour un succès.</summary>
    public static async Task<string> HttpErrorAsync(HttpResponseMessage resp)
    {
        try { await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp); return ""; }
        catch (ApiRefusException ex) { return ex.Message; }
    }
}
