/*
 * Loads the online payment providers, the invoices and the existing payment requests from the
 * tenant API, shows them, and lets the user create a payment link for one unpaid invoice. The
 * constructor builds the layout and starts ChargerAsync. ChargerAsync fills two index-aligned
 * pairs: _liste with the invoice combo items, and _fourn with the provider combo items. OnCreer
 * maps the selected indexes through those lists, posts the request, shows the returned link and
 * reloads everything. Any error while loading or creating is turned into text in _statut.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

// Paiement en ligne : crée un lien de paiement pour une facture impayée avec un des modes
// activés sur le serveur, affiche ce lien à transmettre au client et liste les demandes existantes.
public sealed class OnlinePaymentsView : UserControl
{
    readonly TenantApiClient _api;
    readonly TextBlock _statut;
    readonly ComboBox _factures;
    readonly ComboBox _fournisseur;
    readonly StackPanel _fournisseurs;
    readonly StackPanel _demandes;
    readonly TextBox _lien;
    /// <summary>
    /// Invoice ids and labels, in the same order as the items of _factures, so a combo index picks
    /// the id to pay.
    /// </summary>
    List<(Guid id, string libelle)> _liste = new();
    /// <summary>
    /// Provider ids, in the same order as the items of _fournisseur. After a load it holds only
    /// enabled providers.
    /// </summary>
    List<(string id, bool activé)> _fourn = new();

    public OnlinePaymentsView()
    {
        _api = new TenantApiClient(AppState.Current);
        _statut = new TextBlock { Opacity = 0.9, TextWrapping = TextWrapping.Wrap };
        _factures = new ComboBox { Width = 460 };
        _fournisseur = new ComboBox { Width = 280 };
        _fournisseurs = new StackPanel { Spacing = 2 };
        _demandes = new StackPanel { Spacing = 3 };
        _lien = new TextBox { IsReadOnly = true, Width = 640, IsVisible = false };

        var contenu = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Stretch };
        contenu.Children.Add(ModuleUi.Titre("Paiement en ligne"));
        contenu.Children.Add(ModuleUi.Note("Créez un lien « Payer maintenant » pour une facture impayée et transmettez-le à votre client. Le montant est toujours le solde réel de la facture. Le paiement est rapproché automatiquement à sa réception ; en mode essai, aucun argent réel ne circule."));
        contenu.Children.Add(_statut);

        contenu.Children.Add(ModuleUi.Titre("Modes de paiement offerts"));
        contenu.Children.Add(_fournisseurs);

        contenu.Children.Add(ModuleUi.Titre("Nouvelle demande"));
        contenu.Children.Add(ModuleUi.Ligne(_factures, _fournisseur,
            ModuleUi.Bouton("Créer le lien de paiement", OnCreer, primaire: true),
            ModuleUi.Bouton("Actualiser", delegate { _ = ChargerAsync(); })));
        contenu.Children.Add(_lien);

        contenu.Children.Add(ModuleUi.Titre("Demandes de paiement"));
        contenu.Children.Add(_demandes);

        Content = new ScrollViewer { Content = contenu };
        // Loading starts without being awaited. ChargerAsync catches its own exceptions and
        // reports them in _statut.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Short alias that keeps the many JSON reads in this class compact.
    /// </summary>
    static string Txt(JsonElement e, string p) => PaiementsFmt.Txt(e, p);

    async Task ChargerAsync()
    {
        try
        {
            // Both panels are emptied before the calls, so a reload never duplicates rows. If a
            // call then fails, the panels stay partly filled and the error shows in _statut.
            _fournisseurs.Children.Clear(); _demandes.Children.Clear();
            var providers = await _api.GetTenantAsync<List<JsonElement>>("online-payments/providers") ?? [];
            _fourn = providers.Select(x => (Txt(x, "id"), Txt(x, "enabled") == "True")).ToList();
            foreach (var p in providers)
            {
                var actif = Txt(p, "enabled") == "True";
                _fournisseurs.Children.Add(new TextBlock
                {
                    Text = $"{(actif ? "✓" : "✗")} {Txt(p, "libelle")} — " +
                           (actif ? (Txt(p, "testMode") == "True" ? "activé (mode essai)" : "activé")
                                  : "non configuré sur le serveur"),
                    Opacity = actif ? 1 : 0.6,
                });
            }
            var actifs = providers.Where(x => Txt(x, "enabled") == "True").ToList();
            _fournisseur.ItemsSource = actifs.Select(x => Txt(x, "libelle")).ToList();
            // Replaces the earlier list of all providers with only the enabled ones, matching the
            // combo items set on the line above. Without this, a combo index could point at a
            // disabled provider.
            _fourn = actifs.Select(x => (Txt(x, "id"), true)).ToList();
            if (actifs.Count > 0) _fournisseur.SelectedIndex = 0;
            else _fournisseurs.Children.Add(ModuleUi.Note("Aucun mode de paiement n'est configuré sur le serveur : contactez le soutien CyreNex (555 555-0100) pour l'activer."));

            // Factures payables : envoyées, partiellement payées ou en retard, avec un solde.
            var factures = await _api.GetTenantAsync<List<JsonElement>>("invoices?take=200") ?? [];
            // Accepts the status either as its name or as a numeric string. The balance test keeps
            // only balances above 0.004, so a total of 100.00 with 99.99 paid (0.01 left) is kept,
            // while a remainder of 0.004 is dropped.
            var payables = factures.Where(x => Txt(x, "status") is "Sent" or "PartiallyPaid" or "Overdue" or "1" or "2" or "4")
                                   .Where(x => PaiementsFmt.Dec(x, "total") - PaiementsFmt.Dec(x, "amountPaid") > 0.004m)
                                   .ToList();
            // Guid.Parse throws on an id that is not a GUID, which ends the load in the catch
            // block. A missing customer gives an empty name in the label.
            _liste = payables.Select(x => (Guid.Parse(Txt(x, "id")),
                $"{Txt(x, "number")} — {(x.TryGetProperty("customer", out var c) ? Txt(c, "name") : "")} — solde {PaiementsFmt.Argent(PaiementsFmt.Dec(x, "total") - PaiementsFmt.Dec(x, "amountPaid"))}")).ToList();
            _factures.ItemsSource = _liste.Select(x => x.libelle).ToList();
            if (_liste.Count > 0) _factures.SelectedIndex = 0;

            // Built from all fetched invoices, not only payable ones, so requests for paid
            // invoices still show a number. A repeated id makes ToDictionary throw and stops the
            // load. Unknown invoice ids display an empty number.
            var noms = factures.ToDictionary(x => Txt(x, "id"), x => Txt(x, "number"));
            var demandes = await _api.GetTenantAsync<List<JsonElement>>("online-payments/requests") ?? [];
            if (demandes.Count == 0) _demandes.Children.Add(ModuleUi.Note("Aucune demande de paiement."));
            foreach (var d in demandes)
            {
                // The paid-time suffix is added only when paidAtUtc has non-empty text.
                var quand = Txt(d, "paidAtUtc") != "" ? $" le {PaiementsFmt.Instant(Txt(d, "paidAtUtc"))}" : "";
                _demandes.Children.Add(new TextBlock
                {
                    Text = $"{PaiementsFmt.Instant(Txt(d, "createdAtUtc"))} — facture {noms.GetValueOrDefault(Txt(d, "invoiceId"), "")} — {PaiementsFmt.FournisseurPaiement(Txt(d, "provider"))}" +
                           $" — {PaiementsFmt.Argent(PaiementsFmt.Dec(d, "amount"))} {Txt(d, "currency")} — {PaiementsFmt.StatutDemande(Txt(d, "status"))}{quand}" +
                           (Txt(d, "testMode") == "True" ? " (essai)" : ""),
                    TextWrapping = TextWrapping.Wrap,
                });
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Declared async void because it is a click handler; every failure after the guards is caught
    /// and shown in _statut.
    /// </summary>
    async void OnCreer(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // An empty combo has index -1, so these checks also cover the cases of no payable invoice
        // and no enabled provider.
        if (_factures.SelectedIndex < 0 || _factures.SelectedIndex >= _liste.Count)
        { _statut.Text = "Choisissez une facture impayée."; return; }
        if (_fournisseur.SelectedIndex < 0 || _fournisseur.SelectedIndex >= _fourn.Count)
        { _statut.Text = "Aucun mode de paiement n'est activé."; return; }
        try
        {
            // The body names only the provider. The amount shown afterwards is read from the
            // response, not computed here.
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post,
                $"invoices/{_liste[_factures.SelectedIndex].id}/pay-online", new { provider = _fourn[_fournisseur.SelectedIndex].id });
            _lien.Text = Txt(r, "payUrl");
            // The link box stays hidden when the response carries no payUrl.
            _lien.IsVisible = _lien.Text != "";
            _statut.Text = $"Lien créé pour {PaiementsFmt.Argent(PaiementsFmt.Dec(r, "amount"))} {Txt(r, "currency")}" +
                           (Txt(r, "testMode") == "True" ? " (mode essai : aucun argent réel)" : "") +
                           ". Copiez-le et transmettez-le au client.";
            // The reload refreshes the request list and resets both selections to the first item.
            // ChargerAsync never touches _lien, so the new link stays visible.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
