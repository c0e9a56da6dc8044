using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// À l'ouverture du module : comptes, cibles et posts lus comme le fait « ↻ Actualiser », et une ligne lisible pour
/// chacun (cible colorée selon qu'elle publie seule ou non, titre et statut du post, compte et son état, avec son bouton
/// « 🗑 Déconnecter »).
/// </summary>
public partial class SocialMediaView
{
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        AccountsCheckList.ItemTemplate ??= new FuncDataTemplate<TargetRow>((t, _) =>
            new TextBlock { Text = t.Label + (t.CanPublish ? "" : " — publication manuelle"), Foreground = t.Brush, Margin = new Thickness(0, 3) });
        PostsList.ItemTemplate ??= new FuncDataTemplate<PostCard>((p, _) => new TextBlock { Text = p.Title, Margin = new Thickness(0, 6) });
        AccountsList.ItemTemplate ??= new FuncDataTemplate<AccountCard>((a, _) =>
        {
            // The card's button hands its AccountCard (DataContext) to OnRemoveAccount.
            var deconnecter = new Button { Content = "🗑 Déconnecter", Classes = { "ghost" } };
            deconnecter.Click += OnRemoveAccount;
            return new StackPanel
            {
                Orientation = Orientation.Horizontal, Spacing = 14, Margin = new Thickness(0, 6),
                Children = { new TextBlock { Text = $"{a.Name}   {a.Badge}", VerticalAlignment = VerticalAlignment.Center }, deconnecter },
            };
        });
        _ = RefreshAllAsync();
    }
}
