/*
 * Builds and runs the quote screen. The constructor builds the layout, keeps the default terms,
 * wires line and tax changes to RecomputeTotals, opens a blank quote and starts loading the list.
 * Controls are found by name through C<T>, so these names must match the ones BuildLayout gives.
 * Quotes are fetched into _all and filtered in memory by status and search text. Selecting one
 * re-reads it, and LoadQuote fills the form; OnSave reads the form back into _current, saves it,
 * and reloads it and the list. The document actions call Enregistree first to require a saved
 * quote, and then refresh the sheet and the list.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module Soumissions : la liste (filtres de statut, recherche) et la feuille de soumission construite par BuildLayout,
/// avec ses actions : enregistrer, PDF, envoi, conversion en facture, facturation par jalons, acceptation en ligne, suppression.
/// </summary>
public partial class QuotesView
{
    /// <summary>
    /// A single API client, created with the view from the current application state.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Every quote from the last successful load; filtering and searching work only on this list.
    /// </summary>
    private List<Quote> _all = new();
    /// <summary>
    /// The default terms, kept for every new quote.
    /// </summary>
    private readonly string? _conditions;
    /// <summary>
    /// Null means no status filter.
    /// </summary>
    private QuoteStatus? _filter;
    private Quote? _current;

    /// <summary>Quand il est posé, reçoit le chemin du PDF téléchargé au lieu de l'ouvrir par le système.</summary>
    public Action<string>? PdfOpener { get; set; }

    public QuotesView()
    {
        BuildLayout();
        // Read right after BuildLayout and before the first LoadQuote, so this is the layout's
        // default text and not a loaded quote's terms.
        _conditions = C<TextBox>("TermsBox").Text;
        C<DocumentLinesEditor>("LinesEditor").LinesChanged += (_, _) => RecomputeTotals();
        C<CheckBox>("ApplyGstBox").IsCheckedChanged += (_, _) => RecomputeTotals();
        C<CheckBox>("ApplyQstBox").IsCheckedChanged += (_, _) => RecomputeTotals();
        // A blank quote shows at once. The list load is not awaited, so the constructor returns
        // before the quotes arrive.
        OnNew(this, new RoutedEventArgs());
        _ = ChargerAsync();
    }

    /// <summary>
    /// The ! only silences the null warning. A misspelled name returns null and fails at the first
    /// member access.
    /// </summary>
    private T C<T>(string nom) where T : Control => this.FindControl<T>(nom)!;

    private async Task ChargerAsync()
    {
        // If the fetch fails, _all keeps its previous contents.
        try { _all = await _api.ListQuotesAsync(); ApplyFilter(); }
        catch (Exception ex) { ShowStatus("Chargement échoué : " + ex.Message, true); }
    }

    private void ApplyFilter()
    {
        var texte = C<TextBox>("SearchBox").Text?.Trim() ?? "";
        // Status and text filters combine. The text matches the number or the customer name,
        // ignoring case; a quote with no loaded Customer can match only by number. For example,
        // "abc" matches the number "Q-ABC-1".
        var rows = _all.Where(q => _filter is null || q.Status == _filter)
            .Where(q => texte.Length == 0 || q.Number.Contains(texte, StringComparison.OrdinalIgnoreCase)
                        || q.Customer?.Name.Contains(texte, StringComparison.OrdinalIgnoreCase) == true)
            .OrderByDescending(q => q.IssueDate).ThenByDescending(q => q.Number).Select(q => new QuoteRow(q)).ToList();
        C<ListBox>("QuotesList").ItemsSource = rows;
        C<TextBlock>("CountText").Text = $"({rows.Count} soumission{(rows.Count > 1 ? "s" : "")})";
        // Classes.Set adds primary to the button whose status equals the filter and removes it
        // from the others; null pairs with the All button.
        foreach (var (nom, filtre) in new (string, QuoteStatus?)[] { ("FilterAllBtn", null), ("FilterDraftBtn", QuoteStatus.Draft),
                     ("FilterSentBtn", QuoteStatus.Sent), ("FilterAcceptedBtn", QuoteStatus.Accepted), ("FilterExpiredBtn", QuoteStatus.Expired) })
            C<Button>(nom).Classes.Set("primary", filtre == _filter);
    }

    private void Filtrer(QuoteStatus? statut) { _filter = statut; ApplyFilter(); }
    private void OnFilterAll(object? s, RoutedEventArgs e) => Filtrer(null);
    private void OnFilterDraft(object? s, RoutedEventArgs e) => Filtrer(QuoteStatus.Draft);
    private void OnFilterSent(object? s, RoutedEventArgs e) => Filtrer(QuoteStatus.Sent);
    private void OnFilterAccepted(object? s, RoutedEventArgs e) => Filtrer(QuoteStatus.Accepted);
    private void OnFilterExpired(object? s, RoutedEventArgs e) => Filtrer(QuoteStatus.Expired);
    private void OnSearchChanged(object? s, TextChangedEventArgs e) => ApplyFilter();

    /// <summary>Ligne de la liste : numéro et date, statut coloré, client et total.</summary>
    private static Control CreateQuoteRowItem(QuoteRow? row)
    {
        // A two-by-two grid. Column 0 stretches and column 1 fits its content, with its text
        // aligned right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), RowDefinitions = new RowDefinitions("Auto,Auto"), RowSpacing = 3 };
        // Adds one text block to a given cell; text that does not fit is cut with an ellipsis.
        void Cell(int r, int c, string? texte, double taille, FontWeight poids, IBrush? couleur = null)
        {
            var t = new TextBlock { Text = texte, FontSize = taille, FontWeight = poids, TextTrimming = TextTrimming.CharacterEllipsis,
                HorizontalAlignment = c == 1 ? HorizontalAlignment.Right : HorizontalAlignment.Left };
            if (couleur != null) t.Foreground = couleur;
            Grid.SetRow(t, r);
            Grid.SetColumn(t, c);
            grid.Children.Add(t);
        }
        // With a null row the cells are empty, apart from the separator in this first cell.
        Cell(0, 0, $"{row?.Number}  ·  {row?.IssueDateText}", 11, FontWeight.Normal);
        Cell(0, 1, row?.StatusFr, 11, FontWeight.SemiBold, row?.StatusBrush);
        Cell(1, 0, row?.CustomerName, 13, FontWeight.SemiBold);
        Cell(1, 1, row?.TotalText, 13, FontWeight.Bold);
        return grid;
    }

    private async void OnSelectionChanged(object? s, SelectionChangedEventArgs e)
    {
        if (C<ListBox>("QuotesList").SelectedItem is not QuoteRow row) return;
        // The quote is re-read by Id; if the service returns null, the row's copy is used.
        try { LoadQuote(await _api.GetQuoteAsync(row.Quote.Id) ?? row.Quote); }
        catch (Exception ex) { ShowStatus("Soumission non chargée : " + ex.Message, true); }
    }

    private void OnNew(object? s, RoutedEventArgs e)
    {
        C<ListBox>("QuotesList").SelectedItem = null;
        // Every new quote starts from the default terms captured in the constructor.
        LoadQuote(new Quote { Terms = _conditions });
    }

    private void LoadQuote(Quote q)
    {
        _current = q;
        C<TextBlock>("FormTitle").Text = q.Id == Guid.Empty ? "Nouvelle soumission" : $"Soumission {q.Number}";
        C<TextBox>("NumberBox").Text = q.Number;
        C<DatePicker>("IssueDatePicker").SelectedDate = q.IssueDate;
        C<DatePicker>("ExpiryDatePicker").SelectedDate = q.ExpiryDate;
        var devises = C<ComboBox>("CurrencyBox");
        // The currency is matched by the item's content. A currency not in the list selects the
        // first item.
        devises.SelectedItem = devises.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Content == q.Currency) ?? devises.Items[0];
        var statuts = C<ComboBox>("StatusCombo");
        // The item is matched by its Tag against the enum name. With no match nothing is selected,
        // and OnSave then saves a Draft.
        statuts.SelectedItem = statuts.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == q.Status.ToString());
        C<TextBox>("CustomerReferenceBox").Text = q.CustomerReference;
        C<TextBox>("SalespersonBox").Text = q.Salesperson;
        C<TextBox>("ShippingMethodBox").Text = q.ShippingMethod;
        C<DatePicker>("DeliveryDatePicker").SelectedDate = q.DeliveryDate;
        C<TextBox>("ShipToNameBox").Text = q.ShipToName;
        C<TextBox>("ShipToAddressBox").Text = q.ShipToAddress;
        C<TextBox>("TermsBox").Text = q.Terms;
        C<TextBox>("NotesBox").Text = q.Notes;
        C<CheckBox>("ApplyGstBox").IsChecked = q.ChargeGst;
        C<CheckBox>("ApplyQstBox").IsChecked = q.ChargeQst;
        // Lines are passed in their stored order, without sorting.
        C<DocumentLinesEditor>("LinesEditor").SetLines(q.Lines);
        var picker = C<PartyPicker>("CustomerPicker");
        if (q.CustomerId == Guid.Empty) picker.Clear(raiseEvent: false);
        else _ = picker.SelectByIdAsync(q.CustomerId, false);
        RecomputeTotals();
        C<TextBlock>("StatusText").IsVisible = false;
    }

    private void OnClearDeliveryDate(object? s, RoutedEventArgs e) => C<DatePicker>("DeliveryDatePicker").SelectedDate = null;

    private async void OnCopyCustomerAddress(object? s, RoutedEventArgs e)
    {
        // The customer is fetched again by Id. No selection and a customer not found both show the
        // same message.
        if (C<PartyPicker>("CustomerPicker").SelectedId is not { } id || await _api.GetCustomerAsync(id) is not { } c)
        { ShowStatus("Choisissez d'abord un client.", true); return; }
        C<TextBox>("ShipToNameBox").Text = c.Name;
        C<TextBox>("ShipToAddressBox").Text = string.Join("\n", new[] { c.AddressLine1, string.Join(" ", new[] { c.City, c.Province, c.PostalCode }
            .Where(x => !string.IsNullOrWhiteSpace(x))) }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>Taxes de chaque ligne (TPS et TVQ arrondies séparément) puis totaux par DocumentMath.</summary>
    private void RecomputeTotals()
    {
        var lignes = C<DocumentLinesEditor>("LinesEditor").Lines;
        var (gst, qst) = DocumentLignes.Taxer(lignes, C<CheckBox>("ApplyGstBox").IsChecked == true, C<CheckBox>("ApplyQstBox").IsChecked == true);
        var t = DocumentMath.Totals(lignes);
        C<TextBlock>("SubtotalText").Text = t.ItemsSubtotal.ToString("C2");
        C<Grid>("FeesRow").IsVisible = t.FeesSubtotal != 0m;
        C<TextBlock>("FeesText").Text = t.FeesSubtotal.ToString("C2");
        C<TextBlock>("GstText").Text = gst.ToString("C2");
        C<TextBlock>("QstText").Text = qst.ToString("C2");
        C<TextBlock>("TotalText").Text = t.Total.ToString("C2");
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null; any other text is trimmed.
    /// </summary>
    private string? Texte(string nom) => C<TextBox>(nom).Text is { } t && !string.IsNullOrWhiteSpace(t) ? t.Trim() : null;

    private async void OnSave(object? s, RoutedEventArgs e)
    {
        if (C<PartyPicker>("CustomerPicker").SelectedId is not { } clientId) { ShowStatus("Sélectionnez un client.", true); return; }
        // Editing mutates _current in place.
        var q = _current ?? new Quote();
        q.CustomerId = clientId;
        q.Number = C<TextBox>("NumberBox").Text?.Trim() ?? "";
        q.IssueDate = C<DatePicker>("IssueDatePicker").SelectedDate?.DateTime ?? DateTime.Today;
        // A missing expiry date becomes 30 days after the issue date.
        q.ExpiryDate = C<DatePicker>("ExpiryDatePicker").SelectedDate?.DateTime ?? q.IssueDate.AddDays(30);
        // The currency falls back to CAD when no item is selected or its content is not a string.
        q.Currency = (C<ComboBox>("CurrencyBox").SelectedItem as ComboBoxItem)?.Content as string ?? "CAD";
        // The combo item's Tag is a QuoteStatus name; with no item selected the quote stays a draft.
        q.Status = C<ComboBox>("StatusCombo").SelectedItem is ComboBoxItem { Tag: string statut } ? Enum.Parse<QuoteStatus>(statut) : QuoteStatus.Draft;
        q.CustomerReference = Texte("CustomerReferenceBox");
        q.Salesperson = Texte("SalespersonBox");
        q.ShippingMethod = Texte("ShippingMethodBox");
        q.DeliveryDate = C<DatePicker>("DeliveryDatePicker").SelectedDate?.DateTime;
        q.ShipToName = Texte("ShipToNameBox");
        q.ShipToAddress = Texte("ShipToAddressBox");
        q.Terms = Texte("TermsBox");
        q.Notes = Texte("NotesBox");
        q.ChargeGst = C<CheckBox>("ApplyGstBox").IsChecked == true;
        q.ChargeQst = C<CheckBox>("ApplyQstBox").IsChecked == true;
        // Each editor line is converted by DocumentLignes.EnLigneFacture, in editor order.
        q.Lines = C<DocumentLinesEditor>("LinesEditor").Lines.Select(DocumentLignes.EnLigneFacture).ToList();
        try
        {
            // The returned quote replaces the form, so a number or Id set by the service is shown.
            var saved = await _api.SaveQuoteAsync(q);
            LoadQuote(saved);
            ToastService.Success($"✓ Soumission {saved.Number} enregistrée");
            ShowStatus($"Enregistrée : {saved.Number}");
            await ChargerAsync();
        }
        catch (Exception ex) { ShowStatus("Erreur : " + ex.Message, true); }
    }

    /// <summary>Les actions du document demandent une soumission déjà enregistrée.</summary>
    private bool Enregistree()
    {
        if (_current is { } q && q.Id != Guid.Empty) return true;
        ShowStatus("Enregistrez d'abord la soumission.", true);
        return false;
    }

    /// <summary>Relit la soumission ouverte (statut après envoi, conversion ou jalons) et la liste.</summary>
    private async Task RafraichirAsync()
    {
        if (_current is { } q && await _api.GetQuoteAsync(q.Id) is { } frais) LoadQuote(frais);
        await ChargerAsync();
    }

    private async void OnGeneratePdf(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        try
        {
            // The download returns a local file path, built in part from the quote number.
            var chemin = await _api.DownloadQuotePdfAsync(_current!.Id, _current.Number);
            // A host that sets PdfOpener receives the path. Otherwise the operating system shell
            // opens the file.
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
            var adresse = await _api.SendQuoteAsync(_current!.Id);
            ToastService.Success($"✓ Soumission envoyée à {adresse}");
            await RafraichirAsync();
            ShowStatus($"Envoyée à {adresse}");
        }
        catch (Exception ex) { ShowStatus("Envoi échoué : " + ex.Message, true); }
    }

    private async void OnConvert(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        try
        {
            // The returned invoice value is shown in both messages.
            var facture = await _api.ConvertQuoteAsync(_current!.Id);
            ToastService.Success($"✓ Facture {facture} créée");
            await RafraichirAsync();
            ShowStatus($"Convertie en facture {facture}");
        }
        catch (Exception ex) { ShowStatus("Conversion refusée : " + ex.Message, true); }
    }

    private async void OnOpenPaymentPlan(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        // The dialog is modal over the owner window, and the quote is refreshed once it closes,
        // whatever happened inside.
        await new PaymentPlanDialog(_current!).ShowDialog(Proprietaire());
        await RafraichirAsync();
    }

    private async void OnOpenAcceptationEnLigne(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        await new AcceptationEnLigneDialog(_current!).ShowDialog(Proprietaire());
        await RafraichirAsync();
    }

    private async void OnDelete(object? s, RoutedEventArgs e)
    {
        if (!Enregistree()) return;
        // If the dialog is cancelled, the method returns without calling the API.
        if (!await ConfirmerSuppression.DemanderAsync(this, "Supprimer la soumission",
                $"Supprimer définitivement la soumission {_current!.Number} ?", "Supprimer")) return;
        try
        {
            await _api.DeleteQuoteAsync(_current.Id);
            ToastService.Success($"✓ Soumission {_current.Number} supprimée");
            // The sheet is reset to a blank quote before the list reloads.
            OnNew(this, e);
            await ChargerAsync();
        }
        catch (Exception ex) { ShowStatus("Suppression refusée : " + ex.Message, true); }
    }

    /// <summary>
    /// The cast throws when the view is not hosted in a Window.
    /// </summary>
    private Window Proprietaire() => (Window)TopLevel.GetTopLevel(this)!;

    private void ShowStatus(string msg, bool isError = false)
    {
        var t = C<TextBlock>("StatusText");
        t.Text = msg;
        // An empty message hides the text block. The control is set directly, with no post to the
        // dispatcher, so callers must be on the UI thread.
        t.IsVisible = !string.IsNullOrEmpty(msg);
        t.Foreground = isError ? Brush.Parse("#C0392B") : Brush.Parse("#27AE60");
    }
}
