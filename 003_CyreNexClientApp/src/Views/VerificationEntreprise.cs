using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>Vérifie auprès du serveur que l'entreprise est configurée ; sinon, ouvre l'assistant de configuration.</summary>
public static class VerificationEntreprise
{
    /// <summary>Vrai si l'entreprise est configurée, y compris après l'assistant ; toujours vrai en mode serveur.</summary>
    public static async Task<bool> ConfigurationFaiteAsync(Avalonia.Controls.Window proprietaire)
    {
        // Server mode skips the check entirely, so no call is made and no wizard opens.
        if (AppState.Current.ServerMode?.ServerMode == true) return true;
        try
        {
            CompanyProfile? p = await new TenantApiClient(AppState.Current).GetCompanyAsync();
            // A missing profile counts as configured; only a profile that exists but is not
            // configured opens the wizard.
            if (p == null || p.IsConfigured) return true;
            var assistant = new CompanySetupWizard();
            await assistant.ShowDialog(proprietaire);
            CompanyProfile? sauve = assistant.SavedProfile;
            // Closing the wizard without saving leaves SavedProfile null, which yields false.
            return sauve != null && sauve.IsConfigured;
        }
        catch (Exception ex)
        {
            CrashGuard.Log("Verification de la configuration de l'entreprise", ex);
            // Any failure lets startup continue rather than blocking the user.
            return true;   // hors ligne ou erreur : on laisse passer (ne bloque pas)
        }
    }
}
