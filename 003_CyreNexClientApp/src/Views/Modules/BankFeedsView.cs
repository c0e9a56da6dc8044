/*
 * Lists imported bank transactions newest first, each with a "Fractionner…" button that opens
 * BankSplitDialog. Buttons also open the bank loans dialog and refresh the list. The list reloads
 * after a split dialog returns true and always after the loans dialog closes. Load errors go to
 * the status line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Flux bancaires : les transactions importées, chacune avec « Fractionner… » (BankSplitDialog), et l'accès aux
/// prêts bancaires (BankLoansDialog).
/// </summary>
public sealed class BankFeedsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = TextWrapping.Wrap };
    private readonly StackPanel _liste = new() { Spacing = 3 };

    public BankFeedsView()
    {
        var panel = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8 };
        panel.Children.Add(ModuleUi.Titre("Flux bancaires"));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Prêts bancaires…", OnPrets), ModuleUi.Bouton("Actualiser", async (_, _) => await ChargerAsync())));
        panel.Children.Add(_liste);
        Content = new ScrollViewer { Content = panel };
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            // A null response counts as an empty list.
            var transactions = await _api.GetTenantAsync<List<BankTransaction>>("bank-transactions") ?? [];
            // Clearing happens only after a successful fetch, so a failed fetch leaves the
            // previous rows on screen and changes only the status.
            _liste.Children.Clear();
            foreach (var tx in transactions.OrderByDescending(t => t.Date))
                _liste.Children.Add(ModuleUi.Ligne(
                    new TextBlock { Text = $"{tx.Date:yyyy-MM-dd} · {tx.Description} · {tx.Amount:N2} $", VerticalAlignment = VerticalAlignment.Center },
                    ModuleUi.Bouton("Fractionner…", async (_, _) => await FractionnerAsync(tx))));
            _statut.Text = transactions.Count == 0 ? "Aucune transaction bancaire importée." : $"{transactions.Count} transaction(s).";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task FractionnerAsync(BankTransaction tx)
    {
        // The split dialog needs a Window owner. Without one, the click does nothing.
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        // The list reloads only when the dialog returns true.
        if (await new BankSplitDialog(_api, tx).ShowDialog<bool>(owner)) await ChargerAsync();
    }

    private async void OnPrets(object? sender, RoutedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        // The list reloads after the loans dialog closes, whatever its result.
        await new BankLoansDialog(_api).ShowDialog(owner);
        await ChargerAsync();
    }
}
