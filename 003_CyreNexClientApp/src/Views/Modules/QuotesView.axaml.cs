/*
 * Builds the commerce quotes view, whose `Catalog` collection holds one `ServiceCatalogItem` per
 * service shown in the left column. `QuotesServiceItem` carries the descriptive fields of a
 * service. `BuildDocumentRow` creates a two-row, two-column grid whose texts and colours are all
 * bound by name to its data context. The row never sets that context itself, so its bindings
 * resolve against whatever item the caller places it under.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Core;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Devis / factures — module Commerce, chemin guidé : service → (formulaire
/// dynamique) → donnée → compilation → ouvrir dans le navigateur.
/// </summary>
public partial class QuotesView : UserControl
{
    /// <summary>
    /// Each view instance creates its own `ApiClient`.
    /// </summary>
    private readonly ApiClient _api = new();

    // Modèle item catalogue
    public record ServiceCatalogItem(string Id, string Name, string Doc);

    /// <summary>Catalogue affiché dans la colonne gauche (une carte par service livré).</summary>
    public ObservableCollection<ServiceCatalogItem> Catalog { get; } = new();

    public class QuotesServiceItem
    {
        public string Id { get; init; } = "";
        public string Name { get; init; } = "";
        public string Description { get; init; } = "";
        public string Kind { get; init; } = "";
        public string Language { get; init; } = "";
        public string Output { get; init; } = "";
        public bool DependsOnWorkflow { get; init; }
        /// <summary>
        /// Without an item template, list and combo controls show a plain object through
        /// `ToString`, so the service name is what appears there.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// Ligne d'un document : numéro et date en haut à gauche, statut coloré
    /// en haut à droite, titre en dessous et montant en gras à droite.
    /// </summary>
    internal static Control BuildDocumentRow()
    {
        // Column 0 takes the remaining width so long texts trim with an ellipsis, while column 1
        // sizes itself to the status and amount.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 3
        };

        var entete = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(entete, 0);
        Grid.SetColumn(entete, 0);
        // Because the brush is bound through a resource observable, the header colour follows
        // later changes to `TextSecondaryBrush` instead of being read once.
        entete.Bind(TextBlock.ForegroundProperty, entete.GetResourceObservable("TextSecondaryBrush"));
        var numero = new Run { FontFamily = new FontFamily("Consolas, monospace") };
        numero.Bind(Run.TextProperty, new Binding("Number"));
        var date = new Run();
        // With the literal space added below, a row whose `Number` is N and `Date` is D reads "N"
        // + " " + "  ·  D".
        date.Bind(Run.TextProperty, new Binding("Date") { StringFormat = "  ·  {0}" });
        entete.Inlines!.Add(numero);
        entete.Inlines.Add(" ");
        entete.Inlines.Add(date);
        grid.Children.Add(entete);

        var statut = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetRow(statut, 0);
        Grid.SetColumn(statut, 1);
        statut.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        // `StatusBrush` must supply a value usable as a foreground brush, so each status can carry
        // its own colour.
        statut.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        grid.Children.Add(statut);

        var titre = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(titre, 1);
        Grid.SetColumn(titre, 0);
        titre.Bind(TextBlock.TextProperty, new Binding("Title"));
        // The tooltip repeats the full title, because the text above can be cut by trimming.
        titre.Bind(ToolTip.TipProperty, new Binding("Title"));
        grid.Children.Add(titre);

        var montant = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontWeight = FontWeight.Bold,
            FontSize = 13
        };
        Grid.SetRow(montant, 1);
        Grid.SetColumn(montant, 1);
        montant.Bind(TextBlock.TextProperty, new Binding("TotalLabel"));
        grid.Children.Add(montant);

        return grid;
    }
}
