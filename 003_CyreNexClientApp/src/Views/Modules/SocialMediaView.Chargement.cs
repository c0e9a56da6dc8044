using Avalonia.Interactivity;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Comptes, cibles et posts lus à l'ouverture du module, comme le fait « ↻ Actualiser ».</summary>
public partial class SocialMediaView
{
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        _ = RefreshAllAsync();
    }
}
