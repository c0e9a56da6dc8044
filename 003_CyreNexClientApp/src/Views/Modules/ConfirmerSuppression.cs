using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Demande de confirmation avant une suppression définitive : vrai seulement par le bouton de confirmation.</summary>
internal static class ConfirmerSuppression
{
    public static async Task<bool> DemanderAsync(Control owner, string titre, string message, string confirmer) =>
        TopLevel.GetTopLevel(owner) is Window fenetre
        && await new ConfirmDialog(titre, message, confirmer, "Annuler").ShowDialog<bool>(fenetre);
}
