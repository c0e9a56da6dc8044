/*
 * Drives a parent–subsidiary consolidation screen through tenant API endpoints under
 * "consolidation/". The constructor builds three sections (companies, reciprocity rules, report)
 * and starts ChargerAsync without awaiting it. ChargerAsync rebuilds the cached entity list
 * `_ents`, refills the three combo boxes from it and redraws the rules. Every handler that changes
 * server data reloads through ChargerAsync afterwards, so combo indexes keep matching `_ents`. The
 * closing-date box is shared state: snapshot, export and report read it through DateTxt/DateOk,
 * and a successful import overwrites it. API failures end up in `_statut` as text from
 * AccesReserve.Texte.
 */
using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Consolidation « mère ↔ filiales » :
///   1. chaque entreprise exporte sa propre balance de vérification (fichier),
///      à une date de clôture ;
///   2. les fichiers sont importés ici, société par société ;
///   3. le rapport présente écritures d'élimination, balance consolidée
///      et écarts de réciprocité.
///
/// Les comptes de réciprocité sont saisis manuellement ; les intérêts
/// minoritaires ne sont pas calculés.
/// </summary>
public sealed class ConsolidationView : UserControl
{
    /// <summary>
    /// Built once from AppState.Current when the view is created, and used by every request the
    /// view makes.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
    private readonly TextBox _date = ModuleUi.Champ("Date de clôture AAAA-MM-JJ", 190);
    private readonly TextBox _nomSoc = ModuleUi.Champ("Nom de la société liée *", 230);
    private readonly TextBox _part = ModuleUi.Champ("Participation %", 110);
    /// <summary>
    /// Lists only the non-self companies, in `_ents` order; OnImport applies the same filter again
    /// to map the selected index back to a company.
    /// </summary>
    private readonly ComboBox _socImport = new() { Width = 240 };
    /// <summary>
    /// `_a` and `_b` list every company name in `_ents` order, so their SelectedIndex indexes
    /// `_ents` directly.
    /// </summary>
    private readonly ComboBox _a = new() { Width = 220 };
    private readonly ComboBox _b = new() { Width = 220 };
    private readonly TextBox _libelle = ModuleUi.Champ("Libellé (ex. Prêt)", 180);
    private readonly TextBox _cptA = ModuleUi.Champ("Compte A", 90), _cptB = ModuleUi.Champ("Compte B", 90);
    private readonly StackPanel _entites = new() { Spacing = 4 };
    private readonly StackPanel _regles = new() { Spacing = 4 };
    private readonly StackPanel _rapport = new() { Spacing = 4 };
    /// <summary>
    /// Entity cache in server order, replaced on each ChargerAsync; the combos and the rule-name
    /// lookup depend on it.
    /// </summary>
    private List<(Guid Id, string Name, bool IsSelf)> _ents = [];

    public ConsolidationView()
    {
        // Formatted with the invariant culture so the default value passes DateOk.
        _date.Text = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // Ownership defaults to 100 for a new related company.
        _part.Text = "100";
        var panel = new StackPanel
        {
            Margin = new Avalonia.Thickness(32, 24), Spacing = 8,
            MaxWidth = 1150, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
        };
        panel.Children.Add(ModuleUi.Titre("Consolidation"));
        panel.Children.Add(ModuleUi.Note(
            "Sociétés liées d'un même propriétaire. Chaque société vit dans sa propre base : " +
            "exportez sa balance de vérification (fichier), importez-la ici, définissez les " +
            "comptes de réciprocité, puis consultez les éliminations et les états consolidés. " +
            "Les intérêts minoritaires ne sont pas calculés. À valider avec votre CPA."));
        panel.Children.Add(_statut);

        panel.Children.Add(ModuleUi.Ligne(new TextBlock { Text = "Date de clôture :", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center }, _date));

        panel.Children.Add(ModuleUi.Titre("1. Sociétés"));
        panel.Children.Add(ModuleUi.Ligne(_nomSoc, _part,
            ModuleUi.Bouton("Ajouter la société", OnAddEntity, true),
            ModuleUi.Bouton("Lire mon grand livre à cette date", OnSnapshot),
            ModuleUi.Bouton("Exporter ma balance (fichier à donner à la société mère)", OnExport)));
        panel.Children.Add(_entites);
        panel.Children.Add(ModuleUi.Ligne(_socImport,
            ModuleUi.Bouton("Importer la balance d'une société liée (fichier .json)", OnImport)));

        panel.Children.Add(ModuleUi.Titre("2. Règles de réciprocité"));
        panel.Children.Add(ModuleUi.Note(
            "Associez un compte de la société A à son vis-à-vis chez la société B " +
            "(prêt/dette, comptes clients/fournisseurs, ventes/achats, placement/capital)."));
        panel.Children.Add(ModuleUi.Ligne(_libelle, _a, _cptA, _b, _cptB,
            ModuleUi.Bouton("Ajouter la règle", OnAddPair, true)));
        panel.Children.Add(_regles);

        panel.Children.Add(ModuleUi.Titre("3. Rapport consolidé"));
        // The report reads the date at click time, so changing the box and recalculating needs no
        // reload.
        panel.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Calculer", async (_, _) => await RapportAsync(), true)));
        panel.Children.Add(_rapport);

        Content = new ScrollViewer { Content = panel };
        // Fire-and-forget: ChargerAsync catches its own exceptions and reports them in `_statut`.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Missing or null properties give "", strings are returned raw, and other kinds go through
    /// ToString; a JSON true therefore becomes "True", which is what the isSelf checks compare
    /// against.
    /// </summary>
    private static string Txt(JsonElement e, string p)
        => e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString()) : "";

    /// <summary>
    /// A missing property, or a number that does not fit a decimal, yields 0.
    /// </summary>
    private static decimal Dec(JsonElement e, string p)
        => e.TryGetProperty(p, out var v) && v.TryGetDecimal(out var d) ? d : 0m;

    /// <summary>
    /// Uses the fr-CA culture: 1234.5 becomes "1 234,50 $".
    /// </summary>
    private static string Money(decimal d)
        => d.ToString("N2", CultureInfo.GetCultureInfo("fr-CA")) + " $";

    private string DateTxt => (_date.Text ?? "").Trim();

    /// <summary>
    /// Only the exact yyyy-MM-dd form is accepted after trimming, so a single-digit month or day is
    /// rejected.
    /// </summary>
    private bool DateOk => DateTime.TryParseExact(
        DateTxt, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    private async Task ChargerAsync()
    {
        try
        {
            // The response is read into `_ents` before any row is drawn, so the remove callbacks
            // and the combo boxes see the fresh list.
            var ents = await _api.GetTenantAsync<List<JsonElement>>("consolidation/entities") ?? [];
            _ents = ents.Select(x => (Guid.Parse(Txt(x, "id")), Txt(x, "name"),
                Txt(x, "isSelf") == "True")).ToList();
            _entites.Children.Clear();
            foreach (var x in ents)
            {
                var id = Guid.Parse(Txt(x, "id"));
                var self = Txt(x, "isSelf") == "True";
                // Only the first 10 characters (the date part) are shown; a missing or shorter
                // value shows "aucune".
                var derniere = Txt(x, "lastBalanceDate");
                var txt = new TextBlock
                {
                    Text = $"{Txt(x, "name")}{(self ? " (cette entreprise)" : "")} — " +
                           $"participation {Dec(x, "ownershipPercent").ToString("0.##", CultureInfo.GetCultureInfo("fr-CA"))} % — " +
                           $"dernière balance : {(derniere.Length >= 10 ? derniere[..10] : "aucune")}",
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                };
                var ligne = ModuleUi.Ligne(txt);
                // The company running the app has no remove button; only linked companies can be
                // deleted.
                if (!self)
                    ligne.Children.Add(ModuleUi.Bouton("Retirer", async (_, _) =>
                    {
                        // Deletion needs explicit confirmation, because it also drops the
                        // company's rules and imported balances.
                        if (!await ConfirmerSuppression.DemanderAsync(this, "Retirer la société",
                                $"Retirer « {Txt(x, "name")} » et ses règles ? Les balances importées seront perdues.", "Retirer")) return;
                        try { await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"consolidation/entities/{id}"); await ChargerAsync(); }
                        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                    }));
                _entites.Children.Add(ligne);
            }

            var noms = _ents.Select(e => e.Name).ToList();
            _socImport.ItemsSource = _ents.Where(e => !e.IsSelf).Select(e => e.Name).ToList();
            _a.ItemsSource = noms;
            _b.ItemsSource = noms;
            // Defaults apply only when nothing is selected yet. `_b` defaults to the second name,
            // so A and B start out as different companies.
            if (_socImport.SelectedIndex < 0 && _ents.Any(e => !e.IsSelf)) _socImport.SelectedIndex = 0;
            if (_a.SelectedIndex < 0 && noms.Count > 0) _a.SelectedIndex = 0;
            if (_b.SelectedIndex < 0 && noms.Count > 1) _b.SelectedIndex = 1;

            // Rules are fetched after the entities, so Nom can turn their ids into names.
            var rules = await _api.GetTenantAsync<List<JsonElement>>("consolidation/pairs") ?? [];
            _regles.Children.Clear();
            if (rules.Count == 0)
                _regles.Children.Add(ModuleUi.Note("Aucune règle."));
            foreach (var x in rules)
            {
                var id = Guid.Parse(Txt(x, "id"));
                // Compares the Guid's string form with the JSON id. When nothing matches,
                // FirstOrDefault returns the default tuple, whose null Name shows as "?".
                string Nom(string k) => _ents.FirstOrDefault(e => e.Id.ToString() == Txt(x, k)).Name ?? "?";
                var ligne = ModuleUi.Ligne(new TextBlock
                {
                    Text = $"{Txt(x, "label")} : {Nom("entityAId")} {Txt(x, "accountNumberA")}  ↔  {Nom("entityBId")} {Txt(x, "accountNumberB")}",
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                });
                // Unlike removing a company, removing a rule asks for no confirmation.
                ligne.Children.Add(ModuleUi.Bouton("Retirer", async (_, _) =>
                {
                    try
                    {
                        await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"consolidation/pairs/{id}");
                        await ChargerAsync();
                    }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }));
                _regles.Children.Add(ligne);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnAddEntity(object? s, RoutedEventArgs e)
    {
        // Commas become dots before invariant parsing, so "12,5" gives 12.5. No range check is
        // done here.
        var partOk = decimal.TryParse((_part.Text ?? "").Replace(',', '.'), NumberStyles.Number,
            CultureInfo.InvariantCulture, out var part);
        if (!partOk) { _statut.Text = "Participation invalide."; return; }
        try
        {
            // The name is sent as typed, even if empty; the server response decides success.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "consolidation/entities",
                new { name = _nomSoc.Text, ownershipPercent = part });
            // Only the name is cleared, so the ownership value carries over to the next company.
            _nomSoc.Text = ""; _statut.Text = "Société ajoutée."; await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// Lit le grand livre de cette entreprise à la date de clôture.
    private async void OnSnapshot(object? s, RoutedEventArgs e)
    {
        if (!DateOk) { _statut.Text = "Date invalide (AAAA-MM-JJ)."; return; }
        try
        {
            // Asks the server to read this company's ledger at the date; the response's "accounts"
            // field is a count.
            var x = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post,
                $"consolidation/self-snapshot?asOf={DateTxt}");
            _statut.Text = $"Grand livre lu : {Txt(x, "accounts")} comptes au {DateTxt}.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// Exporte la balance de cette entreprise en fichier JSON pour la remise à la mère.
    private async void OnExport(object? s, RoutedEventArgs e)
    {
        if (!DateOk) { _statut.Text = "Date invalide (AAAA-MM-JJ)."; return; }
        try
        {
            // The file name carries the same date that was sent as asOf.
            var bytes = await _api.DownloadTenantAsync($"consolidation/trial-balance-export?asOf={DateTxt}");
            await ModuleUi.EnregistrerAsync(this, $"balance-verification-{DateTxt}.json", bytes);
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// Importe la balance d'une filiale depuis son fichier d'export.
    private async void OnImport(object? s, RoutedEventArgs e)
    {
        // SelectedIndex refers to the non-self subset shown in `_socImport`. An index past the end
        // gives the default tuple.
        var soc = _socImport.SelectedIndex < 0 ? default
            : _ents.Where(e => !e.IsSelf).ElementAtOrDefault(_socImport.SelectedIndex);
        // A Guid.Empty id covers both "nothing selected" and "index not found".
        if (soc.Id == Guid.Empty) { _statut.Text = "Ajoutez d'abord la société liée, puis choisissez-la."; return; }
        var top = TopLevel.GetTopLevel(this);
        // Without a top-level window there is no storage provider, so the import stops silently.
        if (top is null) return;
        var files = await top.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            Title = "Balance de vérification (.json)", AllowMultiple = false,
        });
        // An empty result means the user cancelled the picker.
        if (files.Count == 0) return;
        try
        {
            await using var flux = await files[0].OpenReadAsync();
            // Files over 5,000,000 bytes are refused before any parsing.
            if (flux.Length > 5_000_000) { _statut.Text = "Fichier trop volumineux."; return; }
            using var doc = await JsonDocument.ParseAsync(flux);
            var root = doc.RootElement;
            // Garde-fou : le fichier doit être une balance exportée par CyreNex.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("accounts", out var accounts)
                || accounts.ValueKind != JsonValueKind.Array)
            { _statut.Text = "Ce fichier n'est pas une balance exportée par CyreNex."; return; }
            // Uses the file's asOf when it parses, otherwise the date in the box. If the box is
            // invalid too, DateTime.Parse throws and the catch below reports it.
            var date = root.TryGetProperty("asOf", out var asOf)
                       && DateTime.TryParse(asOf.GetString(), CultureInfo.InvariantCulture,
                           DateTimeStyles.None, out var d0)
                ? d0.Date : DateTime.Parse(DateTxt, CultureInfo.InvariantCulture);
            // Each account becomes a row: type defaults to 0 when absent, and balance defaults to
            // 0 when it is not a decimal number.
            var rows = accounts.EnumerateArray().Select(x => new
            {
                number = Txt(x, "number"), name = Txt(x, "name"),
                type = x.TryGetProperty("type", out var t) ? t.GetInt32() : 0,
                balance = Dec(x, "balance"),
            }).ToList();
            // Rows are posted to the chosen company's import endpoint, together with the resolved
            // date.
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post,
                $"consolidation/entities/{soc.Id}/import", new { asOf = date, accounts = rows });
            // The box is set to the imported date, so a following report uses the same date.
            _date.Text = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // An absent warning shows as an empty string, leaving just the count sentence.
            _statut.Text = $"{Txt(r, "accounts")} comptes importés au {_date.Text}. {Txt(r, "warning")}";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnAddPair(object? s, RoutedEventArgs e)
    {
        // Only checks that both combos have a selection; the same company may be picked twice, and
        // account numbers are not checked here.
        if (_a.SelectedIndex < 0 || _b.SelectedIndex < 0)
        { _statut.Text = "Choisissez les deux sociétés."; return; }
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "consolidation/pairs", new
            {
                label = _libelle.Text,
                entityAId = _ents[_a.SelectedIndex].Id, accountA = _cptA.Text,
                entityBId = _ents[_b.SelectedIndex].Id, accountB = _cptB.Text,
            });
            // The label and account fields are cleared only after the server accepts the rule.
            _libelle.Text = ""; _cptA.Text = ""; _cptB.Text = "";
            _statut.Text = "Règle ajoutée."; await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task RapportAsync()
    {
        if (!DateOk) { _statut.Text = "Date invalide (AAAA-MM-JJ)."; return; }
        try
        {
            // Each section below is read with GetProperty, so a response missing any section
            // throws and is shown in the status line.
            var r = await _api.GetTenantAsync<JsonElement>($"consolidation/report?asOf={DateTxt}");
            // The old report is cleared only after the response arrives, so a failed request
            // leaves the previous report on screen.
            _rapport.Children.Clear();
            // Companies with no balance at the date are listed in red before the totals.
            foreach (var m in r.GetProperty("missingEntities").EnumerateArray())
                _rapport.Children.Add(new TextBlock
                {
                    Text = $"Aucune balance à cette date pour : {m.GetString()}",
                    Foreground = Avalonia.Media.Brushes.Firebrick,
                });
            foreach (var w in r.GetProperty("warnings").EnumerateArray())
                _rapport.Children.Add(new TextBlock { Text = w.GetString(), Foreground = Avalonia.Media.Brushes.Firebrick, TextWrapping = Avalonia.Media.TextWrapping.Wrap });

            // Category totals for the consolidated statements; "ecart" is the balance-sheet gap.
            var st = r.GetProperty("statements");
            _rapport.Children.Add(new TextBlock
            {
                Text = $"Actif {Money(Dec(st, "actif"))} · Passif {Money(Dec(st, "passif"))} · Avoir {Money(Dec(st, "avoir"))} · Revenus {Money(Dec(st, "revenus"))} · Charges {Money(Dec(st, "charges"))} · Résultat net {Money(Dec(st, "resultatNet"))} · Écart de bilan {Money(Dec(st, "ecart"))}",
                FontWeight = Avalonia.Media.FontWeight.SemiBold, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            });

            _rapport.Children.Add(ModuleUi.Titre("Écritures d'élimination"));
            // Each elimination entry shows its label and amount, then one line per company account
            // with its debit and credit.
            var elims = r.GetProperty("eliminations").EnumerateArray().ToList();
            if (elims.Count == 0)
                _rapport.Children.Add(ModuleUi.Note("Aucune élimination."));
            foreach (var el in elims)
            {
                _rapport.Children.Add(new TextBlock { Text = $"{Txt(el, "libelle")} — {Money(Dec(el, "montant"))}", FontWeight = Avalonia.Media.FontWeight.SemiBold });
                foreach (var l in el.GetProperty("lines").EnumerateArray())
                    _rapport.Children.Add(ModuleUi.Note($"   {Txt(l, "entity")} · compte {Txt(l, "account")} · débit {Money(Dec(l, "debit"))} · crédit {Money(Dec(l, "credit"))}"));
            }

            var ecarts = r.GetProperty("reciprocityGaps").EnumerateArray().ToList();
            // This heading appears only when gaps exist, whereas an empty eliminations list still
            // shows "Aucune élimination.".
            if (ecarts.Count > 0)
            {
                _rapport.Children.Add(ModuleUi.Titre("Écarts de réciprocité à expliquer"));
                foreach (var g in ecarts)
                    _rapport.Children.Add(new TextBlock { Text = $"{Txt(g, "libelle")} : A {Money(Dec(g, "soldeA"))}, B {Money(Dec(g, "soldeB"))}, différence {Money(Dec(g, "difference"))}. {Txt(g, "raison")}", TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            }

            _rapport.Children.Add(ModuleUi.Titre("Balance consolidée"));
            // Each account shows its balance before eliminations, the eliminated amount and the
            // consolidated result, with debits positive and credits negative.
            foreach (var x in r.GetProperty("trialBalance").EnumerateArray())
                _rapport.Children.Add(ModuleUi.Note($"{Txt(x, "compte")}  {Txt(x, "nom")} — avant {Money(Dec(x, "avantElimination"))} · éliminations {Money(Dec(x, "eliminations"))} · consolidé {Money(Dec(x, "consolide"))}  (débit +, crédit −)"));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
