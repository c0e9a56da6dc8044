using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.ViewModels.Modules;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Ce que la vue ajoute à son modèle : le gabarit des actions, le graphe des revenus, l'actualisation et la navigation.</summary>
public partial class DashboardView
{
    private DashboardViewModel? _vm;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        ActionItemsList.ItemTemplate = ActionItemTemplate;
    }

    /// <summary>Le graphe (BarChart) se redessine à chaque chargement du modèle.</summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (_vm != null) _vm.PropertyChanged -= OnVmChanged;
        _vm = DataContext as DashboardViewModel;
        if (_vm != null) _vm.PropertyChanged += OnVmChanged;
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e) =>
        RevenueChart.SetData(_vm!.MonthlyRevenue.Select(m => (m.Month, m.Revenue)));

    private async void OnRefresh(object? sender, RoutedEventArgs e)
    {
        if (DataContext is DashboardViewModel vm) await vm.LoadAsync();
    }

    /// <summary>La flèche d'une action urgente ouvre le module qui la traite (sa clé dans Tag).</summary>
    private void OnActionItemClick(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.Tag is string cle && TopLevel.GetTopLevel(this) is ShellWindow shell) shell.NavigateToModuleByKey(cle);
    }
}
