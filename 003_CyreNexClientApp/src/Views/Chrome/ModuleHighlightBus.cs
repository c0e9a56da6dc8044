namespace CyreNex.Client.App.Views.Chrome;

/// <summary>Annonce aux écrans d'un module que ses données ont changé et qu'ils doivent se relire.</summary>
public static class ModuleHighlightBus
{
    /// <summary>Module (clé) et route de l'écran à rafraîchir.</summary>
    public static event Action<string, string>? RefreshRequested;

    public static void RequestRefresh(string module, string route) => RefreshRequested?.Invoke(module, route);
}
