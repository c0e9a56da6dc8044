using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Modules.Abstractions;
using CyreNex.Shared.Auth;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Fenêtre principale : la connexion d'abord (serveur, clé de licence, courriel, mot de passe), puis,
/// sur la réponse du serveur, la session : les modules activés par catégorie et la vue du module choisi.
/// </summary>
public sealed class ShellWindow : Window
{
    private readonly Grid _racine = new();
    private readonly Control _connexionPanneau;
    private readonly TextBox _serveur;
    private readonly TextBox _licence;
    private readonly TextBox _courriel;
    private readonly TextBox _motDePasse;
    private readonly Button _connexion;
    private readonly TextBlock _erreur;
    private readonly ModuleRegistry _registre = new();
    private readonly StackPanel _menu = new() { Spacing = 2, Margin = new Thickness(12) };
    private readonly ContentControl _vue = new();
    private List<ModuleEntry> _modules = new();
    /// <summary>Le module affiché ; null quand la vue vient de la barre supérieure.</summary>
    private ModuleEntry? _courant;

    public ShellWindow()
    {
        Title = "CyreNex";
        Width = 1280;
        Height = 800;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = AccesUi.Br(AccesUi.P.SurfaceMuted);
        foreach (var m in ModuleCatalog.All) _registre.Register(m);

        _serveur = new TextBox { Name = "Serveur", Text = AppState.Current.ApiBaseUrl, FontSize = 14 };
        _licence = new TextBox { Name = "CleLicence", PlaceholderText = "XXXX-XXXX-XXXX-XXXX", FontSize = 14 };
        _courriel = new TextBox { Name = "Courriel", PlaceholderText = "vous@entreprise.ca", FontSize = 14 };
        _motDePasse = new TextBox { Name = "MotDePasse", PasswordChar = '•', FontSize = 14 };
        _erreur = AccesUi.Erreur();
        _erreur.Name = "ErreurConnexion";
        _connexion = new Button { Name = "Connexion", Content = "Se connecter", IsDefault = true, Padding = new Thickness(16, 8), HorizontalAlignment = HorizontalAlignment.Right };
        _connexion.Classes.Add("ft-primary");
        _connexion.Click += async (_, _) => await ConnecterAsync();

        var formulaire = new StackPanel { Spacing = 6, Margin = new Thickness(32, 28) };
        formulaire.Children.Add(AccesUi.Titre("CyreNex — Connexion"));
        formulaire.Children.Add(AccesUi.Etiquette("Serveur"));
        formulaire.Children.Add(_serveur);
        formulaire.Children.Add(AccesUi.Etiquette("Clé de licence"));
        formulaire.Children.Add(_licence);
        formulaire.Children.Add(AccesUi.Etiquette("Courriel"));
        formulaire.Children.Add(_courriel);
        formulaire.Children.Add(AccesUi.Etiquette("Mot de passe"));
        formulaire.Children.Add(_motDePasse);
        formulaire.Children.Add(_erreur);
        formulaire.Children.Add(_connexion);
        _connexionPanneau = new Border
        {
            Width = 440,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = AccesUi.Br(AccesUi.P.SurfaceCard),
            BorderBrush = AccesUi.Br(AccesUi.P.Border),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Child = formulaire
        };

        _racine.Children.Add(_connexionPanneau);
        Content = _racine;
        ToastService.Initialize(_racine);
    }

    /// <summary>Envoie la demande de connexion ; un refus montre le message du serveur et laisse l'écran de connexion.</summary>
    private async Task ConnecterAsync()
    {
        _erreur.IsVisible = false;
        _connexion.IsEnabled = false;
        var serveur = (_serveur.Text ?? "").Trim();
        try
        {
            using var resp = await TenantApiClient.Http.PostAsJsonAsync(serveur.TrimEnd('/') + "/api/auth/login",
                new LoginRequest((_licence.Text ?? "").Trim(), (_courriel.Text ?? "").Trim(), _motDePasse.Text ?? ""), TenantApiClient.Json);
            await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp);
            var reponse = await resp.Content.ReadFromJsonAsync<LoginResponse>(TenantApiClient.Json);
            OuvrirSession(reponse!, serveur);
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
        finally { _connexion.IsEnabled = true; }
    }

    /// <summary>
    /// Entre dans la session que le serveur a accordée : remplit AppState, liste les modules activés par catégorie
    /// et ouvre le premier. Un mot de passe provisoire ouvre aussitôt le changement de mot de passe.
    /// </summary>
    public void OuvrirSession(LoginResponse reponse, string serveur)
    {
        var etat = AppState.Current;
        etat.ApiBaseUrl = serveur;
        etat.AccessToken = reponse.AccessToken;
        etat.User = reponse.User;
        etat.IsOwner = reponse.IsOwner;
        etat.MustChangePassword = reponse.MustChangePassword;
        etat.TwoFactorSetupRequired = reponse.TwoFactorSetupRequired;
        Title = $"CyreNex — {reponse.TenantName}";

        _modules = _registre.GetEnabled(reponse.EnabledModules).Cast<ModuleEntry>().ToList();
        _menu.Children.Clear();
        var ordre = ModuleCatalog.Categories.ToList();
        // Categories outside ModuleCatalog.Categories come last, in the registry's order.
        foreach (var groupe in _modules.GroupBy(m => m.Category).OrderBy(g => ordre.IndexOf(g.Key) is var i && i < 0 ? int.MaxValue : i))
        {
            var titre = new TextBlock { Text = groupe.Key, Margin = new Thickness(8, 12, 0, 4) };
            titre.Classes.Add("label");
            _menu.Children.Add(titre);
            foreach (var m in groupe)
            {
                var bouton = new Button { Content = $"{m.Icon}  {m.DisplayFr}", Tag = m };
                bouton.Classes.Add("navitem");
                bouton.Click += (_, _) => Ouvrir(m);
                _menu.Children.Add(bouton);
            }
        }

        var session = new Grid { ColumnDefinitions = new ColumnDefinitions("280,*") };
        session.Children.Add(new Border
        {
            Background = AccesUi.Br(AccesUi.P.SurfaceCard),
            BorderBrush = AccesUi.Br(AccesUi.P.Border),
            BorderThickness = new Thickness(0, 0, 1, 0),
            Child = new ScrollViewer { Content = _menu }
        });
        var droite = new DockPanel();
        Grid.SetColumn(droite, 1);
        var barre = BarreSuperieure();
        DockPanel.SetDock(barre, Dock.Top);
        droite.Children.Add(barre);
        droite.Children.Add(_vue);
        session.Children.Add(droite);
        _racine.Children.Remove(_connexionPanneau);
        _racine.Children.Insert(0, session);

        if (_modules.Count > 0) Ouvrir(_modules[0]);
        else _vue.Content = AccesUi.Note("Aucun module n'est activé pour cette entreprise.");

        _ = DialoguesDeDepartAsync(etat);
    }

    /// <summary>
    /// Après l'ouverture, l'un après l'autre : mot de passe provisoire à changer, double authentification exigée,
    /// puis le profil de l'entreprise (assistant de configuration s'il n'est pas fait).
    /// </summary>
    private async Task DialoguesDeDepartAsync(AppState etat)
    {
        if (etat.MustChangePassword) await new ChangerMotDePasseDialog(force: true).ShowDialog(this);
        if (etat.TwoFactorSetupRequired) await new Enrolement2FaDialog().ShowDialog(this);
        await VerificationEntreprise.ConfigurationFaiteAsync(this);
    }

    /// <summary>Ouvre un module activé par le nom de son ModuleId (ex. « PurchaseOrders »).</summary>
    public void NavigateToModuleByKey(string key)
    {
        var m = _modules.FirstOrDefault(e => string.Equals(e.Id.ToString(), key, StringComparison.OrdinalIgnoreCase));
        if (m is not null) Ouvrir(m);
    }

    /// <summary>
    /// Barre supérieure : 🤖 Automatisation ouvre le centre d'automatisation ; 🔨 Forgeron ouvre l'aide sur l'écran
    /// affiché (module, sélection et filtres, ou le contexte que l'écran donne lui-même) ; Paramètres ⚙ ouvre le profil
    /// de l'entreprise (CompanySetupWizard).
    /// </summary>
    private Control BarreSuperieure()
    {
        var automatisation = new Button { Name = "Automatisation", Content = "🤖 Automatisation" };
        automatisation.Click += (_, _) => { _courant = null; _vue.Content = new Modules.AutomationCenterView(); };
        var forgeron = new Button { Name = "ForgeronAide", Content = "🔨 Forgeron" };
        forgeron.Click += (_, _) => new ForgeronAideWindow(ForgeronEcranContexte.Capturer(_vue.Content as Control, _courant)).Show(this);
        var parametres = new Button { Name = "Parametres", Content = "Paramètres ⚙" };
        parametres.Click += async (_, _) => await new CompanySetupWizard().ShowDialog(this);
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8,
            Margin = new Thickness(12, 8),
            Children = { automatisation, forgeron, parametres },
        };
    }

    private void Ouvrir(ModuleEntry m)
    {
        _courant = m;
        var type = m.MainViewType;
        _vue.Content = type.GetConstructor(new[] { typeof(ModuleEntry) }) is not null
            ? Activator.CreateInstance(type, m)
            : Activator.CreateInstance(type);
    }
}
