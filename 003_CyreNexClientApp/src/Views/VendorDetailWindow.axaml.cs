/*
 * Shows one vendor's full record in a window. The constructor fills the header synchronously from
 * the passed Vendor, then starts the loaders without awaiting them: bills plus the 360 payments
 * and credits, purchase orders, custom fields, and an insights summary whose panel is built
 * entirely in code. Each loader catches its own exceptions, so a failed request leaves its section
 * empty instead of breaking the window. The _vendor field is the shared state: editing replaces
 * it, then the header is rebound and bills are reloaded, and the call, email, bill and order
 * handlers all read its current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Fiche fournisseur détaillée.
/// Affiche informations complètes + onglets Factures/Paiements/Notes.
/// </summary>
public partial class VendorDetailWindow : Window
{
    /// <summary>
    /// Not readonly because OnEdit swaps in the saved copy from the dialog.
    /// </summary>
    private Vendor _vendor;
    /// <summary>
    /// A field initializer runs before the constructor body, so AppState.Current must already be
    /// set when this window is created.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);

    public VendorDetailWindow(Vendor v)
    {
        InitializeComponent();
        _vendor = v;
        BindHeader();
        // The loads run concurrently. Each one assigns its own controls after its awaits, so the
        // sections can fill in any order.
        _ = LoadAsync();
        _ = LoadOrdersAsync();
        // Champs personnalisés applicables aux fournisseurs (EntityType 2)
        CustomFieldsPanelCtl.LoadForAsync(2, _vendor.Id);
        _ = LoadInsightsAsync();
    }

    /// <summary>
    /// Uses its own HttpClient with a 15-second timeout and the bearer token instead of _api. A
    /// non-success status returns without touching InsightsPanel. The empty catch also covers
    /// BuildInsightsUi, so a missing JSON property stops the build partway, and the sections
    /// already added stay on screen.
    /// </summary>
    private async Task LoadInsightsAsync()
    {
        try
        {
            var state = AppState.Current;
            using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            http.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", state.AccessToken);
            var resp = await http.GetAsync($"{state.ApiBaseUrl}/api/tenant/vendors/{_vendor.Id}/insights");
            if (!resp.IsSuccessStatusCode) return;
            var json = await resp.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
            BuildInsightsUi(json);
        }
        catch { }
    }

    private void BuildInsightsUi(System.Text.Json.JsonElement json)
    {
        InsightsPanel.Children.Clear();

        var concentration = json.GetProperty("concentrationPercent").GetDecimal();
        var growthNode = json.GetProperty("growthPercent12mo");
        // growthPercent12mo may be null or absent as a number. Growth then stays null, and the
        // banner shows "Premier exercice" instead of a percentage.
        decimal? growth = growthNode.ValueKind == System.Text.Json.JsonValueKind.Number
            ? growthNode.GetDecimal() : null;

        // Bandeau concentration (bandeau couleur proéminent)
        var concentrationColor = concentration >= 30 ? "#E67E22" : "#0F2A47";
        // The banner turns orange at 30 percent concentration or more. For example, 30.0 gives
        // orange and 29.9 keeps the dark blue.
        var banner = new Border
        {
            Background = Avalonia.Media.Brush.Parse(concentrationColor),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(20, 16),
        };
        var bannerStack = new StackPanel();
        bannerStack.Children.Add(new TextBlock
        {
            Text = $"Achats 12 derniers mois : {json.GetProperty("spendLast12mo").GetDecimal():N2} $",
            FontSize = 18,
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Foreground = Brushes.White,
        });
        bannerStack.Children.Add(new TextBlock
        {
            Text = growth.HasValue
                ? $"Croissance : {growth.Value:N1}% vs 12 mois précédents"
                : "Premier exercice",
            FontSize = 12,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 4, 0, 0),
        });
        bannerStack.Children.Add(new TextBlock
        {
            Text = $"Concentration : {concentration:N1}% de vos achats totaux",
            FontSize = 12,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 2, 0, 0),
        });
        banner.Child = bannerStack;
        InsightsPanel.Children.Add(banner);

        // KPIs grille
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            ColumnSpacing = 10,
        };
        // Each card lands in the column index given. Totals use N0 formatting, while the balance
        // due keeps two decimals with N2.
        AddKpi(grid, 0, "Total dépensé",   $"{json.GetProperty("totalSpent").GetDecimal():N0} $", "#0F2A47");
        AddKpi(grid, 1, "Total payé",      $"{json.GetProperty("totalPaid").GetDecimal():N0} $", "#27AE60");
        AddKpi(grid, 2, "Solde dû",        $"{json.GetProperty("outstandingPayable").GetDecimal():N2} $", "#E67E22");
        AddKpi(grid, 3, "Délai après échéance", $"{json.GetProperty("avgPaymentDelayAfterDueDays").GetDecimal():N1} j", "#0F2A47");

        InsightsPanel.Children.Add(grid);

        // Grille 2e ligne
        var grid2 = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            ColumnSpacing = 10,
        };
        AddKpi(grid2, 0, "Factures fournisseurs", json.GetProperty("billCount").GetInt32().ToString(), "#0F2A47");
        AddKpi(grid2, 1, "Paiements effectués",   json.GetProperty("paymentCount").GetInt32().ToString(), "#27AE60");
        AddKpi(grid2, 2, "Payés en retard 12mo",  json.GetProperty("paidLateCount12mo").GetInt32().ToString(), "#E67E22");
        // This one card combines the overdue bill count with the overdue amount, for example "3 (1
        // 250 $)" depending on culture.
        AddKpi(grid2, 3, "À payer (en retard)",
            $"{json.GetProperty("overdueBillCount").GetInt32()} ({json.GetProperty("overdueAmount").GetDecimal():N0} $)",
            "#C0392B");

        InsightsPanel.Children.Add(grid2);

        // Recommandations
        if (json.TryGetProperty("recommendations", out var recArr) && recArr.GetArrayLength() > 0)
        {
            // The section is optional. It appears only when the recommendations array exists and
            // holds at least one element, and each element is read as a string.
            var recPanel = new StackPanel { Spacing = 6 };
            recPanel.Children.Add(new TextBlock
            {
                Text = "💡 Recommandations",
                FontSize = 14,
                FontWeight = Avalonia.Media.FontWeight.Bold,
            });
            foreach (var rec in recArr.EnumerateArray())
            {
                recPanel.Children.Add(new TextBlock
                {
                    Text = rec.GetString(),
                    FontSize = 12,
                    Foreground = Avalonia.Media.Brush.Parse("#1B2733"),
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                });
            }
            InsightsPanel.Children.Add(new Border
            {
                Background = Avalonia.Media.Brush.Parse("#F8F9FA"),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 10),
                Child = recPanel,
            });
        }
    }

    /// <summary>
    /// Builds one bordered card with a grey label over a bold coloured value. The col argument must
    /// fall within the grid's four column definitions, 0 to 3.
    /// </summary>
    private static void AddKpi(Grid grid, int col, string label, string value, string color)
    {
        var card = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(14, 10),
            BorderBrush = Avalonia.Media.Brush.Parse("#E1E8ED"),
            BorderThickness = new Thickness(1),
        };
        var stack = new StackPanel { Spacing = 4 };
        stack.Children.Add(new TextBlock { Text = label, FontSize = 11, Foreground = Avalonia.Media.Brush.Parse("#5A6675") });
        stack.Children.Add(new TextBlock
        {
            Text = value,
            FontSize = 16,
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Foreground = Avalonia.Media.Brush.Parse(color),
        });
        card.Child = stack;
        Grid.SetColumn(card, col);
        grid.Children.Add(card);
    }

    private void BindHeader()
    {
        // Takes the upper-cased first letter of the first two space-separated words. For example,
        // "acme supply co" gives "AS" and a one-word name gives one letter. A name made only of
        // spaces gives an empty string, not "?".
        InitialsText.Text = string.IsNullOrEmpty(_vendor.Name) ? "?"
            : new string(_vendor.Name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpper(w[0])).ToArray());
        NameText.Text = _vendor.Name;
        NumberText.Text = $"N° {_vendor.Number}";

        // Email, phone and city are joined in that order with " · ", and empty values are skipped.
        // If all are missing, the line is empty.
        var contactParts = new List<string>();
        if (!string.IsNullOrEmpty(_vendor.Email))   contactParts.Add(_vendor.Email);
        if (!string.IsNullOrEmpty(_vendor.Phone))   contactParts.Add(_vendor.Phone);
        if (!string.IsNullOrEmpty(_vendor.City))    contactParts.Add(_vendor.City);
        ContactInfoText.Text = string.Join(" · ", contactParts);

        NotesText.Text = string.IsNullOrEmpty(_vendor.Notes) ? "(aucune note)" : _vendor.Notes;

        // Buttons are disabled when the matching field is empty. The handlers still re-check,
        // because _vendor can change after editing.
        CallBtn.IsEnabled  = !string.IsNullOrEmpty(_vendor.Phone);
        EmailBtn.IsEnabled = !string.IsNullOrEmpty(_vendor.Email);
    }

    private async Task LoadAsync()
    {
        try
        {
            // Bills and the 360 call sit in separate try blocks, so one failing does not blank the
            // other.
            var bills = await _api.ListVendorBillsAsync(_vendor.Id);
            BillsList.ItemsSource = bills;
            StatTotalBills.Text = bills.Count.ToString();
            StatTotalAmount.Text = bills.Sum(b => b.Total).ToString("C2");
            // Pending sums Balance only for bills that are neither Paid nor Draft, while the total
            // amount includes every bill. For example, Open with balance 40, Paid, and Draft with
            // balance 50 give 40. "C2" uses the current culture's currency format.
            StatPending.Text = bills.Where(b => b.Status != VendorBillStatus.Paid && b.Status != VendorBillStatus.Draft).Sum(b => b.Balance).ToString("C2");
        }
        catch { /* swallow - affichage vide si erreur */ }

        try
        {
            var r = await _api.GetVendor360Async(_vendor.Id);
            // A null response leaves the payment and credit lists and their empty-state texts as
            // they were.
            if (r is not null)
            {
                PaymentsList.ItemsSource = r.Payments;
                EmptyPaymentsText.IsVisible = r.Payments.Count == 0;
                CreditsList.ItemsSource = r.Credits;
                EmptyCreditsText.IsVisible = r.Credits.Count == 0;
            }
        }
        catch { /* swallow */ }
    }

    private async void OnEdit(object? s, RoutedEventArgs e)
    {
        var dlg = new VendorDialog(_vendor);
        await dlg.ShowDialog(this);
        // Saved is non-null only when the dialog saved. Only the header and bills/360 are
        // refreshed here; orders and insights keep their earlier data.
        if (dlg.Saved is not null)
        {
            _vendor = dlg.Saved;
            BindHeader();
            await LoadAsync();
        }
    }

    private void OnCall(object? s, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_vendor.Phone)) return;
        TextNowLauncher.LaunchCall(_vendor.Phone);
    }

    private void OnEmail(object? s, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_vendor.Email)) return;
        EmailComposeLauncher.Open(this, _vendor.Email);
    }

    private async void OnNewBill(object? s, RoutedEventArgs e)
    {
        // A null importedPdfPath opens the bill dialog with no attached document.
        var dlg = new VendorBillDialog(_vendor, importedPdfPath: null);
        await dlg.ShowDialog(this);
        if (dlg.Saved is not null) await LoadAsync();
    }

    private async void OnImportBill(object? s, RoutedEventArgs e)
    {
        var sp = StorageProvider;
        if (sp is null) return;
        // The "Documents" filter lists PDF, CSV and image patterns, and the All filter still lets
        // any file be chosen.
        var files = await sp.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            Title = "Importer une facture du fournisseur",
            FileTypeFilter = new[]
            {
                new Avalonia.Platform.Storage.FilePickerFileType("Documents")
                {
                    Patterns = new[] { "*.pdf", "*.csv", "*.png", "*.jpg", "*.jpeg" },
                },
                Avalonia.Platform.Storage.FilePickerFileTypes.All,
            },
            AllowMultiple = false,
        });
        // Cancelling the picker yields an empty list, so nothing opens.
        if (files.Count == 0) return;
        var f = files[0];
        // The picked file's local path goes to the bill dialog, and bills reload only if it saves.
        var dlg = new VendorBillDialog(_vendor, f.Path.LocalPath);
        await dlg.ShowDialog(this);
        if (dlg.Saved is not null) await LoadAsync();
    }

    private void OnNewOrder(object? s, RoutedEventArgs e)
    {
        // Navigue vers le module Bons de commande + pré-sélectionne ce fournisseur
        AppState.Current.PendingNewPurchaseOrderVendorId = _vendor.Id;
        (Owner as global::CyreNex.Client.App.Views.ShellWindow)?.NavigateToModuleByKey("PurchaseOrders");
        Close();
    }

    private async Task LoadOrdersAsync()
    {
        try
        {
            var orders = await _api.ListPOsByVendorAsync(_vendor.Id);
            // Orders are shown newest issue date first, each wrapped in a PurchaseOrderRow.
            OrdersList.ItemsSource = orders
                .OrderByDescending(p => p.IssueDate)
                .Select(p => new Modules.PurchaseOrderRow(p))
                .ToList();
            EmptyOrdersText.IsVisible = orders.Count == 0;
        }
        catch
        {
            // A failed load shows the empty-orders message, even if an earlier list was displayed.
            EmptyOrdersText.IsVisible = true;
        }
    }

    private void OnOpenBillPdf(object? s, RoutedEventArgs e)
    {
        if (s is not Button b) return;
        // The clicked button's Tag carries the bill document path. A missing or nonexistent path
        // does nothing, and an existing one opens in the system's default application through
        // shell execute.
        var path = b.Tag as string;
        if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true,
            };
            System.Diagnostics.Process.Start(psi);
        }
    }
}
