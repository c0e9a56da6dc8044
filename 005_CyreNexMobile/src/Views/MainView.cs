/*
 * Wires MainView's search boxes, signature canvas, spinner timer and settings screen, and holds
 * the shared list filtering and cache fallback logic. InitializeSearchSignatureAndSpinner is
 * guarded by a flag so its handlers and timer are set up once. A search box change or a status
 * chip click updates the view-model filter state and runs an ApplyFilter method, which filters the
 * matching in-memory _all list by case-insensitive substring and passes the result to a Render
 * method. FetchWithCacheAsync tries a live fetch and saves it to LocalCacheStore, falling back to
 * the cached copy or an empty list, and sets Vm.IsOfflineMode and Vm.OfflineSyncInfo in each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.Views
{
    public partial class MainView : UserControl
    {
        // ====== Search, signature pad and spinner ======
        internal void InitializeSearchSignatureAndSpinner()
        {
            // The flag makes repeat calls return early, which would otherwise attach every handler
            // a second time and create another running timer.
            if (_searchSignatureAndSpinnerInitialized) return;
            _searchSignatureAndSpinnerInitialized = true;

            // Wire search handlers
            CustomerSearchBox.TextChanged += (_, _) => ApplyFilterCustomers();
            InvoiceSearchBox.TextChanged += (_, _) => ApplyFilterInvoices();
            QuoteSearchBox.TextChanged += (_, _) => ApplyFilterQuotes();
            VendorSearchBox.TextChanged += (_, _) => ApplyFilterVendors();
            VendorBillSearchBox.TextChanged += (_, _) => ApplyFilterVendorBills();
            POSearchBox.TextChanged += (_, _) => ApplyFilterPOs();
            ProductSearchBox.TextChanged += (_, _) => ApplyFilterProducts();

            // Wire signature canvas pointer events
            SignatureCanvas.PointerPressed += OnSignaturePointerPressed;
            SignatureCanvas.PointerMoved += OnSignaturePointerMoved;
            SignatureCanvas.PointerReleased += OnSignaturePointerReleased;

            // Spinner animation timer (200ms ticks)
            _spinnerTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _spinnerTimer.Tick += (_, _) =>
            {
                // The tick cycles 0, 1, 2 so exactly one of the three dots is fully opaque at a
                // time, and the whole cycle takes 600 ms.
                _spinnerTick = (_spinnerTick + 1) % 3;
                // Any exception from setting the opacities is ignored so it does not escape the
                // timer's tick handler.
                try
                {
                    Spinner1.Opacity = _spinnerTick == 0 ? 1 : 0.3;
                    Spinner2.Opacity = _spinnerTick == 1 ? 1 : 0.3;
                    Spinner3.Opacity = _spinnerTick == 2 ? 1 : 0.3;
                }
                catch { }
            };
            _spinnerTimer.Start();

            // Total recalc when QC taxes toggled
            InvApplyQcTaxesBox.IsCheckedChanged += (_, _) => RecomputeInvoiceTotals();

            // Settings initial state
            SettingsVersionText.Text = MobileUpdateChecker.LocalVersion + " (CyreNex Mobile)";

            UpdatePinningStatusText();
        }

        // ====== SETTINGS ======
        private void OnOpenSettingsClick(object sender, RoutedEventArgs e)
        {
            // Status texts are refreshed after switching screens, reading whatever
            // Vm.IsOfflineMode and Vm.OfflineSyncInfo were left at by the last FetchWithCacheAsync
            // call.
            Vm.ShowSettingsScreen();
            UpdatePinningStatusText();
            SettingsSyncStatus.Text = Vm.IsOfflineMode ? "⚠ Mode hors ligne" : "✓ Mode connecté";
            SettingsSyncStatus.Foreground = Brush.Parse(Vm.IsOfflineMode ? "#E67E22" : "#27AE60");
            // An empty sync info means no fetch has reported yet, so a "not loaded" message is
            // shown instead.
            SettingsCacheInfo.Text = string.IsNullOrEmpty(Vm.OfflineSyncInfo) ? "Cache local : non chargé" : Vm.OfflineSyncInfo;
            UpdateSettingsAnalyticsInfo();
        }

        // ====== Signature Pad (in Settings) ======
        private void OnOpenSignaturePadClick(object sender, RoutedEventArgs e)
        {
            Vm.ShowSignaturePadScreen();
            // Each opening of the pad starts from a blank canvas and an empty save status, so
            // strokes from a previous visit are discarded.
            ClearSignature();
            SignatureSaveStatus.Text = "";
        }

        private void OnBackToSettingsClick(object sender, RoutedEventArgs e)
        {
            Vm.ShowSettingsScreen();
        }

        // ====== LOCAL CACHE HELPER (FetchWithCache) ======
        private async Task<System.Collections.Generic.List<T>> FetchWithCacheAsync<T>(string cacheTag, Func<Task<System.Collections.Generic.List<T>>> apiFetch)
        {
            try
            {
                var live = await apiFetch();
                // Any non-null list, including an empty one, is saved and returned as live data.
                if (live != null && live.Count >= 0)
                {
                    await LocalCacheStore.SaveAsync(cacheTag, live);
                    Vm.IsOfflineMode = false;
                    // The age is computed from the current time, since the data was saved just
                    // now.
                    Vm.OfflineSyncInfo = "Synchronisé " + LocalCacheStore.FormatAge(DateTime.UtcNow);
                    return live;
                }
            }
            catch
            {
                // Erreur : essaye cache
            }

            // Reached when the fetch throws, the cache save throws, or the fetch returns null.
            var entry = await LocalCacheStore.LoadAsync<System.Collections.Generic.List<T>>(cacheTag);
            if (entry != null && entry.Data != null)
            {
                Vm.IsOfflineMode = true;
                // The label uses the cache entry's saved time, so the user can see how old the
                // offline data is.
                Vm.OfflineSyncInfo = "⚠ Hors ligne — données du cache (synchronisé " + LocalCacheStore.FormatAge(entry.SavedAtUtc) + ")";
                return entry.Data;
            }

            // With neither live data nor cache, an empty list is returned so callers render an
            // empty list.
            Vm.IsOfflineMode = true;
            Vm.OfflineSyncInfo = "⚠ Hors ligne — aucun cache disponible";
            return new System.Collections.Generic.List<T>();
        }

        // ====== REFRESH HANDLERS ======
        private async void OnRefreshCustomersClick(object sender, RoutedEventArgs e) => await LoadCustomersAsync();
        private async void OnRefreshInvoicesClick(object sender, RoutedEventArgs e) => await LoadInvoicesAsync();
        private async void OnRefreshQuotesClick(object sender, RoutedEventArgs e) => await LoadQuotesAsync();
        private async void OnRefreshVendorsClick(object sender, RoutedEventArgs e) => await LoadVendorsAsync();
        private async void OnRefreshVendorBillsClick(object sender, RoutedEventArgs e) => await LoadVendorBillsAsync();
        private async void OnRefreshPOsClick(object sender, RoutedEventArgs e) => await LoadPOsAsync();
        private async void OnRefreshProductsClick(object sender, RoutedEventArgs e) => await LoadProductsAsync();

        // ====== FILTER CHIP HANDLERS ======
        private void OnFilterInvoicesAll(object sender, RoutedEventArgs e)
        {
            // -1 means no status filter; the ApplyFilter methods skip the status test whenever the
            // value is below zero.
            Vm.InvoiceStatusFilter = -1;
            ApplyFilterInvoices();
        }
        private void OnFilterInvoicesStatus(object sender, RoutedEventArgs e)
        {
            // Chips carry their integer status code in Tag; a missing or non-numeric tag leaves
            // the filter unchanged and does not re-filter.
            if (sender is Button b && int.TryParse(b.Tag?.ToString(), out int s))
            {
                Vm.InvoiceStatusFilter = s;
                ApplyFilterInvoices();
            }
        }

        private void OnFilterQuotesAll(object sender, RoutedEventArgs e)
        {
            Vm.QuoteStatusFilter = -1;
            ApplyFilterQuotes();
        }
        private void OnFilterQuotesStatus(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && int.TryParse(b.Tag?.ToString(), out int s))
            {
                Vm.QuoteStatusFilter = s;
                ApplyFilterQuotes();
            }
        }

        private void OnFilterPOsAll(object sender, RoutedEventArgs e)
        {
            Vm.PoStatusFilter = -1;
            ApplyFilterPOs();
        }
        private void OnFilterPOsStatus(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && int.TryParse(b.Tag?.ToString(), out int s))
            {
                Vm.PoStatusFilter = s;
                ApplyFilterPOs();
            }
        }

        private void OnFilterVBillsAll(object sender, RoutedEventArgs e)
        {
            Vm.VendorBillStatusFilter = -1;
            ApplyFilterVendorBills();
        }
        private void OnFilterVBillsStatus(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && int.TryParse(b.Tag?.ToString(), out int s))
            {
                Vm.VendorBillStatusFilter = s;
                ApplyFilterVendorBills();
            }
        }

        // ====== FILTER APPLIERS ======
        private static string Lower(string s) => (s ?? "").ToLowerInvariant();

        private void ApplyFilterCustomers()
        {
            var q = Lower(Vm.CustomerSearch);
            // With an empty query the full _allCustomers list is passed as is; otherwise a
            // customer matches if the query appears in its name, email, phone or city.
            var filtered = string.IsNullOrEmpty(q)
                ? _allCustomers
                : _allCustomers.Where(c =>
                    Lower(c.Name).Contains(q) || Lower(c.Email).Contains(q) ||
                    Lower(c.Phone).Contains(q) || Lower(c.City).Contains(q)).ToList();
            RenderCustomersList(filtered);
        }

        private void ApplyFilterInvoices()
        {
            var q = Lower(Vm.InvoiceSearch);
            int st = Vm.InvoiceStatusFilter;
            // Text and status conditions combine with AND: query "acme" with status 3 keeps only
            // invoices whose number or customer name contains "acme" and whose label maps to code
            // 3.
            var filtered = _allInvoices.Where(i =>
                (string.IsNullOrEmpty(q) || Lower(i.Number).Contains(q) || Lower(i.CustomerName).Contains(q))
                && (st < 0 || MatchInvoiceStatus(i.Status, st))).ToList();
            RenderInvoicesList(filtered);
        }

        /// <summary>
        /// Invoices store status as a text label, so the chip's integer code is mapped to labels,
        /// accepting both the accented and unaccented spellings; any code without a case matches
        /// every invoice.
        /// </summary>
        private static bool MatchInvoiceStatus(string statusLabel, int statusInt) => statusInt switch
        {
            0 => statusLabel == "Brouillon",
            1 => statusLabel == "Envoyee" || statusLabel == "Envoyée",
            2 => statusLabel == "Partielle",
            3 => statusLabel == "Payee" || statusLabel == "Payée",
            4 => statusLabel == "En retard",
            5 => statusLabel == "Annulee" || statusLabel == "Annulée",
            _ => true,
        };

        private void ApplyFilterQuotes()
        {
            var q = Lower(Vm.QuoteSearch);
            int st = Vm.QuoteStatusFilter;
            var filtered = _allQuotes.Where(x =>
                (string.IsNullOrEmpty(q) || Lower(x.Number).Contains(q) || Lower(x.CustomerName).Contains(q))
                && (st < 0 || x.Status == st)).ToList();
            RenderQuotesList(filtered);
        }

        private void ApplyFilterVendors()
        {
            var q = Lower(Vm.VendorSearch);
            // Same empty-query shortcut and four-field match as customers, applied to vendors.
            var filtered = string.IsNullOrEmpty(q)
                ? _allVendors
                : _allVendors.Where(v =>
                    Lower(v.Name).Contains(q) || Lower(v.Email).Contains(q) ||
                    Lower(v.Phone).Contains(q) || Lower(v.City).Contains(q)).ToList();
            RenderVendorsList(filtered);
        }

        private void ApplyFilterVendorBills()
        {
            var q = Lower(Vm.VendorBillSearch);
            int st = Vm.VendorBillStatusFilter;
            var filtered = _allVendorBills.Where(b =>
                (string.IsNullOrEmpty(q) || Lower(b.Number).Contains(q) || Lower(b.VendorName).Contains(q))
                && (st < 0 || b.Status == st)).ToList();
            RenderVendorBillsList(filtered);
        }
    }
}
