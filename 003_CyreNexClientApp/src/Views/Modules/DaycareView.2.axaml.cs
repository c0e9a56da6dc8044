/*
 * Code-behind for the daycare module view. The constructor builds the overview view model from the
 * shared user session and binds it as DataContext. It also registers a billing refresh hook with
 * the shared NavigationService, subscribes to tab changes and starts the first reload. Tab changes
 * go through ApplyDaycareBillingCenterForTab, which shows or hides BillingSummaryHost and builds
 * its BillingSummary on first display. Child and records windows open as modal dialogs, after
 * which the child search is rerun. Session creation and editing instead open a shell sub-window
 * whose Invoke callback writes the result back into the overview's Sessions list.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Styles;
using CyreNex.Client.App.ViewModels;
using CyreNex.Client.App.Views.Shared;
using CyreNex.Shared.Contracts.Daycare;
using CyreNex.Shared.Contracts.Designer;
using CyreNex.Shared.Contracts.Attendance;
using System.Linq;
using System.Diagnostics;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module crèche — 6 onglets (Enfants / Parents / Séances / Pointage / Facturation / Rapport du jour).
/// </summary>
public partial class DaycareView : UserControl
{
    /// <summary>
    /// Created once in the constructor and used directly by the window helpers, while the event
    /// handlers read the same instance back through DataContext.
    /// </summary>
    private readonly DaycareOverviewViewModel _overview;
    private readonly UserSessionService _session;

    // Dernier onglet appliqué, pour détecter le switch d'onglet
    private int _lastDaycareTab = -1;

    // Conteneur du résumé de facturation, affiché ou masqué selon l'onglet actif.
    private ContentControl? _bcDetailCtrl => this.FindControl<ContentControl>("BillingSummaryHost");

    /// <summary>Applique visibilité conteneur BC détail selon l'onglet actif (0-5).</summary>
    private void ApplyDaycareBillingCenterForTab(int tabIndex)
    {
        // Calling again with the index already stored returns at once, and the -1 start value lets
        // the first call with any index 0-5 through.
        if (tabIndex == _lastDaycareTab) return;
        // Stored before the deferred work runs, so a second call for the same tab, queued before
        // the post executes, is also dropped.
        _lastDaycareTab = tabIndex;

        // The change is posted at Background priority, so it runs after pending higher-priority UI
        // work such as the selection change itself.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // 0=Enfants, 1=Parents, 2=Séances(Modèles), 3=Pointage, 4=Facturation, 5=Rapport
            switch (tabIndex)
            {
                case 0: // Enfants
                case 1: // Parents
                case 5: // Rapport du jour
                    if (_bcDetailCtrl is not null) _bcDetailCtrl.IsVisible = false;
                    break;
// Any index other than 0, 1 or 5 lands here, including values outside 0-5.
default: // 2=Séances, 3=Pointage, 4=Facturation
                    // Recharger le BillingSummaryHost si absent puis le montrer
                    if (_bcDetailCtrl is not null)
                    {
                        // Shown even when the summary below fails to build, in which case the host
                        // stays empty.
                        _bcDetailCtrl.IsVisible = true;
                        // Re-charger le résumé si pas déjà fait (lazy)
                        if (_bcDetailCtrl.Content == null)
                        {
                            // The summary is built only once; it is not rebuilt here when
                            // SelectedDailyReportDate changes later. A construction failure is
                            // swallowed and leaves Content null, so the next visit to tab 2, 3 or
                            // 4 tries again.
                            try
                            {
                                // The cast expects DataContext to still be the overview view
                                // model; any other value throws and is caught below.
                                _bcDetailCtrl.Content = new CyreNex.Client.App.Views.Shared.BillingSummary(
                                    CyreNex.Client.App.ViewModels.SaleContextType.Daycare,
                                    ((DaycareOverviewViewModel)DataContext!).SelectedDailyReportDate);
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                    break;
            }
        }, Avalonia.Threading.DispatcherPriority.Background);
    }

    // Dispatcher de TabControl.SelectionChanged
    private void OnDaycareTabChanged(object? sender, System.EventArgs e)
    {
        // The index comes from the view model's SelectedIndex, not from the event sender or its
        // arguments.
        if (DataContext is DaycareOverviewViewModel vm)
        {
            ApplyDaycareBillingCenterForTab(vm.SelectedIndex);
        }
    }

    public DaycareView()
    {
        // Loading the XAML first makes the named controls available to the FindControl calls
        // below.
        AvaloniaXamlLoader.Load(this);
        _session = UserSessionService.Shared;
        _overview = new DaycareOverviewViewModel(_session);
        DataContext = _overview;

        // v4.4 : Enregistrer le hook dans NavigationService pour gravage SaleContext
        CyreNex.Client.App.Services.NavigationService.Shared.BillingCenterRefreshRequested = () =>
        {
            // Raises the overview's Invoke handlers. It then posts, at Loaded priority, a reapply
            // of the last applied tab, or tab 0 if none was applied yet.
            _overview.Invoke?.Invoke();
            // Appliquer l'état initial des colonnes
            global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                ApplyDaycareBillingCenterForTab(_lastDaycareTab >= 0 ? _lastDaycareTab : 0),
                global::Avalonia.Threading.DispatcherPriority.Loaded);
        };

        // Switch dynamique grande/compacte sur SelectionChanged TabControl
        var dtc = this.FindControl<TabControl>("DaycareTabs");
        // If the TabControl is absent, tab switches never reach ApplyDaycareBillingCenterForTab.
        if (dtc != null) dtc.SelectionChanged += OnDaycareTabChanged;

        // Handlers receive a sender and an exception; only a non-null exception produces a dialog,
        // and its task is discarded so the handler does not wait for it.
        _overview.Invoke += (a, ex) =>
        {
            if (ex is not null)
            {
                _ = AppDialog.ShowError(a, "Erreur", ex.Message);
            }
        };
        // The initial load starts only after every hook above is in place.
        _overview.ReloadCommand.Execute(null);
    }

    /// <summary>
    /// A double-tap opens the selected child for editing. Events whose sender is one of the three
    /// row buttons are ignored, so those buttons' own handlers act alone.
    /// </summary>
    private void OnChildRowDoubleTapped(object? sender, RoutedEventArgs _)
    {
        // Garde-fou : si le clic vient d'un bouton enfant (Edit/Billing/Records), ne pas interférer
        if (sender is Control c && c.Name is "EditChildButton" or "BillingHistoryButton" or "MonthlyRecordsButton")
            return;

        if (DataContext is DaycareOverviewViewModel vm && vm.SelectedChild is { } child)
        {
            // Fire-and-forget: the handler returns while the dialog is still open.
            _ = OpenChildWindowAsync(child.PublicId);
        }
    }

    private void OnCreateChildClick(object? sender, RoutedEventArgs _)
    {
        if (DataContext is DaycareOverviewViewModel vm)
        {
            // A null id opens ChildWindow in creation mode with no loaded detail.
            _ = OpenChildWindowAsync(null);
        }
    }

    private void OnBillingHistoryClicked(object? sender, RoutedEventArgs e)
    {
        // The button's Tag must hold the child's Guid; clicks without one, or for an id not in
        // Children, do nothing.
        if (sender is Control { Tag: Guid id } && DataContext is DaycareOverviewViewModel vm)
        {
            var child = vm.Children.FirstOrDefault(c => c.PublicId == id);
            if (child != null)
            {
                // The child is selected before ShowChildBillingCommand runs, because the command
                // is executed with a null parameter.
                vm.SelectedChild = child;
                // Naviguer vers l'onglet de facturation (BillingSummaryHost).
                var tc = this.FindControl<TabControl>("DaycareTabs");
                if (tc != null)
                {
                    // Setting SelectedIndex raises SelectionChanged, which routes through
                    // OnDaycareTabChanged.
                    tc.SelectedIndex = 2; // BillingTab
                }
                _ = vm.ShowChildBillingCommand.ExecuteAsync(null);
            }
        }
    }

    private void OnPeriodFilterAll(object? sender, RoutedEventArgs _)
    {
        // The three filter handlers differ only in the label string they assign.
        if (DataContext is DaycareOverviewViewModel vm)
            vm.SelectedPeriodFilter = "Tous";
    }

    private void OnPeriodFilterCurrentMonth(object? sender, RoutedEventArgs _)
    {
        if (DataContext is DaycareOverviewViewModel vm)
            vm.SelectedPeriodFilter = "Mois courant";
    }

    private void OnPeriodFilterCurrentWeek(object? sender, RoutedEventArgs _)
    {
        if (DataContext is DaycareOverviewViewModel vm)
            vm.SelectedPeriodFilter = "Semaine courante";
    }


    private async System.Threading.Tasks.Task OpenChildWindowAsync(Guid? existingId)
    {
        // With no id, no lookup is made and ChildWindow receives null.
        var detail = existingId.HasValue ? await _overview.GetChildByIdAsync(existingId.Value) : null;
        var win = new CyreNex.Client.App.Views.Modules.ChildWindow(_overview, detail);
        // Throws InvalidOperationException when the view is not hosted in a Window, since
        // ShowDialog needs an owner.
        await win.ShowDialog(this.GetVisualRoot() as Window ?? throw new InvalidOperationException());
        // Après fermeture de la fenêtre, refresh du grid — fermeture physique déléguée à MainWindow
        if (DataContext is DaycareOverviewViewModel vm)
        {
            // Runs only after the dialog closes, whatever its result. The child grid is refreshed
            // before NavigationService closes its sub-window.
            _ = vm.SearchChildrenCommand.ExecuteAsync(null);
            CyreNex.Client.App.Services.NavigationService.Shared.CloseSubWindow();
        }
    }

    private async System.Threading.Tasks.Task OpenRecordsWindowAsync(Guid childId)
    {
        var records = await _overview.GetRecordsByChildAsync(childId);
        var recordVm = new MonthlyRecordViewModel(_session);
        // Each call creates a fresh MonthlyRecordViewModel from the shared session for the records
        // window.
        var win = new DaycareRecordsWindow(childId, _overview, recordVm);
        await win.ShowDialog(this.GetVisualRoot() as Window ?? throw new InvalidOperationException());

        if (DataContext is DaycareOverviewViewModel vm)
        {
            _ = vm.SearchChildrenCommand.ExecuteAsync(null);
            CyreNex.Client.App.Services.NavigationService.Shared.CloseSubWindow();
        }
    }

    private void OnEditChildClick(object? sender, RoutedEventArgs _)
    {
        if (DataContext is DaycareOverviewViewModel vm && vm.SelectedChild is { } sc)
        {
            _ = OpenChildWindowAsync(sc.PublicId);
        }
    }

    /// <summary>
    /// Builds a blank session with zero prices and the discount, capped and special fields set to
    /// 1. It opens as a shell sub-window through NavigationService, so the method returns right
    /// after the request.
    /// </summary>
    private async void OnAddSessionClicked(object? sender, RoutedEventArgs e)
    {
        // Utilise la pattern Shell Window (pas Dialog) conforme ADR-059.
        DaycareSessionPrefsViewModel vm = null!;
        // The variable is declared first so the Invoke lambda can capture it and add this same
        // instance to Sessions.
        vm = new DaycareSessionPrefsViewModel
        {
            SessionName = "",
            SessionPrice = 0m,
            ScolaireDiscount = 1m,
            ScolaireDueSpecial = 1m,
            EleveIesscaDiscount = 1m,
            EleveIesscaDueSpecial = 1m,
            AudioCapped = 1m,
            AudioDueSpecial = 1m,
            VideoCapped = 1m,
            VideoDueSpecial = 1m,
            IsReadOnly = false,
            IsNewDocument = true,
            Invoke = errors =>
            {
                // A null or empty error array counts as success: the new session is appended,
                // selected and the sub-window closed. Otherwise the errors are joined one per line
                // in an error dialog and the window stays open.
                if (errors == null || errors.Length == 0)
                {
                    if (DataContext is DaycareOverviewViewModel ovm)
                    {
                        ovm.Sessions.Add(vm);
                        ovm.SelectedSession = vm;
                    }
                    CyreNex.Client.App.Services.NavigationService.Shared.CloseSubWindow();
                }
                else
                {
                    _ = AppDialog.ShowError(this, "Erreur", string.Join("\n", errors));
                }
            },
            SelectedAudioTarificationDayTypeIndex = 0,
            AudiodispositifPrice = 0m,
            AudiodispositifLocationPrice = 0m,
            AudiodispositifMinPrice = 0m,
            AudiodispositifWarrantyPrice = 0m,
            AudiodispositifExtraWarranty = 0m,
            VideodispositifPrice = 0m,
            VideodispositifLocationPrice = 0m,
            VideodispositifMinPrice = 0m,
            VideodispositifWarrantyPrice = 0m,
            VideodispositifExtraWarranty = 0m,
            AudioDueEnabled = false,
            VideoDueEnabled = false,
            CustomRecapLines = null!
        };

        var sessionWin = new CyreNex.Client.App.Views.Shell.DaycareSessionWindow(vm);
        CyreNex.Client.App.Services.NavigationService.Shared.RequestOpenSubWindow(sessionWin);
    }

    private async void OnEditSessionClicked(object? sender, RoutedEventArgs e)
    {
        // Editing needs a bound overview and a selected session of type
        // DaycareSessionPrefsViewModel.
        if (DataContext is not DaycareOverviewViewModel ovm) return;
        if (ovm.SelectedSession is not DaycareSessionPrefsViewModel swvm) return;

        DaycareSessionPrefsViewModel editVm = null!;
        // The edit works on a copy, so a failed save leaves the listed session untouched. Fields
        // not copied here, such as the dispositif prices, keep whatever the new view model starts
        // with.
        editVm = new DaycareSessionPrefsViewModel
        {
            PublicId = swvm.PublicId,
            SessionName = swvm.SessionName,
            SessionPrice = swvm.SessionPrice,
            ScolaireDiscount = swvm.ScolaireDiscount,
            ScolaireDueSpecial = swvm.ScolaireDueSpecial,
            EleveIesscaDiscount = swvm.EleveIesscaDiscount,
            EleveIesscaDueSpecial = swvm.EleveIesscaDueSpecial,
            AudioCapped = swvm.AudioCapped,
            AudioDueSpecial = swvm.AudioDueSpecial,
            VideoCapped = swvm.VideoCapped,
            VideoDueSpecial = swvm.VideoDueSpecial,
            CustomRecapLines = swvm.CustomRecapLines,
            IsReadOnly = false,
            IsNewDocument = false,
            AudioDueFrequency = swvm.AudioDueFrequency,
            VideoDueFrequency = swvm.VideoDueFrequency,
            AudioDueEnabled = swvm.AudioDueEnabled,
            VideoDueEnabled = swvm.VideoDueEnabled,
            Invoke = errors =>
            {
                // Unlike creation, an array whose entries are all null or empty also counts as
                // success.
                if (errors == null || errors.Length == 0 || errors.All(e => string.IsNullOrEmpty(e)))
                {
                    var idx = ovm.Sessions.IndexOf(swvm);
                    // If swvm is no longer in the list, nothing is replaced, but the sub-window
                    // still closes.
                    if (idx >= 0)
                    {
                        ovm.Sessions[idx] = editVm;
                        ovm.SelectedSession = editVm;
                    }
                    CyreNex.Client.App.Services.NavigationService.Shared.CloseSubWindow();
                }
                else
                {
                    _ = AppDialog.ShowError(this, "Erreur", string.Join("\n", errors));
                }
            }
        };

        var sessionWin = new CyreNex.Client.App.Views.Shell.DaycareSessionWindow(editVm);
        CyreNex.Client.App.Services.NavigationService.Shared.RequestOpenSubWindow(sessionWin);
    }
}
