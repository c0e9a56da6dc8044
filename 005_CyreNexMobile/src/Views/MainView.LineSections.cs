/*
 * Builds the card-style controls that MainView adds to its stack panels in code. One helper shows
 * a read-only card of label and value rows. Another adds an editable line card and returns a
 * GenericLineRow, passing quantity and price edits to a caller callback. A third renames the line
 * headers after cards change. The renaming finds each header label by position, so it depends on
 * the child order that AddGenericLineRow builds.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Mobile.Services;
using CyreNex.Mobile.ViewModels;

namespace CyreNex.Mobile.Views;

public partial class MainView : UserControl
{
    // ─────────────────────────────────────────────────────────────────────
    // HELPERS - UI GENERIQUES (code-behind)
    // ─────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Ajoute une carte avec un titre et une liste de paires libellé / valeur.
    /// </summary>
    private void AddLinesSection(StackPanel parent, string title, List<(string Label, string Value)> rows)
    {
        var panel = new StackPanel { Spacing = 6 };

        panel.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#5A6675"),
            Margin = new Thickness(0, 0, 0, 4),
        });

        // An empty list still adds a card, showing a placeholder text instead of a bare title.
        if (rows.Count == 0)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "Aucune ligne.",
                FontStyle = FontStyle.Italic,
                Foreground = Brush.Parse("#9AA5B1"),
            });
        }
        else
        {
            foreach (var (label, value) in rows)
            {
                // With "*,Auto", the label takes the leftover width and wraps, while the value
                // keeps its natural width on the right.
                var row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Margin = new Thickness(0, 2),
                };

                var lbl = new TextBlock
                {
                    Text = label,
                    FontSize = 13,
                    Foreground = Brush.Parse("#0F2A47"),
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                };

                var val = new TextBlock
                {
                    Text = value,
                    FontSize = 11,
                    Foreground = Brush.Parse("#5A6675"),
                    HorizontalAlignment = HorizontalAlignment.Right,
                };

                Grid.SetColumn(lbl, 0);
                Grid.SetColumn(val, 1);
                row.Children.Add(lbl);
                row.Children.Add(val);
                panel.Children.Add(row);
            }
        }

        // Each call adds exactly one Border card to the end of the parent.
        parent.Children.Add(new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 12),
            Child = panel,
        });
    }

    /// <summary>
    /// Ajoute une carte "génération" avec saisie libre description / quantité / prix.
    /// </summary>
    private GenericLineRow AddGenericLineRow(StackPanel parent, int initialIndex, Action onChange)
    {
        var card = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10),
            BorderBrush = Brush.Parse("#E5E9EF"),
            BorderThickness = new Thickness(1),
        };

        var stack = new StackPanel { Spacing = 6 };
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        // initialIndex only sets the starting text; RenumberLinePanel may later overwrite it.
        var indexLbl = new TextBlock
        {
            Text = $"Ligne {initialIndex}",
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#5A6675"),
            VerticalAlignment = VerticalAlignment.Center,
        };

        var remove = new Button
        {
            Content = "✕",
            Background = Brushes.Transparent,
            Foreground = Brush.Parse("#C0392B"),
            Padding = new Thickness(8, 2),
            FontSize = 14,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        // The label must stay the header's first child, and the header the stack's first child,
        // because RenumberLinePanel finds the label at those positions.
        Grid.SetColumn(indexLbl, 0);
        Grid.SetColumn(remove, 1);
        header.Children.Add(indexLbl);
        header.Children.Add(remove);
        stack.Children.Add(header);

        var description = new TextBox { PlaceholderText = "Description" };
        stack.Children.Add(description);

        var numbers = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        // Quantity starts at "1" and price starts empty; no parsing happens here, so the caller
        // reads the raw text.
        var qty = new TextBox { PlaceholderText = "Quantité", Text = "1", Margin = new Thickness(0, 0, 4, 0) };
        var price = new TextBox { PlaceholderText = "Prix unitaire", Margin = new Thickness(4, 0, 0, 0) };
        Grid.SetColumn(qty, 0);
        Grid.SetColumn(price, 1);
        numbers.Children.Add(qty);
        numbers.Children.Add(price);
        stack.Children.Add(numbers);

        card.Child = stack;
        parent.Children.Add(card);

        // Only quantity and price edits call onChange; description edits do not.
        qty.TextChanged += (_, _) => onChange();
        price.TextChanged += (_, _) => onChange();

        // The card goes into the row so that whoever handles removal can take the whole card out
        // of the panel.
        var row = new GenericLineRow(description, qty, price, card);
        // RemoveCallback is read when the button is clicked, not when this line runs, so the
        // caller can set it after this method returns; if it is still null, the click does
        // nothing.
        remove.Click += (_, _) => row.RemoveCallback?.Invoke();
        return row;
    }

    /// <summary>Renumérote les en-têtes "Ligne N" des cartes présentes dans un panneau.</summary>
    private void RenumberLinePanel(StackPanel panel)
    {
        // n only advances for children that match the expected shape. For example, with card A,
        // some other control, then card B, A becomes "Ligne 1" and B becomes "Ligne 2".
        int n = 1;
        foreach (var child in panel.Children)
        {
            // Children with a different structure are skipped without error, so other controls can
            // share the panel.
            if (child is Border card && card.Child is StackPanel stack && stack.Children.Count > 0)
            {
                if (stack.Children[0] is Grid header && header.Children.Count > 0 &&
                    header.Children[0] is TextBlock tb)
                {
                    tb.Text = $"Ligne {n++}";
                }
            }
        }
    }
}
