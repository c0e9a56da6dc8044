/*
 * Displays the temporary password of a newly created or reset user once, in a fixed-size window
 * with a copy button and a single closing button. Everything is built in the constructor:
 * reinitialisation switches the title and heading between the reset and creation wording, the
 * password goes into a large selectable text block inside a bordered frame, and an amber notice
 * follows. The password is held only by that text block and the copy handler's closure, and
 * nothing is returned to the caller.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views;

/// <summary>Affiche une seule fois le mot de passe provisoire d'un utilisateur créé ou réinitialisé.</summary>
public sealed class MotDePasseProvisoireDialog : Window
{
    /// <summary>
    /// reinitialisation defaults to false, which gives the creation wording; nomUtilisateur and
    /// courriel appear only in a note line above the password.
    /// </summary>
    public MotDePasseProvisoireDialog(string nomUtilisateur, string courriel, string motDePasse, bool reinitialisation = false)
    {
        var pal = AccesUi.P;
        Title = reinitialisation ? "Mot de passe réinitialisé" : "Utilisateur créé";
        Width = 600;
        Height = 470;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = AccesUi.Br(pal.SurfaceMuted);

        // Le mot de passe : gros, en mono, dans un cadre bien visible.
        var mdp = new SelectableTextBlock
        {
            Name = "MotDePasseProvisoire",
            Text = motDePasse,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 26,
            FontWeight = FontWeight.Bold,
            Foreground = AccesUi.Br(pal.TextPrimary),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 6)
        };
        // The frame wraps the password block, which stays selectable so the user can still copy it
        // by hand if the clipboard fails.
        var cadre = new Border
        {
            Background = AccesUi.Br(pal.SurfaceCard),
            BorderBrush = AccesUi.Br(pal.BorderStrong),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(16, 12),
            Child = mdp
        };

        var avis = new Border
        {
            Background = AccesUi.Br("#FFF4E0"),
            BorderBrush = AccesUi.Br("#D17B3F"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 10),
            Child = new TextBlock
            {
                Text = "À transmettre EN PERSONNE (jamais par courriel ni texto non protégé). " +
                       "L'utilisateur devra le changer à sa première connexion. " +
                       "Ce mot de passe ne sera plus jamais affiché : si vous le perdez, réinitialisez-le.",
                FontSize = 13,
                Foreground = AccesUi.Br("#7A4310"),
                TextWrapping = TextWrapping.Wrap
            }
        };

        var copier = new Button { Content = "📋  Copier le mot de passe" };
        copier.Classes.Add("ghost");
        copier.Padding = new Thickness(16, 8);
        // After a successful copy the label shows the confirmation for 1500 ms and then reverts.
        // Any exception, from the copy or the delay, replaces the label with a hint to select the
        // text instead, and that hint stays until the window closes.
        copier.Click += async (_, _) =>
        {
            try
            {
                await AccesUi.CopierAsync(copier, motDePasse);
                copier.Content = "✓ Copié";
                await Task.Delay(1500);
                copier.Content = "📋  Copier le mot de passe";
            }
            catch { copier.Content = "Copie impossible : sélectionnez le texte"; }
        };
        var ok = new Button { Content = "J'ai transmis le mot de passe" };
        ok.Classes.Add("ft-primary");
        ok.Padding = new Thickness(16, 8);
        // Closing is the only action here; nothing records whether the password was actually
        // passed on.
        ok.Click += (_, _) => Close();

        var panneau = new StackPanel { Margin = new Thickness(26, 22), Spacing = 14 };
        panneau.Children.Add(AccesUi.Titre(reinitialisation ? "🔑 Nouveau mot de passe provisoire" : "✅ Utilisateur créé"));
        panneau.Children.Add(AccesUi.Note($"{nomUtilisateur} · {courriel}"));
        panneau.Children.Add(AccesUi.Etiquette("MOT DE PASSE PROVISOIRE (affiché une seule fois)"));
        panneau.Children.Add(cadre);
        panneau.Children.Add(avis);
        panneau.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { copier, ok }
        });
        AccesUi.Preparer(this, panneau);
    }
}
