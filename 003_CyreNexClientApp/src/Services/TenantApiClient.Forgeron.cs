using CyreNex.Shared.Dtos.Automations;

namespace CyreNex.Client.App.Services;

/// <summary>Centre d'automatisation : réglages, exécution à la demande.</summary>
public partial class TenantApiClient
{
    public async Task<AutomationConfigDto> GetAutomationConfigAsync() =>
        await GetTenantAsync<AutomationConfigDto>("automations/config") ?? new AutomationConfigDto();

    /// <summary>Enregistre les réglages ; rend ceux que le serveur garde.</summary>
    public Task<AutomationConfigDto> UpdateAutomationConfigAsync(AutomationConfigDto config) =>
        SendTenantAsync<AutomationConfigDto>(HttpMethod.Put, "automations/config", config);

    /// <summary>Lance une automatisation tout de suite ; <paramref name="force"/> passe outre l'heure programmée.</summary>
    public Task<AutomationJobRunDto> RunAutomationJobNowAsync(string name, bool force) =>
        SendTenantAsync<AutomationJobRunDto>(HttpMethod.Post, $"automations/jobs/{Uri.EscapeDataString(name)}/run?force={(force ? "true" : "false")}");
}
