/*
 * Avalonia view for a Peppol invoice: the user records their own Peppol address, picks an invoice,
 * records that invoice's customer address, asks the server to validate it and downloads the
 * generated XML. The constructor builds the layout and starts loading without waiting: first the
 * own address, then the invoice list. Changing the selected invoice loads that customer's address.
 * The combo box items and `_liste` come from the same filter in the same order, so `Choix` can map
 * the selected index straight into `_liste`. Every network failure is reported in `_statut`.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Facture électronique Peppol : validation structurelle et
/// téléchargement pour transmission par un point d'accès.</summary>
public sealed class PeppolInvoiceView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.9, TextWrapping = TextWrapping.Wrap };
    private readonly TextBox _monSchema = ModuleUi.Champ("Schéma (4 chiffres)", 150), _maValeur = ModuleUi.Champ("Mon identifiant Peppol", 260);
    private readonly TextBox _clSchema = ModuleUi.Champ("Schéma client", 130), _clValeur = ModuleUi.Champ("Identifiant Peppol du client", 260);
    private readonly TextBox _refAch = ModuleUi.Champ("Référence de l'acheteur", 220);
    private readonly ComboBox _factures = new() { Width = 420 };
    private readonly StackPanel _resultat = new() { Spacing = 3 };
    /// <summary>
    /// Parallel to the combo box items: entry i of the combo describes `_liste[i]`. A reload
    /// replaces the whole list.
    /// </summary>
    private List<(Guid id, Guid customerId, string numero)> _liste = new();

    public PeppolInvoiceView()
    {
        var racine = new StackPanel { Margin = new Avalonia.Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Center };
        racine.Children.Add(ModuleUi.Titre("Facture électronique Peppol"));
        racine.Children.Add(new Border
        {
            BorderThickness = new Avalonia.Thickness(1), BorderBrush = Brushes.DarkOrange, Padding = new Avalonia.Thickness(10), CornerRadius = new Avalonia.CornerRadius(6),
            Child = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "Aucune transmission : CyreNex génère et valide le fichier (Peppol BIS Billing 3.0, UBL 2.1) mais ne l'envoie PAS sur le réseau Peppol, car il n'est pas un point d'accès certifié. Pour transmettre la facture, téléversez le fichier chez un point d'accès certifié de votre choix. La validation est structurelle seulement (les règles Schematron officielles ne sont pas exécutées)." },
        });
        racine.Children.Add(_statut);

        racine.Children.Add(ModuleUi.Titre("Mon adresse Peppol"));
        racine.Children.Add(ModuleUi.Ligne(_monSchema, _maValeur, ModuleUi.Bouton("Enregistrer", OnSaveOwn, true)));

        racine.Children.Add(ModuleUi.Titre("Facture"));
        // The task is discarded because `ChargerFacturesAsync` catches its own exceptions.
        racine.Children.Add(ModuleUi.Ligne(_factures, ModuleUi.Bouton("Actualiser", (_, _) => _ = ChargerFacturesAsync(), false)));
        racine.Children.Add(ModuleUi.Ligne(_clSchema, _clValeur, ModuleUi.Bouton("Enregistrer l'adresse du client", OnSaveClient, false)));
        racine.Children.Add(ModuleUi.Ligne(_refAch, ModuleUi.Bouton("Valider", OnValidate, true), ModuleUi.Bouton("Exporter le fichier XML", OnExport, false)));
        racine.Children.Add(_resultat);

        // This also fires when `ChargerFacturesAsync` selects the first invoice automatically, so
        // the first customer address loads without a click.
        _factures.SelectionChanged += async (_, _) => await ChargerClientAsync();
        Content = new ScrollViewer { Content = racine };
        // Fire-and-forget: `ChargerAsync` reports its own errors in `_statut`.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Returns "" when the property is missing or JSON null. Strings come back unquoted and other
    /// kinds as raw JSON text. For example, status 5 becomes "5", which lets the status filter
    /// match both numeric and named forms.
    /// </summary>
    private static string Txt(JsonElement e, string p) =>
        e.TryGetProperty(p, out var x) && x.ValueKind != JsonValueKind.Null
            ? (x.ValueKind == JsonValueKind.String ? x.GetString() ?? "" : x.ToString()) : "";

    /// <summary>
    /// Null when nothing is selected (index -1) or when the index falls outside `_liste`.
    /// </summary>
    private (Guid id, Guid customerId, string numero)? Choix => _factures.SelectedIndex < 0 || _factures.SelectedIndex >= _liste.Count ? null : _liste[_factures.SelectedIndex];

    /// <summary>
    /// Blank or whitespace gives no query. Otherwise the value is trimmed and escaped, so "PO 12"
    /// becomes "?buyerReference=PO%2012". Validation and export both use this, so they see the same
    /// buyer reference.
    /// </summary>
    private string RefQuery => string.IsNullOrWhiteSpace(_refAch.Text) ? "" : "?buyerReference=" + Uri.EscapeDataString(_refAch.Text.Trim());

    /// <summary>
    /// Both steps share one try block, so if the own address fails to load, the invoice list is not
    /// loaded either.
    /// </summary>
    private async Task ChargerAsync()
    {
        try
        {
            var own = await _api.GetTenantAsync<JsonElement>("peppol/own-endpoint");
            _monSchema.Text = Txt(own, "schemeId");
            _maValeur.Text = Txt(own, "value");
            await ChargerFacturesAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task ChargerFacturesAsync()
    {
        try
        {
            // A null response is treated as an empty list.
            var factures = await _api.GetTenantAsync<List<JsonElement>>("invoices?take=200") ?? new List<JsonElement>();
            // Brouillons et annulées : non transmissibles.
            _liste = factures.Where(x => Txt(x, "status") is not ("0" or "5" or "Draft" or "Cancelled"))
                .Select(x => (Guid.Parse(Txt(x, "id")), Guid.Parse(Txt(x, "customerId")), Txt(x, "number"))).ToList();
            // Uses the same filter as `_liste` above, so indexes stay aligned. `_liste` is
            // assigned first; if `Guid.Parse` throws, neither list changes. The label reads number
            // — customer name — formatted total, and the name is blank when "customer" is not an
            // object.
            _factures.ItemsSource = factures.Where(x => Txt(x, "status") is not ("0" or "5" or "Draft" or "Cancelled"))
                .Select(x => $"{Txt(x, "number")} — {(x.TryGetProperty("customer", out var c) && c.ValueKind == JsonValueKind.Object ? Txt(c, "name") : "")} — {PaiementsFmt.Argent(PaiementsFmt.Dec(x, "total"))}").ToList();
            // Selects the first entry only when there is no selection yet.
            if (_liste.Count > 0 && _factures.SelectedIndex < 0) _factures.SelectedIndex = 0;
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task ChargerClientAsync()
    {
        // Cleared first so a previous customer's address never stays visible after a failure or
        // when no invoice is chosen.
        _clSchema.Text = ""; _clValeur.Text = "";
        if (Choix is not var (_, customerId, _)) return;
        try
        {
            var c = await _api.GetTenantAsync<JsonElement>($"peppol/customers/{customerId}/endpoint");
            _clSchema.Text = Txt(c, "schemeId");
            _clValeur.Text = Txt(c, "value");
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// async void event handler: the catch keeps exceptions from escaping to the UI loop.
    /// </summary>
    private async void OnSaveOwn(object? s, RoutedEventArgs e)
    {
        try
        {
            // The fields are sent exactly as typed, without trimming.
            await _api.SendTenantAsync<JsonElement?>(System.Net.Http.HttpMethod.Put, "peppol/own-endpoint", new { schemeId = _monSchema.Text, value = _maValeur.Text });
            _statut.Text = "Adresse enregistrée.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnSaveClient(object? s, RoutedEventArgs e)
    {
        // The address is stored against the customer, not the invoice, so it applies to every
        // invoice for that customer.
        if (Choix is not var (_, customerId, _)) { _statut.Text = "Choisissez une facture."; return; }
        try
        {
            await _api.SendTenantAsync<JsonElement?>(System.Net.Http.HttpMethod.Put, $"peppol/customers/{customerId}/endpoint", new { schemeId = _clSchema.Text, value = _clValeur.Text });
            _statut.Text = "Adresse du client enregistrée.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnValidate(object? s, RoutedEventArgs e)
    {
        if (Choix is not var (id, _, _)) { _statut.Text = "Choisissez une facture."; return; }
        try
        {
            var v = await _api.GetTenantAsync<JsonElement>($"peppol/invoices/{id}/validate{RefQuery}");
            // A missing "problems" or "valid" property throws here and is reported by the catch.
            Afficher(v.GetProperty("problems"), v.GetProperty("valid").GetBoolean());
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private void Afficher(JsonElement problemes, bool valide)
    {
        // Previous results are removed, then a heading is added and one line per problem. Fatal
        // problems show as "Erreur" in red; the others show as "Avis".
        _resultat.Children.Clear();
        _resultat.Children.Add(new TextBlock { Text = valide ? "Validation structurelle réussie. Le fichier n'est pas transmis : voir l'avis ci-dessus." : "La facture ne passe pas la validation structurelle :", FontWeight = FontWeight.SemiBold, Foreground = valide ? Brushes.SeaGreen : Brushes.Firebrick });
        foreach (var p in problemes.EnumerateArray())
            _resultat.Children.Add(new TextBlock
            {
                Text = $"{(p.GetProperty("fatal").GetBoolean() ? "Erreur" : "Avis")} {Txt(p, "code")} : {Txt(p, "texte")}",
                TextWrapping = TextWrapping.Wrap, Foreground = p.GetProperty("fatal").GetBoolean() ? Brushes.Firebrick : Brushes.DarkGoldenrod,
            });
    }

    private async void OnExport(object? s, RoutedEventArgs e)
    {
        if (Choix is not var (id, _, numero)) { _statut.Text = "Choisissez une facture."; return; }
        try
        {
            var bytes = await _api.DownloadTenantAsync($"peppol/invoices/{id}/xml{RefQuery}");
            // The file name is built from the invoice number, so invoice "F-17" gives
            // "peppol-F-17.xml".
            await ModuleUi.EnregistrerAsync(this, "peppol-" + numero + ".xml", bytes);
        }
        catch (Exception ex)
        {
            // Any failure of the download or of saving the file lands here. Validation then runs
            // again so the problems are listed under the status message.
            _statut.Text = AccesReserve.Texte(ex);
            // La facture non valide est affichée pour expliquer le refus.
            await OnValidateAfterRefusal(id);
        }
    }

    /// <summary>
    /// Errors are swallowed so the status text from the failed export stays visible.
    /// </summary>
    private async Task OnValidateAfterRefusal(Guid id)
    {
        try
        {
            var v = await _api.GetTenantAsync<JsonElement>($"peppol/invoices/{id}/validate{RefQuery}");
            Afficher(v.GetProperty("problems"), v.GetProperty("valid").GetBoolean());
        }
        catch { }
    }
}
