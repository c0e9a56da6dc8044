/*
 * Builds the read-only help page once, in the constructor. It takes every article from
 * HelpCatalog.BuildAll, groups the articles by Category and orders the groups by their position in
 * CategoryOrder. Each group gets a heading, and each article becomes a collapsible Expander. The
 * whole page sits inside a ScrollViewer.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Aide & support : les articles du HelpCatalog, par catégorie dans l'ordre de CategoryOrder.</summary>
public sealed class HelpView : UserControl
{
    public HelpView()
    {
        var page = LectureUi.Racine("Aide & support", "Comment fonctionne chaque partie de CyreNex : ce qu'elle fait, comment l'utiliser et quelques astuces.");
        var ordre = HelpCatalog.CategoryOrder;
        // Une catégorie absente de CategoryOrder vient en dernier.
        foreach (var categorie in HelpCatalog.BuildAll().GroupBy(h => h.Category)
                     .OrderBy(g => ordre.IndexOf(g.Key) is var i && i < 0 ? int.MaxValue : i))
        {
            page.Children.Add(ModuleUi.Titre(categorie.Key));
            foreach (var article in categorie)
            {
                // The summary is always shown first. The optional sections follow in a fixed order
                // that differs from the field order in HelpEntry.
                var corps = new StackPanel { Spacing = 4, Children = { LectureUi.Texte(article.Summary) } };
                Section(corps, "Ce que ça fait", article.WhatItDoes);
                Section(corps, "Points forts", article.KeyFeatures);
                Section(corps, "Comment l'utiliser", article.HowToUse);
                Section(corps, "Astuces", article.Tips);
                Section(corps, "Voir aussi", article.Related);
                // The Expander header is the icon and the title separated by two spaces. An
                // article with an empty Icon still gets the leading spaces.
                page.Children.Add(new Expander { Header = $"{article.Icon}  {article.Title}", Content = corps, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch });
            }
        }
        Content = new ScrollViewer { Content = page };
    }

    private static void Section(StackPanel corps, string titre, List<string> lignes)
    {
        // An empty list adds nothing, so a section heading never appears without bullet lines
        // under it.
        if (lignes.Count == 0) return;
        corps.Children.Add(new TextBlock { Text = titre, FontWeight = Avalonia.Media.FontWeight.SemiBold, Margin = new Avalonia.Thickness(0, 6, 0, 0) });
        foreach (var l in lignes) corps.Children.Add(LectureUi.Texte("• " + l));
    }
}
