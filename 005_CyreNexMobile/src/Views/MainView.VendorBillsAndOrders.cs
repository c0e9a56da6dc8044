/*
 * Handles the vendor-bill create, delete and payment screens and the purchase-order list, detail
 * and new-order screens of MainView. Form input is read from the controls and checked locally,
 * then sent through Services.MobileVendorClient or Services.MobileSalesDocClient. Each result
 * either becomes a red or grey status message or a toast, or moves the view model to another
 * screen, after which the matching panel is rebuilt from the returned data. The handlers share the
 * row lists _vbillLineFields and _poLineFields, the cached _allPOs, and Vm.SelectedVendorBill,
 * which the payment handlers need to be set before they do anything.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace CyreNex.Mobile.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Recomputes only the displayed subtotal of the bill lines; the tax box takes no part in this
    /// sum.
    /// </summary>
    private void RecomputeVBillSubtotal()
    {
        decimal sub = 0;
        // Each row's quantity times unit price is summed with no validation, so blank or
        // unparsable fields count as whatever ParseDecimal returns; for example 2 × 12.50 plus 1 ×
        // 5 shows "30,00 $".
        foreach (var (desc, qty, price) in _vbillLineFields)
            sub += ParseDecimal(qty.Text) * ParseDecimal(price.Text);
        VBillSubtotalText.Text = sub.ToString("C2", FR);
    }

    private async void OnSaveVendorBillClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The error colour is set first so that every early-return message below shows in red; it
        // switches to grey only once all checks pass.
        VBillEditStatusText.Foreground = Brush.Parse("#C0392B");

        // A vendor counts as chosen only when the selected item is a ComboBoxItem whose Tag holds
        // a Guid; any other Tag is treated as no selection.
        if (VBillVendorPicker.SelectedItem is not ComboBoxItem vendorItem ||
            vendorItem.Tag is not Guid vendorId)
        {
            VBillEditStatusText.Text = "Sélectionner un fournisseur.";
            return;
        }
        if (_vbillLineFields.Count == 0)
        {
            VBillEditStatusText.Text = "Ajouter au moins une ligne.";
            return;
        }

        // Lines are checked in order and the first bad row stops the whole save with a 1-based row
        // number, e.g. a third row with quantity 0 shows "Ligne 3 : quantité invalide.".
        var lines = new List<(string description, decimal quantity, decimal unitPrice)>();
        for (int i = 0; i < _vbillLineFields.Count; i++)
        {
            var (desc, qty, price) = _vbillLineFields[i];
            var d = (desc.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(d))
            {
                VBillEditStatusText.Text = $"Ligne {i + 1} : description manquante.";
                return;
            }
            var q = ParseDecimal(qty.Text);
            var p = ParseDecimal(price.Text);
            // Quantity must be strictly positive, while a unit price of zero is accepted and only
            // a negative price is rejected.
            if (q <= 0)  { VBillEditStatusText.Text = $"Ligne {i + 1} : quantité invalide."; return; }
            if (p < 0)   { VBillEditStatusText.Text = $"Ligne {i + 1} : prix invalide."; return; }
            lines.Add((d, q, p));
        }

        // Unlike the line fields, the tax value is passed on without any range check.
        decimal tax = ParseDecimal(VBillTaxBox.Text);

        // The button stays disabled for the whole request so it cannot be pressed twice; the
        // finally block re-enables it after success, failure or an exception.
        SaveVendorBillBtn.IsEnabled = false;
        VBillEditStatusText.Foreground = Brush.Parse("#5A6675");
        VBillEditStatusText.Text = "Création…";

        try
        {
            // Empty date pickers fall back to today for the issue date and today plus 30 days for
            // the due date, and every bill is created with the Pending status.
            var res = await Services.MobileVendorClient.CreateVendorBillAsync(
                vendorId,
                VBillIssueDate.SelectedDate?.Date ?? DateTime.Today,
                VBillDueDate.SelectedDate?.Date ?? DateTime.Today.AddDays(30),
                lines,
                tax,
                MobileVendorBillStatusInt.Pending,
                NullIfBlank(VBillNotesBox.Text));

            // A success flag without a returned bill is treated as a failure, because the detail
            // screen below needs that bill.
            if (!res.Success || res.Data is null)
            {
                VBillEditStatusText.Foreground = Brush.Parse("#C0392B");
                VBillEditStatusText.Text = res.Error ?? "Création échouée.";
                return;
            }

            await ShowToastAsync("✓ Facture " + res.Data.Number + " créée.", 2000);
            // The screen is switched to the new bill before its panel is filled, using the bill
            // returned by the server.
            Vm.ShowVendorBillDetailScreen(res.Data);
            PopulateVendorBillDetailPanel(res.Data);
        }
        finally
        {
            SaveVendorBillBtn.IsEnabled = true;
        }
    }

    private async void OnDeleteVendorBillClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Vm.SelectedVendorBill is null) return;
        // Nothing is deleted unless the user confirms; declining leaves the detail screen as it
        // was.
        if (!await ConfirmAsync($"Supprimer la facture {Vm.SelectedVendorBill.Number} ?")) return;

        var res = await Services.MobileVendorClient.DeleteVendorBillAsync(Vm.SelectedVendorBill.Id);
        // On failure the user stays on the detail screen; only a successful delete returns to the
        // list, which is then reloaded so the bill disappears.
        if (!res.Success)
        {
            await ShowToastAsync(res.Error ?? "Suppression échouée.", 2000);
            return;
        }

        await ShowToastAsync("✓ Facture supprimée.", 2000);
        Vm.ShowVendorBillsScreen();
        await LoadVendorBillsAsync();
    }

    /// <summary>
    /// This handler is synchronous, so the toast task is discarded rather than awaited. Every form
    /// field is reset here so values from an earlier payment do not carry over.
    /// </summary>
    private void OnRecordVendorBillPaymentClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Vm.SelectedVendorBill is null) return;
        if (Vm.SelectedVendorBill.Balance <= 0)
        {
            _ = ShowToastAsync("Cette facture est déjà entièrement payée.", 2000);
            return;
        }

        Vm.ShowVendorBillPaymentScreen(Vm.SelectedVendorBill);
        VBillPayNumber.Text       = "Facture " + Vm.SelectedVendorBill.Number;
        VBillPayVendor.Text       = Vm.SelectedVendorBill.VendorName;
        VBillPayBalanceText.Text  = Vm.SelectedVendorBill.Balance.ToString("C2", FR);
        VBillPayAmountBox.Text    = "";
        VBillPayReferenceBox.Text = "";
        VBillPayNotesBox.Text     = "";
        VBillPayStatusText.Text   = "";
        VBillPayDatePicker.SelectedDate = DateTime.Today;
    }

    private void OnVBillPayFullBalanceClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Vm.SelectedVendorBill is null) return;
        // The balance is written in invariant culture with a dot separator and no currency sign,
        // unlike the displayed balance; for example 1234.5 becomes "1234.50".
        VBillPayAmountBox.Text = Vm.SelectedVendorBill.Balance
            .ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    private async void OnCancelVendorBillPaymentClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Cancelling returns to the bill's detail when one is selected, otherwise to the reloaded
        // list.
        if (Vm.SelectedVendorBill is not null)
        {
            Vm.ShowVendorBillDetailScreen(Vm.SelectedVendorBill);
            PopulateVendorBillDetailPanel(Vm.SelectedVendorBill);
        }
        else
        {
            Vm.ShowVendorBillsScreen();
            await LoadVendorBillsAsync();
        }
    }

    private async void OnSubmitVendorBillPaymentClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Vm.SelectedVendorBill is null) return;
        VBillPayStatusText.Foreground = Brush.Parse("#C0392B");

        decimal amount = ParseDecimal(VBillPayAmountBox.Text);
        if (amount <= 0)
        {
            VBillPayStatusText.Text = "Saisir un montant > 0.";
            return;
        }
        // A one-cent tolerance is allowed over the balance: with a balance of 100.00, an amount of
        // 100.01 passes but 100.02 is refused.
        if (amount > Vm.SelectedVendorBill.Balance + 0.01m)
        {
            VBillPayStatusText.Text = "Le montant dépasse le solde.";
            return;
        }

        if (VBillPayMethodPicker.SelectedItem is not ComboBoxItem mi || mi.Tag is null)
        {
            VBillPayStatusText.Text = "Méthode requise.";
            return;
        }
        // The method item's Tag is turned into a string, parsed as an integer code and cast to
        // MobilePaymentMethodInt.
        int method = int.Parse(mi.Tag.ToString()!);

        SubmitVendorBillPaymentBtn.IsEnabled = false;
        VBillPayStatusText.Foreground = Brush.Parse("#5A6675");
        VBillPayStatusText.Text = "Paiement en cours…";

        try
        {
            var res = await Services.MobileVendorClient.RecordVendorBillPaymentAsync(
                Vm.SelectedVendorBill.Id,
                amount,
                (MobilePaymentMethodInt)method,
                VBillPayDatePicker.SelectedDate?.Date ?? DateTime.Today,
                NullIfBlank(VBillPayReferenceBox.Text),
                NullIfBlank(VBillPayNotesBox.Text));

            if (!res.Success)
            {
                VBillPayStatusText.Foreground = Brush.Parse("#C0392B");
                VBillPayStatusText.Text = res.Error ?? "Paiement échoué.";
                return;
            }

            await ShowToastAsync("✓ Paiement " + amount.ToString("C2", FR) + " enregistré.", 2000);

            // The bill is fetched again after payment so the detail shows the server's new balance
            // and status; if that fetch fails, the user is sent back to the reloaded list instead.
            var refreshed = await Services.MobileVendorClient.GetVendorBillAsync(Vm.SelectedVendorBill.Id);
            if (refreshed.Success && refreshed.Data is not null)
            {
                Vm.ShowVendorBillDetailScreen(refreshed.Data);
                PopulateVendorBillDetailPanel(refreshed.Data);
            }
            else
            {
                Vm.ShowVendorBillsScreen();
                await LoadVendorBillsAsync();
            }
        }
        finally
        {
            SubmitVendorBillPaymentBtn.IsEnabled = true;
        }
    }

    // ==================== PURCHASE ORDERS ====================

    private async Task LoadPOsAsync()
    {
        // A loading placeholder fills the list until the fetch completes.
        POsList.Children.Clear();
        POsList.Children.Add(new TextBlock
        {
            Text = "Chargement…",
            Foreground = Brush.Parse("#5A6675"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            Margin = new Avalonia.Thickness(0, 20),
        });
        // The list comes through FetchWithCacheAsync under the "purchase-orders" key and is stored
        // in _allPOs; ApplyFilterPOs then handles the actual rendering.
        var list = await FetchWithCacheAsync("purchase-orders",
            () => Services.MobileSalesDocClient.ListPOsAsync());
        _allPOs = list;
        ApplyFilterPOs();
    }

    /// <summary>
    /// Fetches directly from the client without the cache or filter and renders every order in the
    /// order it was returned.
    /// </summary>
    private async Task LoadPOsLegacyAsync()
    {
        POsList.Children.Clear();
        POsList.Children.Add(new TextBlock
        {
            Text = "Chargement…",
            Foreground = Brush.Parse("#5A6675"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            Margin = new Avalonia.Thickness(0, 20),
        });

        var list = await Services.MobileSalesDocClient.ListPOsAsync();
        // The loading placeholder is removed before either the empty message or the rows are
        // added.
        POsList.Children.Clear();

        if (list.Count == 0)
        {
            POsList.Children.Add(new TextBlock
            {
                Text = "Aucun BC.",
                Foreground = Brush.Parse("#5A6675"),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(0, 20),
            });
            return;
        }

        foreach (var p in list)
        {
            // Each status code gets its own colour, and any code outside 0 to 4 falls back to the
            // grey used for neutral text.
            string statusColor = p.Status switch {
                0 => "#9AA5B1",
                1 => "#2D7BA3",
                2 => "#E67E22",
                3 => "#27AE60",
                4 => "#C0392B",
                _ => "#5A6675",
            };

            var leftCol = new StackPanel { Spacing = 2 };
            leftCol.Children.Add(new TextBlock { Text = p.Number, FontWeight = FontWeight.Bold, FontSize = 13, Foreground = Brush.Parse("#0F2A47") });
            leftCol.Children.Add(new TextBlock { Text = p.VendorName, FontSize = 12, Foreground = Brush.Parse("#5A6675") });
            leftCol.Children.Add(new TextBlock { Text = $"Livraison : {p.ExpectedDate:yyyy-MM-dd}", FontSize = 10, Foreground = Brush.Parse("#9AA5B1") });

            var rightCol = new StackPanel { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, Spacing = 2 };
            rightCol.Children.Add(new TextBlock { Text = p.Total.ToString("C2", FR), FontWeight = FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#0F2A47"), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right });
            rightCol.Children.Add(new TextBlock { Text = p.StatusLabel, FontSize = 10, FontWeight = FontWeight.Bold, Foreground = Brush.Parse(statusColor), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right });

            // The star column lets the number, vendor and date take the remaining width, while the
            // Auto column keeps the total and status at their natural width on the right.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            Grid.SetColumn(leftCol, 0);  Grid.SetColumn(rightCol, 1);
            grid.Children.Add(leftCol); grid.Children.Add(rightCol);

            var btn = new Button
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(8),
                Padding = new Avalonia.Thickness(14, 10),
                BorderThickness = new Avalonia.Thickness(0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Content = grid,
            };
            // Each button's handler captures its own row, so tapping a row opens that order by its
            // Id.
            var pCopy = p;
            btn.Click += async (_, _) => await OpenPODetailAsync(pCopy.Id);
            POsList.Children.Add(btn);
        }
    }

    private async Task OpenPODetailAsync(Guid id)
    {
        // A failed lookup only shows a toast, and the current screen is left unchanged.
        var res = await Services.MobileSalesDocClient.GetPOAsync(id);
        if (!res.Success || res.Data is null) { await ShowToastAsync(res.Error ?? "BC introuvable.", 2000); return; }
        Vm.ShowPODetailScreen(res.Data);
        PopulatePODetailPanel(res.Data);
    }

    private void PopulatePODetailPanel(Services.MobilePOFull p)
    {
        // The panel is cleared first so that repeated calls replace the cards instead of stacking
        // them.
        PODetailPanel.Children.Clear();
        PODetailPanel.Children.Add(InfoCard(
            ("Numéro",            p.Number),
            ("Fournisseur",       p.VendorName),
            ("Émis le",           p.IssueDate.ToString("yyyy-MM-dd")),
            ("Livraison prévue",  p.ExpectedDate.ToString("yyyy-MM-dd")),
            ("Statut",            p.StatusLabel)));
        PODetailPanel.Children.Add(InfoCard(
            ("Sous-total",  p.Subtotal.ToString("C2", FR)),
            ("Taxes",       p.TaxTotal.ToString("C2", FR)),
            ("Total",       p.Total.ToString("C2", FR))));
        // Each line shows its quantity with at most two decimals, e.g. 3 shows as "3" and 2.50 as
        // "2.5". The line total shown is the server's LineTotal, not recomputed here.
        AddLinesSection(PODetailPanel, $"LIGNES ({p.Lines.Count})",
            p.Lines.Select(l => (l.Description,
                $"{l.Quantity:0.##} × {l.UnitCost.ToString("C2", FR)} = {l.LineTotal.ToString("C2", FR)}")).ToList());
        // The notes card is added only when the notes contain non-whitespace text.
        if (!string.IsNullOrWhiteSpace(p.Notes))
            PODetailPanel.Children.Add(InfoCard(("Notes", p.Notes!)));

        // Duplicate button
        var dupBtn = new Button
        {
            Content = "📋 Dupliquer ce bon d'achat",
            Background = Brush.Parse("#0F2A47"),
            Foreground = Brushes.White,
            Padding = new Avalonia.Thickness(14, 12),
            FontWeight = FontWeight.Bold,
            CornerRadius = new CornerRadius(6),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            FontSize = 12,
        };
        var pCopy = p;
        // The handler duplicates the same order object this panel was built from.
        dupBtn.Click += async (_, _) => await DuplicatePOAsync(pCopy);
        PODetailPanel.Children.Add(dupBtn);
    }

    private async void OnNewPOClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The edit screen is opened with no existing order, and the line rows, notes and status
        // left over from an earlier edit are cleared.
        Vm.ShowPOEditScreen(null);
        POLinesPanel.Children.Clear();
        _poLineFields.Clear();
        PONotesBox.Text = "";
        POEditStatusText.Text = "";

        // The picker is emptied while vendors load so that a stale list cannot be chosen in the
        // meantime.
        POVendorPicker.ItemsSource = null;
        POVendorPicker.PlaceholderText = "Chargement…";
        var vendors = await Services.MobileVendorClient.ListVendorsAsync(null);
        // Each vendor label adds the email only when one exists, and the Tag holds the vendor Id.
        var items = vendors.Select(v => new ComboBoxItem {
            Content = string.IsNullOrEmpty(v.Email) ? v.Name : $"{v.Name} — {v.Email}",
            Tag = v.Id,
        }).ToList();
        POVendorPicker.ItemsSource = items;
        POVendorPicker.PlaceholderText = items.Count == 0 ? "Aucun fournisseur" : "Sélectionner…";

        // The issue date defaults to today, the expected date to two weeks later, and one empty
        // line row is added so the form starts with a line to fill in.
        POIssueDate.SelectedDate = DateTime.Today;
        POExpectedDate.SelectedDate = DateTime.Today.AddDays(14);
        AddPOLineRow();
    }

    private async void OnBackToPOsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Going back reloads the order list so that it reflects any changes made in the meantime.
        Vm.ShowPOsScreen(); await LoadPOsAsync();
    }

    private async void OnCancelPOEditClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Cancelling an edit leaves without saving and reloads the list in the same way as the
        // back button.
        Vm.ShowPOsScreen(); await LoadPOsAsync();
    }

    /// <summary>
    /// Each press appends one more empty line row to the order form.
    /// </summary>
    private void OnAddPOLineClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => AddPOLineRow();
}
