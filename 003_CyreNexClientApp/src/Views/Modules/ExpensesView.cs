/*
 * Lists the tenant's expenses, newest first, and opens the expense policy dialog. ChargerAsync
 * runs once from the constructor and again from the refresh button. Each run fetches the list,
 * rebuilds the rows, and writes either a count or an error to the status line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Gestion des dépenses : les dépenses saisies et l'accès à la politique de dépenses (ExpensePolicyDialog).</summary>
public sealed class ExpensesView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = TextWrapping.Wrap };
    private readonly StackPanel _liste = new() { Spacing = 3 };

    public ExpensesView()
    {
        var panel = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8 };
        panel.Children.Add(ModuleUi.Titre("Gestion des dépenses"));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Politique de dépenses…", OnPolitique), ModuleUi.Bouton("Actualiser", async (_, _) => await ChargerAsync())));
        panel.Children.Add(_liste);
        Content = new ScrollViewer { Content = panel };
        // Fire-and-forget, because a constructor cannot await; ChargerAsync catches its own
        // errors.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            // A null response is treated as an empty list, so the status below reads "Aucune
            // dépense saisie.".
            var depenses = await _api.GetTenantAsync<List<Expense>>("expenses") ?? [];
            // Rows are cleared only after the fetch succeeds, so a failed refresh leaves the
            // previous rows on screen.
            _liste.Children.Clear();
            // The amount shown includes tax: Amount 100 with TaxAmount 14.98 displays as 114.98 $.
            foreach (var d in depenses.OrderByDescending(d => d.Date))
                _liste.Children.Add(new TextBlock { Text = $"{d.Date:yyyy-MM-dd} · {d.Description} · {ExpenseMath.CategoryLabel(d.Category)} · {d.Amount + d.TaxAmount:N2} $" });
            _statut.Text = depenses.Count == 0 ? "Aucune dépense saisie." : $"{depenses.Count} dépense(s).";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnPolitique(object? sender, RoutedEventArgs e)
    {
        // The dialog needs an owning Window. Under any other kind of top level, the click does
        // nothing.
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        await new ExpensePolicyDialog(_api).ShowDialog(owner);
    }
}
