using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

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
}
