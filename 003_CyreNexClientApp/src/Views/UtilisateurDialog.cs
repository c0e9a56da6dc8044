/*
 * Builds a modal form that creates a company user or edits one passed in, with name, email, role,
 * a profile template and one checkbox per licensed module grouped by category. Choosing a template
 * ticks its modules. Ticking a box by hand moves the template list to the entry flagged Libre, and
 * the _applique flag keeps the code's own ticks from causing that switch. Saving checks the
 * fields, calls TenantApiClient to create or modify the user, then stores the outcome in Resultat
 * and closes with it. The checked modules can also be sent to the server as a new company template
 * without closing the window.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Fenêtre pour ajouter un utilisateur ou modifier un utilisateur existant. Le mot de
/// passe généré à la création s'affiche UNE SEULE FOIS.
/// Les modules se cochent manuellement ou d'un clic via les gabarits.
/// </summary>
public sealed partial class UtilisateurDialog : Window
{
    /// <summary>
    /// Client built from AppState.Current; shared by the user save and the template save.
    /// </summary>
    private readonly TenantApiClient _api;
    private readonly ProfilsUtilisateurs _profils;
    /// <summary>
    /// Null means create mode; it drives the title, the button text, the email lock, role adoption
    /// from templates and which API call runs.
    /// </summary>
    private readonly UtilisateurEntreprise? _existant;
    private readonly TextBox _nom;
    private readonly TextBox _courriel;
    private readonly ComboBox _role;
    private readonly ComboBox _gabarit;
    private readonly TextBlock _descGabarit;
    private readonly CheckBox _tous;
    /// <summary>
    /// Keyed by module Id and filled while the category list is built; ModulesCoches and
    /// AppliquerGabarit read the boxes only through this map.
    /// </summary>
    private readonly Dictionary<int, CheckBox> _cases;
    private readonly TextBlock _erreur;
    private readonly TextBox _nomGabarit;
    /// <summary>
    /// True while the code itself sets boxes or the template index, so the checkbox handler does
    /// not call MarquerPersonnalise for changes the user did not make.
    /// </summary>
    private bool _applique;

    /// <summary>
    /// Null after Annuler, the value returned by CreerUtilisateurAsync after a creation, and true
    /// after an edit.
    /// </summary>
    public object? Resultat { get; private set; }

    public UtilisateurDialog(ProfilsUtilisateurs profils, UtilisateurEntreprise? existant)
    {
        _api = new TenantApiClient(AppState.Current);
        _profils = profils;
        _existant = existant;
        var c = AccesUi.P;
        Title = existant is null ? "Ajouter un utilisateur" : "Modifier l'utilisateur";
        Width = 920;
        Height = 700;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = AccesUi.Br(c.SurfaceMuted);
        _nom = new TextBox { FontSize = 14, PlaceholderText = "Prénom Nom", Name = "NomUtilisateur" };
        _courriel = new TextBox { FontSize = 14, PlaceholderText = "prenom@entreprise.ca", Name = "CourrielUtilisateur" };
        _role = new ComboBox { FontSize = 14, HorizontalAlignment = HorizontalAlignment.Left, Name = "RoleUtilisateur" };
        _role.Items.Add("Utilisateur (accès limité à ses modules)");
        _role.Items.Add("Administrateur (réglages, rapports, utilisateurs)");
        // Any stored role other than exactly "User" selects the administrator entry, index 1.
        _role.SelectedIndex = existant is not null && existant.Role != "User" ? 1 : 0;
        _gabarit = new ComboBox { FontSize = 14, HorizontalAlignment = HorizontalAlignment.Left, Name = "GabaritUtilisateur" };
        foreach (var g in profils.Gabarits)
        {
            _gabarit.Items.Add(g.Personnalise ? $"{g.Nom}  (gabarit de l'entreprise)" : g.Nom);
        }
        // An existing user's modules may match no template, so edit mode starts on the Libre
        // entry; FindIndex returns -1 when none exists, and the next line falls back to the first
        // template.
        _gabarit.SelectedIndex = existant is not null
            ? profils.Gabarits.FindIndex(g => g.Libre)
            : 0;
        if (_gabarit.SelectedIndex < 0) _gabarit.SelectedIndex = 0;
        _descGabarit = AccesUi.Note("");
        _tous = new CheckBox
        {
            Content = "Tous les modules de la licence (aucune restriction)",
            FontWeight = FontWeight.SemiBold,
            Name = "TousLesModules",
        };
        _cases = [];
        _erreur = AccesUi.Erreur();
        if (existant is not null)
        {
            _nom.Text = existant.FullName;
            _courriel.Text = existant.Email;
            // The email is the login and cannot change here; EnregistrerAsync skips the email
            // check in edit mode and the modify call sends no email.
            _courriel.IsEnabled = false;
            _tous.IsChecked = existant.TousLesModules;
        }

        var gauche = new StackPanel { Spacing = 4 };
        gauche.Children.Add(AccesUi.Etiquette("Nom complet"));
        gauche.Children.Add(_nom);
        gauche.Children.Add(AccesUi.Etiquette("Courriel (sert d'identifiant de connexion)"));
        gauche.Children.Add(_courriel);
        gauche.Children.Add(AccesUi.Etiquette("Rôle"));
        gauche.Children.Add(_role);
        var droite = new StackPanel { Spacing = 4 };
        droite.Children.Add(AccesUi.Etiquette("Gabarit de profil (point de départ des modules)"));
        droite.Children.Add(_gabarit);
        droite.Children.Add(_descGabarit);
        var haut = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,24,*"),
        };
        Grid.SetColumn(gauche, 0);
        Grid.SetColumn(droite, 2);
        haut.Children.Add(gauche);
        haut.Children.Add(droite);

        var liste = new StackPanel { Spacing = 10 };
        // Modules are grouped by the category of the ModuleCatalog entry with the same Id, or
        // "Autres" when none matches. Groups follow their position in ModuleCatalog.Categories,
        // and a key missing from that list gets 999 so it sorts after all listed ones.
        foreach (var grp in profils.ModulesDisponibles
                     .GroupBy(m => ModuleCatalog.All.FirstOrDefault(e => (int)e.Id == m.Id)?.Category ?? "Autres")
                     .OrderBy(g =>
                     {
                         var idx = ModuleCatalog.Categories.ToList().IndexOf(g.Key);
                         return idx < 0 ? 999 : idx;
                     }))
        {
            liste.Children.Add(new TextBlock
            {
                Text = grp.Key.TrimStart('★', ' ').ToUpperInvariant(),
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                Foreground = AccesUi.Br(c.TextMuted),
                Margin = new Thickness(0, 4, 0, 0),
            });
            var ligne = new WrapPanel { Orientation = Orientation.Horizontal };
            foreach (var m in grp.OrderBy(x => x.Nom, StringComparer.CurrentCultureIgnoreCase))
            {
                var cb = new CheckBox
                {
                    Content = m.Nom,
                    Width = 262,
                    Foreground = AccesUi.Br(c.TextPrimary),
                    FontSize = 13,
                    Tag = m.Id,
                };
                cb.IsCheckedChanged += (_, _) =>
                {
                    if (_applique) return;
                    // L'utilisateur bricole les cases : on ne prétend plus être « conforme »
                    // à un gabarit.
                    MarquerPersonnalise();
                };
                // A repeated module Id replaces the earlier entry in the map, so only the last box
                // with that Id is read.
                _cases[m.Id] = cb;
                ligne.Children.Add(cb);
            }
            liste.Children.Add(ligne);
        }
        var cadre = new Border
        {
            Background = AccesUi.Br(c.SurfaceCard),
            BorderBrush = AccesUi.Br(c.Border),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 10),
            Child = new ScrollViewer { Height = 240, Content = liste },
        };

        // Both handlers are attached after the initial values are set, so setting _tous and the
        // template index above fired nothing; MajEtatCases and AppliquerGabarit are therefore
        // called by hand below.
        _tous.IsCheckedChanged += (_, _) => MajEtatCases();
        _gabarit.SelectionChanged += (_, _) => AppliquerGabarit();
        if (existant is not null && !existant.TousLesModules)
        {
            // These ticks run the checkbox handler; the template is already on Libre in edit mode,
            // so MarquerPersonnalise changes nothing.
            foreach (var m in existant.Modules)
            {
                if (_cases.TryGetValue(m, out var cb)) cb.IsChecked = true;
            }
        }
        MajDescription();
        MajEtatCases();
        // At creation the first template was selected before SelectionChanged was hooked, so its
        // modules and role are applied here.
        if (existant is null)
        {
            // Création : on cale l'utilisateur sur le gabarit choisi d'office.
            AppliquerGabarit();
        }

        var annuler = new Button { Content = "Annuler", Padding = new Thickness(16, 8) };
        annuler.Classes.Add("ghost");
        annuler.Click += (_, _) =>
        {
            Resultat = null;
            Close();
        };
        _enregistrer = new Button
        {
            Content = existant is null ? "Créer l'utilisateur" : "Enregistrer",
            Padding = new Thickness(18, 8),
            Name = "EnregistrerUtilisateur",
        };
        _enregistrer.Classes.Add("ft-primary");
        _enregistrer.Click += async (_, _) => await EnregistrerAsync();

        // GESTION DES GABARITS : ces modules, enregistrés sous ce nom, deviennent un
        // gabarit proposé pour les prochains utilisateurs.
        _nomGabarit = new TextBox
        {
            PlaceholderText = "Nom du gabarit de l'entreprise",
            Width = 260,
            FontSize = 13,
        };
        var enregGabarit = new Button { Content = "💾 Enregistrer comme gabarit", Padding = new Thickness(12, 6) };
        enregGabarit.Classes.Add("ghost");
        enregGabarit.Click += async (_, _) => await EnregistrerGabaritAsync();
        // Five columns: name box, template button, a star column that pushes the rest right, and
        // the Annuler/Enregistrer pair spanning the last two.
        var barreGabarit = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto"),
            Margin = new Thickness(0, 6, 0, 0),
        };
        Grid.SetColumn(_nomGabarit, 0);
        Grid.SetColumn(enregGabarit, 1);
        var boutons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        boutons.Children.Add(annuler);
        boutons.Children.Add(_enregistrer);
        Grid.SetColumn(boutons, 3);
        Grid.SetColumnSpan(boutons, 2);
        _nomGabarit.Margin = new Thickness(0, 0, 8, 0);
        barreGabarit.Children.Add(_nomGabarit);
        barreGabarit.Children.Add(enregGabarit);
        barreGabarit.Children.Add(boutons);

        var corps = new StackPanel { Margin = new Thickness(24, 18), Spacing = 8 };
        corps.Children.Add(AccesUi.Titre(existant is null ? "👤 Ajouter un utilisateur" : "✏️ Modifier l'utilisateur"));
        corps.Children.Add(AccesUi.Note(existant is null
            ? "Un mot de passe provisoire sera généré et affiché une seule fois. Seuls les modules de votre licence sont proposés."
            : "Les changements s'appliquent tout de suite, même pour une session déjà ouverte."));
        corps.Children.Add(haut);
        corps.Children.Add(AccesUi.Etiquette("Modules accessibles"));
        corps.Children.Add(_tous);
        corps.Children.Add(cadre);
        corps.Children.Add(_erreur);
        corps.Children.Add(barreGabarit);
        AccesUi.Preparer(this, corps);
    }

    /// <summary>Le gabarit choisi dans la liste.</summary>
    private GabaritProfil? GabaritCourant => _gabarit.SelectedIndex >= 0 && _gabarit.SelectedIndex < _profils.Gabarits.Count
        ? _profils.Gabarits[_gabarit.SelectedIndex]
        : null;

    /// <summary>
    /// For a template that is not Libre with 5 modules, the text reads its description followed by
    /// "  (5 modules de votre licence)"; with no selection it is empty.
    /// </summary>
    private void MajDescription()
    {
        var g = GabaritCourant;
        _descGabarit.Text = g is null
            ? ""
            : $"{g.Description}{(g.Libre ? "" : $"  ({g.Modules.Length} modules de votre licence)")}";
    }

    /// <summary>Accès complet = pas besoin de choisir des cases ; sinon elles restent actives.</summary>
    private void MajEtatCases()
    {
        // An indeterminate (null) state counts as unchecked, so the boxes stay enabled.
        var tous = _tous.IsChecked ?? false;
        foreach (var cb in _cases.Values) cb.IsEnabled = !tous;
    }

    /// <summary>
    /// Coche les modules du gabarit choisi et, à la création, adopte son rôle recommandé.
    /// </summary>
    private void AppliquerGabarit()
    {
        MajDescription();
        var g = GabaritCourant;
        // The Libre entry and an empty selection only refresh the description and keep the current
        // ticks.
        if (g is null || g.Libre) return;
        _applique = true;
        try
        {
            // Unticking "Tous" fires its handler, which re-enables the boxes before they are set.
            _tous.IsChecked = false;
            // Template module Ids with no checkbox, such as modules outside the licence, are
            // ignored.
            var wanted = g.Modules.ToHashSet();
            foreach (var (m, cb) in _cases) cb.IsChecked = wanted.Contains(m);
            // In edit mode the user's current role is kept; only a new user takes the template's
            // RoleParDefaut.
            if (_existant is null)
            {
                _role.SelectedIndex = g.RoleParDefaut == "Admin" ? 1 : 0;
            }
        }
        finally
        {
            // Reset in finally so one exception cannot leave the checkbox handler muted.
            _applique = false;
        }
        MajEtatCases();
    }

    /// <summary>
    /// Passe le choix des modules en « Personnalisé » : on cesse de prétendre être
    /// conforme à un gabarit. L'admin revient à tout moment sur un profil type.
    /// </summary>
    private void MarquerPersonnalise()
    {
        // Without a Libre template, FindIndex gives -1 and the selection is left as is.
        var libre = _profils.Gabarits.FindIndex(g => g.Libre);
        if (libre >= 0 && _gabarit.SelectedIndex != libre)
        {
            _applique = true;
            // This fires SelectionChanged, so AppliquerGabarit runs, refreshes the description and
            // returns at once because the entry is Libre.
            _gabarit.SelectedIndex = libre;
            _applique = false;
            MajDescription();
        }
    }

    /// <summary>
    /// Returns the checked Ids in ascending order: boxes for 7 and 3 give [3, 7].
    /// </summary>
    private int[] ModulesCoches() => _cases.Where(kv => kv.Value.IsChecked == true)
        .Select(kv => kv.Key).OrderBy(i => i).ToArray();

    private string RoleChoisi() => _role.SelectedIndex == 1 ? "Admin" : "User";

    private async Task EnregistrerAsync()
    {
        // Hides an earlier message before new checks run.
        _erreur.IsVisible = false;
        var nom = (_nom.Text ?? "").Trim();
        var courriel = (_courriel.Text ?? "").Trim();
        // The name needs at least 2 characters after trimming. At creation the email only has to
        // contain '@'.
        if (nom.Length < 2) { AccesUi.MontrerErreur(_erreur, "Entrez le nom complet."); return; }
        if (_existant is null && !courriel.Contains('@')) { AccesUi.MontrerErreur(_erreur, "Entrez un courriel valide."); return; }
        var tous = _tous.IsChecked ?? false;
        var modules = ModulesCoches();
        // Without "Tous", at least one module is required. Disabled boxes that are still checked
        // are still counted in modules.
        if (!tous && modules.Length == 0)
        {
            AccesUi.MontrerErreur(_erreur, "Cochez au moins un module, ou « Tous les modules ».");
            return;
        }
        // Disabled while the call runs so a second click cannot send a second request; finally
        // turns it back on even after a failure.
        _enregistrer.IsEnabled = false;
        try
        {
            if (_existant is null)
            {
                // With full access the module list is sent as null. The modify call below always
                // sends the array.
                var creation = await _api.CreerUtilisateurAsync(nom, courriel, RoleChoisi(), null, tous ? null : modules, tous);
                Resultat = creation;
                // Close passes the same value to whoever awaits the dialog, so callers can use
                // either that or Resultat.
                Close(creation);
            }
            else
            {
                // The user's active state is sent back unchanged; this dialog does not edit it.
                await _api.ModifierUtilisateurAsync(_existant.Id, nom, RoleChoisi(), modules, tous, _existant.IsActive);
                Resultat = true;
                Close(true);
            }
        }
        catch (Exception ex)
        {
            // The server message is shown and the window stays open so the entry can be corrected.
            AccesUi.MontrerErreur(_erreur, ex.Message);
        }
        finally
        {
            _enregistrer.IsEnabled = true;
        }
    }

    private async Task EnregistrerGabaritAsync()
    {
        _erreur.IsVisible = false;
        var nom = (_nomGabarit.Text ?? "").Trim();
        // Uses the checked boxes even when "Tous" is ticked, since ticking it only disables them.
        var modules = ModulesCoches();
        if (nom.Length < 2) { AccesUi.MontrerErreur(_erreur, "Donnez un nom au gabarit (à droite de « Enregistrer comme gabarit »)."); return; }
        if (modules.Length == 0) { AccesUi.MontrerErreur(_erreur, "Cochez d'abord les modules du gabarit."); return; }
        try
        {
            // Saved with no description; the new template appears in the list only the next time
            // the dialog is opened.
            await _api.CreerGabaritAsync(nom, null, modules);
            _nomGabarit.Text = "";
            // The error block also shows the success message, switched to green; the red set in
            // the catch restores the error colour.
            AccesUi.MontrerErreur(_erreur, $"Gabarit « {nom} » enregistré : il sera proposé la prochaine fois.");
            _erreur.Foreground = AccesUi.Br("#1E8E5A");
        }
        catch (Exception ex)
        {
            _erreur.Foreground = AccesUi.Br("#E74C3C");
            AccesUi.MontrerErreur(_erreur, ex.Message);
        }
    }
}
