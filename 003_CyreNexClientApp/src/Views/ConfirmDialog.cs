using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

namespace CyreNex.Client.App.Views;

/// <summary>Demande de confirmation : <c>ShowDialog&lt;bool&gt;</c> rend true sur le bouton d'action, false sinon.</summary>
public sealed class ConfirmDialog : Window
{
    public ConfirmDialog(string titre, string message, string ok, string annuler)
    {
        Title = titre;
        Width = 460;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var confirmer = new Button { Name = "Confirmer", Content = ok };
        confirmer.Classes.Add("primary");
        confirmer.Click += (_, _) => Close(true);
        var revenir = new Button { Name = "Annuler", Content = annuler };
        revenir.Click += (_, _) => Close(false);
        Content = new StackPanel
        {
            Margin = new Thickness(20),
            Spacing = 16,
            Children =
            {
                new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children = { revenir, confirmer },
                },
            },
        };
    }

    /// <summary>La même demande, attendue sur place : vrai sur le bouton d'action ; faux sinon, ou sans fenêtre parente.</summary>
    public static bool Show(Control owner, string titre, string message, string ok, string annuler) =>
        TopLevel.GetTopLevel(owner) is Window fenetre && Attendre(new ConfirmDialog(titre, message, ok, annuler).ShowDialog<bool>(fenetre));

    /// <summary>Fait tourner la boucle de l'interface jusqu'à la fin de la tâche (une boîte modale), puis rend son résultat.</summary>
    internal static T Attendre<T>(Task<T> tache)
    {
        var cadre = new DispatcherFrame();
        tache.ContinueWith(_ => Dispatcher.UIThread.Post(() => cadre.Continue = false), TaskScheduler.Default);
        Dispatcher.UIThread.PushFrame(cadre);
        return tache.GetAwaiter().GetResult();
    }
}
