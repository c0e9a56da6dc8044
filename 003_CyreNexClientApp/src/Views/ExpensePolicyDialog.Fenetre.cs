using Avalonia;
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;

namespace CyreNex.Client.App.Views;

/// <summary>La fenêtre : ligne d'état, puis les onglets Règles, File de revue et Rapport (ces deux derniers pour l'administrateur).</summary>
public sealed partial class ExpensePolicyDialog
{
    /// <summary>« Installer les règles de départ », visible seulement pour l'administrateur tant qu'aucune règle n'existe.</summary>
    private readonly Button _modele;

    public ExpensePolicyDialog() : this(new TenantApiClient(AppState.Current)) { }

    public ExpensePolicyDialog(TenantApiClient api)
    {
        _api = api;
        _admin = ExpenseUi.EstAdmin();
        _modele = ModuleUi.Bouton("Installer les règles de départ", async (_, _) => await GuardAsync(InstallerModeleAsync));
        Title = "Politique de dépenses";
        Width = 1000;
        Height = 720;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var onglets = new TabControl();
        onglets.Items.Add(new TabItem { Header = "Règles", Content = new ScrollViewer { Content = PageRegles() } });
        if (_admin)
        {
            onglets.Items.Add(new TabItem { Header = "File de revue", Content = new ScrollViewer { Content = PageFile() } });
            onglets.Items.Add(new TabItem { Header = "Rapport de conformité", Content = new ScrollViewer { Content = PageRapport() } });
        }
        DockPanel.SetDock(_statut, Dock.Top);
        Content = new DockPanel { Margin = new Thickness(20, 16), Children = { _statut, onglets } };
        LoadedTask = ChargerToutAsync();
    }
}
