/*
 * Sets up the manufacturing view so that changing the status filter redraws the orders, and
 * loading selects the first filter entry before refreshing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CyreNex.Tenant.Domain.Entities;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Client.App.Views.Modules;

public partial class ManufacturingMrpView : UserControl
{
    public ManufacturingMrpView()
    {
        InitializeComponent();
        StatusFilter.SelectionChanged += (_, _) => AfficherOrdres();
        Loaded += async (_, __) => { StatusFilter.SelectedIndex = 0; await RefreshAsync(); };
    }

    /// <summary>
    /// Drops trailing zeros, keeping up to two decimals in the current culture: 12.50 becomes
    /// "12.5" and 3 becomes "3".
    /// </summary>
    private static string F(decimal d) => d.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
}
