/*
 * Declares the screen's action buttons as read-only properties with their captions and styles,
 * created once per view.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Les boutons d'action de l'écran, branchés dans le constructeur.</summary>
public sealed partial class RepresentanteView
{
    public Button EnregistrerBtn { get; } = new() { Content = "Enregistrer la fiche", Classes = { "primary" } };
    public Button InscrireBtn { get; } = new() { Content = "Inscrire le prospect", Classes = { "primary" } };
    public Button CsvBtn { get; } = new() { Content = "Exporter le registre (CSV)" };
    public Button CalculerBtn { get; } = new() { Content = "Calculer", Classes = { "primary" } };
    public Button PdfBtn { get; } = new() { Content = "PDF" };
    public Button FigerBtn { get; } = new() { Content = "Figer le relevé" };
    /// <summary>
    /// Starts disabled.
    /// </summary>
    public Button FactureBtn { get; } = new() { Content = "Créer la facture fournisseur", IsEnabled = false };
}
