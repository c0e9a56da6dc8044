using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Demande de confirmation avant une suppression définitive : vrai seulement par le bouton de confirmation.</summary>
internal static class ConfirmerSuppression
{
    public static async Task<bool> DemanderAsync(Control owner, string titre, string message, string confirmer)
    {
        if (TopLevel.GetTopLevel(owner) is not Window fenetre) return false;
        var dlg = new Window
        {
            Title = titre, Width = 440, SizeToContent = SizeToContent.Height, ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        var non = new Button { Content = "Annuler", Classes = { "ghost" } };
        var oui = new Button { Content = confirmer, Classes = { "primary" } };
        non.Click += (_, _) => dlg.Close(false);
        oui.Click += (_, _) => dlg.Close(true);
        dlg.Content = new StackPanel
        {
            Margin = new Thickness(24), Spacing = 14,
            Children =
            {
                new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { non, oui } }
            }
        };
        return await dlg.ShowDialog<bool>(fenetre);
    }
}
