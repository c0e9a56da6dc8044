/*
 * Loads vendors, per-product replenishment rules and current reorder suggestions from the tenant
 * API, then shows the suggestions grouped by supplier, each group with its own create button. It
 * also lets the user save a product's rule, link a supplier to a product, and toggle the nightly
 * auto-draft setting. Every create or save call goes to the API and then runs ChargerAsync again,
 * so the view always reflects server state after success. The two combo boxes are filled by index
 * from _produits and _vendors, so each list and its ItemsSource must be rebuilt together. The
 * _chargement flag keeps the reload from echoing the checkbox value back to the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

// Réapprovisionnement automatique USINE : level replenishment
// (point de commande statique), brouillons PO PAR FOURNISSEUR, jamais envoyés.
internal sealed class ReapprovisionnementPanel : StackPanel
{
    /// <summary>
    /// Bound to the state that is current when the panel is constructed.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = TextWrapping.Wrap };
    private readonly StackPanel _suggestions = new() { Spacing = 4 };
    private readonly CheckBox _auto = new() { Content = "Créer les brouillons automatiquement chaque nuit (jamais envoyés au fournisseur)" };

    private readonly ComboBox _produit = new() { Width = 300 };
    private readonly ComboBox _fournisseur = new() { Width = 240 };
    private readonly TextBox _point = ModuleUi.Champ("Point de commande (0 = fiche produit)", 230);
    private readonly TextBox _secu = ModuleUi.Champ("Stock de sécurité", 150);
    private readonly TextBox _cible = ModuleUi.Champ("Stock cible (0 = auto)", 160);
    private readonly TextBox _demande = ModuleUi.Champ("Demande annuelle", 140);
    private readonly TextBox _coutCmd = ModuleUi.Champ("Coût d'une commande $", 170);
    private readonly TextBox _delai = ModuleUi.Champ("Délai (jours)", 110);
    private readonly TextBox _cout = ModuleUi.Champ("Coût unitaire $", 120);
    private readonly TextBox _min = ModuleUi.Champ("Minimum", 100);
    private readonly TextBox _mult = ModuleUi.Champ("Multiple", 100);
    private readonly CheckBox _prefere = new() { Content = "Fournisseur préféré", IsChecked = true };
    /// <summary>
    /// Raw JSON rows kept parallel to the combo boxes: item i in _produit is _produits[i], and item
    /// i in _fournisseur is _vendors[i].
    /// </summary>
    private List<JsonElement> _produits = new();
    private List<JsonElement> _vendors = new();
    /// <summary>
    /// True only while ChargerAsync runs, so the checkbox handler can tell a programmatic update
    /// from a user click.
    /// </summary>
    private bool _chargement;

    public ReapprovisionnementPanel()
    {
        Spacing = 4;
        _delai.Text = "7";

        Children.Add(ModuleUi.Titre("Réapprovisionnement automatique"));
        Children.Add(ModuleUi.Note(
            "Quand le stock (plus ce qui est déjà commandé) passe sous le point de commande, un bon de commande BROUILLON est proposé par fournisseur : quantité = cible − stock − déjà commandé, arrondie au minimum et au multiple du fournisseur. Rien n'est envoyé sans votre révision."));
        Children.Add(_statut);

        Children.Add(ModuleUi.Ligne(
            ModuleUi.Bouton("Créer les bons de commande brouillons", async (_, _) => await CreerAsync(null), true),
            ModuleUi.Bouton("Actualiser", async (_, _) => await ChargerAsync(), false),
            _auto));
        // Without the _chargement guard, setting IsChecked from the loaded suggestions would PUT
        // the setting and trigger another reload.
        _auto.IsCheckedChanged += async (_, _) => { if (!_chargement) await EnvoyerAsync(HttpMethod.Put, "procurement/replenishment/settings", new { enabled = _auto.IsChecked == true }); };
        Children.Add(_suggestions);

        Children.Add(ModuleUi.Titre("Règle d'un produit"));
        Children.Add(ModuleUi.Ligne(_produit, _point, _secu, _cible, _demande, _coutCmd,
            ModuleUi.Bouton("Enregistrer la règle", OnRegle, true)));

        Children.Add(ModuleUi.Titre("Fournisseur du produit"));
        Children.Add(ModuleUi.Ligne(_fournisseur, _prefere, _delai, _cout, _min, _mult,
            ModuleUi.Bouton("Enregistrer le fournisseur", OnFournisseur, true)));

        // Discarding the task is safe for errors because ChargerAsync catches every exception and
        // shows it in _statut.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            _chargement = true;
            _vendors = await _api.GetTenantAsync<List<JsonElement>>("vendors") ?? new();
            // An empty or missing name falls back to the vendor number for display.
            _fournisseur.ItemsSource = _vendors.Select(v => LectureUi.Txt(v, "name") is { Length: > 0 } nom ? nom : LectureUi.Txt(v, "number")).ToList();
            _produits = await _api.GetTenantAsync<List<JsonElement>>("procurement/replenishment/rules") ?? new();
            _produit.ItemsSource = _produits.Select(p => LectureUi.Txt(p, "sku") + " — " + LectureUi.Txt(p, "name")).ToList();

            var sug = await _api.GetTenantAsync<JsonElement>("procurement/replenishment/suggestions");
            _auto.IsChecked = LectureUi.Bool(sug, "autoDraftEnabled");
            _suggestions.Children.Clear();
            // Counts suggestion lines and supplier-less products together; a count of zero shows
            // the "nothing below reorder point" note instead.
            int n = 0;
            if (sug.TryGetProperty("groups", out var groupes))
                foreach (var grp in groupes.EnumerateArray())
                {
                    // Each group gets its own list, captured by its button's closure. The loop
                    // below fills it after the button is built, so by the time it is clicked it
                    // holds every product id of that group.
                    var ids = new List<Guid>();
                    _suggestions.Children.Add(ModuleUi.Ligne(
                        LectureUi.Texte(LectureUi.Txt(grp, "vendorName") + " — livraison prévue " + LectureUi.Dt(grp, "expectedDate") + " (délai " + LectureUi.Txt(grp, "leadTimeDays") + " j) — " + LectureUi.Nb(grp, "total").ToString("0.00") + " $"),
                        ModuleUi.Bouton("Créer ce bon", async (_, _) => await CreerAsync(ids), false)));
                    foreach (var l in grp.GetProperty("lines").EnumerateArray())
                    {
                        n++;
                        ids.Add(LectureUi.Id(l, "productId"));
                        _suggestions.Children.Add(LectureUi.Texte(
                            "   " + LectureUi.Txt(l, "sku") + " " + LectureUi.Txt(l, "name") + " : commander " + LectureUi.Nb(l, "quantity").ToString("0.##") +
                            " (stock " + LectureUi.Nb(l, "onHand").ToString("0.##") + ", en commande " + LectureUi.Nb(l, "onOrder").ToString("0.##") +
                            ", seuil " + LectureUi.Nb(l, "threshold").ToString("0.##") + ", cible " + LectureUi.Nb(l, "target").ToString("0.##") + ") — " + LectureUi.Nb(l, "amount").ToString("0.00") + " $"));
                    }
                }
            // Products below threshold that have no supplier are only listed; they have no create
            // button, since no purchase order can be grouped for them.
            if (sug.TryGetProperty("withoutSupplier", out var sans))
                foreach (var s in sans.EnumerateArray())
                {
                    n++;
                    _suggestions.Children.Add(LectureUi.Texte(
                        "Sans fournisseur : " + LectureUi.Txt(s, "sku") + " " + LectureUi.Txt(s, "name") + " (stock " + LectureUi.Nb(s, "onHand").ToString("0.##") +
                        ", seuil " + LectureUi.Nb(s, "threshold").ToString("0.##") + "). Ajoutez un fournisseur ci-dessous.", true));
                }
            if (n == 0) _suggestions.Children.Add(ModuleUi.Note("Aucun produit sous son point de commande."));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
        finally { _chargement = false; }
    }

    /// <summary>
    /// The main button passes null and each group button passes its own product ids; either value
    /// is sent unchanged as productIds.
    /// </summary>
    private async Task CreerAsync(List<Guid> ids)
    {
        try
        {
            var result = await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "procurement/replenishment/create-drafts", new { productIds = ids });
            // A null response or a missing "created" property counts as zero created and shows the
            // "nothing to create" message.
            int crees = result?.TryGetProperty("created", out var c) == true ? c.GetInt32() : 0;
            _statut.Text = crees == 0
                ? "Rien à créer : tout est déjà commandé ou sans fournisseur."
                : crees + " bon(s) de commande brouillon créé(s). Ouvrez « Bons de commande » pour les réviser avant l'envoi.";
            // Reloads so newly ordered quantities leave the suggestion list.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task EnvoyerAsync(HttpMethod m, string route, object corps)
    {
        // The status is set to saved before the reload. If the request throws, the error text
        // replaces it and no reload happens.
        try { await _api.SendTenantAsync<JsonElement?>(m, route, corps); _statut.Text = "Enregistré."; await ChargerAsync(); }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Accepts a decimal comma by rewriting it to a dot before an invariant-culture parse. For
    /// example, "12,5" becomes 12.5m, while empty or unparsable text gives 0.
    /// </summary>
    private static decimal D(TextBox t) => decimal.TryParse((t.Text ?? "").Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    /// <summary>
    /// Returns null when nothing is selected (index −1) or the index no longer fits _produits, for
    /// example after a reload shrank the list.
    /// </summary>
    private Guid? ProduitChoisi() => _produit.SelectedIndex < 0 || _produit.SelectedIndex >= _produits.Count
        ? null : LectureUi.Id(_produits[_produit.SelectedIndex], "productId");

    private async void OnRegle(object? s, RoutedEventArgs e)
    {
        if (ProduitChoisi() is not { } id) { _statut.Text = "Choisissez un produit."; return; }
        // Empty fields go out as 0. holdingUnitCost is always sent as null and
        // replenishmentEnabled is always true, so saving a rule also switches replenishment on for
        // that product.
        await EnvoyerAsync(HttpMethod.Put, $"procurement/replenishment/rules/{id}",
            new { reorderPoint = D(_point), safetyStock = D(_secu), orderUpToLevel = D(_cible), annualDemand = D(_demande), orderingCost = D(_coutCmd), holdingUnitCost = (decimal?)null, replenishmentEnabled = true });
    }

    private async void OnFournisseur(object? s, RoutedEventArgs e)
    {
        if (ProduitChoisi() is not { } id) { _statut.Text = "Choisissez un produit."; return; }
        if (_fournisseur.SelectedIndex < 0 || _fournisseur.SelectedIndex >= _vendors.Count) { _statut.Text = "Choisissez un fournisseur."; return; }
        // TryParse leaves delai at 0 when the text is not an integer, so a bad delay is sent as 0
        // days rather than blocking the save.
        _ = int.TryParse(_delai.Text, out int delai);
        await EnvoyerAsync(HttpMethod.Put, "procurement/replenishment/suppliers", new
        {
            productId = id,
            vendorId = LectureUi.Id(_vendors[_fournisseur.SelectedIndex], "id"),
            isPreferred = _prefere.IsChecked == true, leadTimeDays = delai, unitCost = D(_cout),
            minimumOrderQuantity = D(_min), orderMultiple = D(_mult), vendorProductNumber = (string?)null,
        });
    }
}
