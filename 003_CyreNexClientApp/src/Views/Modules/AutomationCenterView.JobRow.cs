/*
 * Builds the visual for one automation row in code instead of XAML. A five-column grid holds an
 * icon, a label-and-detail stack, the processed-items text, the last-run text and a run button,
 * and a rounded Border wraps it. Each text binds by property name to the row's inherited
 * DataContext. The button's Tag binds to Kind and its Click goes to OnRunNow, so the clicked
 * button carries its row's Kind.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Centre d'automatisation : chaque ligne peut être exécutée à la demande.</summary>
public partial class AutomationCenterView : UserControl
{
    /// <summary>Ligne d'une automatisation : icône, libellé et détail, éléments traités, dernier passage, bouton d'exécution.</summary>
    private Control CreerLigneAutomatisation()
    {
        // Only column 1 is star-sized, so the label and detail take whatever width the four Auto
        // columns leave after sizing to their content.
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto") };

        // The bindings name no source, so they resolve against the DataContext this row inherits.
        var icone = new TextBlock
        {
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("Icon"),
        };
        Grid.SetColumn(icone, 0);
        grille.Children.Add(icone);

        var textes = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        // Setting the column before adding the stack is harmless: Grid reads the attached property
        // at layout time.
        Grid.SetColumn(textes, 1);
        textes.Children.Add(new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new Binding("Label"),
        });
        textes.Children.Add(new TextBlock
        {
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(0xFF5A6675),
            [!TextBlock.TextProperty] = new Binding("Detail"),
        });
        grille.Children.Add(textes);

        var elements = new TextBlock
        {
            FontSize = 12,
            Foreground = new ImmutableSolidColorBrush(0xFF27AE60),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("ItemsLabel"),
        };
        Grid.SetColumn(elements, 2);
        grille.Children.Add(elements);

        var dernierPassage = new TextBlock
        {
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(0xFF5A6675),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("LastRunLabel"),
        };
        Grid.SetColumn(dernierPassage, 3);
        grille.Children.Add(dernierPassage);

        // Binding Tag to Kind lets one shared handler serve every row and still reach that row's
        // Kind through the sender.
        var executer = new Button
        {
            Content = "▶ Exécuter",
            Padding = new Thickness(10, 4),
            FontSize = 11,
            [!Control.TagProperty] = new Binding("Kind"),
        };
        Grid.SetColumn(executer, 4);
        // Each call creates a new button and subscribes it, so every row built gets its own
        // subscription.
        executer.Click += OnRunNow;
        grille.Children.Add(executer);

        // The bottom margin of 4 spaces consecutive rows apart.
        return new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFF8F9FA),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 8),
            Margin = new Thickness(0, 0, 0, 4),
            Child = grille,
        };
    }
}
