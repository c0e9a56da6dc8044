/*
 * A tenant-scoped procurement screen built as one scrolling Avalonia page. Users create purchase
 * requisitions, move them through submit, approve or reject and conversion to a purchase order,
 * record receipts against a chosen order, and run a three-way match between an order and a vendor
 * bill. ChargerAsync fills the vendor, order and bill pickers and the requisition list. Row
 * actions go through Appel, which reports in the shared status text and then reloads everything.
 * Receiving and matching each rebuild their own panel and report their own errors in that same
 * status text.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>C4 — approvisionnement : demandes d'achat → approbation → bon de commande → réception
/// → rapprochement trois voies (en écart, l'administrateur peut accepter l'écart, consigné).</summary>
public sealed class ApprovisionnementView : UserControl
{
    /// <summary>
    /// Bound to AppState.Current as it is when the view is constructed.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
    private readonly TextBox _desc = ModuleUi.Champ("Article demandé *", 300), _qte = ModuleUi.Champ("Quantité *", 90),
        _cout = ModuleUi.Champ("Coût estimé", 100), _just = ModuleUi.Champ("Justification", 280);
    private readonly ComboBox _fournisseur = new() { Width = 260, PlaceholderText = "Choisir le fournisseur…" };
    private readonly ComboBox _bc = new() { Width = 260, PlaceholderText = "Choisir un bon de commande…" };
    private readonly ComboBox _facture = new() { Width = 280, PlaceholderText = "Choisir une facture…" };
    private readonly StackPanel _demandes = new() { Spacing = 4 };
    private readonly StackPanel _reception = new() { Spacing = 4 };
    private readonly StackPanel _resultat = new() { Spacing = 2 };

    /// <summary>
    /// These lists stay index-aligned with the ItemsSource of the matching combo box, so a selected
    /// index maps straight back to its JSON record. They are replaced on every reload, which is why
    /// each use checks the selected index against Count first.
    /// </summary>
    private List<JsonElement> _vendors = new(), _pos = new(), _bills = new();

    public ApprovisionnementView()
    {
        // Defaulting to 1 lets a plain one-item request pass the quantity check without editing.
        _qte.Text = "1";
        var page = LectureUi.Racine("Flux d'approvisionnement",
            "Demande d'achat → approbation → bon de commande → réception (même partielle) → "
            + "rapprochement trois voies avec la facture du fournisseur. Une facture en écart ne doit pas "
            + "être payée avant d'avoir été passée en revue.");
        page.Children.Add(_statut);
        page.Children.Add(new ReapprovisionnementPanel());

        page.Children.Add(ModuleUi.Titre("Demandes d'achat"));
        page.Children.Add(ModuleUi.Ligne(_desc, _qte, _cout, _just,
            ModuleUi.Bouton("Créer la demande", OnDemande, primaire: true)));
        page.Children.Add(ModuleUi.Ligne(LectureUi.Texte("Fournisseur pour la conversion :"), _fournisseur));
        page.Children.Add(_demandes);

        page.Children.Add(ModuleUi.Titre("Réception d'un bon de commande"));
        page.Children.Add(ModuleUi.Ligne(_bc,
            ModuleUi.Bouton("Afficher les lignes", async (_, _) => await ChargerReceptionAsync())));
        page.Children.Add(_reception);

        page.Children.Add(ModuleUi.Titre("Rapprochement trois voies"));
        page.Children.Add(ModuleUi.Ligne(LectureUi.Texte("Bon de commande ci-dessus,"), LectureUi.Texte("facture fournisseur :"), _facture,
            ModuleUi.Bouton("Rapprocher", OnRapprocher, primaire: true)));
        page.Children.Add(_resultat);

        Content = new ScrollViewer { Content = page };
        // Fire-and-forget load, so the constructor returns before any data arrives. ChargerAsync
        // catches its own errors and shows them in _statut.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Display label for a vendor: its name when non-empty, otherwise its number.
    /// </summary>
    private static string Nom(JsonElement e) => LectureUi.Txt(e, "name") is { Length: > 0 } n ? n : LectureUi.Txt(e, "number");

    private async Task ChargerAsync()
    {
        try
        {
            // The lists load one after another. If one call throws, the later pickers and the
            // requisition list are not refreshed, and the lists already loaded stay filled.
            _vendors = await _api.GetTenantAsync<List<JsonElement>>("vendors") ?? new();
            _fournisseur.ItemsSource = _vendors.Select(Nom).ToList();
            var pos = await _api.GetTenantAsync<List<JsonElement>>("purchase-orders") ?? new();
            // Only the first 100 orders as returned are kept, so the picker and _pos hold the same
            // records at the same indexes. Bills are trimmed the same way below.
            _pos = pos.Take(100).ToList();
            _bc.ItemsSource = _pos.Select(p => $"{LectureUi.Txt(p, "number")} — {LectureUi.Dt(p, "issueDate")}").ToList();
            var bills = await _api.GetTenantAsync<List<JsonElement>>("vendor-bills") ?? new();
            _bills = bills.Take(100).ToList();
            _facture.ItemsSource = _bills.Select(b => $"{LectureUi.Txt(b, "number")} — {PaiementsFmt.Argent(LectureUi.Nb(b, "total"))}").ToList();

            // Cleared before the fetch, so if the requisition call throws, the list stays empty
            // instead of showing stale rows.
            _demandes.Children.Clear();
            var reqs = await _api.GetTenantAsync<List<JsonElement>>("procurement/requisitions") ?? new();
            if (reqs.Count == 0) _demandes.Children.Add(ModuleUi.Note("Aucune demande d'achat."));
            // At most 40 requisitions are rendered. The "no requests" note appears only when the
            // server returns none at all.
            foreach (var r in reqs.Take(40))
            {
                var id = LectureUi.Id(r, "id");
                var statut = LectureUi.Etat(r, "status", LectureUi.StatutsDemande);
                // Tags rows whose createdByAgent field is non-empty, e.g. " [créée par IA : X]";
                // otherwise the suffix is empty.
                var origine = LectureUi.Txt(r, "createdByAgent") is { Length: > 0 } pp ? $" [créée par IA : {pp}]" : "";
                var ligne = ModuleUi.Ligne(LectureUi.Texte($"{LectureUi.Txt(r, "number")} — {LectureUi.Txt(r, "requesterName")} — "
                    + $"{PaiementsFmt.Argent(LectureUi.Nb(r, "total"))} — {statut}{origine}"));
                // Buttons are chosen by comparing the display label from LectureUi.Etat with fixed
                // French strings. A label that differs from these strings gets no action buttons.
                if (statut == "Brouillon") ligne.Children.Add(ModuleUi.Bouton("Soumettre", async (_, _) =>
                    await Appel(HttpMethod.Post, $"procurement/requisitions/{id}/submit")));
                if (statut == "Soumise")
                {
                    ligne.Children.Add(ModuleUi.Bouton("Approuver", async (_, _) =>
                        await Appel(HttpMethod.Post, $"procurement/requisitions/{id}/approve", new { comment = (string?)null }),
                        primaire: true));
                    ligne.Children.Add(ModuleUi.Bouton("Refuser", async (_, _) =>
                        await Appel(HttpMethod.Post, $"procurement/requisitions/{id}/reject", new { comment = (string?)null })));
                }
                // The vendor is read when the button is clicked, not when the row is drawn. With
                // no vendor selected, or an index beyond _vendors, vendorId is sent as null.
                if (statut == "Approuvée") ligne.Children.Add(ModuleUi.Bouton("Créer le bon de commande", async (_, _) =>
                    await Appel(HttpMethod.Post, $"procurement/requisitions/{id}/convert-to-po",
                        new { vendorId = _fournisseur.SelectedIndex >= 0 && _fournisseur.SelectedIndex < _vendors.Count ? LectureUi.Id(_vendors[_fournisseur.SelectedIndex], "id") : (Guid?)null }),
                    primaire: true));
                _demandes.Children.Add(ligne);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// The checks run in order, and the first failure stops with a message. Examples: an empty
    /// description is rejected; a quantity of "0" is rejected; a blank cost is allowed and sent as
    /// zero; a cost of "-5" is rejected.
    /// </summary>
    private async void OnDemande(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_desc.Text))
        { _statut.Text = "Indiquez l'article demandé."; return; }
        if (!LectureUi.Saisie(_qte.Text, out var qte) || qte <= 0)
        { _statut.Text = "Quantité invalide : entrez un nombre plus grand que zéro."; return; }
        if (!string.IsNullOrWhiteSpace(_cout.Text) && (!LectureUi.Saisie(_cout.Text, out var c) || c < 0))
        { _statut.Text = "Coût estimé invalide."; return; }
        var cout = LectureUi.SaisieOuZero(_cout.Text);
        // Each request carries exactly one line, built from the description, quantity and unit
        // cost fields.
        await Appel(HttpMethod.Post, "procurement/requisitions", new
        {
            justification = _just.Text,
            lines = new[] { new { description = _desc.Text, quantity = qte, estimatedUnitCost = cout } },
        });
        // Runs whatever the call's outcome, because Appel handles its own errors. Quantity and
        // cost keep their values for the next entry.
        _desc.Text = ""; _just.Text = "";
    }

    private async Task ChargerReceptionAsync()
    {
        // Cleared before validation, so a previous order's lines never stay on screen beside a new
        // error.
        _reception.Children.Clear();
        if (_bc.SelectedIndex < 0 || _bc.SelectedIndex >= _pos.Count) { _statut.Text = "Choisissez un bon de commande."; return; }
        try
        {
            var poId = LectureUi.Id(_pos[_bc.SelectedIndex], "id");
            // If the response has no "lines" property, GetProperty throws, and the outer catch
            // reports it.
            var orderRecv = await _api.GetTenantAsync<JsonElement>($"procurement/orders/{poId}/receiving");
            // Pairs each order line id with its input box. The save handler captures this list and
            // reads the boxes when it is clicked.
            var champs = new List<(Guid id, TextBox q)>();
            foreach (var l in orderRecv.GetProperty("lines").EnumerateArray())
            {
                var q = ModuleUi.Champ("Reçu maintenant", 120);
                q.Text = "0";
                champs.Add((LectureUi.Id(l, "id"), q));
                _reception.Children.Add(ModuleUi.Ligne(LectureUi.Texte($"{LectureUi.Txt(l, "description")} — commandé {LectureUi.Nb(l, "ordered"):0.##}, déjà reçu {LectureUi.Nb(l, "received"):0.##}, reste {LectureUi.Nb(l, "outstanding"):0.##}"), q));
            }
            _reception.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Enregistrer la réception", async (_, _) =>
            {
                try
                {
                    // Lines whose parsed quantity is not above zero are dropped. For example,
                    // inputs 0, 3 and 0 send a single line with quantity 3; if every input is 0,
                    // the lines list is empty.
                    var lignes = champs.Select(c => new { purchaseOrderLineId = c.id, quantity = LectureUi.SaisieOuZero(c.q.Text) })
                        .Where(x => x.quantity > 0).ToList();
                    await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "procurement/receipts",
                        new { purchaseOrderId = poId, lines = lignes });
                    _statut.Text = "Réception enregistrée (stock mis à jour pour les produits suivis).";
                    // Rebuilds this panel so the received and outstanding figures reflect the new
                    // receipt. The pickers are not reloaded.
                    await ChargerReceptionAsync();
                }
                catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
            }, primaire: true)));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnRapprocher(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Clears the previous result before the selections are checked.
        _resultat.Children.Clear();
        if (_bc.SelectedIndex < 0 || _facture.SelectedIndex < 0 || _bc.SelectedIndex >= _pos.Count || _facture.SelectedIndex >= _bills.Count)
        { _statut.Text = "Choisissez le bon de commande et la facture."; return; }
        try
        {
            // The server evaluates the order and bill ids and returns a status, a total variance,
            // a variances array and the match id.
            var resultat = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "procurement/matches/evaluate",
                new
                {
                    purchaseOrderId = LectureUi.Id(_pos[_bc.SelectedIndex], "id"),
                    vendorBillId = LectureUi.Id(_bills[_facture.SelectedIndex], "id"),
                });
            var statut = LectureUi.Etat(resultat, "status", LectureUi.StatutsRapprochement);
            // The second argument marks the summary as an alert only when the status label is "En
            // écart".
            _resultat.Children.Add(LectureUi.Texte(
                $"Résultat : {statut} — écart total {PaiementsFmt.Argent(LectureUi.Nb(resultat, "totalVariance"))}", statut == "En écart"));
            foreach (var v in resultat.GetProperty("variances").EnumerateArray())
                _resultat.Children.Add(LectureUi.Texte($"   • {LectureUi.Txt(v, "message")}", alerte: true));
            // The override control appears only for the "En écart" label. It posts to the match id
            // from this evaluation response.
            if (statut == "En écart")
            {
                var id = LectureUi.Id(resultat, "id");
                var note = ModuleUi.Champ("Pourquoi accepter cet écart *", 320);
                _resultat.Children.Add(ModuleUi.Ligne(note,
                    ModuleUi.Bouton("Accepter l'écart (administrateur)", async (_, _) =>
                    {
                        try
                        {
                            // The note is sent exactly as typed. On success the result panel is
                            // cleared, so a second override needs a new evaluation.
                            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, $"procurement/matches/{id}/override", new { justification = note.Text });
                            _statut.Text = "Écart accepté et consigné."; _resultat.Children.Clear();
                        }
                        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                    })));
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Shared path for the requisition actions: send the request, show "Fait." on success, then
    /// reload every list so new statuses and buttons appear. Any error goes to the status text, and
    /// no reload happens.
    /// </summary>
    private async Task Appel(HttpMethod m, string route, object? corps = null)
    {
        try { await _api.SendTenantAsync<JsonElement?>(m, route, corps); _statut.Text = "Fait."; await ChargerAsync(); }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
