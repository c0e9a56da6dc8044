using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using Avalonia.Media;
using System.Text.Json;
using Avalonia.Threading;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Fiche 360° fournisseur : Vue d'ensemble + onglets (Comptes à payer,
/// Bons de commande, Paiements, Crédits reçus, Notes, Champs personnalisés,
/// Insights) + KPI cards + boutons CTA (nouvelle facture, import PDF/CSV,
/// BC, relevé).
/// </summary>
public partial class VendorDetailWindow : Window
{
    /// <summary>
    /// True si l'utilisateur a cliqué "Modifier" → l'appelant doit ouvrir le form vendor.
    /// </summary>
    public bool EditRequested { get; private set; }

    public VendorDetailWindow()
    {
        // Must run first, because the named controls looked up below only exist once the XAML is
        // loaded.
        InitializeComponent();
        // Inject custom fields panel
        try
        {
            // The name must match x:Name in the XAML; when no control is found, the panel is left
            // unconfigured and construction goes on.
            var cfp = this.FindControl<CyreNex.Client.App.Views.Controls.CustomFieldsPanel>("CustomFieldsPanelCtl");
            if (cfp != null) cfp.EntityType = "Vendor";
        }
        catch { }
    }

    private void OnClose(object? s, RoutedEventArgs e)
    {
        // Closing with "Fermer" always reports no edit, so the caller does not open the vendor
        // form.
        EditRequested = false;
        Close();
    }
}
