using CyreNex.Shared.Dtos.Automations;

namespace CyreNex.Client.App.Services;

/// <summary>Les derniers réglages d'automatisation rendus par le serveur.</summary>
public static class AutomationConfigCache
{
    public static AutomationConfigDto? Current { get; private set; }

    public static void Set(AutomationConfigDto config) => Current = config;
}
