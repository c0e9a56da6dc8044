/*
 * Sets up the restaurant module view: it hosts a configuration view, shows and selects the tab
 * headed "Salle" (or Jt), wires the toolbar buttons to async actions, and reloads data whenever
 * that tab is selected again. A helper selects a line's server combo entry by employee id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView : UserControl
{
    public RestaurantView()
    {
        InitializeComponent();
        // The check runs again on every Loaded event, not only the first.
        Loaded += async (_, _) => await JVerifierAsync();

        SalleGestion.Content = new RestaurantConfigView { ApiClient = _api };

        TabItem? onglet = null;
        var tab = "Salle";
        foreach (var item in MainTabs.Items)
        {
            if (item is TabItem ti && ti.Header?.ToString() == tab) { onglet = ti; break; }
        }
        // Jt is used when no tab header equals "Salle" exactly.
        onglet ??= Jt;
        onglet.IsVisible = true;
        MainTabs.SelectedItem = onglet;

        BtnRafraichir.Click += async (_, _) => await JChargerAsync();
        BtnExporter.Click += async (_, _) => await JExporterAsync();
        BtnRapportZ.Click += async (_, _) => await JRapportZAsync();
        BtnContrePasser.Click += async (_, _) => await JContrePasserAsync();

        // Rechargement à chaque retour sur l'onglet courant.
        MainTabs.SelectionChanged += (_, e) =>
        {
            // The Source test ignores SelectionChanged events bubbling up from nested selectors;
            // the reload task is not awaited.
            if (ReferenceEquals(e.Source, MainTabs) && ReferenceEquals(MainTabs.SelectedItem, onglet)) _ = JChargerAsync();
        };
    }

    /// Sélectionne le serveur (« user ») d'une ligne, en combo, pour initialiser la comparaison
    /// pointeuse ↔ choix de service — au lieu d'un champ texte de GUID inutilisable.
    private void SelectionnerServeurCombo(int ligne, System.Guid? serveur)
    {
        var ligneUi = FindLine(ligne);
        // Quietly does nothing when the line is missing or its combo is not bound to ServerChoice
        // options.
        if (ligneUi is null || ligneUi.Server.ItemsSource is not IReadOnlyList<ServerChoice> options) return;
        var courant = serveur;
        // If no option matches, FirstOrDefault gives null and the selection is cleared; a null
        // serveur matches the first option whose Employee?.Id is null.
        ligneUi.Server.SelectedItem = options.FirstOrDefault(c => c.Employee?.Id == courant);
    }
}
