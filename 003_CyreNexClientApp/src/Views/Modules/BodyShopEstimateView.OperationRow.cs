/*
 * Builds, in code, the visual template for one estimate operation row: a bordered eight-column
 * grid whose controls bind by path to the row's data item. Text columns show the description,
 * panel code, optional part number, converted operation type and line total. Three numeric inputs
 * and the inclusion checkbox write back two-way and raise the view's row handlers. The three
 * action buttons each carry the row item in their Tag, so their click handlers can tell which line
 * was used.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Converters;

namespace CyreNex.Client.App.Views.Modules;

public partial class BodyShopEstimateView : UserControl
{
    // Ligne d'opération du devis (modèle d'élément de la liste des opérations)
    private Control BuildOperationRow()
    {
        // Only column 0 is star-sized, so it takes all the width left after the seven fixed pixel
        // columns (110+90+80+90+100+90+120 = 680).
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,110,90,80,90,100,90,120")
        };

        // The border, not the grid, is the root that gets returned; its bottom-only 1-pixel line
        // separates consecutive rows.
        var border = new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 8, 14, 8),
            Child = grid
        };

        // Colonne 0 : titres de la pièce
        var titres = new StackPanel
        {
            MaxWidth = 420,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 0, 10, 0)
        };
        Grid.SetColumn(titres, 0);

        var produit = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // These binding paths resolve against whatever DataContext the list gives each row, so
        // they must match that item's property names.
        produit.Bind(TextBlock.TextProperty, new Binding("Description"));
        titres.Children.Add(produit);

        var detail = new TextBlock
        {
            FontSize = 11,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        detail.Bind(TextBlock.TextProperty, new Binding("PanelCode"));
        titres.Children.Add(detail);

        var piece = new TextBlock
        {
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(0xFF1E7A4Bu),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // A null PartNumber hides the catalogue line, so the format text below only ever shows with a
        // number.
        piece.Bind(Visual.IsVisibleProperty, new Binding("PartNumber") { Converter = ObjectConverters.IsNotNull });
        piece.Bind(TextBlock.TextProperty, new Binding("PartNumber") { StringFormat = "🔧 pièce {0}" });
        titres.Children.Add(piece);

        grid.Children.Add(titres);

        // Colonne 1 : type d'opération
        var operation = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(operation, 1);
        // The raw Operation value goes through BodyOperationFrConverter.Instance, so the cell
        // shows the converter's text rather than the value itself.
        operation.Bind(TextBlock.TextProperty, new Binding("Operation") { Converter = BodyOperationFrConverter.Instance });
        grid.Children.Add(operation);

        // Colonnes 2 à 4 : saisies numériques
        NumericUpDown Saisie(int colonne, string chemin, decimal maximum, decimal pas, string format)
        {
            // Minimum 0 keeps negative values out, and with the spinner hidden the value is
            // entered by typing; Increment sets the step size, such as 0.25 hours for labour.
            var saisie = new NumericUpDown
            {
                Minimum = 0m,
                Maximum = maximum,
                Increment = pas,
                FormatString = format,
                ShowButtonSpinner = false,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(saisie, colonne);
            // The two-way binding writes edits back to the item's property, and both ValueChanged
            // and LostFocus report to the view's row handlers.
            saisie.Bind(NumericUpDown.ValueProperty, new Binding(chemin) { Mode = BindingMode.TwoWay });
            saisie.ValueChanged += OnLigneModifiee;
            saisie.LostFocus += OnLignePerdFocus;
            return saisie;
        }

        // "0.##" shows at most two decimals and drops trailing zeros, so 1.50 hours reads 1.5; the
        // price column's "0.00" always shows two, so 5 reads 5.00.
        grid.Children.Add(Saisie(2, "LaborHours", 200m, 0.25m, "0.##"));
        grid.Children.Add(Saisie(3, "PaintHours", 100m, 0.25m, "0.##"));
        grid.Children.Add(Saisie(4, "PartUnitPrice", 1000000m, 5m, "0.00"));

        // Colonne 5 : total de la ligne
        var total = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(total, 5);
        // "{0:C2}" formats the total as currency with exactly two decimals, using the symbol and
        // separators of the culture in effect.
        total.Bind(TextBlock.TextProperty, new Binding("LineTotal") { StringFormat = "{0:C2}" });
        grid.Children.Add(total);

        // Colonne 6 : ligne retenue
        var inclus = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(inclus, 6);
        // A checked box means the line is kept: it shows the negation of IsExcluded, so an
        // excluded line appears unchecked.
        inclus.Bind(CheckBox.IsCheckedProperty, new Binding("!IsExcluded") { Mode = BindingMode.TwoWay });
        inclus.IsCheckedChanged += OnLigneCochee;
        grid.Children.Add(inclus);

        // Colonne 7 : actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 7);

        Button Bouton(string classe, string contenu, string infobulle, Thickness marge,
            EventHandler<RoutedEventArgs> clic, double? taille)
        {
            var bouton = new Button { Content = contenu, Padding = marge };
            bouton.Classes.Add(classe);
            bouton.Click += clic;
            // A Binding with no path binds Tag to the DataContext itself, which puts the row item
            // on each button for its click handler.
            bouton.Bind(Control.TagProperty, new Binding());
            // A null size leaves the theme's default font size, as for the delete button.
            if (taille is double t) bouton.FontSize = t;
            ToolTip.SetTip(bouton, infobulle);
            return bouton;
        }

        actions.Children.Add(Bouton("ghost", "🔧", "Chercher la pièce au catalogue",
            new Thickness(8, 3, 8, 3), OnAttachPart, 11));
        actions.Children.Add(Bouton("primary", "💾", "Enregistrer cette ligne",
            new Thickness(8, 3, 8, 3), OnSaveLine, 11));
        actions.Children.Add(Bouton("ghost", "🗑", "Supprimer cette ligne",
            new Thickness(6, 3, 6, 3), OnDeleteLine, null));

        grid.Children.Add(actions);

        return border;
    }
}
