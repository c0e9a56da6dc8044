/*
 * Lets a user manage recurring emailed report subscriptions and custom dashboards through the
 * tenant API, in an Avalonia view. The constructor builds the form, the subscription list, the
 * delivery log and the dashboard section, then starts ChargerAsync. ChargerAsync fills the report
 * and recipient checkboxes from the catalog and candidate endpoints, then loads the subscriptions
 * and the dashboards. Checkbox dictionaries keyed by report key, email and widget key are the
 * shared state: saving reads the checked entries, and editing sets them from a listed item.
 * _edition and _tbEdition hold the id being edited; null makes the next save a POST, otherwise it
 * is a PUT.
 */
using System.Text;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Rapports récurrents par courriel : un paquet de rapports est envoyé aux destinataires ;
/// chaque destinataire ne reçoit que les rapports auxquels il a droit.
/// </summary>
public sealed class ScheduledReportsView : UserControl
{
    /// <summary>
    /// Single API client, built from AppState.Current when the field is initialised, and used by
    /// every request in this view.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// One status line shared by both sections; success messages and the text from
    /// AccesReserve.Texte for caught exceptions both overwrite it.
    /// </summary>
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };

    private readonly TextBox _nom = ModuleUi.Champ("Nom de l'abonnement *", 260);
    /// <summary>
    /// Parsed with int.TryParse on save, so text that is not an integer is sent as 0.
    /// </summary>
    private readonly TextBox _jourMois = ModuleUi.Champ("Jour du mois (1-28)", 140);
    private readonly TextBox _heure = ModuleUi.Champ("Heure (0-23)", 110);
    /// <summary>
    /// The selected index is a position in Frequences; OnEnregistrer maps it back to the API value.
    /// </summary>
    private readonly ComboBox _freq = new() { Width = 200 };
    /// <summary>
    /// Index 0 to 6 follows Jours, Monday first; it is sent as index + 1, so Lundi is 1 and
    /// Dimanche is 7.
    /// </summary>
    private readonly ComboBox _jourSem = new() { Width = 140 };
    private readonly ComboBox _periode = new() { Width = 200 };
    private readonly ComboBox _format = new() { Width = 140 };
    private readonly StackPanel _rapports = new() { Spacing = 2 };
    private readonly StackPanel _destinataires = new() { Spacing = 2 };
    private readonly StackPanel _liste = new() { Spacing = 3 };
    private readonly StackPanel _journal = new() { Spacing = 2 };
    /// <summary>
    /// Report checkboxes keyed by the catalog's cle; saving sends the checked keys.
    /// </summary>
    private readonly Dictionary<string, CheckBox> _casesRapports = new();
    /// <summary>
    /// Recipient checkboxes keyed by email address; saving sends the checked emails.
    /// </summary>
    private readonly Dictionary<string, CheckBox> _casesDest = new();
    /// <summary>
    /// Id of the subscription loaded into the form by Charger; Reinitialiser sets it back to null.
    /// </summary>
    private Guid? _edition;

    /// <summary>
    /// Pairs each API value with its French label; combo positions are array positions, so changing
    /// the order changes which value an index sends.
    /// </summary>
    private static readonly (string valeur, string libelle)[] Frequences =
    [
        ("daily", "Chaque jour"),
        ("weekly", "Chaque semaine"),
        ("monthly", "Chaque mois"),
        ("month_end", "Fin de mois"),
    ];

    private static readonly string[] Jours = ["Lundi", "Mardi", "Mercredi", "Jeudi", "Vendredi", "Samedi", "Dimanche"];

    private static readonly (string valeur, string libelle)[] Periodes =
    [
        ("prev_month", "Mois précédent"),
        ("mtd", "Mois à ce jour"),
        ("ytd", "Année à ce jour"),
    ];

    private static readonly (string valeur, string libelle)[] Formats =
    [
        ("pdf", "PDF"), ("csv", "CSV"), ("both", "PDF et CSV"),
    ];

    public ScheduledReportsView()
    {
        _freq.ItemsSource = Frequences.Select(f => f.libelle).ToList();
        // Index 2 is monthly, the same default Reinitialiser restores.
        _freq.SelectedIndex = 2;
        _jourSem.ItemsSource = Jours;
        _jourSem.SelectedIndex = 0;
        _periode.ItemsSource = Periodes.Select(f => f.libelle).ToList();
        _periode.SelectedIndex = 0;
        _format.ItemsSource = Formats.Select(f => f.libelle).ToList();
        _format.SelectedIndex = 0;
        _jourMois.Text = "5";
        _heure.Text = "7";

        var panel = new StackPanel { Margin = new Avalonia.Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left };

        panel.Children.Add(ModuleUi.Titre("Rapports planifiés"));
        panel.Children.Add(ModuleUi.Note(
            "Envoyez automatiquement un paquet de rapports (PDF ou CSV) par courriel, à l'heure "
            + "de Toronto. Les destinataires sont les comptes de votre entreprise et vos comptables "
            + "invités : chacun ne reçoit que les rapports auxquels il a droit. Jamais de paie, de "
            + "NAS ni de salaires."));
        panel.Children.Add(_statut);

        panel.Children.Add(ModuleUi.Titre("Abonnement"));
        panel.Children.Add(ModuleUi.Ligne(_nom, _freq, _jourSem, _jourMois, _heure, _periode, _format));

        panel.Children.Add(new TextBlock { Text = "Rapports du paquet", FontWeight = Avalonia.Media.FontWeight.SemiBold });
        panel.Children.Add(_rapports);

        panel.Children.Add(new TextBlock { Text = "Destinataires (comptes de l'entreprise et comptables invités)", FontWeight = Avalonia.Media.FontWeight.SemiBold });
        panel.Children.Add(_destinataires);

        panel.Children.Add(ModuleUi.Ligne(
            ModuleUi.Bouton("Enregistrer l'abonnement", OnEnregistrer),
            ModuleUi.Bouton("Nouveau", (_, _) => Reinitialiser(), false)));

        panel.Children.Add(ModuleUi.Titre("Abonnements"));
        panel.Children.Add(_liste);

        panel.Children.Add(ModuleUi.Titre("Journal des envois (100 derniers)"));
        panel.Children.Add(_journal);

        panel.Children.Add(ModuleUi.Titre("Tableaux de bord personnalisés"));
        panel.Children.Add(ModuleUi.Note(
            "Composez votre tableau de bord avec les éléments que vous avez le droit de voir. "
            + "Les chiffres viennent du grand livre et des factures."));
        // The dashboard fields are declared lower in the class, but field initialisers run before
        // the constructor body, so they already exist here.
        panel.Children.Add(ModuleUi.Ligne(_nomTb, ModuleUi.Bouton("Enregistrer le tableau", OnEnregistrerTableau), ModuleUi.Bouton("Nouveau tableau", (_, _) => ReinitialiserTableau(), false)));
        panel.Children.Add(_widgets);
        panel.Children.Add(_tableaux);
        panel.Children.Add(_donnees);

        var scroll = new ScrollViewer { Content = panel };
        Content = scroll;
        // Not awaited: the view appears at once and fills in as responses arrive; ChargerAsync
        // catches its own exceptions.
        ChargerAsync();
    }

    /// <summary>
    /// Reads property p as text: missing or null gives "", a string is unwrapped, and any other
    /// kind gives its raw JSON text, so a number 7 becomes "7" for the int.TryParse calls
    /// elsewhere.
    /// </summary>
    private static string T(JsonElement e, string p)
        => e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "") : v.ToString()) : "";

    /// <summary>
    /// Keeps the first 16 characters of an ISO timestamp (date, hours, minutes) and swaps the T for
    /// a space; shorter strings are returned unchanged.
    /// </summary>
    private static string Court(string iso) => iso.Length >= 16 ? iso.Substring(0, 16).Replace('T', ' ') : iso;
    /// <summary>
    /// Formats as currency with two decimals using Canadian French conventions.
    /// </summary>
    private static string Montant(decimal d) => d.ToString("C2", System.Globalization.CultureInfo.GetCultureInfo("fr-CA"));

    /// <summary>
    /// Translates delivery status codes for the log; an unknown code is shown as received.
    /// </summary>
    private static string LibelleStatut(string s) => s switch
    {
        "sent" => "ENVOYÉ",
        "retry" => "NOUVELLE TENTATIVE",
        "failed" => "ÉCHEC",
        "refused" => "REFUSÉ (droits)",
        _ => s,
    };

    /// <summary>
    /// Runs in order: report catalog, recipient candidates, subscriptions and log, then dashboards;
    /// an exception at any step skips the rest and is shown in the status line.
    /// </summary>
    private async Task ChargerAsync()
    {
        try
        {
            var catalog = await _api.GetTenantAsync<JsonElement>("report-catalog");
            // Both the panel and the dictionary are cleared, so a reload does not stack duplicate
            // checkboxes.
            _rapports.Children.Clear();
            _casesRapports.Clear();
            foreach (var rep in catalog.GetProperty("reports").EnumerateArray())
            {
                var cb = new CheckBox { Content = $"{T(rep, "titre")} — {T(rep, "description")}" };
                _casesRapports[T(rep, "cle")] = cb;
                _rapports.Children.Add(cb);
            }

            _destinataires.Children.Clear();
            _casesDest.Clear();
            // A null response is treated as an empty list.
            var candidats = await _api.GetTenantAsync<List<JsonElement>>("report-subscriptions/candidates") ?? [];
            foreach (var c in candidats)
            {
                var cb = new CheckBox { Content = $"{T(c, "name")} <{T(c, "email")}>{(T(c, "kind") == "accountant" ? " — comptable invité" : "")}" };
                // Charger later matches subscription emails against these keys, ignoring case.
                _casesDest[T(c, "email")] = cb;
                _destinataires.Children.Add(cb);
            }

            await ChargerListeAsync();
            await ChargerTableauxAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Rebuilds the subscription rows and the delivery log; called again after each send, toggle,
    /// delete or save. It has no try of its own, so its exceptions reach the caller's catch.
    /// </summary>
    private async Task ChargerListeAsync()
    {
        _liste.Children.Clear();
        _journal.Children.Clear();

        var subs = await _api.GetTenantAsync<List<JsonElement>>("report-subscriptions") ?? [];
        foreach (var s in subs)
        {
            var id = Guid.Parse(T(s, "id"));
            var actif = s.GetProperty("isEnabled").GetBoolean();
            var next = T(s, "nextRunUtc");
            var points = string.Join(", ", s.GetProperty("recipients").EnumerateArray().Select(x => T(x, "email")));
            // Cloned so the row's button lambdas can still read the subscription after the
            // enumeration that produced it is finished.
            var snap = s.Clone();
            // Row text: name, label, report keys, format, recipient emails, then the next run in
            // UTC, "actif" or SUSPENDU, and the last status when present.
            var ligne = ModuleUi.Ligne(
                new TextBlock
                {
                    Text = $"{T(s, "name")} — {T(s, "libelle")} — "
                        + $"{string.Join(", ", s.GetProperty("reports").EnumerateArray().Select(x => x.GetString()))} — "
                        + $"{T(s, "format").ToUpperInvariant()} — {points} — "
                        + $"{(actif ? (next.Length > 0 ? "prochain envoi " + Court(next) + " UTC" : "actif") : "SUSPENDU")}"
                        + (T(s, "lastStatus").Length > 0 ? $" — dernier : {T(s, "lastStatus")}" : ""),
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    MaxWidth = 760,
                },
                ModuleUi.Bouton("Envoyer maintenant", async (_, _) =>
                {
                    try
                    {
                        // Triggers an immediate send with an empty body; the list is reloaded so
                        // the log shows the new delivery.
                        var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"report-subscriptions/{id}/send-now", new { });
                        _statut.Text = T(r, "message");
                        await ChargerListeAsync();
                    }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }, false),
                ModuleUi.Bouton("Modifier", (_, _) => Charger(snap), false),
                ModuleUi.Bouton(actif ? "Suspendre" : "Réactiver", async (_, _) =>
                {
                    try
                    {
                        // Toggling sends the whole subscription rebuilt from the snapshot with
                        // isEnabled inverted, rather than a partial change.
                        await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, $"report-subscriptions/{id}", Corps(snap, !actif));
                        await ChargerListeAsync();
                    }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }, false),
                ModuleUi.Bouton("Supprimer", async (_, _) =>
                {
                    try
                    {
                        await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"report-subscriptions/{id}");
                        // If the deleted subscription is open in the form, the form is reset so a
                        // later save does not PUT to the deleted id.
                        if (_edition == id) Reinitialiser();
                        await ChargerListeAsync();
                    }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }, false));
            _liste.Children.Add(ligne);
        }

        // The log asks the server for at most 100 deliveries.
        var deliveries = await _api.GetTenantAsync<List<JsonElement>>("report-deliveries?take=100") ?? [];
        // Trigger "manual" shows as manuel, "retry" as reprise, and any other value as planifié.
        foreach (var d in deliveries)
            _journal.Children.Add(ModuleUi.Note($"{Court(T(d, "atUtc"))} UTC — {T(d, "subscriptionName")} — "
                + $"{T(d, "recipient")} — {LibelleStatut(T(d, "status"))} (essai {T(d, "attempt")}) — "
                + $"{(T(d, "trigger") == "manual" ? "manuel" : T(d, "trigger") == "retry" ? "reprise" : "planifié")}"
                + (T(d, "detail").Length > 0 ? " — " + T(d, "detail") : "")));
    }

    /// <summary>
    /// Builds the PUT body from a listed subscription: day fields that do not parse become null,
    /// and a missing or unparsable send hour falls back to 7.
    /// </summary>
    private static object Corps(JsonElement s, bool actif) => new
    {
        name = T(s, "name"),
        frequency = T(s, "frequency"),
        dayOfWeek = int.TryParse(T(s, "dayOfWeek"), out var jw) ? jw : (int?)null,
        dayOfMonth = int.TryParse(T(s, "dayOfMonth"), out var jm) ? jm : (int?)null,
        sendHour = int.TryParse(T(s, "sendHour"), out var h) ? h : 7,
        timeZoneId = T(s, "timeZoneId"),
        periodMode = T(s, "periodMode"),
        reports = s.GetProperty("reports").EnumerateArray().Select(x => x.GetString()).ToList(),
        format = T(s, "format"),
        recipients = s.GetProperty("recipients").EnumerateArray().Select(x => T(x, "email")).ToList(),
        isEnabled = actif,
    };

    /// <summary>
    /// Fills the form from a listed subscription and sets _edition, so the next save updates it
    /// instead of creating one.
    /// </summary>
    private void Charger(JsonElement s)
    {
        _edition = Guid.Parse(T(s, "id"));
        _nom.Text = T(s, "name");
        // FindIndex returns -1 for an unknown value; Math.Max turns that into the first entry. For
        // example "month_end" gives 3 and "quarterly" gives 0.
        _freq.SelectedIndex = Math.Max(0, Array.FindIndex(Frequences, f => f.valeur == T(s, "frequency")));
        // Converts the API's 1 to 7 into index 0 to 6 and clamps; 7 gives 6 (Dimanche), 9 also
        // gives 6, and a null or missing day gives 0.
        _jourSem.SelectedIndex = int.TryParse(T(s, "dayOfWeek"), out var jw) ? Math.Clamp(jw - 1, 0, 6) : 0;
        _jourMois.Text = T(s, "dayOfMonth");
        _heure.Text = T(s, "sendHour");
        _periode.SelectedIndex = Math.Max(0, Array.FindIndex(Periodes, f => f.valeur == T(s, "periodMode")));
        _format.SelectedIndex = Math.Max(0, Array.FindIndex(Formats, f => f.valeur == T(s, "format")));
        // Report keys not present in the loaded catalog simply match no checkbox.
        var rs = s.GetProperty("reports").EnumerateArray().Select(x => x.GetString()).ToHashSet()!;
        foreach (var (cle, cb) in _casesRapports) cb.IsChecked = rs.Contains(cle);
        // Compared ignoring case, so an email differing only in letter case from a candidate still
        // checks that candidate.
        var ds = s.GetProperty("recipients").EnumerateArray().Select(x => T(x, "email"))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var (email, cb) in _casesDest) cb.IsChecked = ds.Contains(email);
        _statut.Text = "Modification de l'abonnement : enregistrez pour appliquer.";
    }

    private void Reinitialiser()
    {
        _edition = null;
        _nom.Text = "";
        _freq.SelectedIndex = 2;
        _jourSem.SelectedIndex = 0;
        _jourMois.Text = "5";
        _heure.Text = "7";
        _periode.SelectedIndex = 0;
        _format.SelectedIndex = 0;
        foreach (var cb in _casesRapports.Values) cb.IsChecked = false;
        foreach (var cb in _casesDest.Values) cb.IsChecked = false;
    }

    /// <summary>
    /// async void because it is a click handler; the try block keeps exceptions out of the UI
    /// thread and in the status line.
    /// </summary>
    private async void OnEnregistrer(object? sender, RoutedEventArgs e)
    {
        try
        {
            // The parse results are discarded; a failed parse leaves 0.
            _ = int.TryParse(_heure.Text, out var heure);
            _ = int.TryParse(_jourMois.Text, out var joursMois);
            // Math.Max guards against SelectedIndex -1 when nothing is selected.
            var freq = Frequences[Math.Max(0, _freq.SelectedIndex)].valeur;
            // dayOfWeek is sent only for weekly and dayOfMonth only for monthly, so daily and
            // month_end send both as null. The time zone is fixed to Toronto, and isEnabled is
            // always true, so saving an edited suspended subscription reactivates it.
            var corps = new
            {
                name = _nom.Text,
                frequency = freq,
                dayOfWeek = freq == "weekly" ? _jourSem.SelectedIndex + 1 : (int?)null,
                dayOfMonth = freq == "monthly" ? joursMois : (int?)null,
                sendHour = heure,
                timeZoneId = "America/Toronto",
                periodMode = Periodes[Math.Max(0, _periode.SelectedIndex)].valeur,
                reports = _casesRapports.Where(c => c.Value.IsChecked == true).Select(c => c.Key).ToList(),
                format = Formats[Math.Max(0, _format.SelectedIndex)].valeur,
                recipients = _casesDest.Where(c => c.Value.IsChecked == true).Select(c => c.Key).ToList(),
                isEnabled = true,
            };
            // No subscription loaded means create with POST; otherwise PUT to the loaded id.
            if (_edition is null)
                await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "report-subscriptions", corps);
            else
                await _api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"report-subscriptions/{_edition}", corps);
            _statut.Text = "Abonnement enregistré.";
            // Only reached on success, so a failed save keeps the form and _edition for another
            // try.
            Reinitialiser();
            await ChargerListeAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    // ----- Tableaux de bord personnalisés -----

    private readonly TextBox _nomTb = ModuleUi.Champ("Nom du tableau de bord *", 260);
    private readonly StackPanel _widgets = new() { Spacing = 2 };
    private readonly StackPanel _tableaux = new() { Spacing = 3 };
    private readonly StackPanel _donnees = new() { Spacing = 3 };
    /// <summary>
    /// Widget checkboxes keyed by the catalog's cle.
    /// </summary>
    private readonly Dictionary<string, CheckBox> _casesWidgets = new();
    /// <summary>
    /// Id of the dashboard chosen with Modifier; null makes the next save a POST.
    /// </summary>
    private Guid? _tbEdition;

    /// <summary>
    /// Rebuilds the widget checkboxes and the dashboard list, so any checked widgets are cleared on
    /// each reload.
    /// </summary>
    private async Task ChargerTableauxAsync()
    {
        _widgets.Children.Clear();
        _casesWidgets.Clear();
        _tableaux.Children.Clear();

        // Les éléments non permis sont désactivés, jamais masqués.
        var catalogue = await _api.GetTenantAsync<List<JsonElement>>("dashboards/catalog") ?? [];
        foreach (var w in catalogue)
        {
            // Widgets the account may not use stay listed but disabled, so they cannot be newly
            // checked.
            var permis = w.GetProperty("permis").GetBoolean();
            var cb = new CheckBox
            {
                Content = T(w, "titre") + (permis ? "" : " (non permis pour votre compte)"),
                IsEnabled = permis,
            };
            _casesWidgets[T(w, "cle")] = cb;
            _widgets.Children.Add(cb);
        }

        var tableaux = await _api.GetTenantAsync<List<JsonElement>>("dashboards") ?? [];
        foreach (var tb in tableaux)
        {
            var id = Guid.Parse(T(tb, "id"));
            // Saved dashboards name widgets with "key", while the catalog uses "cle"; the Modifier
            // button matches the two.
            var cles = tb.GetProperty("widgets").EnumerateArray().Select(x => T(x, "key")).ToList();
            var nom = T(tb, "name");
            var ligne = ModuleUi.Ligne(
                new TextBlock
                {
                    Text = $"{nom}{(tb.GetProperty("isDefault").GetBoolean() ? " (par défaut)" : "")} — {cles.Count} élément(s)",
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                },
                ModuleUi.Bouton("Afficher", async (_, _) => await AfficherAsync(id), false),
                ModuleUi.Bouton("Modifier", (_, _) =>
                {
                    // Puts this dashboard's name and widget selection into the form and marks it
                    // as the one a save will update.
                    _tbEdition = id;
                    _nomTb.Text = nom;
                    foreach (var (cle, cb) in _casesWidgets) cb.IsChecked = cles.Contains(cle);
                }, false),
                ModuleUi.Bouton("Supprimer", async (_, _) =>
                {
                    try
                    {
                        await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"dashboards/{id}");
                        // Clears the displayed data, which may belong to the deleted dashboard.
                        _donnees.Children.Clear();
                        await ChargerTableauxAsync();
                    }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }, false));
            _tableaux.Children.Add(ligne);
        }
    }

    /// <summary>
    /// Shows one dashboard's computed values under a header with its name and the first ten
    /// characters of asOf (the date part); Math.Min keeps a shorter asOf from throwing.
    /// </summary>
    private async Task AfficherAsync(Guid id)
    {
        try
        {
            _donnees.Children.Clear();
            var data = await _api.GetTenantAsync<JsonElement>($"dashboards/{id}/data");
            _donnees.Children.Add(new TextBlock
            {
                Text = $"{T(data, "name")} — au {T(data, "asOf").Substring(0, Math.Min(10, T(data, "asOf").Length))}",
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
            });

            foreach (var w in data.GetProperty("widgets").EnumerateArray())
            {
                string corps;
                // Three cases: not permitted, a numeric value formatted as currency, or otherwise
                // the server's error text (empty when absent).
                if (!w.GetProperty("permis").GetBoolean())
                    corps = "non permis pour votre compte";
                else if (w.TryGetProperty("value", out var v) && v.ValueKind == JsonValueKind.Number)
                    corps = Montant(v.GetDecimal());
                else
                    corps = T(w, "erreur");

                // Each widget becomes a bordered card with a small title and a large value.
                _donnees.Children.Add(new Border
                {
                    BorderThickness = new Avalonia.Thickness(1),
                    BorderBrush = Avalonia.Media.Brushes.Gray,
                    CornerRadius = new Avalonia.CornerRadius(6),
                    Padding = new Avalonia.Thickness(10, 6),
                    Child = new StackPanel
                    {
                        Children =
                        {
                            new TextBlock { Text = T(w, "title"), Opacity = 0.75, FontSize = 12 },
                            new TextBlock { Text = corps, FontSize = 18, FontWeight = Avalonia.Media.FontWeight.SemiBold },
                        },
                    },
                });
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Clears the dashboard form and leaves edit mode, so the next save creates a new dashboard.
    /// </summary>
    private void ReinitialiserTableau()
    {
        _tbEdition = null;
        _nomTb.Text = "";
        foreach (var cb in _casesWidgets.Values) cb.IsChecked = false;
    }

    /// <summary>
    /// Every checked widget is sent with size "m"; the body carries only the name and the widget
    /// list.
    /// </summary>
    private async void OnEnregistrerTableau(object? sender, RoutedEventArgs e)
    {
        try
        {
            var corps = new
            {
                name = _nomTb.Text,
                widgets = _casesWidgets.Where(c => c.Value.IsChecked == true)
                    .Select(c => new { key = c.Key, size = "m" }).ToList(),
            };
            // Same create-or-update choice as subscriptions, using _tbEdition.
            if (_tbEdition is null)
                await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "dashboards", corps);
            else
                await _api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"dashboards/{_tbEdition}", corps);
            _statut.Text = "Tableau de bord enregistré.";
            ReinitialiserTableau();
            await ChargerTableauxAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
