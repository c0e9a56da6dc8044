using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Enrôlement OBLIGATOIRE de la double authentification : un administrateur a
/// exigé le 2FA pour ce compte ; tant que ce n'est pas fait, la shell refuse tout
/// le reste. La fenêtre est fermable pour quiconque (sinon on pourrait enfermer
/// l'unique administrateur hors de son propre logiciel).
/// </summary>
public sealed class Enrolement2FaDialog : Window
{
    public Enrolement2FaDialog()
    {
        Title = "Double authentification obligatoire";
        Width = 720;
        Height = 780;
        CanResize = true;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = AccesUi.Br(AccesUi.P.SurfaceMuted);

        var panneau = new StackPanel { Margin = new Thickness(24, 18), Spacing = 8 };
        panneau.Children.Add(AccesUi.Titre("🔐 Double authentification obligatoire"));
        panneau.Children.Add(AccesUi.Note(
            "Un administrateur exige la double authentification pour votre compte. " +
            "Configurez-la maintenant : tant qu'elle n'est pas active, le logiciel refuse tout le reste."));
        var deuxFacteurs = new CyreNex.Client.App.Views.Modules.TwoFactorAuthView();
        panneau.Children.Add(deuxFacteurs);
        var termine = new Button { Content = "J'ai terminé", HorizontalAlignment = HorizontalAlignment.Right };
        termine.Classes.Add("ghost");
        termine.Padding = new Thickness(16, 8);
        termine.Click += (_, _) => { if (deuxFacteurs.Activee) AppState.Current.TwoFactorSetupRequired = false; Close(); };
        panneau.Children.Add(termine);
        var defilement = new ScrollViewer { Content = panneau };
        Content = defilement;
    }
}
