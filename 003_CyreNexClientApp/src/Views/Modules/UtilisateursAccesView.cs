/*
 * Lists a company's user accounts in a fixed-column table and lets the current user create, edit,
 * reset, deactivate and flag accounts through a tenant API client. The list loads once when the
 * view first joins the visual tree, and again after every successful action. ChargerAsync fetches
 * users and then profiles, and Afficher rebuilds every row from scratch, so no row keeps state
 * between reloads. Each action opens a dialog or calls the API, reloads, and only then writes a
 * status line into _message. That order matters because ChargerAsync hides the status line when it
 * starts.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Gestion des utilisateurs de l'entreprise et de leurs accès par module.
/// </summary>
public sealed partial class UtilisateursAccesView : UserControl
{
    /// <summary>
    /// Client built once from the current application state and used for every list, profile and
    /// account call in this view.
    /// </summary>
    private readonly TenantApiClient _api;
    /// <summary>
    /// Holds the rebuilt rows and their separators; it is cleared at the start of each display and
    /// whenever loading fails.
    /// </summary>
    private readonly StackPanel _lignes;
    private readonly TextBlock _compteur;
    private readonly TextBlock _message;
    /// <summary>
    /// Profiles from the last successful load; while null, modules are shown unfiltered with no
    /// tooltip, and creating or editing is blocked.
    /// </summary>
    private ProfilsUtilisateurs? _profils;
    /// <summary>
    /// Guards the first load so that later re-attachments to the visual tree do not trigger new
    /// fetches.
    /// </summary>
    private bool _charge;

    // Colonnes du tableau : la première prend la largeur libre.
    private const string Colonnes = "2.4*,104,120,50,156,84,260";

    public UtilisateursAccesView()
    {
        _api = new TenantApiClient(AppState.Current);

        _lignes = new StackPanel { Spacing = 0 };
        _compteur = new TextBlock { FontSize = 13 };
        _message = new TextBlock { FontSize = 13, TextWrapping = Avalonia.Media.TextWrapping.Wrap, IsVisible = false };

        _ajouter = new Button { Content = "➕  Ajouter un utilisateur", Classes = { "ft-primary" }, Padding = new Avalonia.Thickness(16, 9) };
        var p = AccesUi.P;
        _ajouter.Name = "AjouterUtilisateur";

        _compteur.Foreground = AccesUi.Br(p.TextSecondary);

        var rafraichir = new Button { Content = "↻ Actualiser", Classes = { "ghost" }, Padding = new Avalonia.Thickness(14, 9) };
        rafraichir.Click += async (_, _) => await ChargerAsync();
        // The add button is wired here, but its handler must obtain profiles before it can open
        // the dialog.
        _ajouter.Click += async (_, _) => await AjouterAsync();

        // Counter text goes in the star column and the buttons go in the last Auto column; the
        // middle Auto column stays empty.
        var entete = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), Margin = new Avalonia.Thickness(0, 4, 0, 0) };
        Grid.SetColumn(_compteur, 0);
        _compteur.VerticalAlignment = VerticalAlignment.Center;
        var boutons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        boutons.Children.Add(rafraichir);
        boutons.Children.Add(_ajouter);
        Grid.SetColumn(boutons, 2);
        entete.Children.Add(_compteur);
        entete.Children.Add(boutons);

        // Tableau complet en largeur.
        var tete = EnteteTableau();

        // The fixed columns add up to 774 px, so at the minimum width of 930 the star-sized user
        // column still keeps 156 px.
        var cadre = new Border
        {
            Background = AccesUi.Br(p.SurfaceCard),
            BorderBrush = AccesUi.Br(p.Border),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(10),
            ClipToBounds = true,
            // En dessous de cette largeur, le défilement prend le relais.
            MinWidth = 930,
            Child = new StackPanel
            {
                Children = { tete, _lignes },
            },
        };

        // La page se cale sur la largeur de la fenêtre.
        var contenu = new StackPanel { Margin = new Avalonia.Thickness(28, 22), Spacing = 12 };
        contenu.Children.Add(new TextBlock
        {
            Text = "👥  Utilisateurs et accès",
            FontSize = 26, FontWeight = FontWeight.Bold,
            Foreground = AccesUi.Br(p.TextPrimary),
        });
        contenu.Children.Add(AccesUi.Note(
            "Ajoutez vos employés et choisissez, module par module, ce que chacun peut voir et faire. " +
            "Les changements s'appliquent tout de suite."));
        contenu.Children.Add(entete);
        contenu.Children.Add(_message);
        // Défilement seulement pour la largeur que rien d'autre ne peut reprendre.
        contenu.Children.Add(new ScrollViewer { Content = cadre, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto, VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled });

        // The outer viewer handles vertical scrolling for the whole page, while the inner one
        // handles only horizontal scrolling for the table.
        Content = new ScrollViewer { Content = contenu, Background = AccesUi.Br(p.SurfaceMuted) };

        AttachedToVisualTree += async (_, _) =>
        {
            // The flag is set before the await, so a second attach that happens while the first
            // load is still running does not start another load.
            if (!_charge) { _charge = true; await ChargerAsync(); }
        };
    }

    /// <summary>En-tête du tableau, aligné sur les colonnes des lignes.</summary>
    private static Control EnteteTableau()
    {
        var p = AccesUi.P;
        // Uses the same column string as each row, so the seven titles fall exactly over the seven
        // row cells.
        var g = new Grid { ColumnDefinitions = new ColumnDefinitions(Colonnes), Background = AccesUi.Br(p.SurfaceMuted), Height = 34 };
        string[] titres = { "  UTILISATEUR", "RÔLE", "MODULES", "2FA", "DERNIÈRE CONNEXION", "ÉTAT", "ACTIONS" };
        for (var i = 0; i < titres.Length; i++)
        {
            var t = new TextBlock { Text = titres[i], FontSize = 10.5, FontWeight = FontWeight.Bold, LetterSpacing = 1, Foreground = AccesUi.Br(p.TextMuted), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(t, i);
            g.Children.Add(t);
        }
        return g;
    }

    /// <summary>
    /// Red for errors and green for success; the message stays visible until the next ChargerAsync
    /// hides it.
    /// </summary>
    private void Message(string texte, bool erreur)
    {
        _message.Text = texte;
        _message.IsVisible = true;
        _message.Foreground = AccesUi.Br(erreur ? "#E74C3C" : "#1E8E5A");
        _message.FontWeight = Avalonia.Media.FontWeight.SemiBold;
    }

    /// <summary>
    /// Any failure from either fetch lands in the catch, so callers never see an exception from
    /// this method.
    /// </summary>
    public async Task ChargerAsync()
    {
        try
        {
            // The previous status is cleared here, which is why the action handlers post their
            // message after reloading.
            _message.IsVisible = false;
            var liste = await _api.ListerUtilisateursAsync();
            _profils = await _api.ListerProfilsAsync();
            Afficher(liste);
        }
        catch (Exception ex)
        {
            // Rows are cleared on failure so that stale data does not stay on screen; the counter
            // keeps its last text.
            _lignes.Children.Clear();
            Message(ex.Message, true);
        }
    }

    private void Afficher(ListeUtilisateurs liste)
    {
        var p = AccesUi.P;
        // Only limits from 1 to 998 are shown as a number; 0, negative values and 999 or more
        // display as unlimited (for example 25 gives "25" and 999 gives "illimité").
        var maximum = liste.Maximum < 999 && liste.Maximum > 0 ? liste.Maximum.ToString() : "illimité";
        // The plural "s" is added only when there are more than one active user, so 0 and 1 both
        // read as singular.
        _compteur.Text = $"{liste.Actifs} utilisateur{(liste.Actifs > 1 ? "s" : "")} actif{(liste.Actifs > 1 ? "s" : "")} sur {maximum} permis par votre licence";

        _lignes.Children.Clear();
        // Null when no user is signed in; in that case no row is marked as the current user, and
        // every row gets the password and deactivate buttons.
        var moiId = AppState.Current.User?.Id;

        foreach (var u in liste.Utilisateurs)
        {
            var ligne = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions(Colonnes),
                MinHeight = 58,
                Opacity = u.IsActive ? 1 : 0.55,
                Name = "Ligne_" + new string(u.Email.Where(char.IsLetterOrDigit).ToArray()),
            };

            // Identité
            var identite = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Avalonia.Thickness(12, 6, 6, 6) };
            // The current user is recognised by comparing ids, not emails.
            identite.Children.Add(new TextBlock { Text = u.FullName + (u.Id == moiId ? "  (vous)" : ""), FontSize = 14, FontWeight = FontWeight.SemiBold, Foreground = AccesUi.Br(p.TextPrimary), TextTrimming = TextTrimming.CharacterEllipsis });
            identite.Children.Add(new TextBlock { Text = u.Email, FontSize = 12, Foreground = AccesUi.Br(p.TextSecondary), TextTrimming = TextTrimming.CharacterEllipsis });
            // Warns that the account still uses the temporary password issued at creation or at
            // reset.
            if (u.MustChangePassword)
            {
                identite.Children.Add(new TextBlock { Text = "Mot de passe provisoire non encore changé", FontSize = 11, Foreground = AccesUi.Br("#D17B3F") });
            }
            Place(ligne, identite, 0);

            // Rôle
            var role = u.Role switch { "Owner" => "Propriétaire", "Admin" => "Administrateur", _ => "Utilisateur" };
            // Any role other than Owner or Admin, including an unexpected value, is shown as a
            // plain user.
            Place(ligne, Texte(role, p.TextPrimary), 1);

            // Modules
            var modules = _profils == null ? u.Modules : u.Modules.Where(id => _profils.ModulesDisponibles.Any(m => m.Id == id)).ToArray();
            // When an account has every module, the count is replaced by a text that says so, and
            // no tooltip is added.
            var resume = Texte(u.TousLesModules ? "Tous les modules" : $"{modules.Length} module{(modules.Length > 1 ? "s" : "")}", p.TextPrimary);
            if (!u.TousLesModules && _profils != null)
            {
                // Le détail sur survol : la colonne est étroite et les libellés peuvent être longs.
                var noms = modules.Select(id => _profils.ModulesDisponibles.First(m => m.Id == id).Nom).OrderBy(x => x);
                // The lookup cannot miss, because the modules list was already filtered against
                // these same profiles; names are sorted alphabetically.
                ToolTip.SetTip(resume, string.Join(", ", noms));
            }
            Place(ligne, resume, 2);

            // 2FA
            Place(ligne, Texte(
                u.DeuxFacteurs
                    ? u.DeuxFacteursRequis ? "✔ Oui (obligatoire)" : "✔ Oui"
                    : u.DeuxFacteursRequis ? "Obligatoire, à configurer" : "—",
                u.DeuxFacteurs ? "#1E8E5A" : u.DeuxFacteursRequis ? "#D17B3F" : p.TextMuted), 3);

            // Dernière connexion
            Place(ligne, Texte(u.LastLoginUtc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "Jamais connecté", p.TextSecondary), 4);

            // État
            Place(ligne, Texte(u.IsActive ? "● Actif" : "○ Désactivé", u.IsActive ? "#1E8E5A" : "#E74C3C"), 5);

            // Actions : d'abord les réglages, puis celles qui demandent
            // confirmation (mot de passe, désactiver).
            var act = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Avalonia.Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
            // Each handler captures this row's account object, and all rows are rebuilt after
            // every successful action.
            var modifier = Petit("Modifier"); modifier.Margin = new Avalonia.Thickness(0, 2, 6, 2); modifier.Click += async (_, _) => await ModifierAsync(u);
            var mdp = Petit("Mot de passe"); mdp.Margin = new Avalonia.Thickness(0, 2, 6, 2); mdp.Click += async (_, _) => await ReinitialiserAsync(u);
            var bascule = Petit(u.IsActive ? "Désactiver" : "Réactiver"); bascule.Margin = new Avalonia.Thickness(0, 2, 0, 2); bascule.Click += async (_, _) => await BasculerAsync(u);
            act.Children.Add(modifier);

            // Deux réglages posés sur ce compte : l'exigence de 2FA et le
            // journal renforcé.
            var deuxFacteurs = Petit(u.DeuxFacteursRequis ? "2FA: lever" : "2FA obligatoire");
            deuxFacteurs.Margin = new Avalonia.Thickness(0, 2, 6, 2);
            // Flag buttons reuse the row name with a prefix, so each one gets a name per account.
            deuxFacteurs.Name = "Deux" + ligne.Name;
            // Both the new value and the label are computed at click time from the state shown
            // when the row was built, so the button toggles that state.
            deuxFacteurs.Click += async (_, _) => await BasculerDrapeauAsync(u, () => _api.DefinirDeuxFacteursRequisAsync(u.Id, !u.DeuxFacteursRequis), u.DeuxFacteursRequis ? "2FA obligatoire levée" : "2FA obligatoire posée");
            var journal = Petit(u.JournalRenforce ? "Journal: arrêter" : "Journal renforcé");
            journal.Margin = new Avalonia.Thickness(0, 2, 6, 2);
            journal.Name = "Journal" + ligne.Name;
            journal.Click += async (_, _) => await BasculerDrapeauAsync(u, () => _api.DefinirJournalRenforceAsync(u.Id, !u.JournalRenforce), u.JournalRenforce ? "journal renforcé désactivé" : "journal renforcé activé");
            act.Children.Add(deuxFacteurs);
            act.Children.Add(journal);

            // Vue restreinte : le bouton n'apparaît que pour les comptes « Utilisateur ».
            if (u.Role == "User")
            {
                // Appears only for the "User" role; Owner and Admin rows never get this toggle.
                var vue = Petit(u.VueRestreinte ? "Vue: tout voir" : "Vue restreinte");
                vue.Margin = new Avalonia.Thickness(0, 2, 6, 2);
                vue.Name = "Vue" + ligne.Name;
                ToolTip.SetTip(vue, "Vue restreinte : ce compte ne voit, ne modifie et ne supprime que les dossiers qu'il a créés.");
                vue.Click += async (_, _) => await BasculerDrapeauAsync(u, () => _api.DefinirVueRestreinteAsync(u.Id, !u.VueRestreinte), u.VueRestreinte ? "vue restreinte levée" : "vue restreinte activée");
                act.Children.Add(vue);
            }
            // The password and deactivate buttons are created for every row but are added only to
            // rows other than the current user's own.
            if (u.Id != moiId)
            {
                act.Children.Add(mdp);
                act.Children.Add(bascule);
            }
            Place(ligne, act, 6);

            _lignes.Children.Add(ligne);
            // A one-pixel separator follows every row, including the last one.
            _lignes.Children.Add(new Border { Height = 1, Background = AccesUi.Br(p.Border) });
        }

        // The counter is still updated when the list is empty; only the row area shows the
        // placeholder.
        if (liste.Utilisateurs.Count == 0)
        {
            _lignes.Children.Add(new TextBlock { Text = "Aucun utilisateur.", Margin = new Avalonia.Thickness(16), Foreground = AccesUi.Br(p.TextSecondary) });
        }
    }

    private static void Place(Grid g, Control c, int col)
    {
        Grid.SetColumn(c, col);
        g.Children.Add(c);
    }

    private static TextBlock Texte(string t, string couleur) => new()
    {
        Text = t, FontSize = 13, Foreground = AccesUi.Br(couleur),
        VerticalAlignment = VerticalAlignment.Center, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
    };

    private static Button Petit(string t) => new()
    {
        Content = t, Classes = { "ghost" }, Padding = new Avalonia.Thickness(9, 5), FontSize = 12,
    };

    // ---------- Actions ----------

    private Window? Parent => TopLevel.GetTopLevel(this) as Window;

    private async Task AjouterAsync()
    {
        // Retries the load once to obtain profiles; if that also fails, ChargerAsync has already
        // shown the error, and the method stops.
        if (_profils == null) { await ChargerAsync(); if (_profils == null) return; }
        var d = new UtilisateurDialog(_profils, null);
        // Without a host window no dialog opens, and the result stays null, so nothing happens.
        var res = Parent == null ? null : await d.ShowDialog<object?>(Parent);
        // A creation returns a password result rather than a boolean; the list is reloaded before
        // the temporary password dialog appears.
        if (res is ResultatMotDePasse cree && cree.Utilisateur != null)
        {
            await ChargerAsync();
            // Mot de passe provisoire : affiché une fois, à remettre à l'employé.
            var dlg = new MotDePasseProvisoireDialog(cree.Utilisateur.FullName, cree.Utilisateur.Email, cree.MotDePasseProvisoire);
            if (Parent != null) await dlg.ShowDialog(Parent);
            Message($"Utilisateur {cree.Utilisateur.FullName} créé. Il devra changer son mot de passe à sa première connexion.", false);
        }
    }

    private async Task ModifierAsync(UtilisateurEntreprise u)
    {
        // Editing needs the profiles for the dialog, so it does nothing until a load has
        // succeeded.
        if (_profils == null) return;
        var d = new UtilisateurDialog(_profils, u);
        var res = Parent == null ? null : await d.ShowDialog<object?>(Parent);
        // Only an explicit true from the dialog counts as saved; cancelling or closing leaves the
        // list untouched.
        if (res is true) { await ChargerAsync(); Message($"{u.FullName} : modifications enregistrées.", false); }
    }

    /// <summary>
    /// Pose ou lève un drapeau de l'utilisateur (2FA obligatoire, journal
    /// renforcé, vue restreinte) puis recharge la liste.
    /// </summary>
    private async Task BasculerDrapeauAsync(UtilisateurEntreprise u, Func<Task> action, string libelle)
    {
        try
        {
            // The API call runs first; if it throws, the list is not reloaded and only the error
            // is shown.
            await action();
            await ChargerAsync();
            Message($"{u.FullName} : {libelle}.", false);
        }
        catch (Exception ex)
        {
            Message(ex.Message, true);
        }
    }

    private async Task ReinitialiserAsync(UtilisateurEntreprise u)
    {
        // Both confirmation dialogs need a host window, so without one the click is ignored.
        if (Parent == null) return;
        var confirme = await new ConfirmDialog("Réinitialiser le mot de passe",
            $"Générer un nouveau mot de passe provisoire pour {u.FullName} ? L'ancien mot de passe cessera de fonctionner immédiatement.",
            "Réinitialiser", "Annuler").ShowDialog<bool>(Parent);
        if (!confirme) return;
        try
        {
            // The new temporary password exists only in this response, and the dialog below is the
            // only place where it is shown.
            var res = await _api.ReinitialiserMotDePasseAsync(u.Id);
            await ChargerAsync();
            await new MotDePasseProvisoireDialog(u.FullName, u.Email, res.MotDePasseProvisoire, reinitialisation: true).ShowDialog(Parent);
        }
        catch (Exception ex) { Message(ex.Message, true); }
    }

    private async Task BasculerAsync(UtilisateurEntreprise u)
    {
        if (Parent == null) return;
        // Captured before the dialog opens; the API receives the opposite value as the new active
        // state, so an active account is set inactive and an inactive one is set active.
        var desactiver = u.IsActive;
        var confirme = await new ConfirmDialog(desactiver ? "Désactiver le compte" : "Réactiver le compte",
            desactiver ? $"{u.FullName} ne pourra plus se connecter (sa session ouverte est coupée). Ses données restent."
                       : $"{u.FullName} pourra se reconnecter avec son mot de passe actuel.",
            desactiver ? "Désactiver" : "Réactiver", "Annuler").ShowDialog<bool>(Parent);
        if (!confirme) return;
        try
        {
            await _api.DefinirActifUtilisateurAsync(u.Id, !desactiver);
            await ChargerAsync();
            Message($"{u.FullName} : compte {(desactiver ? "désactivé" : "réactivé")}.", false);
        }
        catch (Exception ex) { Message(ex.Message, true); }
    }
}
