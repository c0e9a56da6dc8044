/*
 * Shows a per-project costing screen with a project list, summed profit and a dashboard, and lets
 * the user set one project's dollar and hour budget. LoadAsync fetches costing rows, dashboard
 * figures and the project list one after another, filling the matching controls. _projets and the
 * BudgetProjet items are built in the same order, so the selector's index picks the project.
 * Saving validates the inputs, updates that project, sends it, then reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Comptabilité par projet — réservé à l'administrateur.
/// </summary>
public partial class ProjectCostingView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private List<Project> _projets = [];

    public ProjectCostingView()
    {
        InitializeComponent();
        // The returned task is discarded; LoadAsync catches its own exceptions and writes them to
        // StatusText.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var rows = await _api.ListProjectCostingAsync();
            ProjectsList.ItemsSource = rows;
            var profit = rows.Sum(p => p.Profit);
            // A negative sum is shown as a loss using its absolute value; for example, profits of
            // 500 and -2000 give "perte totale" of 1500.
            StatusText.Text = profit < 0
                ? $"({rows.Count} projets · perte totale {Math.Abs(profit):C2})"
                : $"({rows.Count} projets · profit total {profit:C2})";

            // Tableau de bord.
            var d = await _api.GetProjectDashboardAsync();
            if (d is not null)
            {
                DashBudget.Text = d.BudgetTotal.ToString("C2");
                DashCout.Text = d.CoutTotal.ToString("C2");
                DashRevenu.Text = d.RevenuFacture.ToString("C2");
                DashWip.Text = d.TravauxEnCours.ToString("C2");
                // A null margin shows a dash instead of a percentage.
                DashMarge.Text = d.MargePct is { } m ? $"{m:0.#} %" : "—";
                // Logged hours are shown against the hour budget only when that budget is above
                // zero.
                DashHeures.Text = d.BudgetHeuresTotal > 0
                    ? $"{d.HeuresSaisies:0.##} h / {d.BudgetHeuresTotal:0.##} h"
                    : $"{d.HeuresSaisies:0.##} h";
                DashAlertes.Text = $"{d.ProjetsA80} à 80 %+ · {d.ProjetsDepasses} dépassé(s) · {d.ProjetsEnPerte} en perte";
            }

            // Sélecteur de projet pour saisir le budget.
            _projets = await _api.ListProjectsAsync();
            // Items follow _projets order, so SelectedIndex is also an index into _projets.
            BudgetProjet.ItemsSource = _projets.Select(p => p.Code + " — " + p.Name).ToList();
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            // A 403 response clears the list and shows the admin-only message instead of an error.
            ProjectsList.ItemsSource = null;
            StatusText.Text = "Réservé à l'administrateur.";
        }
        catch (Exception ex)
        {
            StatusText.Text = "Erreur : " + ex.Message;
        }
    }

    private void OnRefresh(object? s, RoutedEventArgs e) => _ = LoadAsync();

    private void OnProjetChoisi(object? s, SelectionChangedEventArgs e)
    {
        var i = BudgetProjet.SelectedIndex;
        // SelectedIndex is -1 when nothing is selected; the upper bound also guards against a list
        // replaced by a reload.
        if (i < 0 || i >= _projets.Count) return;
        BudgetDollars.Text = _projets[i].Budget.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
        BudgetHeures.Text = _projets[i].BudgetHours.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
        BudgetStatus.Text = "";
    }

    private async void OnSaveBudget(object? s, RoutedEventArgs e)
    {
        var i = BudgetProjet.SelectedIndex;
        if (i < 0 || i >= _projets.Count) { BudgetStatus.Text = "Choisissez un projet."; return; }
        // Empty or unparsable text fails TryDec, and negative values are rejected as well.
        if (!TryDec(BudgetDollars.Text, out var dollars) || !TryDec(BudgetHeures.Text, out var heures)
            || dollars < 0 || heures < 0) { BudgetStatus.Text = "Montant ou heures invalides."; return; }
        try
        {
            var proj = _projets[i];
            // The cached project is changed in place before sending; the LoadAsync call below then
            // replaces _projets.
            proj.Budget = dollars;
            proj.BudgetHours = heures;
            await _api.SaveProjectAsync(proj);
            BudgetStatus.Text = "Budget enregistré.";
            await LoadAsync();
        }
        catch (Exception ex) { BudgetStatus.Text = "Erreur : " + ex.Message; }
    }

    /// <summary>
    /// Spaces are removed and commas become dots before an invariant-culture parse, so "1 234,5"
    /// becomes "1234.5", which parses as 1234.5.
    /// </summary>
    private static bool TryDec(string? t, out decimal v) =>
        decimal.TryParse((t ?? "").Trim().Replace(" ", "").Replace(',', '.'),
            System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out v);
}
