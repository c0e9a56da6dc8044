/*
 * Read-only view of accounts-payable aging. It loads the report once when built and writes one
 * text line per vendor with its open amount in each overdue bucket. A final title shows the grand
 * total. A load failure is shown in place of the lines.
 */
using Avalonia.Controls;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Vieillissement des comptes à payer : solde ouvert de chaque fournisseur par tranche de retard sur l'échéance.</summary>
public sealed class AgingPayableView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly StackPanel _lignes = new() { Spacing = 4 };

    public AgingPayableView()
    {
        var page = LectureUi.Racine("Vieillissement des comptes à payer",
            "Factures fournisseurs approuvées ou à approuver et non soldées, par fournisseur : courant, 1-30, 31-60, 61-90 et plus de 90 jours de retard.");
        page.Children.Add(_lignes);
        Content = new ScrollViewer { Content = page };
        // Started without awaiting. ChargerAsync catches its own errors, so nothing escapes the
        // constructor.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var r = await _api.GetAgingPayableAsync();
            _lignes.Children.Clear();
            // A null report or one with no lines shows a single note instead of lines and no
            // total.
            if (r is null || r.Lines.Count == 0) { _lignes.Children.Add(ModuleUi.Note("Aucun compte à payer ouvert.")); return; }
            // The oldest-bill suffix appears only when that bill is at least one day overdue. The
            // second argument is true when the 90+ bucket is positive, which is the same flag the
            // catch block uses for error text.
            foreach (var l in r.Lines)
                _lignes.Children.Add(LectureUi.Texte($"{l.VendorName} ({l.OpenBillCount}) — courant {PaiementsFmt.Argent(l.Current)} | 1-30 {PaiementsFmt.Argent(l.Aging1To30)} | "
                    + $"31-60 {PaiementsFmt.Argent(l.Aging31To60)} | 61-90 {PaiementsFmt.Argent(l.Aging61To90)} | 90+ {PaiementsFmt.Argent(l.Aging90Plus)} — total {PaiementsFmt.Argent(l.TotalDue)}"
                    + (l.OldestDaysOverdue > 0 ? $" (plus ancienne : {l.OldestBillNumber}, {l.OldestDaysOverdue} j de retard)" : ""), l.Aging90Plus > 0));
            _lignes.Children.Add(ModuleUi.Titre($"Total à payer : {PaiementsFmt.Argent(r.GrandTotal)}"));
        }
        catch (Exception ex) { _lignes.Children.Add(LectureUi.Texte(AccesReserve.Texte(ex), true)); }
    }
}
