/*
 * Layout helpers shared by the list-style screens. Page stacks a header at the top, with the title
 * on the left and the buttons on the right, then the caller's status line, then a white bordered
 * scroll area that holds the list. Ligne builds one row of that list as a Grid. Texte builds a
 * single-line cell that ends in an ellipsis when the text is too long.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Mise en page des hôtes en liste (CRM, billets de service, campagnes) : titre, boutons, ligne d'état, liste.</summary>
internal static class HoteListe
{
    public static Control Page(string titre, TextBlock etat, ItemsControl liste, params Control[] boutons)
    {
        var entete = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var b in boutons) actions.Children.Add(b);
        DockPanel.SetDock(actions, Dock.Right);
        // The actions are added before the title and docked right. As the last child, the title
        // fills whatever width the buttons leave.
        entete.Children.Add(actions);
        entete.Children.Add(new TextBlock { Text = titre, Classes = { "h1" } });
        // The caller's TextBlock is changed in place: wrapping and a bottom margin are set on it.
        // The caller can keep the reference and update its text later.
        etat.TextWrapping = TextWrapping.Wrap;
        etat.Margin = new Thickness(0, 0, 0, 10);
        var page = new DockPanel { Margin = new Thickness(32, 24) };
        DockPanel.SetDock(entete, Dock.Top);
        DockPanel.SetDock(etat, Dock.Top);
        page.Children.Add(entete);
        page.Children.Add(etat);
        // The Border is the page's last child and has no Dock set, so it fills all the height left
        // below the header and the status line.
        page.Children.Add(new Border
        {
            Background = Brushes.White, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1),
            BorderBrush = Application.Current?.FindResource("BorderBrush") as IBrush,
            Child = new ScrollViewer { Content = liste },
        });
        return page;
    }

    /// <summary>Une ligne de la liste : une cellule par colonne de <paramref name="colonnes"/> (« 2*,*,120… »).</summary>
    public static Control Ligne(string colonnes, params Control[] cellules)
    {
        // The column string is parsed as Grid column definitions; for example, "2*,*,120" gives
        // two proportional columns and one 120-pixel column. Cell i goes into column i, so the
        // cells must follow the column order.
        var g = new Grid { ColumnDefinitions = new ColumnDefinitions(colonnes), Margin = new Thickness(14, 8), ColumnSpacing = 10 };
        for (var i = 0; i < cellules.Length; i++)
        {
            Grid.SetColumn(cellules[i], i);
            cellules[i].VerticalAlignment = VerticalAlignment.Center;
            g.Children.Add(cellules[i]);
        }
        // The one-pixel bottom border draws a separator line between rows. The BorderBrush
        // resource is looked up at the time the row is built.
        return new Border { BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = Application.Current?.FindResource("BorderBrush") as IBrush, Child = g };
    }

    public static TextBlock Texte(string texte, IBrush? couleur = null)
    {
        var t = new TextBlock { Text = texte, TextTrimming = TextTrimming.CharacterEllipsis };
        // When no colour is given, Foreground is left unset and the text keeps its inherited
        // colour.
        if (couleur is not null) t.Foreground = couleur;
        return t;
    }
}
