/*
 * Screen for listing and editing invoices. The list loads pages from TenantApiClient, with the
 * server applying the status filter and the search text. Selecting a row fetches the full invoice
 * and shows it on the sheet. The invoice being edited is held in _current: LoadInvoice copies it
 * into the controls, and OnSave copies the controls back into it before sending it to the API.
 * Totals are recomputed whenever the lines or the tax boxes change. After email, payment, deposit
 * or plan actions, the screen reloads both the invoice and the list.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Converters;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module Factures : la liste (filtres, recherche, pages) et la feuille de facture (client, références,
/// lignes, TPS/TVQ, champs personnalisés) avec ses actions : enregistrer, PDF, envoi, paiement, acomptes,
/// plan de paiement. L'arbre est construit par BuildLayout ; InitializeComponent(false) en relie les noms.
/// </summary>
public partial class InvoicesView : UserControl
{
    /// <summary>
    /// These named controls are null until InitializeComponent links them to the tree that
    /// BuildLayout creates.
    /// </summary>
    private TextBlock CountText = null!; private Button FilterAllBtn = null!; private Button FilterDraftBtn = null!;
    private Button FilterOverdueBtn = null!; private Button FilterPaidBtn = null!; private TextBox SearchBox = null!;
    private ListBox InvoicesList = null!; private Button LoadMoreBtn = null!; private TextBlock PageInfoText = null!;
    private Image SheetLogo = null!; private TextBlock CoName = null!; private TextBlock CoAddr = null!;
    private TextBlock CoCity = null!; private TextBlock CoContact = null!; private TextBlock CoTax = null!;
    private TextBlock DocTypeLabel = null!; private TextBox NumberBox = null!; private DatePicker IssueDatePicker = null!;
    private DatePicker DueDatePicker = null!; private ComboBox CurrencyBox = null!; private ComboBox StatusCombo = null!;
    private TextBlock FormTitle = null!; private PartyPicker CustomerPicker = null!; private Grid ClientCard = null!;
    private TextBlock ClientCardName = null!; private TextBlock ClientCardLegal = null!; private TextBlock ClientCardAddress = null!;
    private TextBlock ClientCardCityProv = null!; private TextBlock ClientCardEmail = null!; private TextBlock ClientCardPhone = null!;
    private TextBlock ClientCardTaxNum = null!; private TextBlock ClientCardTerms = null!; private TextBox CustomerPoBox = null!;
    private TextBox QuoteNumberBox = null!; private TextBox SalespersonBox = null!; private DatePicker DeliveryDatePicker = null!;
    private TextBox ShippingMethodBox = null!; private TextBox ShipToNameBox = null!; private TextBox ShipToAddressBox = null!;
    private DocumentLinesEditor LinesEditor = null!; private CheckBox ApplyGstBox = null!; private CheckBox ApplyQstBox = null!;
    private TextBlock SubtotalText = null!; private Grid FeesRow = null!; private TextBlock FeesText = null!;
    private TextBlock GstLabel = null!; private TextBlock GstText = null!; private TextBlock QstLabel = null!;
    private TextBlock QstText = null!; private TextBlock TotalLabel = null!; private TextBlock TotalText = null!;
    private Grid PaidRow = null!; private TextBlock PaidText = null!; private Grid BalanceRow = null!;
    private TextBlock BalanceText = null!; private TextBox TermsBox = null!; private TextBox NotesBox = null!;
    private CustomFieldsPanel CustomFieldsPanelCtl = null!; private TextBlock StatusText = null!;

    private const int PageSize = 50;
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Holds the pages received so far for the current filter and search. Recharger empties it
    /// before fetching from the first page again.
    /// </summary>
    private readonly List<Invoice> _allInvoices = new();
    /// <summary>
    /// Holds the default terms text that BuildLayout placed in TermsBox. Every new invoice starts
    /// with this text, even after the user has edited the box.
    /// </summary>
    private readonly string? _conditions;
    private string? _search;
    /// <summary>
    /// One of "all", "draft", "overdue" or "paid". ServerStatus turns it into the status name the
    /// server expects.
    /// </summary>
    private string _filter = "all";
    private int _serverTotal;
    /// <summary>
    /// _serverTotal and _serverTronque describe the server's paging for the current query.
    /// ApplyFilter shows them as the count and as the visibility of the load-more button.
    /// </summary>
    private bool _serverTronque;
    private Invoice? _current;
    private Customer? _customer;
    /// <summary>
    /// This number increases on each customer card request, so a response that arrives late can
    /// tell that it is out of date.
    /// </summary>
    private int _carteVersion;

    /// <summary>Quand il est posé, reçoit le chemin du PDF téléchargé au lieu de l'ouvrir par le système.</summary>
    public Action<string>? PdfOpener { get; set; }

    public InvoicesView()
    {
        BuildLayout();
        // This call must come after BuildLayout and before the named fields are used on the next
        // line.
        InitializeComponent(loadXaml: false);
        _conditions = TermsBox.Text;
        // When the user picks another customer, the card is refreshed. A change to the lines or to
        // either tax box updates the totals.
        CustomerPicker.SelectedPartyChanged += (_, e) => _ = ShowCustomerCardAsync(e.NewId);
        LinesEditor.LinesChanged += (_, _) => RecomputeTotals();
        ApplyGstBox.IsCheckedChanged += (_, _) => RecomputeTotals();
        ApplyQstBox.IsCheckedChanged += (_, _) => RecomputeTotals();
        // An empty new invoice is shown first, so _current is never null once the constructor
        // returns. The list is then loaded.
        OnNew(this, new RoutedEventArgs());
        Recharger();
    }

    /// <summary>Le filtre de statut tel que le serveur l'attend ; null pour toutes.</summary>
    private string? ServerStatus => _filter switch { "draft" => "Draft", "overdue" => "Overdue", "paid" => "Paid", _ => null };

    /// <summary>Repart de la première page avec le filtre et la recherche du moment.</summary>
    private void Recharger()
    {
        // The total and the truncation flag are reset together with the list, so the load that
        // follows starts with no paging state from the previous query.
        _allInvoices.Clear();
        _serverTotal = 0;
        _serverTronque = false;
        LoadMoreInvoicesAsync();
    }

    /// <summary>Montre les factures reçues (déjà filtrées par le serveur) et l'état des pages.</summary>
    private void ApplyFilter()
    {
        // The rows are rebuilt from every invoice accumulated so far. The count shows "facture"
        // for 0 or 1 and "factures" for 2 or more; the page info reads, for example, "50 sur 120".
        InvoicesList.ItemsSource = _allInvoices.Select(i => new InvoiceRow(i)).ToList();
        CountText.Text = $"({_serverTotal} facture{(_serverTotal > 1 ? "s" : "")})";
        PageInfoText.Text = $"{_allInvoices.Count} sur {_serverTotal}";
        LoadMoreBtn.IsVisible = _serverTronque;
        // Only the button for the active filter gets the "primary" class, and the class is removed
        // from the other three.
        foreach (var (bouton, filtre) in new[] { (FilterAllBtn, "all"), (FilterDraftBtn, "draft"), (FilterOverdueBtn, "overdue"), (FilterPaidBtn, "paid") })
        {
            if (filtre == _filter) bouton.Classes.Add("primary");
            else bouton.Classes.Remove("primary");
        }
    }

    private void OnFilterAll(object? s, RoutedEventArgs e) { _filter = "all"; Recharger(); }
    private void OnFilterDraft(object? s, RoutedEventArgs e) { _filter = "draft"; Recharger(); }
    private void OnFilterOverdue(object? s, RoutedEventArgs e) { _filter = "overdue"; Recharger(); }
    private void OnFilterPaid(object? s, RoutedEventArgs e) { _filter = "paid"; Recharger(); }
    private void OnLoadMore(object? s, RoutedEventArgs e) => LoadMoreInvoicesAsync();

    private void OnSearchKeyDown(object? s, KeyEventArgs e)
    {
        // The search is applied only when Enter is pressed, not on each keystroke, and the list
        // then restarts at the first page.
        if (e.Key != Key.Enter) return;
        _search = SearchBox.Text?.Trim();
        Recharger();
    }

    private async void OnSelectionChanged(object? s, SelectionChangedEventArgs e)
    {
        // Clearing the selection, as OnNew does, raises this handler with no row, and the handler
        // returns without changing the sheet.
        if (InvoicesList.SelectedItem is not InvoiceRow row) return;
        // The full invoice is fetched from the API. If the API returns null, the partial invoice
        // held by the list row is shown instead.
        try { LoadInvoice(await _api.GetInvoiceAsync(row.Invoice.Id) ?? row.Invoice); }
        catch (Exception ex) { ShowStatus("Facture non chargée : " + ex.Message, true); }
    }

    private void OnNew(object? s, RoutedEventArgs e)
    {
        InvoicesList.SelectedItem = null;
        LoadInvoice(new Invoice { Terms = _conditions });
    }

    private void LoadInvoice(Invoice f)
    {
        // _current is set first because RecomputeTotals, called below, reads AmountPaid from it.
        _current = f;
        // An Id equal to Guid.Empty marks an invoice that was never saved, and the same test is
        // used by Enregistree and for the custom fields.
        FormTitle.Text = f.Id == Guid.Empty ? "Nouvelle facture" : $"Facture {f.Number}";
        NumberBox.Text = f.Number;
        IssueDatePicker.SelectedDate = f.IssueDate;
        DueDatePicker.SelectedDate = f.DueDate;
        // The currency item is matched by its displayed text. An unknown or null currency falls
        // back to the first item.
        CurrencyBox.SelectedItem = CurrencyBox.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Content == f.Currency) ?? CurrencyBox.Items[0];
        // The status item is matched by its Tag against the enum name. If nothing matches, the
        // selection is left empty, and OnSave then saves the invoice as Draft.
        StatusCombo.SelectedItem = StatusCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == f.Status.ToString());
        CustomerPoBox.Text = f.CustomerPo;
        QuoteNumberBox.Text = f.QuoteNumber;
        SalespersonBox.Text = f.Salesperson;
        DeliveryDatePicker.SelectedDate = f.DeliveryDate;
        ShippingMethodBox.Text = f.ShippingMethod;
        ShipToNameBox.Text = f.ShipToName;
        ShipToAddressBox.Text = f.ShipToAddress;
        TermsBox.Text = f.Terms;
        NotesBox.Text = f.Notes;
        ApplyGstBox.IsChecked = f.ChargeGst;
        ApplyQstBox.IsChecked = f.ChargeQst;
        LinesEditor.SetLines(f.Lines);
        if (f.CustomerId == Guid.Empty) CustomerPicker.Clear(raiseEvent: false);
        else _ = CustomerPicker.SelectByIdAsync(f.CustomerId, false);
        // The card is refreshed directly here, because the picker calls above are made with their
        // event argument set to false.
        _ = ShowCustomerCardAsync(f.CustomerId == Guid.Empty ? null : f.CustomerId);
        if (f.Id == Guid.Empty) CustomFieldsPanelCtl.Reset();
        else _ = CustomFieldsPanelCtl.LoadForAsync((int)CustomFieldEntity.Invoice, f.Id);
        // Status is cleared last, so a caller that wants to show a message must call ShowStatus
        // after LoadInvoice.
        RecomputeTotals();
        ClearStatus();
    }

    private async Task ShowCustomerCardAsync(Guid? id)
    {
        // A slower earlier fetch fails the version check and cannot overwrite a newer customer's card.
        var version = ++_carteVersion;
        // The old card is hidden and _customer is cleared before the fetch, so copying the address
        // cannot use the previous customer while the new one is loading.
        _customer = null;
        ClientCard.IsVisible = false;
        // When there is no customer, the card simply stays hidden.
        if (id is not { } clientId) return;
        try
        {
            var c = await _api.GetCustomerAsync(clientId);
            if (version != _carteVersion || c is null) return;
            _customer = c;
            ClientCardName.Text = c.Name;
            ClientCardLegal.Text = c.LegalName ?? "";
            ClientCardAddress.Text = c.AddressLine1 ?? "";
            // Blank parts are skipped. For example, a city and a postal code with no province give
            // "city postal code", with no double space.
            ClientCardCityProv.Text = string.Join(" ", new[] { c.City, c.Province, c.PostalCode }.Where(x => !string.IsNullOrWhiteSpace(x)));
            ClientCardEmail.Text = c.Email ?? "";
            // The landline is preferred, the mobile number is used when the landline is null, and
            // an empty string is used when both are null.
            ClientCardPhone.Text = c.Phone ?? c.Mobile ?? "";
            ClientCardTerms.Text = $"Net {c.PaymentTermsDays} jours";
            ClientCard.IsVisible = true;
        }
        catch { /* la carte est une aide : la saisie continue sans elle */ }
    }

    private void OnCopyCustomerAddress(object? s, RoutedEventArgs e)
    {
        if (_customer is null) { ShowStatus("Choisissez d'abord un client.", true); return; }
        ShipToNameBox.Text = _customer.Name;
        // The card's city line is reused, and the parts are joined with a newline. A blank street
        // line leaves only the city line.
        ShipToAddressBox.Text = string.Join("\n", new[] { _customer.AddressLine1, ClientCardCityProv.Text }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    private void OnClearDeliveryDate(object? s, RoutedEventArgs e) => DeliveryDatePicker.SelectedDate = null;

    private void OnStatusChanged(object? s, SelectionChangedEventArgs e) =>
        DocTypeLabel.Text = (StatusCombo.SelectedItem as ComboBoxItem)?.Tag as string == "Cancelled" ? "FACTURE ANNULÉE" : "FACTURE";

    /// <summary>Taxes de chaque ligne (TPS et TVQ arrondies séparément) puis totaux par DocumentMath.</summary>
    private void RecomputeTotals()
    {
        var (gst, qst) = DocumentLignes.Taxer(LinesEditor.Lines, ApplyGstBox.IsChecked == true, ApplyQstBox.IsChecked == true);
        var t = DocumentMath.Totals(LinesEditor.Lines);
        SubtotalText.Text = t.ItemsSubtotal.ToString("C2");
        // The fees row is shown only when the fees subtotal is not zero.
        FeesRow.IsVisible = t.FeesSubtotal != 0m;
        FeesText.Text = t.FeesSubtotal.ToString("C2");
        GstText.Text = gst.ToString("C2");
        QstText.Text = qst.ToString("C2");
        TotalText.Text = t.Total.ToString("C2");
        // The amount paid comes from the loaded invoice, not from the form. For example, a total
        // of 115.00 with 40.00 paid shows a balance of 75.00, and with nothing paid the paid and
        // balance rows stay hidden.
        var paye = _current?.AmountPaid ?? 0m;
        PaidRow.IsVisible = BalanceRow.IsVisible = paye != 0m;
        PaidText.Text = paye.ToString("C2");
        BalanceText.Text = (t.Total - paye).ToString("C2");
    }

    /// <summary>
    /// A blank or whitespace-only box is saved as null, and any other text is trimmed; for example,
    /// "  A12 " becomes "A12".
    /// </summary>
    private static string? Texte(TextBox b) => string.IsNullOrWhiteSpace(b.Text) ? null : b.Text.Trim();

    private async void OnSave(object? s, RoutedEventArgs e)
    {
        // Nothing is saved until a customer has been picked.
        if (CustomerPicker.SelectedId is not { } clientId) { ShowStatus("Sélectionnez un client.", true); return; }
        // The loaded invoice object is updated in place, so its Id, its amount paid and any other
        // fields this form does not show are kept.
        var f = _current ?? new Invoice();
        f.CustomerId = clientId;
        f.Number = NumberBox.Text?.Trim() ?? "";
        // A missing issue date becomes today. A missing due date becomes 30 days after the issue
        // date.
        f.IssueDate = IssueDatePicker.SelectedDate?.DateTime ?? DateTime.Today;
        f.DueDate = DueDatePicker.SelectedDate?.DateTime ?? f.IssueDate.AddDays(30);
        f.Currency = (CurrencyBox.SelectedItem as ComboBoxItem)?.Content as string ?? "CAD";
        // The combo item's Tag is an InvoiceStatus name; with no item selected the invoice stays a draft.
        f.Status = StatusCombo.SelectedItem is ComboBoxItem { Tag: string statut } ? Enum.Parse<InvoiceStatus>(statut) : InvoiceStatus.Draft;
        f.CustomerPo = Texte(CustomerPoBox);
        f.QuoteNumber = Texte(QuoteNumberBox);
        f.Salesperson = Texte(SalespersonBox);
        f.DeliveryDate = DeliveryDatePicker.SelectedDate?.DateTime;
        f.ShippingMethod = Texte(ShippingMethodBox);
        f.ShipToName = Texte(ShipToNameBox);
        f.ShipToAddress = Texte(ShipToAddressBox);
        f.Terms = Texte(TermsBox);
        f.Notes = Texte(NotesBox);
        f.ChargeGst = ApplyGstBox.IsChecked == true;
        f.ChargeQst = ApplyQstBox.IsChecked == true;
        // The editor's lines are turned into invoice lines through DocumentLignes.EnLigneFacture.
        f.Lines = LinesEditor.Lines.Select(DocumentLignes.EnLigneFacture).ToList();
        try
        {
            ShowStatus("Enregistrement…");
            var saved = await _api.SaveInvoiceAsync(f);
            // The invoice returned by the API replaces the form contents, so a new invoice gets
            // its Id and number from the server. The status is shown after this call because
            // LoadInvoice clears it.
            LoadInvoice(saved);
            ToastService.Success($"✓ Facture {saved.Number} enregistrée");
            ShowStatus($"Enregistrée : {saved.Number}");
            // The list is reloaded so that the saved invoice appears with its new values.
            Recharger();
        }
        catch (Exception ex) { ShowStatus("Erreur : " + ex.Message, true); ToastService.Error("Erreur : " + ex.Message); }
    }

    /// <summary>Les actions du document demandent une facture déjà enregistrée.</summary>
    private bool Enregistree()
    {
        // The invoice counts as saved only when it is not null and has a non-empty Id.
        if (_current is { } f && f.Id != Guid.Empty) return true;
        ShowStatus("Enregistrez d'abord la facture.", true);
        return false;
    }

    /// <summary>Relit la facture ouverte (paiements, acomptes, envoi) et la liste.</summary>
    private async Task RafraichirAsync()
    {
        // If the API returns null, the sheet keeps what it is showing, and the list is reloaded in
        // either case.
        if (_current is { } f && await _api.GetInvoiceAsync(f.Id) is { } frais) LoadInvoice(frais);
        Recharger();
    }

    private async void OnGeneratePdf(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        try
        {
            // The preceding Enregistree check guarantees that _current is set and saved.
            var chemin = await _api.DownloadInvoicePdfAsync(_current!.Id, _current.Number);
            // A host that has set PdfOpener receives the file path. Otherwise the PDF is opened
            // through the operating system's shell.
            if (PdfOpener != null) PdfOpener(chemin);
            else Process.Start(new ProcessStartInfo(chemin) { UseShellExecute = true });
            ShowStatus("PDF : " + chemin);
        }
        catch (Exception ex) { ShowStatus("PDF non généré : " + ex.Message, true); }
    }

    private async void OnSendEmail(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        try
        {
            // The API returns the address the invoice was sent to, and that address is used in
            // both messages.
            var adresse = await _api.SendInvoiceAsync(_current!.Id);
            ToastService.Success($"✓ Facture envoyée à {adresse}");
            // The reload comes before ShowStatus because LoadInvoice clears the status line.
            await RafraichirAsync();
            ShowStatus($"Envoyée à {adresse}");
        }
        catch (Exception ex) { ShowStatus("Envoi échoué : " + ex.Message, true); }
    }

    private async void OnOpenPayments(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        var f = _current!;
        // The suggested amount is the remaining balance, with a floor of zero. For example, a
        // total of 200 with 250 paid suggests 0.00.
        var saisie = await new PaiementDialog(f.Number, Math.Max(0m, f.Total - f.AmountPaid))
            .ShowDialog<(decimal Montant, PaymentMethod Mode, DateTime Date, string? Reference)?>(Proprietaire());
        // A null result means the dialog was cancelled, and in that case nothing is recorded.
        if (saisie is not { } p) return;
        try
        {
            await _api.RecordInvoicePaymentAsync(f.Id, p.Montant, p.Mode, p.Date, p.Reference);
            ToastService.Success($"✓ Paiement de {p.Montant:C2} enregistré");
            await RafraichirAsync();
            ShowStatus($"Paiement enregistré : {p.Montant:C2}");
        }
        catch (Exception ex) { ShowStatus("Paiement refusé : " + ex.Message, true); }
    }

    private void OnOpenCreditNotes(object? s, RoutedEventArgs e) =>
        ShowStatus("Les notes de crédit ne sont pas offertes dans cette version.", true);

    /// <summary>Crée le client sans quitter la facture, puis le choisit.</summary>
    private async void OnQuickNewCustomer(object? s, RoutedEventArgs e)
    {
        var dlg = new NewContactDialog();
        await dlg.ShowDialog(Proprietaire());
        // A contact is selected only if it was saved and its Kind is "Client". Other kinds, or a
        // cancelled dialog, leave the picker as it was.
        if (dlg.Saved is not { Kind: "Client" } nouveau) return;
        await CustomerPicker.SelectByIdAsync(nouveau.Id);
    }

    private async void OnOpenAcomptes(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        // The dialog receives the loaded invoice. The invoice is reloaded afterwards whatever the
        // dialog did.
        await new AcomptesDialog(_current!).ShowDialog(Proprietaire());
        await RafraichirAsync();
    }

    private async void OnOpenPaymentPlan(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        await new PaymentPlanDialog(_current!).ShowDialog(Proprietaire());
        await RafraichirAsync();
    }

    private async void OnOpenEcheances(object? s, RoutedEventArgs e)
    {
        // This dialog does not depend on the open invoice, so only the list is reloaded
        // afterwards.
        await new EcheancesDialog().ShowDialog(Proprietaire());
        Recharger();
    }

    /// <summary>
    /// The view is expected to be hosted in a Window, because the top-level is cast to Window to
    /// own the dialogs.
    /// </summary>
    private Window Proprietaire() => (Window)TopLevel.GetTopLevel(this)!;

    private void ShowStatus(string msg, bool isError = false)
    {
        StatusText.Text = msg;
        // An empty message hides the line. Errors are shown in red and other messages in green.
        StatusText.IsVisible = !string.IsNullOrEmpty(msg);
        StatusText.Foreground = isError ? Brush.Parse("#C0392B") : Brush.Parse("#27AE60");
    }

    private void ClearStatus() => StatusText.IsVisible = false;

    /// <summary>Paiement reçu sur la facture : montant (le solde par défaut), mode, date et référence.</summary>
    private sealed class PaiementDialog : Window
    {
        public PaiementDialog(string numero, decimal solde)
        {
            Title = $"Paiement — Facture {numero}";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The amount box is prefilled with the suggested balance written with two decimals.
            // FrDecimalConverter.TryParse reads it back when the user confirms.
            var montant = new TextBox { Name = "Montant", Text = solde.ToString("0.00") };
            // Each pair holds a label and a payment method. The combo box shows only the labels,
            // and its selected index picks the method from this array.
            var modes = new[] { ("Chèque", PaymentMethod.Cheque), ("Virement / Interac", PaymentMethod.Etransfer), ("Comptant", PaymentMethod.Cash),
                ("Carte de crédit", PaymentMethod.CreditCard), ("Carte de débit", PaymentMethod.DebitCard) };
            var mode = new ComboBox { ItemsSource = modes.Select(m => m.Item1).ToList(), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
            var date = new DatePicker { SelectedDate = DateTime.Today };
            var reference = new TextBox { PlaceholderText = "Référence (nº de chèque, confirmation…)" };
            var erreur = new TextBlock { Foreground = Brush.Parse("#C0392B"), IsVisible = false };
            var ok = new Button { Name = "Enregistrer", Content = "💰 Enregistrer le paiement" };
            ok.Classes.Add("primary");
            ok.Click += (_, _) =>
            {
                // An amount that cannot be read, or that is zero or negative, shows the error and
                // leaves the dialog open.
                if (!FrDecimalConverter.TryParse(montant.Text, out var m) || m <= 0m) { erreur.Text = "Montant invalide."; erreur.IsVisible = true; return; }
                // If no mode is selected, the index -1 is raised to 0, which gives the first mode.
                // A missing date becomes today, and a blank reference becomes null.
                Close(((decimal, PaymentMethod, DateTime, string?)?)(m, modes[Math.Max(0, mode.SelectedIndex)].Item2,
                    date.SelectedDate?.DateTime ?? DateTime.Today, string.IsNullOrWhiteSpace(reference.Text) ? null : reference.Text.Trim()));
            };
            var annuler = new Button { Content = "Annuler" };
            // Cancel closes the dialog with null, which the caller treats as no payment.
            annuler.Click += (_, _) => Close(null);
            Content = new StackPanel
            {
                Margin = new Thickness(20),
                Spacing = 8,
                Children =
                {
                    new TextBlock { Text = "MONTANT" }, montant, new TextBlock { Text = "MODE" }, mode,
                    new TextBlock { Text = "DATE" }, date, reference, erreur,
                    new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { annuler, ok } },
                },
            };
        }
    }
}
