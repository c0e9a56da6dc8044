/*
 * Builds the reports screen, the smart document import flow, the way back from a payment view and
 * the invoice payments list, all in code rather than markup. Each loader first shows a placeholder
 * in its panel, awaits its client call, then clears the panel and rebuilds bordered cards from the
 * returned data. Smart import runs in two steps that share _smartImportFilePath: picking a file
 * stores its path and enables the import button, and launching uploads that path and renders a
 * summary card. ParseDecimal turns free text into a decimal and returns zero on failure.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CyreNex.Mobile.Services;
using CyreNex.Mobile.ViewModels;

namespace CyreNex.Mobile.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Fetches the three report lists one after another and renders one card per list. The loading
    /// placeholder stays up until all three calls have returned. An empty list gives that card a
    /// short message instead of rows.
    /// </summary>
    private async Task LoadReportsAsync()
    {
        ReportsPanel.Children.Clear();
        ReportsPanel.Children.Add(new TextBlock { Text = "Chargement des rapports…", Foreground = Brush.Parse("#5A6675"), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20) });

        // The three awaits run in sequence, so total wait is the sum of the three calls; the panel
        // is only rebuilt once every list is available.
        var monthly = await MobileReportsClient.GetMonthlyTrendAsync();
        var top = await MobileReportsClient.GetSalesByProductAsync();
        var low = await MobileReportsClient.GetLowStockAsync();

        ReportsPanel.Children.Clear();

        // Monthly trend: simple bar list
        var trendCard = new StackPanel { Spacing = 6 };
        trendCard.Children.Add(new TextBlock { Text = "📈 TENDANCE MENSUELLE (12 mois)", FontSize = 12, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = Brush.Parse("#5A6675") });
        if (monthly.Count == 0)
        {
            trendCard.Children.Add(new TextBlock { Text = "Aucune donnée.", FontStyle = FontStyle.Italic, Foreground = Brush.Parse("#9AA5B1"), FontSize = 12 });
        }
        else
        {
            // Shows at most the final 12 entries in the order the client returned them; no sorting
            // happens here.
            foreach (var m in monthly.TakeLast(12))
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("80,*,Auto") };
                row.Children.Add(new TextBlock { Text = m.Label, FontSize = 12, Foreground = Brush.Parse("#5A6675") });
                // Bar width is revenue divided by 50, clamped to 20..220 pixels. Revenue 5000
                // gives 100, revenue 500 gives 10 which is raised to 20, and revenue 20000 gives
                // 400 which is capped at 220. Zero or negative revenue still draws the 20-pixel
                // minimum.
                var bar = new Border { Background = Brush.Parse("#27AE60"), Height = 16, Margin = new Thickness(8, 0), HorizontalAlignment = HorizontalAlignment.Left,
                    Width = Math.Min(220, (double)Math.Max(20m, m.Revenue / 50m)) };
                // Column 1 is the star column, so the bar sits between the fixed 80-wide label and
                // the auto-sized amount.
                Grid.SetColumn(bar, 1);
                row.Children.Add(bar);
                var rev = new TextBlock { Text = m.Revenue.ToString("C0", FR), FontSize = 12, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = Brush.Parse("#0F2A47") };
                Grid.SetColumn(rev, 2);
                row.Children.Add(rev);
                trendCard.Children.Add(row);
            }
        }
        ReportsPanel.Children.Add(new Border { Background = Brushes.White, CornerRadius = new CornerRadius(8), Padding = new Thickness(14), Child = trendCard });

        // Top sales
        var topCard = new StackPanel { Spacing = 6 };
        topCard.Children.Add(new TextBlock { Text = "🏆 TOP VENTES PAR PRODUIT", FontSize = 12, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = Brush.Parse("#5A6675") });
        if (top.Count == 0)
        {
            topCard.Children.Add(new TextBlock { Text = "Aucune vente.", FontStyle = FontStyle.Italic, Foreground = Brush.Parse("#9AA5B1"), FontSize = 12 });
        }
        else
        {
            // Keeps the first 10 products as returned, so the ranking comes from the client's
            // ordering rather than from this code.
            foreach (var p in top.Take(10))
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
                var left = new StackPanel { Spacing = 1 };
                left.Children.Add(new TextBlock { Text = p.Name, FontSize = 12, Foreground = Brush.Parse("#0F2A47"), FontWeight = Avalonia.Media.FontWeight.SemiBold, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
                left.Children.Add(new TextBlock { Text = $"{p.Quantity:0.##} u.", FontSize = 10, Foreground = Brush.Parse("#9AA5B1") });
                // The name stack takes the star column and wraps, so a long product name grows the
                // row's height instead of pushing the amount out of view.
                Grid.SetColumn(left, 0); row.Children.Add(left);
                var rev = new TextBlock { Text = p.Revenue.ToString("C2", FR), FontSize = 13, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = Brush.Parse("#27AE60"), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
                Grid.SetColumn(rev, 1); row.Children.Add(rev);
                topCard.Children.Add(row);
            }
        }
        ReportsPanel.Children.Add(new Border { Background = Brushes.White, CornerRadius = new CornerRadius(8), Padding = new Thickness(14), Child = topCard });

        // Low stock
        var lowCard = new StackPanel { Spacing = 6 };
        lowCard.Children.Add(new TextBlock { Text = "⚠ STOCKS À RÉAPPROVISIONNER", FontSize = 12, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = Brush.Parse("#5A6675") });
        if (low.Count == 0)
        {
            lowCard.Children.Add(new TextBlock { Text = "✓ Aucun produit en alerte.", FontStyle = FontStyle.Italic, Foreground = Brush.Parse("#27AE60"), FontSize = 12, FontWeight = Avalonia.Media.FontWeight.SemiBold });
        }
        else
        {
            // Unlike the other two cards, every low-stock item is listed with no cap.
            foreach (var i in low)
            {
                lowCard.Children.Add(new TextBlock { Text = $"• {i.Name} (SKU {i.Sku}) — stock {i.Quantity:0.##}, seuil {i.ReorderLevel:0.##}", FontSize = 12, Foreground = Brush.Parse("#C0392B"), TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            }
        }
        ReportsPanel.Children.Add(new Border { Background = Brushes.White, CornerRadius = new CornerRadius(8), Padding = new Thickness(14), Child = lowCard });
    }

    // ============================================================
    // 🤖 Smart Import — pick a document and upload it
    // ============================================================
    private async void OnSmartPickFileClick(object? sender, RoutedEventArgs e)
    {
        // Without a top level or a storage provider the picker cannot open, so the user gets a
        // toast and nothing changes.
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel?.StorageProvider is null) { await ShowToastAsync("Sélection de fichier non disponible."); return; }
        try
        {
            var files = await topLevel.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Choisir un fichier (PDF, CSV ou TXT)",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("Documents") { Patterns = new[] { "*.pdf", "*.csv", "*.txt" } }
                }
            });
            // A cancelled picker yields no files; returning here leaves any earlier selection and
            // import button state untouched.
            if (files is null || files.Count == 0) return;
            // A picked item may not map to a local path, and the upload needs one, so an empty
            // LocalPath is reported rather than stored.
            var f = files[0]; var path = f.Path.LocalPath;
            if (string.IsNullOrEmpty(path)) { await ShowToastAsync("Impossible de lire le chemin du fichier."); return; }
            // The stored path is the only hand-off to OnSmartImportLaunchClick. Clearing the
            // status and result panel drops output from a previous import before the new one
            // starts.
            _smartImportFilePath = path;
            SmartFileNameText.Text = "📄 " + System.IO.Path.GetFileName(path);
            SmartStatusText.Text = "";
            SmartResultPanel.Children.Clear();
            SmartImportBtn.IsEnabled = true;
        }
        catch (Exception ex) { await ShowToastAsync("Erreur : " + ex.Message); }
    }
    /// <summary>
    /// Uploads the selected file and shows either the failure message or a card summarising the
    /// created bill.
    /// </summary>
    private async void OnSmartImportLaunchClick(object? sender, RoutedEventArgs e)
    {
        // Does nothing until a file has been picked.
        if (string.IsNullOrEmpty(_smartImportFilePath)) return;
        // Disabling both buttons keeps the user from starting a second upload or changing the file
        // while this one is in progress.
        SmartImportBtn.IsEnabled = false; SmartPickFileBtn.IsEnabled = false;
        SmartStatusText.Foreground = Brush.Parse("#5A6675");
        SmartStatusText.Text = "🤖 L'IA Ollama analyse le document… (10–30 secondes)";
        SmartResultPanel.Children.Clear();
        try
        {
            // The checkbox value is a nullable bool, so only an explicit check sends true; an
            // unchecked or indeterminate box sends false.
            var result = await MobileSmartImportClient.UploadAsync(_smartImportFilePath, SmartAutoApproveBox.IsChecked == true);
            // On failure the server's message is shown in red, with a generic text when it is
            // null. The finally block still re-enables the buttons after this return.
            if (!result.Success)
            {
                SmartStatusText.Foreground = Brush.Parse("#C0392B");
                SmartStatusText.Text = result.Message ?? "Import échoué.";
                return;
            }
            SmartStatusText.Foreground = Brush.Parse("#27AE60");
            SmartStatusText.Text = "✓ Import réussi !";
            var card = new Border { Background = Brush.Parse("#E8F5E9"), BorderBrush = Brush.Parse("#27AE60"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(14) };
            var stack = new StackPanel { Spacing = 6 };
            stack.Children.Add(new TextBlock { Text = "📋 Facture créée", FontWeight = Avalonia.Media.FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#27AE60") });
            // Each detail line is added only when the result carries that field, so a sparse
            // result still produces a valid card with just the title.
            if (!string.IsNullOrEmpty(result.VendorBillNumber)) stack.Children.Add(new TextBlock { Text = "Numéro : " + result.VendorBillNumber, FontSize = 12, Foreground = Brush.Parse("#0F2A47") });
            if (!string.IsNullOrEmpty(result.VendorName))       stack.Children.Add(new TextBlock { Text = "Fournisseur : " + result.VendorName, FontSize = 12, Foreground = Brush.Parse("#0F2A47") });
            if (result.Total.HasValue) stack.Children.Add(new TextBlock { Text = "Total : " + result.Total.Value.ToString("C2", FR), FontSize = 14, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = Brush.Parse("#0F2A47") });
            if (result.LineCount.HasValue) stack.Children.Add(new TextBlock { Text = $"Lignes extraites : {result.LineCount}", FontSize = 11, Foreground = Brush.Parse("#5A6675") });
            if (result.VendorBillId is { } billId)
            {
                var viewBtn = new Button
                {
                    Content = "Voir la facture →", Background = Brush.Parse("#0F2A47"),
                    Foreground = Brushes.White, Padding = new Thickness(14, 8), FontWeight = Avalonia.Media.FontWeight.Bold,
                    CornerRadius = new CornerRadius(6), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 6, 0, 0)
                };
                // The handler captures billId from the pattern match, so each result card opens
                // its own bill even after later imports replace the panel.
                viewBtn.Click += async (_, _) => await OpenVendorBillDetailAsync(billId);
                stack.Children.Add(viewBtn);
            }
            card.Child = stack;
            SmartResultPanel.Children.Add(card);
        }
        finally
        {
            // Runs on success, on failure and on the early return, so the buttons never stay
            // disabled after an attempt.
            SmartImportBtn.IsEnabled = true; SmartPickFileBtn.IsEnabled = true;
        }
    }

    /// <summary>
    /// Goes back to the selected invoice's detail and rebuilds its panel. When nothing is selected
    /// it falls back to the invoice list and reloads it.
    /// </summary>
    private async void OnBackToInvoiceDetailClick(object? sender, RoutedEventArgs e)
    {
        if (Vm.SelectedInvoice is not null)
        {
            Vm.ShowInvoiceDetailScreen(Vm.SelectedInvoice);
            PopulateInvoiceDetailPanel(Vm.SelectedInvoice);
        }
        else
        {
            Vm.ShowInvoicesScreen();
            await LoadInvoicesAsync();
        }
    }

    /// <summary>
    /// Shows a placeholder, loads the payments for one invoice, then replaces the placeholder with
    /// one card per payment.
    /// </summary>
    private async Task LoadInvoicePaymentsListAsync(Guid invoiceId)
    {
        InvoicePaymentsListPanel.Children.Clear();
        InvoicePaymentsListPanel.Children.Add(new TextBlock { Text = "Chargement…", Foreground = Brush.Parse("#5A6675"), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20) });
        var result = await MobileCrudClient.ListInvoicePaymentsAsync(invoiceId);
        InvoicePaymentsListPanel.Children.Clear();
        // A failed call, missing data and an empty list all show the same "no payment" message, so
        // errors are not told apart from an empty result here.
        if (!result.Success || result.Data is null || result.Data.Count == 0)
        {
            InvoicePaymentsListPanel.Children.Add(new TextBlock { Text = "Aucun paiement enregistré.", Foreground = Brush.Parse("#5A6675"), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20) });
            return;
        }
        foreach (var p in result.Data)
        {
            var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(8), Padding = new Thickness(14, 10) };
            var stack = new StackPanel { Spacing = 4 };
            var topRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            topRow.Children.Add(new TextBlock { Text = p.MethodLabel, FontWeight = Avalonia.Media.FontWeight.Bold, FontSize = 13, Foreground = Brush.Parse("#0F2A47") });
            topRow.Children.Add(new TextBlock { Text = p.Amount.ToString("C2", FR), FontWeight = Avalonia.Media.FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#27AE60"), HorizontalAlignment = HorizontalAlignment.Right });
            // The columns are set by child index, so these lines depend on the method label being
            // added first and the amount second.
            topRow.Children[0].SetValue(Grid.ColumnProperty, 0);
            topRow.Children[1].SetValue(Grid.ColumnProperty, 1);
            stack.Children.Add(topRow);
            stack.Children.Add(new TextBlock { Text = $"Reçu le {p.PaymentDate:yyyy-MM-dd}", FontSize = 11, Foreground = Brush.Parse("#5A6675") });
            if (!string.IsNullOrWhiteSpace(p.Reference))
                stack.Children.Add(new TextBlock { Text = "Réf : " + p.Reference, FontSize = 11, Foreground = Brush.Parse("#9AA5B1") });
            card.Child = stack;
            InvoicePaymentsListPanel.Children.Add(card);
        }
    }

    /// <summary>
    /// Reads a decimal that may use a comma or a dot as its decimal mark. Null or blank input
    /// returns 0.
    /// </summary>
    private static decimal ParseDecimal(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return 0m;
        // Commas become dots before an invariant-culture parse, so "1,5" and "1.5" both give 1.5.
        // Input with both separators, such as "1.234,56", becomes "1.234.56" and fails to parse.
        // The ignored TryParse result leaves v at 0 on any failure, which is the value returned.
        decimal.TryParse(s.Replace(",", ".").Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var v);
        return v;
    }
}
