using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Fonctionnalités d'un module, tirées des données du projet : l'aide (HelpCatalog), sinon les forfaits.</summary>
public static class ModuleDescriptors
{
    /// <summary>
    /// L'article d'aide qui porte le nom du module (sans « Module » devant ni parenthèse à la fin) : ce qu'il fait,
    /// puis ses points forts. Sans article, la description de chaque forfait qui inclut le module.
    /// </summary>
    public static List<string> GetFeatures(ModuleId id)
    {
        var module = ModuleCatalog.All.FirstOrDefault(m => m.Id == id);
        var aide = module is null ? null : HelpCatalog.BuildAll().FirstOrDefault(h => Cle(h.Title) == Cle(module.DisplayFr));
        if (aide is not null) return aide.WhatItDoes.Concat(aide.KeyFeatures).ToList();
        return ModulePackageCatalog.Packages.Where(p => p.Modules.Contains(id)).Select(p => p.DescriptionFr).ToList();
    }

    private static string Cle(string titre) => Regex.Replace(titre, @"^Module |\s\([^)]*\)$", "").ToLowerInvariant();
}
