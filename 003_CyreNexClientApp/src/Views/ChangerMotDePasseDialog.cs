/*
 * Lets the signed-in user replace their password, either by choice or, when force is true, because
 * a temporary password must be changed. The constructor builds the fields, computes the minimum
 * length once from the admin check, and wires the buttons. The primary button runs ChangerAsync,
 * which validates locally and then sends the old and new passwords through TenantApiClient. On
 * success it sets Reussi, clears AppState.Current.MustChangePassword and closes; cancelling only
 * closes.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

public sealed partial class ChangerMotDePasseDialog : Window
{
    private readonly TextBox _ancien;
    private readonly TextBox _nouveau;
    private readonly TextBox _confirmer;
    private readonly TextBlock _erreur;
    /// <summary>
    /// Set true only after the server call succeeds; callers read it through Reussi once the window
    /// has closed.
    /// </summary>
    private bool _reussi;

    public ChangerMotDePasseDialog(bool force)
    {
        var pal = AccesUi.P;
        Title = "Changer mon mot de passe";
        Width = 520;
        // The extra 50 pixels in forced mode make room for the warning banner that only forced
        // mode adds.
        Height = force ? 520 : 470;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = AccesUi.Br(pal.SurfaceMuted);

        _ancien = new TextBox { Name = "AncienMotDePasse", PasswordChar = '•', FontSize = 15 };
        _nouveau = new TextBox { Name = "NouveauMotDePasse", PasswordChar = '•', FontSize = 15 };
        _confirmer = new TextBox { Name = "ConfirmerMotDePasse", PasswordChar = '•', FontSize = 15 };
        _erreur = AccesUi.Erreur();
        _ok = new Button { Content = "Changer le mot de passe" };
        _ok.Classes.Add("ft-primary");
        _ok.Padding = new Thickness(16, 8);

        // The minimum is 14 for administrators and 12 otherwise; the same value feeds both the
        // label and the check in ChangerAsync, so the two always agree.
        var min = CyreNex.Client.App.Services.AccesReserve.UtilisateurEstAdmin() ? 14 : 12;

        var panneau = new StackPanel { Margin = new Thickness(26, 22), Spacing = 6 };
        panneau.Children.Add(AccesUi.Titre("🔑 Changer mon mot de passe"));
        if (force)
        {
            panneau.Children.Add(new Border
            {
                Background = AccesUi.Br("#FFF4E0"),
                BorderBrush = AccesUi.Br("#D17B3F"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 8),
                Margin = new Thickness(0, 6),
                Child = new TextBlock
                {
                    Text = "Votre administrateur vous a remis un mot de passe provisoire. Choisissez maintenant le vôtre : l'ancien (le provisoire) est demandé une dernière fois.",
                    FontSize = 13,
                    Foreground = AccesUi.Br("#7A4310"),
                    TextWrapping = TextWrapping.Wrap
                }
            });
        }
        panneau.Children.Add(AccesUi.Etiquette(force ? "Mot de passe provisoire" : "Mot de passe actuel"));
        panneau.Children.Add(_ancien);
        panneau.Children.Add(AccesUi.Etiquette($"Nouveau mot de passe ({min} caractères minimum)"));
        panneau.Children.Add(_nouveau);
        panneau.Children.Add(AccesUi.Etiquette("Confirmer le nouveau mot de passe"));
        panneau.Children.Add(_confirmer);
        panneau.Children.Add(_erreur);
        var annuler = new Button { Content = force ? "Plus tard" : "Annuler" };
        annuler.Classes.Add("ghost");
        annuler.Padding = new Thickness(16, 8);
        // Closing here leaves _reussi false and MustChangePassword unchanged, even in forced mode.
        annuler.Click += (_, _) => Close();
        _ok.Click += async (_, _) => await ChangerAsync(min);
        panneau.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 10, 0, 0),
            Children = { annuler, _ok }
        });

        AccesUi.Preparer(this, panneau);
    }

    public bool Reussi => _reussi;

    private async Task ChangerAsync(int min)
    {
        // Each attempt starts by hiding the previous message; the checks then run in order and
        // stop at the first failure, so only one message shows at a time.
        _erreur.IsVisible = false;
        var ancien = _ancien.Text ?? "";
        var neuf = _nouveau.Text ?? "";
        if (ancien.Length == 0)
        {
            AccesUi.MontrerErreur(_erreur, "Entrez votre mot de passe actuel.");
            return;
        }
        // Example: with min 12, a new password of 8 characters shows the length message and
        // nothing is sent.
        if (neuf.Length < min)
        {
            AccesUi.MontrerErreur(_erreur, $"Le nouveau mot de passe doit contenir au moins {min} caractères.");
            return;
        }
        // Missing text in either box counts as empty, and the comparison is exact and
        // case-sensitive.
        if (neuf != (_confirmer.Text ?? ""))
        {
            AccesUi.MontrerErreur(_erreur, "Les deux nouveaux mots de passe ne sont pas identiques.");
            return;
        }
        // Disabling the button stops further clicks from starting a second request while this one
        // is pending.
        _ok.IsEnabled = false;
        try
        {
            // Any exception from this call leaves the dialog open with the exception message
            // shown, and the finally block re-enables the button whether the call succeeds or
            // fails.
            await new TenantApiClient(AppState.Current).ChangerMonMotDePasseAsync(ancien, neuf);
            _reussi = true;
            // Reached only if the call did not throw; clearing the shared flag marks the forced
            // change as done for the rest of the app.
            AppState.Current.MustChangePassword = false;
            Close();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
        finally { _ok.IsEnabled = true; }
    }
}
