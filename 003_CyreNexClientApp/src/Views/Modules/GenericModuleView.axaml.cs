using Avalonia.Controls;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Vue générique partagée pour les modules du catalogue CyreNex.
/// Affiche : titre + icône + catégorie + liste des features planifiées +
/// badge "En cours de développement".
/// </summary>
public partial class GenericModuleView : UserControl
{
    /// <summary>
    /// Parameterless constructor for XAML instantiation; it passes null, so the view stays
    /// unconfigured.
    /// </summary>
    public GenericModuleView() : this(null!) { }

    public GenericModuleView(ModuleEntry entry)
    {
        InitializeComponent();
        // A null entry skips Configure, leaving the titles and feature list empty.
        if (entry is not null) Configure(entry);
    }

    private void Configure(ModuleEntry m)
    {
        TitleText.Text    = m.DisplayFr;
        CategoryText.Text = "Catégorie : " + m.Category;
        HeaderEmoji.Text  = m.Icon;
        HeaderText.Text   = m.DisplayFr;
        FeaturesList.ItemsSource = ModuleDescriptors.GetFeatures(m.Id);
    }
}
