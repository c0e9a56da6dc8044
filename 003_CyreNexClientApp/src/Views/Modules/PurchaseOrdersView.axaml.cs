/*
 * Runs the purchase order screen: the constructor sets the order list template, recomputes totals
 * when the line editor or the GST/QST boxes change, and fetches vendor details from the service
 * when the picker selection changes. The screen starts with a blank order and starts LoadAsync
 * without awaiting it. The status buttons store the chosen filter and then reapply it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Contracts.DTOs.Finance;
using System;

namespace CyreNex.Client.App.Views.Modules;

public partial class PurchaseOrdersView : UserControl
{
    private readonly PurchaseOrdersService _service = new();
    private System.Collections.Generic.List<PurchaseOrderRow>? _cache;
    private StatusFilter _statusFilter = StatusFilter.All;
    private VendorInfo? _vendor;
    private bool _loadedOnce;

    public PurchaseOrdersView()
    {
        InitializeComponent();
        POList.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<PurchaseOrderRow>((_, _) => BuildOrderRow());
        LinesEditor.LinesChanged += (_, _) => RecomputeTotals();
        ApplyGstBox.IsCheckedChanged += (_, _) => RecomputeTotals();
        ApplyQstBox.IsCheckedChanged += (_, _) => RecomputeTotals();
        // A cleared selection with no id sets _vendor to null; otherwise the lookup is awaited, so
        // _vendor keeps its previous value until the service answers.
        VendorPicker.SelectedPartyChanged += async (_, e) => _vendor = e.NewId is { } id ? await _service.GetVendorAsync(id) : null;
        // Reload the vendor list whenever a vendor is edited/created elsewhere
        // in the app, so the picker dropdown stays fresh.
        MasterDataBus.VendorsChanged += OnVendorsChanged;
        OnNew(this, new RoutedEventArgs());
        _ = LoadAsync();
    }

    private void OnVendorsChanged(object? sender, EventArgs e)
    {
        // Bus events are ignored until _loadedOnce is true, so the picker is not reloaded before
        // that.
        if (_loadedOnce && VendorPicker is not null)
            _ = VendorPicker.LoadAsync();
    }

    /// <summary>
    /// Each filter handler only records the status, then calls ApplyFilter.
    /// </summary>
    private async void OnFilterAll(object? sender, RoutedEventArgs e)     { _statusFilter = StatusFilter.All; ApplyFilter(); }
    private async void OnFilterDraft(object? sender, RoutedEventArgs e)   { _statusFilter = StatusFilter.Draft; ApplyFilter(); }
    private async void OnFilterSent(object? sender, RoutedEventArgs e)    { _statusFilter = StatusFilter.Sent; ApplyFilter(); }
    private async void OnFilterReceived(object? sender, RoutedEventArgs e) { _statusFilter = StatusFilter.Received; ApplyFilter(); }
}
