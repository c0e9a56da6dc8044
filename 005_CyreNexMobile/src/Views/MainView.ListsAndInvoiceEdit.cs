/*
 * Filters the cached purchase-order and product lists by the view model's search fields and
 * rebuilds each list panel (customers, invoices, quotes, vendors, vendor bills, POs, products) as
 * tappable cards that open a detail or edit screen. It also runs the invoice edit screen.
 * OnEditInvoiceClick fills the form from the selected invoice and loads the customer picker.
 * RecomputeInvoiceTotals recalculates the subtotal and Quebec taxes from the line fields.
 * OnSaveInvoiceClickV4 validates the form, then creates or updates the invoice and shows the
 * detail screen. A new invoice that fails with a network error is queued for later.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Mobile.Services;
using Avalonia.VisualTree;

namespace CyreNex.Mobile.Views;

public partial class MainView : UserControl
{
    // ─── Filtre POs/Produits ──────────────────────────────────────
    private void ApplyFilterPOs()
    {
        // Both the search text and each candidate field go through Lower, so the Contains test
        // compares values normalised the same way; an empty query skips the text test.
        string q = Lower(Vm.PoSearch);
        // A negative status filter means no status filter at all: with -1 every PO passes, with 2
        // only POs whose Status is 2 remain.
        int st = Vm.PoStatusFilter;
        var view = _allPOs.Where(p =>
            (string.IsNullOrEmpty(q) || Lower(p.Number).Contains(q) || Lower(p.VendorName).Contains(q)) &&
            (st < 0 || p.Status == st)).ToList();
        // The filtered list is a new list; _allPOs itself is never changed, so clearing the search
        // restores every PO.
        RenderPOsList(view);
    }

    private void ApplyFilterProducts()
    {
        string q = Lower(Vm.ProductSearch);
        // With an empty query the cached list is passed straight to the renderer without copying;
        // otherwise a product matches on name, SKU or description.
        var view = string.IsNullOrEmpty(q) ? _allProducts : _allProducts.Where(p =>
            Lower(p.Name).Contains(q) || Lower(p.Sku).Contains(q) || Lower(p.Description).Contains(q)).ToList();
        RenderProductsList(view);
    }

    // ─── Render lists ─────────────────────────────────────────────

    private void RenderCustomersList(List<MobileCustomer> list)
    {
        // Each render starts from an empty panel so repeated filtering replaces cards rather than
        // appending to them.
        CustomersList.Children.Clear();
        // An empty list shows a single centred message instead of cards; the same pattern repeats
        // in every Render method below.
        if (list.Count == 0)
        {
            CustomersList.Children.Add(EmptyText("Aucun client."));
            return;
        }
        foreach (var c in list) CustomersList.Children.Add(BuildCustomerCard(c));
    }

    private void RenderInvoicesList(List<MobileInvoice> list)
    {
        InvoicesList.Children.Clear();
        if (list.Count == 0)
        {
            InvoicesList.Children.Add(EmptyText("Aucune facture trouvée."));
            return;
        }
        foreach (var inv in list) InvoicesList.Children.Add(BuildInvoiceCard(inv));
    }

    private void RenderQuotesList(List<MobileQuote> list)
    {
        QuotesList.Children.Clear();
        if (list.Count == 0)
        {
            QuotesList.Children.Add(EmptyText("Aucune soumission."));
            return;
        }
        foreach (var q in list) QuotesList.Children.Add(BuildQuoteCard(q));
    }

    private void RenderVendorsList(List<MobileVendor> list)
    {
        VendorsList.Children.Clear();
        if (list.Count == 0)
        {
            VendorsList.Children.Add(EmptyText("Aucun fournisseur."));
            return;
        }
        foreach (var v in list)
        {
            // Vendor cards are built inline as full-width white buttons with name, email and a
            // phone · city line, using fallback text when those fields are null.
            var btn = new Button
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = new StackPanel
                {
                    Spacing = 2,
                    Children =
                    {
                        new TextBlock { Text = v.Name, FontWeight = FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#0F2A47") },
                        new TextBlock { Text = v.Email ?? "(sans courriel)", FontSize = 11, Foreground = Brush.Parse("#5A6675") },
                        new TextBlock { Text = (v.Phone ?? "—") + " · " + (v.City ?? "—"), FontSize = 11, Foreground = Brush.Parse("#9AA5B1") }
                    }
                }
            };
            // The handler captures this id, taken when the card is built, and passes it to the
            // async detail loader on tap.
            var vid = v.Id;
            btn.Click += async (_, _) => await OpenVendorDetailAsync(vid);
            VendorsList.Children.Add(btn);
        }
    }

    private void RenderVendorBillsList(List<MobileVendorBill> list)
    {
        VendorBillsList.Children.Clear();
        if (list.Count == 0)
        {
            VendorBillsList.Children.Add(EmptyText("Aucune facture fournisseur."));
            return;
        }
        foreach (var b in list)
        {
            // Unknown status values fall to the default grey-blue; statuses 1 and 2 use the same
            // two colours as in the PO list but swapped.
            string color = b.Status switch
            {
                0 => "#9AA5B1",
                1 => "#E67E22",
                2 => "#2D7BA3",
                3 => "#27AE60",
                4 => "#C0392B",
                _ => "#5A6675"
            };
            // The star column gives the text block all remaining width, and the Auto column sizes
            // the amount and status to their content at the right edge.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            var left = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = b.Number, FontWeight = FontWeight.Bold, FontSize = 13, Foreground = Brush.Parse("#0F2A47") },
                    new TextBlock { Text = b.VendorName, FontSize = 12, Foreground = Brush.Parse("#5A6675") },
                    new TextBlock { Text = $"Échéance : {b.DueDate:yyyy-MM-dd}", FontSize = 10, Foreground = Brush.Parse("#9AA5B1") }
                }
            };
            var right = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = b.Total.ToString("C2", FR), FontWeight = FontWeight.Bold, FontSize = 14, HorizontalAlignment = HorizontalAlignment.Right, Foreground = Brush.Parse("#0F2A47") },
                    new TextBlock { Text = b.StatusLabel, FontSize = 10, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right, Foreground = Brush.Parse(color) }
                }
            };
            Grid.SetColumn(left, 0);
            Grid.SetColumn(right, 1);
            grid.Children.Add(left);
            grid.Children.Add(right);

            var btn = new Button
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = grid
            };
            var bid = b.Id;
            btn.Click += async (_, _) => await OpenVendorBillDetailAsync(bid);
            VendorBillsList.Children.Add(btn);
        }
    }

    /// <summary>
    /// Same card layout as vendor bills, but the date line shows the expected delivery date and
    /// taps open the PO detail.
    /// </summary>
    private void RenderPOsList(List<MobilePO> list)
    {
        POsList.Children.Clear();
        if (list.Count == 0)
        {
            POsList.Children.Add(EmptyText("Aucun bon de commande."));
            return;
        }
        foreach (var p in list)
        {
            // Unknown statuses again fall to the default colour; see the vendor bill mapping for
            // the swapped 1 and 2 colours.
            string color = p.Status switch
            {
                0 => "#9AA5B1",
                1 => "#2D7BA3",
                2 => "#E67E22",
                3 => "#27AE60",
                4 => "#C0392B",
                _ => "#5A6675"
            };
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            var left = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = p.Number, FontWeight = FontWeight.Bold, FontSize = 13, Foreground = Brush.Parse("#0F2A47") },
                    new TextBlock { Text = p.VendorName, FontSize = 12, Foreground = Brush.Parse("#5A6675") },
                    new TextBlock { Text = $"Livraison : {p.ExpectedDate:yyyy-MM-dd}", FontSize = 10, Foreground = Brush.Parse("#9AA5B1") }
                }
            };
            var right = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = p.Total.ToString("C2", FR), FontWeight = FontWeight.Bold, FontSize = 14, HorizontalAlignment = HorizontalAlignment.Right, Foreground = Brush.Parse("#0F2A47") },
                    new TextBlock { Text = p.StatusLabel, FontSize = 10, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right, Foreground = Brush.Parse(color) }
                }
            };
            Grid.SetColumn(left, 0);
            Grid.SetColumn(right, 1);
            grid.Children.Add(left);
            grid.Children.Add(right);

            var btn = new Button
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = grid
            };
            var pid = p.Id;
            btn.Click += async (_, _) => await OpenPODetailAsync(pid);
            POsList.Children.Add(btn);
        }
    }

    private void RenderProductsList(List<MobileProduct> list)
    {
        ProductsList.Children.Clear();
        if (list.Count == 0)
        {
            ProductsList.Children.Add(EmptyText("Aucun produit."));
            return;
        }
        foreach (var p in list)
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            var left = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = p.Name, FontWeight = FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#0F2A47") },
                    new TextBlock { Text = "SKU: " + p.Sku, FontSize = 11, Foreground = Brush.Parse("#5A6675") },
                    new TextBlock
                    {
                        Text = p.TrackInventory
                            ? $"Stock: {p.QuantityOnHand:0.##} {p.Unit ?? ""}"
                            : "Service (pas de stock)",
                        FontSize = 10, Foreground = Brush.Parse("#9AA5B1")
                    }
                }
            };
            var right = new TextBlock
            {
                Text = p.SalePrice.ToString("C2", FR),
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brush.Parse("#27AE60")
            };
            Grid.SetColumn(left, 0);
            Grid.SetColumn(right, 1);
            grid.Children.Add(left);
            grid.Children.Add(right);

            var btn = new Button
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = grid
            };
            // The card passes the product object itself to OpenProductEdit instead of an id, so
            // the edit screen opens without a fetch in this method.
            var pCopy = p;
            btn.Click += (_, _) => OpenProductEdit(pCopy);
            ProductsList.Children.Add(btn);
        }
    }

    /// <summary>
    /// Shared placeholder for every empty list, centred with wrapping so long messages stay within
    /// narrow screens.
    /// </summary>
    private static Control EmptyText(string txt) => new TextBlock
    {
        Text = txt,
        Foreground = Brush.Parse("#5A6675"),
        FontSize = 13,
        Margin = new Thickness(0, 20),
        TextAlignment = Avalonia.Media.TextAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Center,
        TextWrapping = Avalonia.Media.TextWrapping.Wrap
    };

    // ─── Edit invoice flow ────────────────────────────────────────
    private async void OnEditInvoiceClick(object? sender, RoutedEventArgs e)
    {
        // Without a selected invoice there is nothing to edit, so the click is ignored.
        if (Vm.SelectedInvoice == null) return;
        var inv = Vm.SelectedInvoice;

        // The edit screen is shown first, and the fields are filled afterwards, partly after the
        // customer fetch completes.
        Vm.ShowInvoiceEditScreen(inv);
        InvoiceEditTitle.Text = "Modifier facture " + inv.Number;
        InvLinesPanel.Children.Clear();
        // The visual rows and _invLineFields are cleared together; totals and saving read only
        // _invLineFields, so leftover entries from a previous edit would be counted.
        _invLineFields.Clear();
        InvNotesBox.Text = inv.Notes ?? "";
        // Any status of 1 or higher checks "send", which the save handler uses to keep that status
        // instead of dropping to draft.
        InvSendImmediately.IsChecked = inv.Status >= 1;
        // The Quebec tax box is pre-checked only when the stored invoice carried some tax.
        InvApplyQcTaxesBox.IsChecked = inv.TaxTotal > 0m;

        // Customers
        InvCustomerPicker.PlaceholderText = "Chargement clients…";
        // The picker is emptied while customers load, so no stale selection from an earlier edit
        // remains.
        InvCustomerPicker.ItemsSource = null;
        var customers = await MobileExtClient.ListCustomersAsync();
        var items = customers.Select(c => new ComboBoxItem
        {
            Content = string.IsNullOrEmpty(c.Email) ? c.Name : $"{c.Name} — {c.Email}",
            Tag = c.Id
        }).ToList();
        InvCustomerPicker.ItemsSource = items;
        InvCustomerPicker.PlaceholderText = items.Count == 0 ? "Aucun client" : "Sélectionner…";

        // Selection matches on the Guid stored in Tag; if the invoice's customer is not in the
        // fetched list, nothing is selected and saving will ask for a customer.
        var match = items.FirstOrDefault(it => it.Tag is Guid g && g == inv.CustomerId);
        if (match != null) InvCustomerPicker.SelectedItem = match;

        InvIssueDate.SelectedDate = inv.IssueDate;
        InvDueDate.SelectedDate = inv.DueDate;

        foreach (var l in inv.Lines)
        {
            AddInvoiceLineRow();
            // Relies on AddInvoiceLineRow appending the new row's fields as the last tuple of
            // _invLineFields.
            var (d, q, p) = _invLineFields[^1];
            d.Text = l.Description;
            // Invariant culture with "0.##" writes a dot decimal and at most two decimals: 2.5
            // shows as "2.5" and 1.239 as "1.24".
            q.Text = l.Quantity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            p.Text = l.UnitPrice.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
        // Totals are computed once after all rows are filled.
        RecomputeInvoiceTotals();
    }

    /// <summary>
    /// Sums quantity × unit price over every line field; ParseDecimal supplies the numbers,
    /// whatever text the user typed.
    /// </summary>
    private void RecomputeInvoiceTotals()
    {
        decimal sub = 0m;
        foreach (var (_, qty, price) in _invLineFields)
        {
            decimal q = ParseDecimal(qty.Text);
            decimal pr = ParseDecimal(price.Text);
            sub += q * pr;
        }
        InvSubtotalText.Text = sub.ToString("C2", FR);

        decimal gst = 0m, qst = 0m;
        // A null checkbox counts as unchecked, so taxes stay zero.
        if (InvApplyQcTaxesBox?.IsChecked == true)
        {
            // Each tax is rounded on its own before summing, with Math.Round's default to-even
            // midpoint rule: subtotal 100 gives GST 5.00 and QST 9.975 → 9.98, total 114.98.
            gst = Math.Round(sub * 0.05m, 2);
            qst = Math.Round(sub * 0.09975m, 2);
        }
        InvGstText.Text = gst.ToString("C2", FR);
        InvQstText.Text = qst.ToString("C2", FR);
        InvTotalText.Text = (sub + gst + qst).ToString("C2", FR);
    }

    private async void OnSaveInvoiceClickV4(object? sender, RoutedEventArgs e)
    {
        // Red is set up front so every validation message below appears in the error colour; it
        // switches to grey once saving starts.
        InvEditStatusText.Foreground = Brush.Parse("#C0392B");
        // A customer must be chosen, and its id comes from the Guid stored in the item's Tag.
        if (InvCustomerPicker.SelectedItem is not ComboBoxItem ci || ci.Tag is not Guid customerId)
        {
            InvEditStatusText.Text = "Sélectionner un client.";
            return;
        }
        var lines = new List<(string description, decimal quantity, decimal unitPrice)>();
        // Lines are checked in order and the first bad one stops the save with a 1-based line
        // number; the unit price is not checked, so zero or negative prices are passed on.
        for (int i = 0; i < _invLineFields.Count; i++)
        {
            var (desc, qty, price) = _invLineFields[i];
            var d = (desc.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(d)) { InvEditStatusText.Text = $"Ligne {i + 1} : description manquante."; return; }
            var q = ParseDecimal(qty.Text);
            if (q <= 0) { InvEditStatusText.Text = $"Ligne {i + 1} : quantité invalide."; return; }
            lines.Add((d, q, ParseDecimal(price.Text)));
        }

        var current = Vm.SelectedInvoice;
        // "Send now" keeps a status already past Sent (partial, paid, overdue); unchecked saves a draft.
        var status = InvSendImmediately.IsChecked == true
            ? (current is { Status: >= 1 } ? (MobileInvoiceStatusInt)current.Status : MobileInvoiceStatusInt.Sent)
            : MobileInvoiceStatusInt.Draft;
        bool qcTaxes = InvApplyQcTaxesBox.IsChecked == true;
        // Missing dates default to today for issue and today plus 30 days for due.
        var issue = InvIssueDate.SelectedDate?.Date ?? DateTime.Today;
        var due = InvDueDate.SelectedDate?.Date ?? DateTime.Today.AddDays(30);

        // The button is disabled during the request so a second tap cannot send a duplicate; the
        // finally block re-enables it on every exit, including early returns.
        SaveInvoiceBtn.IsEnabled = false;
        InvEditStatusText.Foreground = Brush.Parse("#5A6675");
        InvEditStatusText.Text = "Sauvegarde…";
        try
        {
            // No selected invoice means a create with no terms; otherwise the update keeps the
            // invoice's existing terms.
            var res = current is null
                ? await MobileCrudClient.CreateInvoiceAsync(customerId, issue, due, lines, status, NullIfBlank(InvNotesBox.Text), null, qcTaxes)
                : await MobileCrudClient.UpdateInvoiceAsync(current.Id, customerId, issue, due, lines, status, NullIfBlank(InvNotesBox.Text), current.Terms, qcTaxes);
            if (!res.Success || res.Data is null)
            {
                // A new invoice that cannot reach the server waits in the offline queue.
                if (current is null && res.Error?.StartsWith("Réseau") == true)
                {
                    // The queued draft holds only the customer id and lines; dates, notes, status
                    // and the tax flag are not stored in it.
                    await DraftQueueStore.EnqueueAsync(DraftQueueStore.DraftKind.CreateInvoice, new
                    {
                        customerId = customerId.ToString(),
                        lines = lines.Select(l => new { desc = l.description, qty = l.quantity, price = l.unitPrice }).ToList()
                    });
                    // After queuing, the method still falls through to show the error text, so the
                    // form stays open.
                    await ShowToastAsync("Hors ligne : la facture sera envoyée à la prochaine connexion.", 3000);
                }
                InvEditStatusText.Foreground = Brush.Parse("#C0392B");
                InvEditStatusText.Text = res.Error ?? "Sauvegarde échouée.";
                return;
            }
            // On success the toast names the server-assigned number, then the detail screen is
            // shown, filled, and its payments are loaded by the returned invoice id.
            await ShowToastAsync(current is null ? $"✓ Facture {res.Data.Number} créée." : $"✓ Facture {res.Data.Number} modifiée.", 2000);
            InvEditStatusText.Text = "";
            Vm.ShowInvoiceDetailScreen(res.Data);
            PopulateInvoiceDetailPanel(res.Data);
            await LoadInvoicePaymentsListAsync(res.Data.Id);
        }
        finally { SaveInvoiceBtn.IsEnabled = true; }
    }
}
