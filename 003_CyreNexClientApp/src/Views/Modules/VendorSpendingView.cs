/*
 * Lists non-draft vendor bills grouped by vendor name, with bill totals for the last 12, 6 and 3
 * months. Rows are sorted by their 12-month amount, and a 12-month grand total follows them.
 * Loading runs once from the constructor, and an error adds its message below the rows.
 */
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Dépenses d'achat des 12, 6 et 3 derniers mois, à partir des factures fournisseurs reçues (hors brouillons).
/// Les factures ne portent pas de compte de dépense : chaque fournisseur tient lieu de catégorie.
/// </summary>
public sealed class VendorSpendingView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly StackPanel _lignes = new() { Spacing = 4 };

    public VendorSpendingView()
    {
        var page = LectureUi.Racine("Dépenses par catégorie", "Achats par fournisseur sur les 12, 6 et 3 derniers mois (date de facture).");
        page.Children.Add(_lignes);
        Content = new ScrollViewer { Content = page };
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var factures = (await _api.ListVendorBillsAsync()).Where(b => b.Status != VendorBillStatus.Draft).ToList();
            // A bill counts when its issue date is on or after today minus the given months. For
            // example, with mois = 3 on the 15th of a month, the cutoff is the 15th three months
            // earlier, inclusive.
            decimal Depuis(IEnumerable<VendorBill> l, int mois) => l.Where(b => b.IssueDate >= DateTime.Today.AddMonths(-mois)).Sum(b => b.Total);
            _lignes.Children.Clear();
            // Bills with no vendor share one « Fournisseur inconnu » group. A vendor with no bill
            // in 12 months still gets a row showing zeros.
            foreach (var g in factures.GroupBy(b => b.Vendor?.Name ?? "Fournisseur inconnu").OrderByDescending(g => Depuis(g, 12)))
                _lignes.Children.Add(LectureUi.Texte($"{g.Key} — 12 mois {PaiementsFmt.Argent(Depuis(g, 12))} | 6 mois {PaiementsFmt.Argent(Depuis(g, 6))} | 3 mois {PaiementsFmt.Argent(Depuis(g, 3))}"));
            _lignes.Children.Add(ModuleUi.Titre($"Total 12 mois : {PaiementsFmt.Argent(Depuis(factures, 12))}"));
        }
        catch (Exception ex) { _lignes.Children.Add(LectureUi.Texte(AccesReserve.Texte(ex), true)); }
    }
}
