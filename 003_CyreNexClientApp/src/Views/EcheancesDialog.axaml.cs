/*
 * Lists payment-plan due dates over a chosen horizon of days, reloading when the horizon changes
 * or after a plan opened from a row closes. Each load fills the list, empty-state text and
 * summary, or shows the error in the status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>Échéances des plans de paiement, filtrable.</summary>
public partial class EcheancesDialog : Window
{
    private readonly TenantApiClient _api = new(AppState.Current);

    public EcheancesDialog()
    {
        InitializeComponent();
        _ = LoadAsync();
    }

    private int Jours
    {
        get
        {
            var it = HorizonCombo.SelectedItem as ComboBoxItem;
            // The tag must be a string holding an integer; no selection or an unparsable tag gives
            // 30 days.
            return it?.Tag is string t && int.TryParse(t, out var j) ? j : 30;
        }
    }

    private async System.Threading.Tasks.Task LoadAsync()
    {
        try
        {
            var rows = await _api.ListPaymentPlanDueDatesAsync(Jours);
            List.ItemsSource = rows;
            EmptyText.IsVisible = rows.Count == 0;

            var late = rows.Count(r => r.EnRetard);
            SummaryText.Text = rows.Count == 0
                ? ""
                : $"{rows.Count} échéance(s), dont {late} en retard — total {rows.Sum(r => r.Solde > 0 ? r.Solde : r.Amount):C2}";
            StatusText.Text = "";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ex.Message; }
    }

    private async void OnHorizonChanged(object? s, SelectionChangedEventArgs e)
    {
        // Ignores selection events raised before loading, because the constructor already starts
        // the first load.
        if (!IsLoaded) return;
        await LoadAsync();
    }

    private async void OnOpen(object? s, RoutedEventArgs e)
    {
        if (s is Button b && b.Tag is EcheanceDto row)
        {
            var dlg = new PaymentPlanDialog(row.PlanId, $"Plan {row.PlanNumber} — {row.CustomerName}");
            await dlg.ShowDialog(this);
            // Reloads after the dialog closes so changes to the plan appear.
            await LoadAsync();
        }
    }

    private void OnClose(object? s, RoutedEventArgs e) => Close();
}
