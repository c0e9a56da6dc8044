/*
 * The part of MainView that loads the lists, builds their cards and fills the invoice, vendor,
 * vendor-bill and purchase-order screens. Each loader shows a loading text and fetches through a
 * static client. It then stores the full result in a field and hands it to the matching
 * ApplyFilter method. Opening a document fetches it by id, switches the screen through
 * MainViewModel and then fills the detail panel in code. The edit forms keep lists of line text
 * boxes (_invLineFields, _vbillLineFields, _poLineFields) that stay in step with the cards in each
 * panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Mobile.Models;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.Views;

/// <summary>List loaders, cards and the invoice / vendor / vendor-bill / PO screens the other partials open.</summary>
public partial class MainView
{
    // ====== LOADERS ======
    private async Task LoadCustomersAsync()
    {
        // Old cards are cleared and a loading text is shown while the request is in flight.
        CustomersList.Children.Clear();
        CustomersList.Children.Add(EmptyText("Chargement…"));
        // The full list is stored before filtering, so the filter works on every customer fetched.
        _allCustomers = await MobileExtClient.ListCustomersAsync();
        ApplyFilterCustomers();
    }

    private async Task LoadInvoicesAsync()
    {
        InvoicesList.Children.Clear();
        InvoicesList.Children.Add(EmptyText("Chargement…"));
        _allInvoices = await MobileExtClient.ListInvoicesAsync();
        ApplyFilterInvoices();
        RenderInvoicePresets();
    }

    private async Task LoadQuotesAsync()
    {
        QuotesList.Children.Clear();
        QuotesList.Children.Add(EmptyText("Chargement…"));
        _allQuotes = await MobileSalesDocClient.ListQuotesAsync();
        ApplyFilterQuotes();
    }

    private async Task LoadVendorsAsync()
    {
        VendorsList.Children.Clear();
        VendorsList.Children.Add(EmptyText("Chargement…"));
        // Passing null leaves the search parameter out of the request.
        _allVendors = await MobileVendorClient.ListVendorsAsync(null);
        ApplyFilterVendors();
    }

    private async Task LoadVendorBillsAsync()
    {
        VendorBillsList.Children.Clear();
        VendorBillsList.Children.Add(EmptyText("Chargement…"));
        // A failed request arrives here as an empty list, because ListVendorBillsAsync swallows
        // its errors.
        _allVendorBills = await MobileVendorClient.ListVendorBillsAsync();
        ApplyFilterVendorBills();
    }

    // ====== CARDS ======
    private Control BuildCustomerCard(MobileCustomer c) => WrapCard(new StackPanel
    {
        Spacing = 2,
        Children =
        {
            new TextBlock { Text = c.Name, FontWeight = FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#0F2A47") },
            new TextBlock { Text = c.Email ?? "(sans courriel)", FontSize = 11, Foreground = Brush.Parse("#5A6675") },
            new TextBlock { Text = (c.Phone ?? "—") + " · " + (c.City ?? "—"), FontSize = 11, Foreground = Brush.Parse("#9AA5B1") }
        }
    });

    /// <summary>
    /// Picks the status colour from the status text. Accented and unaccented spellings both match,
    /// and any other text falls back to grey.
    /// </summary>
    private Control BuildInvoiceCard(MobileInvoice inv)
    {
        string color = inv.Status switch
        {
            "Payee" or "Payée" => "#27AE60",
            "En retard" => "#C0392B",
            "Partielle" => "#E67E22",
            "Envoyee" or "Envoyée" => "#2D7BA3",
            _ => "#9AA5B1"
        };
        // The card is a button so the whole card can be tapped; the balance and the total are
        // formatted as currency with two decimals.
        var btn = DocCardButton(inv.Number, inv.CustomerName, $"Émise le {inv.IssueDate:yyyy-MM-dd} · solde {inv.Balance.ToString("C2", FR)}",
            inv.Total, inv.Status, color);
        // The id is copied into a local, so the click handler captures only the Guid and not the
        // record.
        var id = inv.Id;
        btn.Click += async (_, _) => await OpenInvoiceDetailAsync(id);
        return btn;
    }

    /// <summary>
    /// Quote statuses 2 and 5 show in green; every other status shows in blue.
    /// </summary>
    private Control BuildQuoteCard(MobileQuote q) => WrapCard(DocCardGrid(q.Number, q.CustomerName,
        $"Expire le {q.ExpiryDate:yyyy-MM-dd}", q.Total, q.StatusLabel, q.Status == 2 || q.Status == 5 ? "#27AE60" : "#2D7BA3"));

    /// <summary>The number / party / date left, total / status right layout of the document lists.</summary>
    private static Grid DocCardGrid(string number, string party, string sub, decimal total, string status, string color)
    {
        // The left column takes the remaining width (*) and the right column sizes to its content
        // (Auto), which keeps the total against the right edge.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var left = new StackPanel
        {
            Spacing = 2,
            Children =
            {
                new TextBlock { Text = number, FontWeight = FontWeight.Bold, FontSize = 13, Foreground = Brush.Parse("#0F2A47") },
                new TextBlock { Text = party, FontSize = 12, Foreground = Brush.Parse("#5A6675") },
                new TextBlock { Text = sub, FontSize = 10, Foreground = Brush.Parse("#9AA5B1") }
            }
        };
        var right = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 2,
            Children =
            {
                new TextBlock { Text = total.ToString("C2", FR), FontWeight = FontWeight.Bold, FontSize = 14, HorizontalAlignment = HorizontalAlignment.Right, Foreground = Brush.Parse("#0F2A47") },
                new TextBlock { Text = status, FontSize = 10, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right, Foreground = Brush.Parse(color) }
            }
        };
        // The right stack goes into column 1; the left stack stays in the default column 0.
        Grid.SetColumn(right, 1);
        grid.Children.Add(left);
        grid.Children.Add(right);
        return grid;
    }

    /// <summary>
    /// The same grid as the quote cards, wrapped in a stretched, borderless white button so it can
    /// take a Click handler.
    /// </summary>
    private static Button DocCardButton(string number, string party, string sub, decimal total, string status, string color) => new()
    {
        Background = Brushes.White,
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(14, 10),
        BorderThickness = new Thickness(0),
        HorizontalAlignment = HorizontalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Content = DocCardGrid(number, party, sub, total, status, color)
    };

    // ====== INVOICES ======
    private async Task OpenInvoiceDetailAsync(Guid id)
    {
        // On failure a toast shows the client's message for two seconds and the screen does not
        // change.
        var res = await MobileCrudClient.GetInvoiceAsync(id);
        if (!res.Success || res.Data is null) { await ShowToastAsync(res.Error ?? "Facture introuvable.", 2000); return; }
        // The screen switches first, then the panel is filled; the payments list is awaited last,
        // so the details appear before the payments arrive.
        Vm.ShowInvoiceDetailScreen(res.Data);
        PopulateInvoiceDetailPanel(res.Data);
        await LoadInvoicePaymentsListAsync(id);
    }

    private void PopulateInvoiceDetailPanel(MobileInvoiceFull inv)
    {
        InvoiceDetailPanel.Children.Clear();
        InvoiceDetailPanel.Children.Add(InfoCard(
            ("Numéro", inv.Number),
            ("Client", inv.CustomerName),
            ("Émise le", inv.IssueDate.ToString("yyyy-MM-dd")),
            ("Échéance", inv.DueDate.ToString("yyyy-MM-dd")),
            ("Statut", inv.StatusLabel)));
        InvoiceDetailPanel.Children.Add(InfoCard(
            ("Sous-total", inv.Subtotal.ToString("C2", FR)),
            ("Taxes", inv.TaxTotal.ToString("C2", FR)),
            ("Total", inv.Total.ToString("C2", FR)),
            ("Payé", inv.AmountPaid.ToString("C2", FR)),
            ("Solde", inv.Balance.ToString("C2", FR))));
        // Each line shows its description and then "qty × price = subtotal". The quantity drops
        // trailing zeros, e.g. 2.50 prints as 2.5 with the current culture's separator.
        AddLinesSection(InvoiceDetailPanel, $"LIGNES ({inv.Lines.Count})",
            inv.Lines.Select(l => (l.Description,
                $"{l.Quantity:0.##} × {l.UnitPrice.ToString("C2", FR)} = {l.LineSubtotal.ToString("C2", FR)}")).ToList());
        if (!string.IsNullOrWhiteSpace(inv.Notes))
            InvoiceDetailPanel.Children.Add(InfoCard(("Notes", inv.Notes!)));
    }

    /// <summary>
    /// Handler for the new-invoice button; null opens the form without a template.
    /// </summary>
    private async void OnNewInvoiceClick(object? sender, RoutedEventArgs e) => await OpenNewInvoiceFormAsync(null);

    /// <summary>Opens the invoice form for a new invoice, filled from a template when one is given.</summary>
    private async Task OpenNewInvoiceFormAsync(InvoiceTemplate? template)
    {
        // Switches to the edit screen with no selected invoice, then resets every field so nothing
        // from an earlier edit remains.
        Vm.ShowInvoiceEditScreen(null);
        InvoiceEditTitle.Text = template is null ? "Nouvelle facture" : "Nouvelle facture — " + template.Name;
        InvLinesPanel.Children.Clear();
        _invLineFields.Clear();
        InvNotesBox.Text = "";
        InvEditStatusText.Text = "";
        InvSendImmediately.IsChecked = false;
        // Without a template, Quebec taxes default to on.
        InvApplyQcTaxesBox.IsChecked = template?.ApplyQcTaxes ?? true;
        InvIssueDate.SelectedDate = DateTime.Today;
        InvDueDate.SelectedDate = DateTime.Today.AddDays(30);
        // A template's lines become rows; without a template, one blank row is added with quantity
        // 1 and price 0.
        foreach (var l in template?.Lines ?? new List<InvoiceTemplateLine> { new("", 1m, 0m) })
        {
            AddInvoiceLineRow();
            // [^1] takes the fields of the row that AddInvoiceLineRow has just appended.
            var (d, q, p) = _invLineFields[^1];
            d.Text = l.Description;
            // Written with the invariant culture, e.g. 1.5m gives "1.5" and 95m gives "95".
            q.Text = l.Quantity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            // A zero price leaves the box empty instead of showing 0, so the blank default row
            // looks empty.
            p.Text = l.UnitPrice == 0m ? "" : l.UnitPrice.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
        // Totals are recomputed once, after all rows are filled.
        RecomputeInvoiceTotals();

        // The picker is emptied before the await, so it cannot show an earlier list while
        // customers load.
        InvCustomerPicker.ItemsSource = null;
        InvCustomerPicker.PlaceholderText = "Chargement clients…";
        var customers = await MobileExtClient.ListCustomersAsync();
        // Each item's Tag holds the customer id; the label adds the email only when there is one.
        InvCustomerPicker.ItemsSource = customers.Select(c => new ComboBoxItem
        {
            Content = string.IsNullOrEmpty(c.Email) ? c.Name : $"{c.Name} — {c.Email}",
            Tag = c.Id
        }).ToList();
        InvCustomerPicker.PlaceholderText = customers.Count == 0 ? "Aucun client" : "Sélectionner…";
    }

    private void AddInvoiceLineRow()
    {
        // The row number is the current count plus one, e.g. the third row gets 3;
        // RecomputeInvoiceTotals is handed to the row builder.
        var row = AddGenericLineRow(InvLinesPanel, _invLineFields.Count + 1, RecomputeInvoiceTotals);
        // The tuple is captured once, so the removal below deletes exactly this entry from
        // _invLineFields.
        var fields = (row.Description, row.Quantity, row.UnitPrice);
        _invLineFields.Add(fields);
        // Removing a line drops its card and its field entry, renumbers the remaining cards and
        // recomputes the totals, so the panel and the list stay in step.
        row.RemoveCallback = () =>
        {
            InvLinesPanel.Children.Remove(row.Card);
            _invLineFields.Remove(fields);
            RenumberLinePanel(InvLinesPanel);
            RecomputeInvoiceTotals();
        };
    }

    private void OnAddInvoiceLineClick(object? sender, RoutedEventArgs e) => AddInvoiceLineRow();

    /// <summary>
    /// Going back reloads the list, so saved changes and new invoices appear.
    /// </summary>
    private async void OnBackToInvoicesClick(object? sender, RoutedEventArgs e)
    {
        Vm.ShowInvoicesScreen();
        await LoadInvoicesAsync();
    }

    // ====== VENDORS ======
    private async Task OpenVendorDetailAsync(Guid id)
    {
        var res = await MobileVendorClient.GetVendorAsync(id);
        if (!res.Success || res.Data is null) { await ShowToastAsync(res.Error ?? "Fournisseur introuvable.", 2000); return; }
        var v = res.Data;
        Vm.ShowVendorDetailScreen(v);
        VendorDetailPanel.Children.Clear();
        VendorDetailPanel.Children.Add(InfoCard(
            ("Numéro", v.Number),
            ("Nom", v.Name),
            ("Courriel", v.Email ?? "—"),
            ("Téléphone", v.Phone ?? v.Mobile ?? "—"),
            ("Ville", v.City ?? "—"),
            ("Conditions", $"{v.PaymentTermsDays} jours")));
        // Bills are fetched in full and filtered here by VendorId; since the list call swallows
        // errors, a failure shows as zero bills.
        var bills = (await MobileVendorClient.ListVendorBillsAsync()).Where(b => b.VendorId == id).ToList();
        VendorDetailPanel.Children.Add(new TextBlock { Text = $"FACTURES ({bills.Count})", FontSize = 11, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#5A6675") });
        foreach (var b in bills)
        {
            // Bill cards on the vendor page use one fixed grey status colour.
            var btn = DocCardButton(b.Number, b.VendorName, $"Échéance : {b.DueDate:yyyy-MM-dd}", b.Total, b.StatusLabel, "#5A6675");
            var bid = b.Id;
            btn.Click += async (_, _) => await OpenVendorBillDetailAsync(bid);
            VendorDetailPanel.Children.Add(btn);
        }
    }

    private async void OnBackToVendorsClick(object? sender, RoutedEventArgs e)
    {
        Vm.ShowVendorsScreen();
        await LoadVendorsAsync();
    }

    // ====== VENDOR BILLS ======
    private async void OnOpenVendorBillsClick(object? sender, RoutedEventArgs e)
    {
        // The screen switches first, so the list screen shows its loading text while the request
        // runs.
        Vm.ShowVendorBillsScreen();
        await LoadVendorBillsAsync();
    }

    /// <summary>
    /// Reuses the open handler, so going back also fetches the bills again.
    /// </summary>
    private async void OnBackToVendorBillsClick(object? sender, RoutedEventArgs e) => OnOpenVendorBillsClick(sender, e);

    private async void OnNewVendorBillClick(object? sender, RoutedEventArgs e)
    {
        // Opened from a vendor's page, the form starts with that vendor picked.
        Guid? vendorId = Vm.CurrentScreen == "vendor-detail" ? Vm.SelectedVendor?.Id : null;
        // The vendor id is read before this call because it changes CurrentScreen, after which the
        // vendor-detail check would no longer match.
        Vm.ShowVendorBillEditScreen();
        // The panel and the field list are cleared together, then one empty row is added so the
        // form opens with a line.
        VBillLinesPanel.Children.Clear();
        _vbillLineFields.Clear();
        VBillTaxBox.Text = "";
        VBillNotesBox.Text = "";
        VBillEditStatusText.Text = "";
        VBillIssueDate.SelectedDate = DateTime.Today;
        VBillDueDate.SelectedDate = DateTime.Today.AddDays(30);
        AddVBillLineRow();
        RecomputeVBillSubtotal();

        // Emptied before the await, so an old vendor list cannot be picked while loading.
        VBillVendorPicker.ItemsSource = null;
        VBillVendorPicker.PlaceholderText = "Chargement…";
        var vendors = await MobileVendorClient.ListVendorsAsync(null);
        var items = vendors.Select(v => new ComboBoxItem { Content = v.Name, Tag = v.Id }).ToList();
        VBillVendorPicker.ItemsSource = items;
        VBillVendorPicker.PlaceholderText = items.Count == 0 ? "Aucun fournisseur" : "Sélectionner…";
        // Preselects the vendor from the vendor page; with no vendorId no Tag matches,
        // SelectedItem stays null and the placeholder shows.
        VBillVendorPicker.SelectedItem = items.FirstOrDefault(i => i.Tag is Guid g && g == vendorId);
    }

    private void AddVBillLineRow()
    {
        // The same row wiring as invoice lines, but against the vendor-bill panel, its field list
        // and its subtotal.
        var row = AddGenericLineRow(VBillLinesPanel, _vbillLineFields.Count + 1, RecomputeVBillSubtotal);
        var fields = (row.Description, row.Quantity, row.UnitPrice);
        _vbillLineFields.Add(fields);
        row.RemoveCallback = () =>
        {
            VBillLinesPanel.Children.Remove(row.Card);
            _vbillLineFields.Remove(fields);
            RenumberLinePanel(VBillLinesPanel);
            RecomputeVBillSubtotal();
        };
    }

    private void OnAddVBillLineClick(object? sender, RoutedEventArgs e) => AddVBillLineRow();

    private async Task OpenVendorBillDetailAsync(Guid id)
    {
        var res = await MobileVendorClient.GetVendorBillAsync(id);
        if (!res.Success || res.Data is null) { await ShowToastAsync(res.Error ?? "Facture introuvable.", 2000); return; }
        Vm.ShowVendorBillDetailScreen(res.Data);
        PopulateVendorBillDetailPanel(res.Data);
    }

    private void PopulateVendorBillDetailPanel(MobileVendorBillFull b)
    {
        VendorBillDetailPanel.Children.Clear();
        VendorBillDetailPanel.Children.Add(InfoCard(
            ("Numéro", b.Number),
            ("Fournisseur", b.VendorName),
            ("Émise le", b.IssueDate.ToString("yyyy-MM-dd")),
            ("Échéance", b.DueDate.ToString("yyyy-MM-dd")),
            ("Statut", b.StatusLabel)));
        VendorBillDetailPanel.Children.Add(InfoCard(
            ("Sous-total", b.Subtotal.ToString("C2", FR)),
            ("Taxes", b.TaxTotal.ToString("C2", FR)),
            ("Total", b.Total.ToString("C2", FR)),
            ("Payé", b.AmountPaid.ToString("C2", FR)),
            ("Solde", b.Balance.ToString("C2", FR))));
        // The amount shown for each line is the server's lineTotal; a missing lineTotal shows as 0
        // because d defaults it.
        AddLinesSection(VendorBillDetailPanel, $"LIGNES ({b.Lines.Count})",
            b.Lines.Select(l => (l.Description,
                $"{l.Quantity:0.##} × {l.UnitPrice.ToString("C2", FR)} = {l.LineTotal.ToString("C2", FR)}")).ToList());
        if (!string.IsNullOrWhiteSpace(b.Notes))
            VendorBillDetailPanel.Children.Add(InfoCard(("Notes", b.Notes!)));
    }

    // ====== PURCHASE ORDERS ======
    private async void OnEditPOClick(object? sender, RoutedEventArgs e)
    {
        // Needs an order already selected on the detail screen; with none, the click does nothing.
        if (Vm.SelectedPO is not { } po) return;
        Vm.ShowPOEditScreen(po);
        POLinesPanel.Children.Clear();
        _poLineFields.Clear();
        PONotesBox.Text = po.Notes ?? "";
        POEditStatusText.Text = "";
        // Dates and lines come from the stored order, so the form starts from the order as it was
        // last fetched.
        POIssueDate.SelectedDate = po.IssueDate;
        POExpectedDate.SelectedDate = po.ExpectedDate;
        foreach (var l in po.Lines)
        {
            AddPOLineRow();
            var (d, q, c) = _poLineFields[^1];
            d.Text = l.Description;
            q.Text = l.Quantity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            // The unit cost is written even when it is zero, unlike invoice prices, so a zero-cost
            // line shows 0.
            c.Text = l.UnitCost.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
        RecomputePOSubtotal();

        // Cleared before the await; once the vendors load, the order's vendor is preselected by
        // matching each item's Tag.
        POVendorPicker.ItemsSource = null;
        var vendors = await MobileVendorClient.ListVendorsAsync(null);
        var items = vendors.Select(v => new ComboBoxItem { Content = v.Name, Tag = v.Id }).ToList();
        POVendorPicker.ItemsSource = items;
        POVendorPicker.SelectedItem = items.FirstOrDefault(i => i.Tag is Guid g && g == po.VendorId);
    }

    /// <summary>Creates a draft copy of the order (same vendor, lines and notes, dated today).</summary>
    private async Task DuplicatePOAsync(MobilePOFull p)
    {
        // Only description, quantity and unit cost are copied from each line.
        var lines = p.Lines.Select(l => (l.Description, l.Quantity, l.UnitCost)).ToList();
        // The copy is dated today, expected 14 days later and created as Draft; e.g. one created
        // on the 1st is expected on the 15th.
        var res = await MobileSalesDocClient.CreatePOAsync(p.VendorId, DateTime.Today, DateTime.Today.AddDays(14),
            lines, MobilePOStatusInt.Draft, p.Notes);
        if (!res.Success || res.Data is null) { await ShowToastAsync(res.Error ?? "Duplication échouée.", 2000); return; }
        await ShowToastAsync($"✓ Copie {res.Data.Number} créée.", 2000);
        // On success, the new copy replaces the original on the detail screen.
        Vm.ShowPODetailScreen(res.Data);
        PopulatePODetailPanel(res.Data);
    }

    // ====== REPORTS ======
    private async void OnOpenReportsClick(object? sender, RoutedEventArgs e)
    {
        // The screen switches first and the data loads after, so the reports screen is already
        // visible while the data arrives.
        Vm.ShowReportsScreen();
        await LoadReportsAsync();
    }
}
