/*
 * Runs the purchase-order screen. LoadAsync reads the company profile on the first successful
 * load, fetches the orders, and caches them newest first as rows; ApplyFilter then narrows that
 * cache by status with no further fetch. Selecting a row re-reads the order, and LoadOrder copies
 * it into the form and recomputes totals. OnSave copies the form back into _current, saves it
 * through the service, shows the returned order and reloads the list. PDF, email, conversion and
 * delete each call Enregistre first to require an order with an Id, and afterwards they refresh
 * the sheet, the list, or both.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Contracts.DTOs.Finance;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Bons de commande : la liste (filtres côté client) et la feuille du bon (fournisseur, références, livraison, lignes,
/// TPS/TVQ) avec ses actions : enregistrer, PDF, envoi au fournisseur, conversion en facture fournisseur, suppression.
/// </summary>
public partial class PurchaseOrdersView
{
    /// <summary>
    /// The order shown in the sheet and the object that OnSave mutates and sends. It is null before
    /// the first LoadOrder, and a new unsaved order has a Guid.Empty Id.
    /// </summary>
    private PurchaseOrder? _current;
    /// <summary>
    /// Company profile read on the first load. It sets the default tax boxes for new orders and
    /// supplies the ship-to address.
    /// </summary>
    private CompanyProfile? _company;

    private async Task LoadAsync()
    {
        try
        {
            // The header is filled only while _loadedOnce is false. If the list fetch throws after
            // the profile was read, the flag stays false and the profile is read again on the next
            // load.
            if (!_loadedOnce) FillCompanyHeader(_company = await _service.GetCompanyAsync());
            // Orders are sorted by issue date descending, and same-day orders by number
            // descending, so the newest come first.
            _cache = (await _service.ListAsync()).OrderByDescending(p => p.IssueDate).ThenByDescending(p => p.Number).Select(p => new PurchaseOrderRow(p)).ToList();
            _loadedOnce = true;
            ApplyFilter();
        }
        catch (Exception ex) { ShowStatus("Chargement échoué : " + ex.Message, true); }
    }

    private void FillCompanyHeader(CompanyProfile? p)
    {
        if (p is null) return;
        // A blank legal name shows a placeholder instead.
        CoName.Text = string.IsNullOrWhiteSpace(p.LegalName) ? "Votre entreprise" : p.LegalName;
        CoAddr.Text = p.AddressLine1 ?? "";
        // Blank parts are dropped. For example, a city and postal code with no province give the
        // two values separated by one space, with no doubled gap.
        CoCity.Text = string.Join(" ", new[] { p.City, p.Province, p.PostalCode }.Where(x => !string.IsNullOrWhiteSpace(x)));
        CoContact.Text = string.Join("  ·  ", new[] { p.Phone, p.Email }.Where(x => !string.IsNullOrWhiteSpace(x)));
        // Each tax number appears only when it is non-empty, prefixed TPS or TVQ. With neither
        // number set, the line is empty.
        CoTax.Text = string.Join("   ", new[] { p.GstNumber is { Length: > 0 } g ? "TPS " + g : null, p.QstNumber is { Length: > 0 } q ? "TVQ " + q : null }.Where(x => x != null));
        // The logo is shown only when the path names an existing file. The bitmap is then read
        // from disk on each call.
        SheetLogo.IsVisible = !string.IsNullOrWhiteSpace(p.LogoPath) && File.Exists(p.LogoPath);
        if (SheetLogo.IsVisible) SheetLogo.Source = new Bitmap(p.LogoPath!);
    }

    /// <summary>Le filtre de statut sur la liste déjà chargée ; « Envoyés » compte aussi les bons reçus en partie.</summary>
    private void ApplyFilter()
    {
        // Before the first load the cache is null, and the list is empty.
        var rows = (_cache ?? new()).Where(r => _statusFilter switch
        {
            StatusFilter.Draft => r.Order.Status == PurchaseOrderStatus.Draft,
            StatusFilter.Sent => r.Order.Status is PurchaseOrderStatus.Sent or PurchaseOrderStatus.PartiallyReceived,
            StatusFilter.Received => r.Order.Status == PurchaseOrderStatus.Received,
            _ => true,
        }).ToList();
        POList.ItemsSource = rows;
        // The plural s is added only above one, so 0 and 1 both read "bon".
        CountText.Text = $"({rows.Count} bon{(rows.Count > 1 ? "s" : "")})";
        // Only the button of the active filter keeps the primary class; every other button loses
        // it.
        foreach (var (bouton, filtre) in new[] { (FilterAllBtn, StatusFilter.All), (FilterDraftBtn, StatusFilter.Draft), (FilterSentBtn, StatusFilter.Sent), (FilterReceivedBtn, StatusFilter.Received) })
        {
            if (filtre == _statusFilter) bouton.Classes.Add("primary");
            else bouton.Classes.Remove("primary");
        }
    }

    private async void OnSelectionChanged(object? s, SelectionChangedEventArgs e)
    {
        if (POList.SelectedItem is not PurchaseOrderRow row) return;
        // The order is re-read by Id to get the service copy with its lines. If the service
        // returns null, the row's own copy is used.
        try { LoadOrder(await _service.GetAsync(row.Id) ?? row.Order); }
        catch (Exception ex) { ShowStatus("Bon non chargé : " + ex.Message, true); }
    }

    /// <summary>Feuille vierge ; un fournisseur laissé par la fiche fournisseur (« Nouveau bon ») y est choisi.</summary>
    private void OnNew(object? s, RoutedEventArgs e)
    {
        POList.SelectedItem = null;
        // The new order takes the text still in the terms box, which is the previous sheet's
        // terms.
        LoadOrder(new PurchaseOrder { Terms = TermsBox.Text });
        if (AppState.Current.PendingNewPurchaseOrderVendorId is { } pending)
        {
            // The pending vendor is cleared before it is selected, so it applies to one new order
            // only. The selection runs without being awaited.
            AppState.Current.PendingNewPurchaseOrderVendorId = null;
            _ = VendorPicker.SelectByIdAsync(pending);
        }
    }

    private void LoadOrder(PurchaseOrder po)
    {
        _current = po;
        // A Guid.Empty Id marks an order that is not saved yet.
        FormTitle.Text = po.Id == Guid.Empty ? "Nouveau bon de commande" : $"Bon de commande {po.Number}";
        NumberBox.Text = po.Number;
        IssueDatePicker.SelectedDate = po.IssueDate;
        ExpectedDatePicker.SelectedDate = po.ExpectedDate;
        CurrencyChoice.Show(CurrencyBox, po.Currency);
        // The combo item is matched by its Tag against the enum name. If nothing matches, no item
        // is selected, and OnSave then saves a Draft.
        StatusCombo.SelectedItem = StatusCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == po.Status.ToString());
        VendorQuoteBox.Text = po.VendorQuoteNumber;
        BuyerBox.Text = po.Buyer;
        ShippingMethodBox.Text = po.ShippingMethod;
        ShipToNameBox.Text = po.ShipToName;
        ShippingBox.Text = po.ShippingAddress;
        TermsBox.Text = po.Terms;
        NotesBox.Text = po.Notes;
        // Le bon ne garde que ses taxes : les cases sont celles que le montant contient (TPS, TVQ ou les deux).
        var (tps, tvq) = po.Id == Guid.Empty ? (_company?.ChargeGst ?? true, _company?.ChargeQst ?? true) : VendorBillsView.CasesTaxes(po.Subtotal, po.TaxTotal, DocumentLignes.TauxTps, DocumentLignes.TauxTvq);
        ApplyGstBox.IsChecked = tps;
        ApplyQstBox.IsChecked = tvq;
        // Lines go to the editor in LineNumber order, the same order OnSave uses to match them by
        // position.
        LinesEditor.SetLines(po.Lines.OrderBy(l => l.LineNumber));
        // With no vendor, the picker is cleared without raising its event and _vendor is reset.
        // Otherwise the lookup runs without being awaited.
        if (po.VendorId == Guid.Empty) { VendorPicker.Clear(raiseEvent: false); _vendor = null; }
        else _ = VendorPicker.SelectByIdAsync(po.VendorId);
        // Totals are computed last, after the lines and tax boxes are set.
        RecomputeTotals();
        StatusText.IsVisible = false;
    }

    /// <summary>Taxes de chaque ligne (TPS et TVQ arrondies séparément) puis totaux par DocumentMath.</summary>
    private void RecomputeTotals()
    {
        // The tax amounts shown come from Taxer using the two checkboxes. The subtotal, fees and
        // total come from DocumentMath.Totals.
        var (gst, qst) = DocumentLignes.Taxer(LinesEditor.Lines, ApplyGstBox.IsChecked == true, ApplyQstBox.IsChecked == true);
        var t = DocumentMath.Totals(LinesEditor.Lines);
        SubtotalText.Text = t.ItemsSubtotal.ToString("C2");
        // The fees row is hidden when the fees subtotal is exactly zero.
        FeesRow.IsVisible = t.FeesSubtotal != 0m;
        FeesText.Text = t.FeesSubtotal.ToString("C2");
        GstText.Text = gst.ToString("C2");
        QstText.Text = qst.ToString("C2");
        TotalText.Text = t.Total.ToString("C2");
    }

    private void OnUseCompanyAddress(object? s, RoutedEventArgs e)
    {
        if (_company is null) { ShowStatus("Le profil de l'entreprise n'est pas configuré.", true); return; }
        ShipToNameBox.Text = _company.LegalName;
        // The city line is taken from the header text that FillCompanyHeader built. Blank parts
        // are skipped, and each remaining part goes on its own line.
        ShippingBox.Text = string.Join("\n", new[] { _company.AddressLine1, CoCity.Text }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null; any other text is trimmed.
    /// </summary>
    private static string? Texte(TextBox b) => string.IsNullOrWhiteSpace(b.Text) ? null : b.Text.Trim();

    private async void OnSave(object? s, RoutedEventArgs e)
    {
        // Nothing on the order is changed when no vendor is selected.
        if (VendorPicker.SelectedId is not { } vendorId) { ShowStatus("Sélectionnez un fournisseur.", true); return; }
        // Editing mutates _current in place; a new order is created only when no order is loaded.
        var po = _current ?? new PurchaseOrder();
        po.VendorId = vendorId;
        po.Number = NumberBox.Text?.Trim() ?? "";
        // A missing issue date becomes today. A missing expected date becomes 14 days after the
        // issue date, so an order issued on the 1st expects delivery on the 15th.
        po.IssueDate = IssueDatePicker.SelectedDate?.DateTime ?? DateTime.Today;
        po.ExpectedDate = ExpectedDatePicker.SelectedDate?.DateTime ?? po.IssueDate.AddDays(14);
        po.Currency = CurrencyChoice.Read(CurrencyBox);
        // The combo item's Tag is a PurchaseOrderStatus name; with no item selected the order stays a draft.
        po.Status = StatusCombo.SelectedItem is ComboBoxItem { Tag: string statut } ? Enum.Parse<PurchaseOrderStatus>(statut) : PurchaseOrderStatus.Draft;
        po.VendorQuoteNumber = Texte(VendorQuoteBox);
        po.Buyer = Texte(BuyerBox);
        po.ShippingMethod = Texte(ShippingMethodBox);
        po.ShipToName = Texte(ShipToNameBox);
        po.ShippingAddress = Texte(ShippingBox);
        po.Terms = Texte(TermsBox);
        po.Notes = Texte(NotesBox);
        // Les lignes gardent leur identifiant et leur quantité reçue ; la position donne le numéro de ligne.
        var anciennes = po.Lines.OrderBy(l => l.LineNumber).ToList();
        po.Lines = LinesEditor.Lines.Select((l, i) => new PurchaseOrderLine
        {
            Id = i < anciennes.Count ? anciennes[i].Id : Guid.Empty, QuantityReceived = i < anciennes.Count ? anciennes[i].QuantityReceived : 0m,
            ProductId = i < anciennes.Count ? anciennes[i].ProductId : null, LineNumber = i + 1,
            Kind = l.Kind, TaxCodeId = l.TaxCodeId, Description = l.Description, ItemCode = l.ItemCode, Unit = l.Unit, Details = l.Details,
            Quantity = l.Quantity, PriceMode = l.PriceMode, UnitCost = l.Price, DiscountPercent = l.DiscountPercent, Discount = l.Discount,
            IsTaxExempt = l.IsTaxExempt, LineSubtotal = l.LineSubtotal, LineTax = l.LineTax, LineTotal = l.LineTotal,
        }).ToList();
        try
        {
            // The order returned by the service replaces the form, so a number or Id set by the
            // service shows up.
            var saved = await _service.SaveAsync(po);
            LoadOrder(saved);
            ToastService.Success($"✓ Bon de commande {saved.Number} enregistré");
            ShowStatus($"Enregistré : {saved.Number}");
            // The list is reloaded last so the new or changed row appears.
            await LoadAsync();
        }
        catch (Exception ex) { ShowStatus("Erreur : " + ex.Message, true); }
    }

    /// <summary>Les actions du document demandent un bon déjà enregistré.</summary>
    private bool Enregistre()
    {
        // An order counts as saved only when it has a non-empty Id.
        if (_current is { } po && po.Id != Guid.Empty) return true;
        ShowStatus("Enregistrez d'abord le bon de commande.", true);
        return false;
    }

    private async void OnGeneratePdf(object? s, RoutedEventArgs e)
    {
        if (!Enregistre()) return;
        try
        {
            var pdf = await _service.DownloadPdfAsync(_current!.Id);
            // The PDF file name is built from the order number.
            var viewer = new PdfViewerWindow(new PdfViewModel($"bon_commande_{_current.Number}.pdf", pdf));
            // The viewer is owned by the hosting window when there is one; otherwise it opens on
            // its own.
            if (TopLevel.GetTopLevel(this) is Window owner) viewer.Show(owner); else viewer.Show();
        }
        catch (Exception ex) { ShowStatus("PDF non généré : " + ex.Message, true); }
    }

    private async void OnSendEmail(object? s, RoutedEventArgs e)
    {
        if (!Enregistre()) return;
        // Sending stops here when the selected vendor has no email. A null _vendor also stops it,
        // and the message then uses a generic name.
        if (string.IsNullOrWhiteSpace(_vendor?.Email)) { ShowStatus($"{_vendor?.Name ?? "Le fournisseur"} n'a pas d'adresse courriel : ajoutez-la à sa fiche.", true); return; }
        try
        {
            // The service returns the address it sent to, which the toast and status message show.
            var adresse = await _service.SendAsync(_current!.Id);
            ToastService.Success($"✓ Bon de commande envoyé à {adresse}");
            // The refresh re-reads the order so that any status set by the service is shown.
            await RafraichirAsync();
            ShowStatus($"Envoyé à {adresse}");
        }
        catch (Exception ex) { ShowStatus("Envoi échoué : " + ex.Message, true); }
    }

    private async void OnConvertToBill(object? s, RoutedEventArgs e)
    {
        if (!Enregistre()) return;
        try
        {
            await _service.ConvertToBillAsync(_current!.Id);
            ToastService.Success($"✓ Facture fournisseur créée depuis {_current.Number}");
            await RafraichirAsync();
            // The status message is built after the refresh, using the number of the reloaded
            // order.
            ShowStatus($"Facture fournisseur créée ; le bon {_current.Number} est marqué reçu (Comptes fournisseurs).");
        }
        catch (Exception ex) { ShowStatus("Conversion échouée : " + ex.Message, true); }
    }

    private async void OnDelete(object? s, RoutedEventArgs e)
    {
        if (!Enregistre()) return;
        // If the dialog is cancelled, the method returns without calling the service.
        if (!await ConfirmerSuppression.DemanderAsync(this, "Supprimer le bon de commande", $"Supprimer le bon {_current!.Number} ?", "Supprimer")) return;
        try
        {
            await _service.DeleteAsync(_current!.Id);
            ToastService.Success("✓ Bon de commande supprimé");
            // The sheet is reset to a blank order before the list reloads, so _current no longer
            // holds the deleted order.
            OnNew(this, e);
            await LoadAsync();
        }
        catch (Exception ex) { ShowStatus("Erreur : " + ex.Message, true); }
    }

    private async Task RafraichirAsync()
    {
        // The sheet is reloaded only if the service still returns the order; the list is reloaded
        // in every case.
        if (_current is { } po && await _service.GetAsync(po.Id) is { } frais) LoadOrder(frais);
        await LoadAsync();
    }

    /// <summary>
    /// Work is posted to the UI thread so this can be called from async continuations. The text
    /// colour depends on isError.
    /// </summary>
    private void ShowStatus(string msg, bool isError = false) => Dispatcher.UIThread.Post(() =>
    {
        StatusText.Text = msg;
        StatusText.IsVisible = true;
        StatusText.Foreground = isError ? Brush.Parse("#C0392B") : Brush.Parse("#27AE60");
    });
}
