using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Politique de dépenses modifiable : l'administrateur écrit les règles de l'entreprise (plafonds
/// par dépense, plafond mensuel, seuils d'approbation et de reçu, par catégorie, par rôle, fins de
/// semaine, doublons), juge les écarts signalés et produit un rapport de conformité.
/// </summary>
public sealed partial class ExpensePolicyDialog : Window
{
    private readonly TenantApiClient _api;
    /// <summary>
    /// Gates every editing control: when false, only the rule list is built and loaded, and the
    /// queue is never fetched by ChargerToutAsync.
    /// </summary>
    private readonly bool _admin;
    /// <summary>
    /// Single status line shared by all actions; each writer sets both text and colour, Firebrick
    /// for errors and SeaGreen for success, so a stale colour never remains.
    /// </summary>
    private readonly TextBlock _statut = new() { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap };

    public Task LoadedTask { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Any exception from the action is swallowed into the status line rather than rethrown, so the
    /// awaiting caller always completes normally; the steps inside the action after the failing
    /// call are skipped.
    /// </summary>
    private async Task GuardAsync(Func<Task> action)
    {
        try { await action(); }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); _statut.Foreground = Brushes.Firebrick; }
    }

    /// <summary>
    /// Each load has its own guard, so a failure loading the rules still lets the queue load for an
    /// admin.
    /// </summary>
    private async Task ChargerToutAsync()
    {
        await GuardAsync(ChargerReglesAsync);
        if (_admin)
        {
            await GuardAsync(ChargerFileAsync);
        }
    }

    /// <summary>
    /// Returns "" for an absent or null property; strings come back unquoted and other kinds as
    /// their text, so a number 250.5 yields "250.5".
    /// </summary>
    private static string T(JsonElement e, string p) =>
        e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString())
            : "";

    /// <summary>
    /// Yields 0 when the property is missing or is not a JSON number, so an amount sent as a string
    /// reads as zero.
    /// </summary>
    private static decimal N(JsonElement e, string p) =>
        e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;

    /// <summary>
    /// Missing or non-number gives 0; a number that does not fit an Int32 makes GetInt32 throw,
    /// which the enclosing guard reports.
    /// </summary>
    private static int I(JsonElement e, string p) =>
        e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;

    // ------------------------------------------------------------ page des règles

    private static readonly (string Valeur, string Libelle)[] Categories =
    [
        ("", "Toutes les catégories"), ("Rent", "Loyer"), ("Utilities", "Services publics"),
        ("OfficeSupplies", "Fournitures de bureau"), ("Software", "Logiciels"), ("Travel", "Voyages"),
        ("Meals", "Repas"), ("Marketing", "Marketing"), ("Professional", "Honoraires professionnels"),
        ("Equipment", "Équipement"), ("Insurance", "Assurances"), ("Bank", "Frais bancaires"), ("Other", "Autre")
    ];

    /// <summary>
    /// Index 0 has an empty value meaning no restriction; CorpsRegle sends it as null, and Charger
    /// falls back to it for unknown values.
    /// </summary>
    private static readonly (string Valeur, string Libelle)[] Roles =
    [
        ("", "Tous les rôles"), ("User", "Utilisateur"), ("Admin", "Administrateur"), ("Owner", "Propriétaire")
    ];

    /// <summary>
    /// Rebuilt from scratch on every ChargerReglesAsync call.
    /// </summary>
    private readonly StackPanel _regles = new() { Spacing = 6 };
    private readonly TextBox _nom = new() { Width = 200, PlaceholderText = "Nom de la règle" };
    private readonly TextBox _plafond = new() { Width = 120, PlaceholderText = "Plafond $" };
    private readonly TextBox _mensuel = new() { Width = 120, PlaceholderText = "Mensuel $" };
    private readonly TextBox _recu = new() { Width = 120, PlaceholderText = "Reçu requis $" };
    private readonly TextBox _appro = new() { Width = 120, PlaceholderText = "Approbation $" };
    /// <summary>
    /// Items are the labels in array order, so SelectedIndex is also the position in Categories
    /// used to recover the value.
    /// </summary>
    private readonly ComboBox _categorie = new() { Width = 190, ItemsSource = Categories.Select(c => c.Libelle).ToList(), SelectedIndex = 0 };
    private readonly ComboBox _role = new() { Width = 150, ItemsSource = Roles.Select(c => c.Libelle).ToList(), SelectedIndex = 0 };
    private readonly CheckBox _weekend = new() { Content = "Hors semaine", IsChecked = false };
    private readonly CheckBox _doublon = new() { Content = "Doublons", IsChecked = false };
    private readonly CheckBox _actif = new() { Content = "En vigueur", IsChecked = true };
    /// <summary>
    /// Null means the form creates a rule (POST); Charger sets the rule id so the next save updates
    /// it (PUT).
    /// </summary>
    private Guid? _edition;

    /// <summary>
    /// The form and its buttons are added only for admins; the list of rules is shown to everyone.
    /// </summary>
    private Control PageRegles()
    {
        var page = new StackPanel { Margin = new Thickness(0, 12), Spacing = 8, MaxWidth = 960, HorizontalAlignment = HorizontalAlignment.Left };

        if (_admin)
        {
            page.Children.Add(ModuleUi.Titre("Règle"));
            page.Children.Add(ModuleUi.Ligne(_nom, _categorie, _role));
            page.Children.Add(ModuleUi.Ligne(_plafond, _mensuel, _recu, _appro));
            page.Children.Add(ModuleUi.Ligne(_weekend, _doublon, _actif));
            page.Children.Add(ModuleUi.Note("Les montants s'entendent taxes comprises, en dollars canadiens. Laissez un champ vide pour ne pas contrôler ce point. Une dépense en devise étrangère n'est pas comparée aux seuils en dollars."));
            page.Children.Add(ModuleUi.Ligne(
                ModuleUi.Bouton("Enregistrer la règle", async (_, _) => await GuardAsync(EnregistrerRegleAsync), primaire: true),
                ModuleUi.Bouton("Nouvelle règle", (_, _) => ReinitialiserRegle()),
                _modele));
        }

        page.Children.Add(ModuleUi.Titre("Règles en vigueur"));
        page.Children.Add(_regles);
        return page;
    }

    private async Task ChargerReglesAsync()
    {
        // A null response is treated as an empty list.
        var regles = await _api.GetTenantAsync<List<JsonElement>>("expenses/policy/rules") ?? [];

        _regles.Children.Clear();
        // The template control appears only to an admin when no rule exists yet.
        _modele.IsVisible = _admin && regles.Count == 0;

        if (regles.Count == 0)
        {
            _regles.Children.Add(ModuleUi.Note(_admin
                ? "Aucune règle pour l'instant : toutes les dépenses sont acceptées. Installez les règles de départ ou créez la vôtre."
                : "Aucune règle de dépenses n'est en vigueur."));
        }

        foreach (var r in regles)
        {
            // A missing id gives "", which Guid.Parse rejects; the guard then reports it and rows
            // already added stay on screen.
            var id = Guid.Parse(T(r, "id"));
            var actif = r.GetProperty("isActive").GetBoolean();
            // Clone gives a copy that outlives the response's JsonDocument, so the button handlers
            // can still read it when clicked later.
            var snap = r.Clone();

            var ligne = ModuleUi.Ligne(new TextBlock
            {
                Text = $"{T(r, "name")}{(actif ? "" : " (SUSPENDUE)")} — {PolitiqueDepensesUi.ResumeRegle(r)}",
                VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 640,
                Opacity = actif ? 1 : 0.55
            });

            if (_admin)
            {
                // Editing loads the snapshot into the form and sets _edition, switching the save
                // button to update mode.
                ligne.Children.Add(ModuleUi.Bouton("Modifier", (_, _) => Charger(snap)));
                ligne.Children.Add(ModuleUi.Bouton(actif ? "Suspendre" : "Réactiver", async (_, _) =>
                    await GuardAsync(async () =>
                    {
                        // CorpsRegle reads the form, so loading the snapshot first makes the PUT
                        // resend this rule's own values with only isActive flipped; any unsaved
                        // draft in the form is overwritten.
                        Charger(snap);
                        var corps = CorpsRegle(actifForce: !actif);
                        await _api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"expenses/policy/rules/{id}", corps);
                        // After the toggle the form returns to create mode, then both lists are
                        // reloaded from the server.
                        ReinitialiserRegle();
                        await ChargerReglesAsync();
                        await ChargerFileAsync();
                    })));
                ligne.Children.Add(ModuleUi.Bouton("Supprimer", async (_, _) =>
                    await GuardAsync(async () =>
                    {
                        await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"expenses/policy/rules/{id}", null);
                        // The form is cleared only when the deleted rule is the one being edited,
                        // so a draft of another rule survives.
                        if (_edition == id) { ReinitialiserRegle(); }
                        await ChargerReglesAsync();
                        await ChargerFileAsync();
                    })));
            }
            _regles.Children.Add(ligne);
        }
    }

    /// <summary>
    /// Restores the create-mode defaults, matching the field initialisers, including the active box
    /// checked.
    /// </summary>
    private void ReinitialiserRegle()
    {
        _edition = null;
        _nom.Text = "";
        _plafond.Text = _mensuel.Text = _recu.Text = _appro.Text = "";
        _categorie.SelectedIndex = 0;
        _role.SelectedIndex = 0;
        _weekend.IsChecked = false;
        _doublon.IsChecked = false;
        _actif.IsChecked = true;
    }

    private string Montant(decimal? v) =>
        v is null ? "" : v.Value.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("fr-CA"));

    private void Charger(JsonElement r)
    {
        _edition = Guid.Parse(T(r, "id"));
        _nom.Text = T(r, "name");
        // FindIndex returns -1 for an unknown value and Math.Max maps it to index 0; a null
        // category reads as "", which matches index 0 directly.
        _categorie.SelectedIndex = Math.Max(0, Array.FindIndex(Categories, c => c.Valeur == T(r, "category")));
        _role.SelectedIndex = Math.Max(0, Array.FindIndex(Roles, c => c.Valeur == T(r, "roleName")));
        // T returns the raw JSON number with a dot, shown here with a comma (250.5 becomes
        // "250,5"); null or absent gives an empty box, meaning the point is not checked.
        _plafond.Text = T(r, "maxPerExpense").Replace('.', ',');
        _mensuel.Text = T(r, "monthlyCap").Replace('.', ',');
        _recu.Text = T(r, "receiptRequiredAbove").Replace('.', ',');
        _appro.Text = T(r, "approvalAbove").Replace('.', ',');
        // GetProperty throws if the flag is absent and GetBoolean throws if it is not a boolean;
        // both end in the caller's guard.
        _weekend.IsChecked = r.GetProperty("flagWeekend").GetBoolean();
        _doublon.IsChecked = r.GetProperty("flagDuplicate").GetBoolean();
        _actif.IsChecked = r.GetProperty("isActive").GetBoolean();
    }

    /// <summary>
    /// Builds the request body from the form; its property names match the fields Charger reads
    /// back.
    /// </summary>
    private object CorpsRegle(bool? actifForce = null)
    {
        var nom = _nom.Text?.Trim() ?? "";
        // The empty "all" value is sent as null so the rule is not restricted to one category or
        // role.
        var categorie = Categories[Math.Max(0, _categorie.SelectedIndex)].Valeur is { Length: > 0 } v ? v : null;
        var role = Roles[Math.Max(0, _role.SelectedIndex)].Valeur is { Length: > 0 } r ? r : null;

        // Each amount goes through LireMontant with its field label; an exception from it stops
        // the save inside GuardAsync before any request is sent.
        var plafond = PolitiqueDepensesUi.LireMontant(_plafond.Text, "Plafond par dépense");
        var mensuel = PolitiqueDepensesUi.LireMontant(_mensuel.Text, "Plafond mensuel");
        var recu = PolitiqueDepensesUi.LireMontant(_recu.Text, "Reçu obligatoire au-dessus de");
        var appro = PolitiqueDepensesUi.LireMontant(_appro.Text, "Approbation au-dessus de");

        // actifForce overrides the active checkbox and is passed only by the suspend/reactivate
        // button.
        return new
        {
            name = nom,
            category = categorie,
            roleName = role,
            maxPerExpense = plafond,
            monthlyCap = mensuel,
            receiptRequiredAbove = recu,
            approvalAbove = appro,
            flagWeekend = _weekend.IsChecked ?? false,
            flagDuplicate = _doublon.IsChecked ?? false,
            isActive = actifForce ?? (_actif.IsChecked ?? false)
        };
    }

    private async Task EnregistrerRegleAsync()
    {
        var corps = CorpsRegle();
        // _edition alone decides between creating and updating.
        var reponse = _edition is null
            ? await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "expenses/policy/rules", corps)
            : await _api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"expenses/policy/rules/{_edition}", corps);

        // The name shown comes from the server's response, not from the form.
        _statut.Text = $"Règle « {T(reponse, "name")} » enregistrée. Les dépenses des 90 derniers jours ont été réévaluées.";
        _statut.Foreground = Brushes.SeaGreen;
        // The form is reset only after the request succeeds, so a failed save leaves the input for
        // correction.
        ReinitialiserRegle();
        await ChargerReglesAsync();
        if (_admin)
        {
            await ChargerFileAsync();
        }
    }

    /// <summary>
    /// Posts an empty body to the template endpoint; reloading afterwards hides the template
    /// control once the list is no longer empty.
    /// </summary>
    private async Task InstallerModeleAsync()
    {
        await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "expenses/policy/rules/template", new { });
        _statut.Text = "Règles de départ installées : modifiez-les ou supprimez-les selon votre entreprise.";
        _statut.Foreground = Brushes.SeaGreen;
        await ChargerReglesAsync();
        if (_admin)
        {
            await ChargerFileAsync();
        }
    }

    // -------------------------------------------------- file de revue et rapport

    private static readonly (string Valeur, string Libelle)[] Filtres =
    [
        ("open", "À examiner"), ("rejected", "Rejetés"), ("approved", "Approuvés"), ("all", "Tous")
    ];

    /// <summary>
    /// The selected index picks the Filtres value sent as the status query parameter.
    /// </summary>
    private readonly ComboBox _filtreFile = new() { Width = 200, ItemsSource = Filtres.Select(f => f.Libelle).ToList(), SelectedIndex = 0 };
    /// <summary>
    /// One note box serves every row; it is read when a row is judged and cleared after a
    /// successful review.
    /// </summary>
    private readonly TextBox _note = new() { Width = 480, PlaceholderText = "Note du gestionnaire (optionnelle pour approuver, requise pour rejeter)" };
    private readonly StackPanel _file = new() { Spacing = 6 };

    private Control PageFile()
    {
        // The page offers manual refresh and a twelve-month re-evaluation above the shared note
        // and the list of findings.
        var page = new StackPanel { Margin = new Thickness(0, 12), Spacing = 8, MaxWidth = 960, HorizontalAlignment = HorizontalAlignment.Left };

        page.Children.Add(ModuleUi.Ligne(
            _filtreFile,
            ModuleUi.Bouton("↻ Actualiser", async (_, _) => await GuardAsync(ChargerFileAsync)),
            ModuleUi.Bouton("Réévaluer les 12 derniers mois", async (_, _) => await GuardAsync(ReevaluerAsync))));
        page.Children.Add(ModuleUi.Note("Approuver autorise la comptabilisation de la dépense (consigné au journal d'audit). Rejeter la laisse en brouillon et prévient son créateur avec votre note. Vous ne pouvez pas juger votre propre dépense."));
        page.Children.Add(ModuleUi.Ligne(_note));
        page.Children.Add(_file);
        return page;
    }

    private async Task ChargerFileAsync()
    {
        // The filter is read at load time; index -1 is clamped to the first filter.
        var statut = Filtres[Math.Max(0, _filtreFile.SelectedIndex)].Valeur;

        var liste = await _api.GetTenantAsync<List<JsonElement>>($"expenses/policy/violations?status={statut}") ?? [];

        _file.Children.Clear();
        if (liste.Count == 0)
        {
            _file.Children.Add(ModuleUi.Note(statut == "open"
                ? "Rien à examiner : toutes les dépenses respectent la politique ou ont été jugées."
                : "Aucun constat dans cette catégorie."));
        }

        foreach (var c in liste)
        {
            var id = Guid.Parse(T(c, "id"));
            var etat = T(c, "status");
            // The expense total is captured per row and sent back with the review.
            var total = N(c, "expenseTotal");

            var detail = $"[{PolitiqueDepensesUi.StatutFr(etat)}] {T(c, "message")}\n" +
                         $"   Dépense : {T(c, "expenseDescription")} · {ModuleUi.Jour(T(c, "expenseDate"))} · " +
                         $"{PolitiqueDepensesUi.CategorieFr(T(c, "expenseCategory"))} · {PolitiqueDepensesUi.Argent(N(c, "expenseTotal"))} · " +
                         $"saisie par {T(c, "expenseCreatedBy")}" +
                         (T(c, "reviewedByEmail").Length > 0
                             ? $"\n   Jugé par {T(c, "reviewedByEmail")} le {ModuleUi.Local(T(c, "reviewedAtUtc"))}" +
                               (T(c, "reviewNote").Length > 0 ? $" : {T(c, "reviewNote")}" : "")
                             : "");

            var ligne = ModuleUi.Ligne(new TextBlock { Text = detail, TextWrapping = TextWrapping.Wrap, MaxWidth = 640, VerticalAlignment = VerticalAlignment.Center });
            // Approve is offered for open and rejected findings, Reject only for open ones, so an
            // approved finding has no action and a rejected one can still be approved.
            if (etat != "approved")
            {
                ligne.Children.Add(ModuleUi.Bouton("Approuver", async (_, _) =>
                    await GuardAsync(() => JugerAsync(id, true, total)), primaire: true));
            }
            if (etat == "open")
            {
                ligne.Children.Add(ModuleUi.Bouton("Rejeter", async (_, _) =>
                    await GuardAsync(() => JugerAsync(id, false, total))));
            }
            _file.Children.Add(ligne);
        }
    }

    /// <summary>
    /// Counts missing from the response display as 0; the queue is reloaded afterwards.
    /// </summary>
    private async Task ReevaluerAsync()
    {
        var reponse = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "expenses/policy/evaluate", new { });
        _statut.Text = $"{I(reponse, "evaluees")} dépense(s) réévaluée(s) ; {I(reponse, "nouveauxConstats")} nouveau(x) constat(s).";
        _statut.Foreground = Brushes.SeaGreen;
        await ChargerFileAsync();
    }

    private async Task JugerAsync(Guid id, bool approuver, decimal total)
    {
        var note = _note.Text?.Trim() ?? "";
        // Rejection requires a trimmed note of at least 3 characters, checked before any request:
        // "ok" is refused, "non" accepted; approval may send an empty note.
        if (!approuver && note.Length < 3)
        {
            _statut.Text = "Écrivez une note (au moins 3 caractères) pour rejeter : le créateur doit savoir pourquoi.";
            _statut.Foreground = Brushes.Firebrick;
            return;
        }

        await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"expenses/policy/violations/{id}/review",
            new { approve = approuver, note, expenseTotal = total });

        _statut.Text = approuver ? "Constat approuvé : la dépense peut maintenant être comptabilisée." : "Constat rejeté : le créateur est prévenu.";
        _statut.Foreground = Brushes.SeaGreen;
        // The note is cleared only after the server accepted the review.
        _note.Text = "";
        await ChargerFileAsync();
    }

    private readonly DatePicker _du = new() { Width = 170 };
    private readonly DatePicker _au = new() { Width = 170 };
    private readonly StackPanel _rapport = new() { Spacing = 10 };

    private Control PageRapport()
    {
        var page = new StackPanel { Margin = new Thickness(0, 12), Spacing = 8, MaxWidth = 960, HorizontalAlignment = HorizontalAlignment.Left };

        page.Children.Add(ModuleUi.Ligne(
            new TextBlock { Text = "Du", VerticalAlignment = VerticalAlignment.Center },
            _du,
            new TextBlock { Text = "au", VerticalAlignment = VerticalAlignment.Center },
            _au,
            ModuleUi.Bouton("Produire le rapport", async (_, _) => await GuardAsync(ChargerRapportAsync), primaire: true)));
        page.Children.Add(_rapport);
        return page;
    }

    /// <summary>
    /// Without a picked date the range runs from 1 January of the current year to today; .Date
    /// drops the time so the query carries plain yyyy-MM-dd days.
    /// </summary>
    private async Task ChargerRapportAsync()
    {
        var du = (_du.SelectedDate ?? new DateTimeOffset(new DateTime(DateTime.Today.Year, 1, 1))).Date;
        var au = (_au.SelectedDate ?? new DateTimeOffset(DateTime.Today)).Date;

        var r = await _api.GetTenantAsync<JsonElement>($"expenses/policy/report?from={du:yyyy-MM-dd}&to={au:yyyy-MM-dd}");

        _rapport.Children.Clear();
        // The percentage is the raw JSON number text with its dot replaced by a comma for display.
        _rapport.Children.Add(ModuleUi.Titre($"Conformité : {T(r, "conformitePct").Replace('.', ',')} %"));
        _rapport.Children.Add(new TextBlock
        {
            Text = $"{I(r, "depenses")} dépense(s) pour {PolitiqueDepensesUi.Argent(N(r, "montant"))}. " +
                   $"{I(r, "depensesEnEcart")} en écart ({PolitiqueDepensesUi.Argent(N(r, "montantEnEcart"))}) ; " +
                   $"{I(r, "constatsOuverts")} constat(s) à examiner, {I(r, "constatsApprouves")} approuvé(s), {I(r, "constatsRejetes")} rejeté(s).",
            TextWrapping = TextWrapping.Wrap
        });

        // Each mapper returns one cell per header, in header order; Section builds its grid
        // columns from the header count.
        Section(r, "parRegle", "Écarts par type",
            new[] { "Type", "Constats", "À examiner", "Approuvés", "Rejetés", "Montant des dépenses" },
            e => [T(e, "libelle"), I(e, "constats").ToString(), I(e, "ouverts").ToString(), I(e, "approuves").ToString(), I(e, "rejetes").ToString(), PolitiqueDepensesUi.Argent(N(e, "montantDepenses"))]);

        Section(r, "parEmploye", "Écarts par employé",
            new[] { "Employé", "Dépenses", "Montant", "Hors politique", "Montant hors politique", "Constats" },
            e => [T(e, "employe"), I(e, "depenses").ToString(), PolitiqueDepensesUi.Argent(N(e, "montant")), I(e, "depensesHorsPolitique").ToString(), PolitiqueDepensesUi.Argent(N(e, "montantHorsPolitique")), I(e, "constats").ToString()]);

        // An absent or null cap gives "" from T and is shown as a dash instead of a zero amount.
        Section(r, "parCategorie", "Dépenses et plafonds par catégorie",
            new[] { "Catégorie", "Dépenses", "Total", "Hors politique", "Plafond / dépense", "Plafond mensuel" },
            e => [PolitiqueDepensesUi.CategorieFr(T(e, "categorie")), I(e, "depenses").ToString(), PolitiqueDepensesUi.Argent(N(e, "depense")), $"{I(e, "depensesHorsPolitique")} ({PolitiqueDepensesUi.Argent(N(e, "montantHorsPolitique"))})", T(e, "plafondParDepense").Length > 0 ? PolitiqueDepensesUi.Argent(N(e, "plafondParDepense")) : "—", T(e, "plafondMensuel").Length > 0 ? PolitiqueDepensesUi.Argent(N(e, "plafondMensuel")) : "—"]);
    }

    /// <summary>
    /// GetProperty throws when the key is missing, which ChargerRapportAsync's guard reports; an
    /// empty array shows a note instead of a grid.
    /// </summary>
    private void Section(JsonElement r, string cle, string titre, string[] entetes, Func<JsonElement, string[]> ligne)
    {
        _rapport.Children.Add(ModuleUi.Titre(titre));

        var lignes = r.GetProperty(cle).EnumerateArray().Select(ligne).ToList();
        if (lignes.Count == 0)
        {
            _rapport.Children.Add(ModuleUi.Note("Rien à signaler pour la période."));
            return;
        }

        var grille = new Grid();

        // Adds one auto-height row definition per call, so rows must be added in order: the header
        // at 0, then data row i at i + 1.
        void Ajoute(string[] cells, int row, bool entete)
        {
            grille.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (var col = 0; col < cells.Length; col++)
            {
                // Long cell text is cut with an ellipsis rather than wrapped, keeping each grid
                // row to one line.
                var txt = new TextBlock { Text = cells[col], Margin = new Thickness(0, 2, 8, 2), FontWeight = entete ? FontWeight.SemiBold : FontWeight.Normal, TextTrimming = TextTrimming.CharacterEllipsis };
                Grid.SetRow(txt, row);
                Grid.SetColumn(txt, col);
                grille.Children.Add(txt);
            }
        }

        for (var c = 0; c < entetes.Length; c++)
        {
            // The first column gets weight 2 and the others 1, so with six columns the label
            // column takes 2/7 of the width.
            grille.ColumnDefinitions.Add(new ColumnDefinition(c == 0 ? 2 : 1, GridUnitType.Star));
        }

        Ajoute(entetes, 0, entete: true);
        for (var i = 0; i < lignes.Count; i++)
        {
            Ajoute(lignes[i], i + 1, entete: false);
        }
        _rapport.Children.Add(grille);
    }
}
