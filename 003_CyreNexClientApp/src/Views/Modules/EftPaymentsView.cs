/*
 * Drives the EFT payment workflow through the tenant API: it loads and saves the sender settings,
 * lists payable items of the chosen kind as checkboxes, then validates or creates a batch from the
 * ticked ones. Generated batches are listed with download, confirm-sent and cancel actions, and a
 * separate section proposes vendor bank details and lists the pending ones for approval or
 * rejection. The constructor starts ChargerAsync without awaiting it; that call fills the
 * settings, batches, alerts and vendor combo in that order. _cases and _genreCandidats hold the
 * current selection that Demande reads, and Appeler refreshes the lists after each server action.
 * Every handler reports exceptions in _statut.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Paiements EFT (norme CPA 005) pour les modules Fournisseurs et Paie.
/// Le logiciel ne transmet jamais rien à la banque : il génère le fichier à déposer sur le portail bancaire,
/// enregistre l'envoi confirmé, et ne marque les factures payées qu'à ce moment-là.
/// Génération, dépôt, confirmation sont trois actes distincts ; chaque fichier est exclusif.</summary>
public sealed class EftPaymentsView : UserControl
{
    /// <summary>
    /// One API client per view, built from AppState.Current when the view is constructed.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Status line shared by every handler: it receives success messages, validation messages and
    /// the text of every caught exception.
    /// </summary>
    private readonly TextBlock _statut = new() { Opacity = 0.9, TextWrapping = TextWrapping.Wrap };
    /// <summary>
    /// Shows the server's "warning" value from the settings response, whether or not the settings
    /// are configured.
    /// </summary>
    private readonly TextBlock _avis = new() { TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.75 };

    // --- paramètres de l'expéditeur
    private readonly TextBox _orig = ModuleUi.Champ("ID d'expéditeur (10 car. max.) *", 210);
    private readonly TextBox _dest = ModuleUi.Champ("Centre de destination (5 chiffres) *", 230);
    private readonly TextBox _centre = ModuleUi.Champ("Centre de l'expéditeur (5 chiffres) *", 240);
    private readonly TextBox _court = ModuleUi.Champ("Nom court *", 150);
    private readonly TextBox _long = ModuleUi.Champ("Nom long *", 240);
    private readonly TextBox _instRet = ModuleUi.Champ("Institution de retour (9 chiffres) *", 240);
    private readonly TextBox _cptRet = ModuleUi.Champ("Compte de retour", 170);
    private readonly TextBox _user = ModuleUi.Champ("ID utilisateur", 130);
    private readonly TextBox _fonds = ModuleUi.Champ("Date des fonds AAAA-MM-JJ", 190);
    /// <summary>
    /// Shared by two actions: its text is sent as the reason when cancelling a batch and when
    /// rejecting bank details, and Appeler clears it after any successful call.
    /// </summary>
    private readonly TextBox _raison = ModuleUi.Champ("Motif d'annulation / de refus", 260);

    // --- coordonnées bancaires fournisseur
    private readonly TextBox _inst = ModuleUi.Champ("Institution (3 chiffres) *", 190);
    private readonly TextBox _transit = ModuleUi.Champ("Transit (5 chiffres) *", 170);
    private readonly TextBox _compte = ModuleUi.Champ("Compte *", 160);

    // --- sélection
    private readonly ComboBox _devise = new() { Width = 90 };
    private readonly ComboBox _type = new() { Width = 220 };
    private readonly ComboBox _fournisseur = new() { Width = 300 };
    private readonly StackPanel _candidats = new() { Spacing = 2 };
    /// <summary>
    /// Pairs each candidate id with its checkbox; Demande keeps the ids whose box is checked. It is
    /// cleared together with _candidats so the two always describe the same list.
    /// </summary>
    private readonly List<(Guid Id, CheckBox Case)> _cases = new();
    private readonly StackPanel _lots = new() { Spacing = 3 };
    private readonly StackPanel _alertes = new() { Spacing = 3 };
    private readonly StackPanel _resultat = new() { Spacing = 2 };
    /// <summary>
    /// Index-aligned with the items of _fournisseur: OnPropose uses the combo's SelectedIndex to
    /// find the vendor Id here.
    /// </summary>
    private List<(Guid Id, string Nom)> _fournisseurs = new();
    /// <summary>
    /// Kind the current checkboxes were loaded for; it starts as "vendors" to match the default
    /// type index 0.
    /// </summary>
    private string _genreCandidats = "vendors";

    public EftPaymentsView()
    {
        // Index 0 is CAD and index 1 is USD; ChargerAsync relies on this order when it maps the
        // stored currency back.
        _devise.ItemsSource = new[] { "CAD", "USD" };
        _devise.SelectedIndex = 0;
        _type.ItemsSource = new[] { "Factures fournisseurs", "Paie" };
        _type.SelectedIndex = 0;
        // Defaults the funds date to tomorrow, written in the same invariant yyyy-MM-dd format
        // that Demande parses exactly.
        _fonds.Text = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        var root = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Left };
        root.Children.Add(ModuleUi.Titre("Paiements EFT"));
        root.Children.Add(ModuleUi.Note(
            "Génère le fichier de paiements (norme CPA 005 de Paiements Canada) à déposer sur le portail de votre banque. Le logiciel ne transmet rien à la banque : les factures ne sont marquées payées qu'à votre confirmation de l'envoi. Un fichier envoyé ne peut plus être annulé."));
        root.Children.Add(_avis);
        root.Children.Add(_statut);

        root.Children.Add(ModuleUi.Titre("Paramètres de l'expéditeur"));
        root.Children.Add(ModuleUi.Ligne(Etiquette("ID d'expéditeur (fourni par la banque)", _orig), Etiquette("Centre de destination", _dest), Etiquette("Centre de l'expéditeur", _centre)));
        root.Children.Add(ModuleUi.Ligne(Etiquette("Nom court", _court), Etiquette("Nom long", _long), Etiquette("ID utilisateur", _user), Etiquette("Devise", _devise)));
        root.Children.Add(ModuleUi.Ligne(Etiquette("Institution de retour", _instRet), Etiquette("Compte de retour", _cptRet),
            ModuleUi.Bouton("Enregistrer les paramètres", OnSaveSettings, primaire: true)));

        root.Children.Add(ModuleUi.Titre("Nouveau fichier"));
        root.Children.Add(ModuleUi.Ligne(_type, _fonds,
            ModuleUi.Bouton("Afficher les éléments à payer", OnCandidats),
            ModuleUi.Bouton("Valider la sélection", OnPreview),
            ModuleUi.Bouton("Générer le fichier", OnCreate, primaire: true)));
        root.Children.Add(_candidats);
        root.Children.Add(_resultat);

        root.Children.Add(ModuleUi.Titre("Fichiers générés"));
        root.Children.Add(ModuleUi.Ligne(_raison));
        root.Children.Add(_lots);

        root.Children.Add(ModuleUi.Titre("Coordonnées bancaires des fournisseurs"));
        root.Children.Add(ModuleUi.Note("Toute nouvelle coordonnée ou tout changement doit être approuvé par DEUX administrateurs différents (jamais celui qui l'a saisie) avant d'être utilisée. Le numéro de compte n'est jamais réaffiché en entier."));
        root.Children.Add(ModuleUi.Ligne(_fournisseur, _inst, _transit, _compte,
            ModuleUi.Bouton("Proposer ces coordonnées", OnPropose, primaire: true)));
        root.Children.Add(_alertes);

        Content = new ScrollViewer { Content = root };
        // Fire-and-forget: ChargerAsync catches its own exceptions and writes them to _statut.
        _ = ChargerAsync();
    }

    private static string Txt(JsonElement e, string p) => PaiementsFmt.Txt(e, p);

    /// <summary>
    /// Stacks a small dimmed label above a field so that each field in a ModuleUi.Ligne row carries
    /// its caption.
    /// </summary>
    private static Control Etiquette(string libelle, Control champ)
    {
        var box = new StackPanel { Spacing = 2 };
        box.Children.Add(new TextBlock { Text = libelle, FontSize = 11, Opacity = 0.7 });
        box.Children.Add(champ);
        return box;
    }

    // ------------------------------------------------------------- chargement

    private async System.Threading.Tasks.Task ChargerAsync()
    {
        try
        {
            var sets = await _api.GetTenantAsync<JsonElement>("eft/settings");
            // Uses "settings" only when it is a JSON object; otherwise s stays a default
            // JsonElement.
            var s = sets.TryGetProperty("settings", out var v) && v.ValueKind == JsonValueKind.Object ? v : default;
            // Fields are filled only when "configured" is literally JSON true, so an unconfigured
            // tenant leaves the inputs as they are.
            if (sets.TryGetProperty("configured", out var c) && c.ValueKind == JsonValueKind.True)
            {
                _orig.Text = Txt(s, "originatorId");
                _dest.Text = Txt(s, "destinationDataCentre");
                _centre.Text = Txt(s, "originatorDataCentre");
                _court.Text = Txt(s, "shortName");
                _long.Text = Txt(s, "longName");
                _instRet.Text = Txt(s, "returnInstitutionId");
                _user.Text = Txt(s, "userId");
                _devise.SelectedIndex = Txt(s, "currency") == "USD" ? 1 : 0;
                // The return account number is never written back into the box; only the
                // placeholder changes, telling the user that an empty value keeps the stored
                // account.
                _cptRet.PlaceholderText = s.TryGetProperty("returnAccountSet", out var rs) && rs.ValueKind == JsonValueKind.True
                    ? "Compte de retour (déjà enregistré ; vide = inchangé)" : "Compte de retour";
            }
            _avis.Text = Txt(sets, "warning");

            // Batches and alerts load inside the same try, so a failure in either stops the vendor
            // list from loading.
            await ChargerLotsAsync();
            await ChargerAlertesAsync();

            var liste = await _api.GetTenantAsync<List<JsonElement>>("vendors/lookup?take=50") ?? new();
            // Each vendor id goes through Guid.Parse; a value that is not a GUID throws and the
            // whole load ends in the catch.
            _fournisseurs = liste.Select(x => (Guid.Parse(Txt(x, "id")), Txt(x, "name"))).ToList();
            _fournisseur.ItemsSource = _fournisseurs.Select(x => x.Nom).ToList();
            // Picks the first vendor only when nothing is selected yet.
            if (_fournisseurs.Count > 0 && _fournisseur.SelectedIndex < 0) _fournisseur.SelectedIndex = 0;
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnSaveSettings(object? s, RoutedEventArgs e)
    {
        try
        {
            // Sends every field as typed; currency falls back to "CAD" when no item is selected.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, "eft/settings", new
            {
                originatorId = _orig.Text, destinationDataCentre = _dest.Text, originatorDataCentre = _centre.Text,
                shortName = _court.Text, longName = _long.Text, returnInstitutionId = _instRet.Text,
                returnAccountNumber = _cptRet.Text, userId = _user.Text,
                currency = _devise.SelectedItem as string ?? "CAD"
            });
            // Clears the return account after a successful save so the number does not stay on
            // screen; the reload then updates the placeholder.
            _cptRet.Text = "";
            _statut.Text = "Paramètres enregistrés.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Type index 1 maps to "payroll"; any other index maps to "vendors".
    /// </summary>
    private string Genre => _type.SelectedIndex == 1 ? "payroll" : "vendors";

    private async void OnCandidats(object? s, RoutedEventArgs e) => await ChargerCandidatsAsync();

    private async System.Threading.Tasks.Task ChargerCandidatsAsync()
    {
        try
        {
            // Clears the previous preview result as well, since it no longer matches a freshly
            // loaded list.
            _candidats.Children.Clear(); _cases.Clear(); _resultat.Children.Clear();
            // Records the kind at load time so that a later change of the type combo cannot send
            // these ids under the other kind.
            _genreCandidats = Genre;
            var liste = await _api.GetTenantAsync<List<JsonElement>>("eft/candidates?kind=" + Genre) ?? new();
            if (liste.Count == 0) _candidats.Children.Add(ModuleUi.Note(Genre == "payroll"
                ? "Aucune fiche de paie approuvée à payer." : "Aucune facture fournisseur approuvée à payer."));
            foreach (var c in liste)
            {
                string blocage = Txt(c, "blocked");
                // An item is selectable only when its "blocked" text is empty; a blocked item is
                // shown disabled with " — bloqué : " and the reason appended after its label,
                // amount and date.
                var ck = new CheckBox { IsEnabled = blocage == "", Content = $"{Txt(c, "label")} — {PaiementsFmt.Argent(PaiementsFmt.Dec(c, "amount"))} — {PaiementsFmt.Date(Txt(c, "date"))}" + (blocage != "" ? $" — bloqué : {blocage}" : "") };
                _cases.Add((Guid.Parse(Txt(c, "id")), ck));
                _candidats.Children.Add(ck);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Builds the request body shared by preview and create, or returns null with a message in
    /// erreur. It checks that at least one box is ticked, then that the funds date matches
    /// yyyy-MM-dd exactly; a value written with slashes fails.
    /// </summary>
    private object? Demande(out string? erreur)
    {
        erreur = null;
        var ids = _cases.Where(c => c.Case.IsChecked == true).Select(c => c.Id).ToList();
        if (ids.Count == 0) { erreur = "Cochez au moins un élément à payer."; return null; }
        if (!DateTime.TryParseExact((_fonds.Text ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fonds)) { erreur = "Date des fonds invalide (AAAA-MM-JJ)."; return null; }
        // The kind comes from _genreCandidats, not the current Genre, so the ids are always sent
        // with the kind they were listed under.
        return new { kind = _genreCandidats, ids, fundsDate = fonds };
    }

    private async void OnPreview(object? s, RoutedEventArgs e)
    {
        var demande = Demande(out var erreur);
        if (demande == null) { _statut.Text = erreur ?? ""; return; }
        try
        {
            // Posts the same body that OnCreate posts, so a valid preview tests exactly what
            // "Générer le fichier" would send.
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "eft/batches/preview", demande);
            _resultat.Children.Clear();
            // The selection counts as valid only when "valid" is JSON true; a missing property
            // counts as invalid.
            bool ok = r.TryGetProperty("valid", out var v) && v.ValueKind == JsonValueKind.True;
            _resultat.Children.Add(new TextBlock
            {
                Text = ok ? $"Sélection valide : {Txt(r, "count")} paiement(s), total {PaiementsFmt.Cents(PaiementsFmt.Dec(r, "totalCents"))}."
                          : "La sélection ne passe pas la validation :",
                FontWeight = FontWeight.SemiBold,
                Foreground = ok ? Brushes.SeaGreen : Brushes.Firebrick, TextWrapping = TextWrapping.Wrap
            });
            // Individual error strings are listed only for an invalid result, each as its own red
            // bullet line.
            if (!ok && r.TryGetProperty("errors", out var ers))
                foreach (var er in ers.EnumerateArray())
                    _resultat.Children.Add(new TextBlock { Text = "• " + er.GetString(), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Firebrick });
            // Clears any earlier status, because the verdict is now shown in _resultat.
            _statut.Text = "";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnCreate(object? s, RoutedEventArgs e)
    {
        var demande = Demande(out var erreur);
        if (demande == null) { _statut.Text = erreur ?? ""; return; }
        try
        {
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "eft/batches", demande);
            // The message reminds the user of the three separate steps: download the file, upload
            // it at the bank, then confirm the upload.
            _statut.Text = $"Fichier n° {Txt(r, "fileCreationNumber")} généré : {Txt(r, "count")} paiement(s), total {PaiementsFmt.Cents(PaiementsFmt.Dec(r, "totalCents"))}. Téléchargez-le ci-dessous, déposez-le à la banque, puis confirmez l'envoi.";
            // Reloads the candidates and the batch list so the screen shows the new batch;
            // reloading candidates also clears the ticks and the preview.
            await ChargerCandidatsAsync();
            await ChargerLotsAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Has no try of its own: exceptions reach the caller's catch, whether that is ChargerAsync,
    /// OnCreate or Appeler.
    /// </summary>
    private async System.Threading.Tasks.Task ChargerLotsAsync()
    {
        _lots.Children.Clear();
        var liste = await _api.GetTenantAsync<List<JsonElement>>("eft/batches") ?? new();
        if (liste.Count == 0) _lots.Children.Add(ModuleUi.Note("Aucun fichier généré."));
        foreach (var l in liste)
        {
            var id = Guid.Parse(Txt(l, "id"));
            string statut = Txt(l, "status");
            var ligne = ModuleUi.Ligne(new Control[]
            {
                new TextBlock { Text = $"N° {Txt(l, "fileCreationNumber")} — {PaiementsFmt.TypeLot(Txt(l, "kind"))} — {Txt(l, "itemCount")} paiement(s) — {PaiementsFmt.Cents(PaiementsFmt.Dec(l, "totalCents"))} — fonds le {PaiementsFmt.Date(Txt(l, "fundsDate"))} — {PaiementsFmt.StatutLot(statut)}" + (Txt(l, "cancelReason") != "" ? $" ({Txt(l, "cancelReason")})" : ""), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 640 }
            });
            // Download is offered for any status except Cancelled, while confirm and cancel appear
            // only while the status is "Generated".
            if (statut != "Cancelled") ligne.Children.Add(ModuleUi.Bouton("Télécharger", async (_, _) => await Telecharger(id, Txt(l, "creationDate"), Txt(l, "fileCreationNumber"))));
            if (statut == "Generated")
            {
                // Each button lambda captures this iteration's id; the foreach variable is fresh
                // on each pass, so every row acts on its own batch.
                ligne.Children.Add(ModuleUi.Bouton("Confirmer l'envoi à la banque", async (_, _) => await Appeler($"eft/batches/{id}/mark-sent", null, "Envoi confirmé : les factures fournisseurs sont payées et comptabilisées."), primaire: true));
                // The cancel reason is read from _raison when the button is clicked, not when the
                // row is built.
                ligne.Children.Add(ModuleUi.Bouton("Annuler le fichier", async (_, _) => await Appeler($"eft/batches/{id}/cancel", new { reason = _raison.Text }, "Fichier annulé : les éléments peuvent être inclus dans un autre fichier.")));
            }
            _lots.Children.Add(ligne);
        }
    }

    private async System.Threading.Tasks.Task Telecharger(Guid id, string dateCreation, string numero)
    {
        try
        {
            var octets = await _api.DownloadTenantAsync($"eft/batches/{id}/file");
            // If the creation date cannot be parsed, today's date is used in the file name
            // instead.
            var date = DateTime.TryParse(dateCreation, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Today;
            // The file name follows EFT-yyyyMMdd-NNNN.txt: creation number "7" becomes 0007, and a
            // number that cannot be parsed gives 0000.
            await ModuleUi.EnregistrerAsync(this, $"EFT-{date:yyyyMMdd}-{(int.TryParse(numero, out var n) ? n : 0):0000}.txt", octets);
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Posts to the route for every batch or bank-detail action, sending an empty object when there
    /// is no body, then reports success and refreshes the screen.
    /// </summary>
    private async System.Threading.Tasks.Task Appeler(string route, object? corps, string succes)
    {
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, route, corps ?? new { });
            _statut.Text = succes;
            // Clears the reason after any success so an old reason is not reused for the next
            // cancel or reject.
            _raison.Text = "";
            await ChargerLotsAsync();
            await ChargerAlertesAsync();
            // Candidates are reloaded only when checkboxes are currently shown, so a list the user
            // never opened is not loaded here.
            if (_cases.Count > 0) await ChargerCandidatsAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Rebuilds the list of pending bank details, each row with approve and reject buttons that go
    /// through Appeler.
    /// </summary>
    private async System.Threading.Tasks.Task ChargerAlertesAsync()
    {
        _alertes.Children.Clear();
        var liste = await _api.GetTenantAsync<List<JsonElement>>("vendor-bank/alerts") ?? new();
        if (liste.Count == 0) _alertes.Children.Add(ModuleUi.Note("Aucune coordonnée bancaire en attente d'approbation."));
        foreach (var a in liste)
        {
            var id = Guid.Parse(Txt(a, "id"));
            // Only the last four digits of the new and current accounts are shown; the current
            // account is mentioned only when the server sends one.
            string resume = $"{Txt(a, "vendor")} — compte se terminant par {Txt(a, "newAccountLast4")}" +
                (Txt(a, "currentAccountLast4") != "" ? $" (actuel : {Txt(a, "currentAccountLast4")})" : "") +
                $" — proposé par {Txt(a, "proposedByEmail")} — approbations : {Txt(a, "approvals")}/2. {Txt(a, "message")}";
            var texte = new TextBlock { Text = resume, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 700 };
            // A change to existing details, flagged by "isChange" being "True", is shown in red.
            if (Txt(a, "isChange") == "True") texte.Foreground = Brushes.Firebrick;
            var ligne = ModuleUi.Ligne(new Control[] { texte });
            ligne.Children.Add(ModuleUi.Bouton("Approuver", async (_, _) => await Appeler($"vendor-bank/{id}/approve", null, "Approbation enregistrée."), primaire: true));
            // The rejection reason is taken from the shared _raison box when the button is
            // clicked.
            ligne.Children.Add(ModuleUi.Bouton("Refuser", async (_, _) => await Appeler($"vendor-bank/{id}/reject", new { reason = _raison.Text }, "Coordonnées refusées.")));
            _alertes.Children.Add(ligne);
        }
    }

    private async void OnPropose(object? s, RoutedEventArgs e)
    {
        // Checks the index against _fournisseurs, since the combo and the list must line up for
        // the Id lookup below.
        if (_fournisseur.SelectedIndex < 0 || _fournisseur.SelectedIndex >= _fournisseurs.Count) { _statut.Text = "Choisissez un fournisseur."; return; }
        // Only blank values are rejected here; the digit counts shown in the field prompts are not
        // checked in this view.
        if (string.IsNullOrWhiteSpace(_inst.Text) || string.IsNullOrWhiteSpace(_transit.Text) || string.IsNullOrWhiteSpace(_compte.Text))
        { _statut.Text = "Institution, transit et compte sont requis."; return; }
        try
        {
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"vendor-bank/{_fournisseurs[_fournisseur.SelectedIndex].Id}",
                new { institutionId = _inst.Text, transitNumber = _transit.Text, accountNumber = _compte.Text });
            // A change of existing details gets a stronger message, telling the user to verify
            // with the vendor through a known number.
            _statut.Text = Txt(r, "isChange") == "True"
                ? "Changement de coordonnées proposé : deux administrateurs doivent l'approuver. Vérifiez auprès du fournisseur par un numéro connu."
                : "Coordonnées proposées : deux administrateurs doivent les approuver.";
            // Empties the three inputs after success so the full account number does not stay
            // visible.
            _inst.Text = _transit.Text = _compte.Text = "";
            await ChargerAlertesAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
