/*
 * Builds a scrollable form that keeps privacy-compliance records through the tenant API: a privacy
 * officer, subject requests with their due dates, and a register of confidentiality incidents. The
 * constructor lays out the three sections and starts ChargerToutAsync, which fills the officer
 * fields and then loads people, requests and incidents in that order. Each button posts or puts to
 * a privacy route and then reloads the affected list, so what is shown comes back from the server.
 * The shared _statut text block receives success messages and errors turned into text by
 * AccesReserve.Texte.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Conformité Loi 25 : responsable, demandes (délai 30 j), incidents (registre + avis).
/// </summary>
public sealed class PrivacyComplianceView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Single status line shared by all loaders and handlers; each new message replaces the
    /// previous one.
    /// </summary>
    private readonly TextBlock _statut = new() { Opacity = 0.8 };

    // Responsable
    private readonly TextBox _offNom = ModuleUi.Champ("Nom du responsable *", 220);
    private readonly TextBox _offTitre = ModuleUi.Champ("Titre", 160);
    private readonly TextBox _offCourriel = ModuleUi.Champ("Courriel *", 220);
    private readonly TextBox _offTel = ModuleUi.Champ("Téléphone", 140);

    // Demande
    private readonly ComboBox _type = new() { Width = 120 };
    private readonly ComboBox _genre = new() { Width = 130 };
    private readonly ComboBox _personne = new() { Width = 240 };
    private readonly TextBox _demandeur = ModuleUi.Champ("Courriel du demandeur", 220);
    private readonly TextBox _notes = ModuleUi.Champ("Notes", 260);
    private readonly StackPanel _demandes = new() { Spacing = 4 };

    // Incidents
    private readonly StackPanel _incidents = new() { Spacing = 4 };
    private readonly TextBox _incDesc = ModuleUi.Champ("Description de l'incident *", 360);
    private readonly TextBox _incTypes = ModuleUi.Champ("Renseignements visés", 220);
    private readonly TextBox _incNb = ModuleUi.Champ("Nb personnes", 100);

    /// <summary>
    /// Id and display name of each person of the selected type, sorted by name. Its order matches
    /// the items of _personne, so a selected index in that combo box is an index into this list.
    /// </summary>
    private List<(Guid id, string nom)> _gens = new();

    public PrivacyComplianceView()
    {
        _type.ItemsSource = new[] { "Client", "Employé", "Fournisseur" };
        // The selection is set before the SelectionChanged handler is attached below, so it
        // triggers no load; the first list of people comes from ChargerToutAsync.
        _type.SelectedIndex = 0;
        _genre.ItemsSource = new[] { "Accès", "Rectification", "Portabilité", "Suppression" };
        _genre.SelectedIndex = 0;
        // Switching between customer, employee and vendor reloads the person list from the
        // matching route.
        _type.SelectionChanged += async (_, _) => await ChargerPersonnesAsync();

        var panel = new StackPanel { Margin = new Avalonia.Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Stretch };
        panel.Children.Add(ModuleUi.Titre("Conformité Loi 25"));
        panel.Children.Add(ModuleUi.Note("Aide à la tenue de dossiers (responsable, demandes, portabilité, incidents). Ne remplace pas un avis juridique ; délais et durées à confirmer aux sources officielles (Commission d'accès à l'information)."));
        // La politique de confidentialité publiée (PrivacyView), dans sa propre fenêtre.
        panel.Children.Add(ModuleUi.Bouton("Politique de confidentialité", (_, _) =>
        {
            // The policy window opens only when this control sits in a Window, which becomes its
            // owner.
            if (TopLevel.GetTopLevel(this) is Window w)
                new Window { Title = "Politique de confidentialité", Width = 980, Height = 760, Content = new PrivacyView() }.Show(w);
        }));
        panel.Children.Add(_statut);

        panel.Children.Add(ModuleUi.Titre("Responsable de la protection des renseignements personnels"));
        panel.Children.Add(ModuleUi.Ligne(_offNom, _offTitre, _offCourriel, _offTel,
            ModuleUi.Bouton("Enregistrer", OnSaveOfficer)));

        panel.Children.Add(ModuleUi.Titre("Demandes d'accès, de rectification, de portabilité"));
        panel.Children.Add(ModuleUi.Ligne(_genre, _type, _personne, _demandeur, _notes,
            ModuleUi.Bouton("Enregistrer la demande", OnAddRequest)));
        panel.Children.Add(_demandes);

        panel.Children.Add(ModuleUi.Titre("Registre des incidents de confidentialité"));
        panel.Children.Add(ModuleUi.Ligne(_incDesc, _incTypes, _incNb,
            ModuleUi.Bouton("Consigner l'incident", OnAddIncident),
            ModuleUi.Bouton("Exporter le registre (CSV)", async (s, _) => await Telecharger(s!, "privacy/incidents/register?format=csv", "registre-incidents.csv"), false)));
        panel.Children.Add(_incidents);

        Content = new ScrollViewer { Content = panel };
        // Started without awaiting; ChargerToutAsync catches its own exceptions and reports them
        // in the status line.
        _ = ChargerToutAsync();
    }

    // ---------- Données ----------

    private async Task ChargerToutAsync()
    {
        try
        {
            JsonElement? officer = null;
            // An empty body when no officer is designated makes deserialization throw
            // JsonException, which is then treated as no officer.
            try { officer = await _api.GetTenantAsync<JsonElement?>("privacy/officer"); }
            catch (JsonException) { /* corps vide si aucun */ }
            if (officer is { ValueKind: JsonValueKind.Object } o)
            {
                _offNom.Text = Txt(o, "name");
                _offTitre.Text = Txt(o, "title");
                _offCourriel.Text = Txt(o, "email");
                _offTel.Text = Txt(o, "phone");
            }
            else
            {
                _statut.Text = "Aucun responsable désigné : à renseigner ci-dessous.";
            }
            // Run in sequence. ChargerPersonnesAsync reports its own errors and lets the chain go
            // on, but the request and incident loaders have no catch, so a failing request load
            // lands in the catch below and skips the incident load.
            await ChargerPersonnesAsync();
            await ChargerDemandesAsync();
            await ChargerIncidentsAsync();
        }
        catch (Exception ex)
        {
            _statut.Text = AccesReserve.Texte(ex);
        }
    }

    /// <summary>
    /// Reads a property as text: strings as they are, other values by their raw JSON text (a number
    /// 30 gives "30"), and a missing or null property gives "".
    /// </summary>
    private static string Txt(JsonElement e, string p) =>
        e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString())
            : "";

    /// <summary>
    /// Date text passed through ModuleUi.Local for display; a missing date reaches it as "".
    /// </summary>
    private static string Dt(JsonElement e, string p) => ModuleUi.Local(Txt(e, p));

    /// <summary>
    /// Reads an enum sent either as a number, converted directly, or as a name parsed
    /// case-insensitively; a missing property or an unknown name gives the enum's default value.
    /// </summary>
    private static T En<T>(JsonElement e, string p) where T : struct, Enum =>
        e.TryGetProperty(p, out var v)
            ? (v.ValueKind == JsonValueKind.Number
                ? (T)Enum.ToObject(typeof(T), v.GetInt32())
                : Enum.TryParse<T>(v.GetString(), true, out var r) ? r : default)
            : default;

    /// <summary>
    /// Maps the type combo to its API route: index 1 gives employees, 2 vendors, and 0 or no
    /// selection customers.
    /// </summary>
    private string TypeRoute => _type.SelectedIndex switch { 1 => "employees", 2 => "vendors", _ => "customers" };

    private async Task ChargerPersonnesAsync()
    {
        try
        {
            var list = await _api.GetTenantAsync<List<JsonElement>>(TypeRoute) ?? new List<JsonElement>();
            var emp = _type.SelectedIndex == 1;
            // Employees are named from first and last name, trimmed so a missing last name leaves
            // no trailing space; other types use their name field. An id that isn't a Guid makes
            // Guid.Parse throw before _gens is replaced, so the previous list stays.
            _gens = list.Select(x => (
                Guid.Parse(Txt(x, "id")),
                emp ? (Txt(x, "firstName") + " " + Txt(x, "lastName")).Trim() : Txt(x, "name"))).OrderBy(x => x.Item2).ToList();
            _personne.ItemsSource = _gens.Select(g => g.Item2).ToList();
            // An empty list leaves nothing to select; OnAddRequest's range check covers the case
            // where no person is selected.
            if (_gens.Count > 0) _personne.SelectedIndex = 0;
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Replaces the officer record with PUT using the four fields as typed, then confirms in the
    /// status line.
    /// </summary>
    private async void OnSaveOfficer(object? s, RoutedEventArgs e)
    {
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, "privacy/officer", new
            {
                name = _offNom.Text, title = _offTitre.Text, email = _offCourriel.Text, phone = _offTel.Text
            });
            _statut.Text = "Responsable enregistré.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnAddRequest(object? s, RoutedEventArgs e)
    {
        // Guards both no selection and an index left over after _gens was reloaded with fewer
        // people.
        if (_personne.SelectedIndex < 0 || _personne.SelectedIndex >= _gens.Count)
        { _statut.Text = "Choisissez la personne concernée."; return; }
        var (id, nom) = _gens[_personne.SelectedIndex];
        try
        {
            // Kind and subject type are sent as 1-based positions of the combo selections, so
            // Rectification at index 1 goes as 2, and Employé at index 1 also goes as 2.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "privacy/requests", new
            {
                kind = _genre.SelectedIndex + 1, subjectType = _type.SelectedIndex + 1,
                subjectId = id, subjectName = nom,
                requesterEmail = _demandeur.Text, notes = _notes.Text
            });
            // The fields are cleared only after the server accepts the request, so a failed save
            // keeps what was typed.
            _demandeur.Text = ""; _notes.Text = "";
            _statut.Text = "Demande consignée : réponse due dans 30 jours.";
            await ChargerDemandesAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    // ---------- Demandes ----------

    private async Task ChargerDemandesAsync()
    {
        _demandes.Children.Clear();
        // Has no catch of its own; its exceptions reach whichever caller started it, and each of
        // those shows them in the status line.
        var l = await _api.GetTenantAsync<List<JsonElement>>("privacy/requests") ?? new List<JsonElement>();
        if (l.Count == 0) _demandes.Children.Add(ModuleUi.Note("Aucune demande au registre."));
        foreach (var item in l)
        {
            // Each list item wraps the stored request under "request" next to the overdue and
            // daysLeft values.
            var r = item.GetProperty("request");
            var id = Guid.Parse(Txt(r, "id"));
            var status = En<PrivacyRequestStatus>(r, "status");
            var overdue = item.TryGetProperty("overdue", out var o) && o.GetBoolean();
            // A missing daysLeft counts as 0.
            var daysLeft = item.TryGetProperty("daysLeft", out var dl) ? dl.GetInt32() : 0;
            var fini = status == PrivacyRequestStatus.Completed || status == PrivacyRequestStatus.Refused;
            // Completed and refused requests show no countdown; an overdue one with daysLeft -3
            // shows "EN RETARD de 3 j", and an open one with 12 shows "12 j restants".
            var ech = fini ? "" : overdue ? $"EN RETARD de {-daysLeft} j" : $"{daysLeft} j restants";
            var info = new TextBlock
            {
                Text = $"{ModuleUi.Fr(En<PrivacyRequestKind>(r, "kind").ToString())} — {Txt(r, "subjectName")} ({ModuleUi.Fr(En<PrivacySubjectType>(r, "subjectType").ToString())}) — {ModuleUi.Fr(status.ToString())} — échéance {Dt(r, "dueAtUtc")} {ech}",
                VerticalAlignment = VerticalAlignment.Center
            };
            if (overdue) info.Foreground = Brushes.Firebrick;
            var ln = ModuleUi.Ligne(info);
            // Status buttons appear only while the request is still open, so a finished request
            // can't be moved to another status from here.
            if (!fini)
            {
                ln.Children.Add(ModuleUi.Bouton("En cours", async (_, _) => await ChangerStatut(id, r, PrivacyRequestStatus.InProgress), false));
                ln.Children.Add(ModuleUi.Bouton("Terminer", async (_, _) => await ChangerStatut(id, r, PrivacyRequestStatus.Completed), false));
                ln.Children.Add(ModuleUi.Bouton("Refuser", async (_, _) => await ChangerStatut(id, r, PrivacyRequestStatus.Refused), false));
            }
            var sid = Txt(r, "subjectId");
            // Export buttons need a subject id; the route uses the lowercased subject type name
            // and passes the request id along.
            if (sid.Length > 0)
            {
                var type = En<PrivacySubjectType>(r, "subjectType").ToString().ToLowerInvariant();
                ln.Children.Add(ModuleUi.Bouton("Exporter JSON", async (s, _) => await Telecharger(s!, $"privacy/portability/{type}/{sid}?format=json&requestId={id}", $"portabilite-{type}.json"), false));
                ln.Children.Add(ModuleUi.Bouton("Exporter CSV", async (s, _) => await Telecharger(s!, $"privacy/portability/{type}/{sid}?format=csv&requestId={id}", $"portabilite-{type}.csv"), false));
            }
            _demandes.Children.Add(ln);
        }
    }

    private async Task ChangerStatut(Guid id, JsonElement r, PrivacyRequestStatus st)
    {
        try
        {
            // The stored notes are sent back with the new status so the update carries them over.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, $"privacy/requests/{id}", new { status = (int)st, notes = Txt(r, "notes") });
            await ChargerDemandesAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    // ---------- Incidents ----------

    private async void OnAddIncident(object? s, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_incDesc.Text)) { _statut.Text = "La description de l'incident est requise."; return; }
        // Unparsable text leaves nb at 0, and Math.Max below turns a negative count like -4 into
        // 0.
        int.TryParse(_incNb.Text, out var nb);
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "privacy/incidents", new
            {
                description = _incDesc.Text, informationTypes = _incTypes.Text, personsAffected = Math.Max(0, nb),
                externalExposure = 1, selectedIatEntryIds = 1
            });
            _incDesc.Text = ""; _incTypes.Text = ""; _incNb.Text = "";
            await ChargerIncidentsAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task ChargerIncidentsAsync()
    {
        _incidents.Children.Clear();
        // Like the request loader, this has no catch; its callers report failures.
        var l = await _api.GetTenantAsync<List<JsonElement>>("privacy/incidents") ?? new List<JsonElement>();
        if (l.Count == 0) _incidents.Children.Add(ModuleUi.Note("Aucun incident au registre."));
        foreach (var r in l)
        {
            var id = Guid.Parse(Txt(r, "id"));
            var harm = En<SeriousHarmAssessment>(r, "seriousHarm");
            // Any value other than Yes or NotAssessed reads as no serious harm.
            string harmTxt = harm switch { SeriousHarmAssessment.Yes => "préjudice sérieux : OUI", SeriousHarmAssessment.NotAssessed => "préjudice non évalué", _ => "préjudice sérieux : non" };
            var restes = new List<string>();
            // Outstanding notices are listed only for incidents judged serious whose notice
            // timestamp is still empty.
            if (harm == SeriousHarmAssessment.Yes && Txt(r, "caiNotifiedAtUtc") == "") restes.Add("avis CAI à faire");
            if (harm == SeriousHarmAssessment.Yes && Txt(r, "individualsNotifiedAtUtc") == "") restes.Add("avis aux personnes à faire");

            var ln = ModuleUi.Ligne(new TextBlock { Text = $"{Dt(r, "discoveredAtUtc")} — {Txt(r, "description")} — {harmTxt}{(restes.Count > 0 ? " — " + string.Join(", ", restes) : "")}", VerticalAlignment = VerticalAlignment.Center });
            // Assessment buttons stay on every row, so an incident can be assessed again; the
            // notice buttons below appear only after a serious-harm assessment.
            ln.Children.Add(ModuleUi.Bouton("Risque sérieux : oui", async (_, _) => await Evaluer(id, true), false));
            ln.Children.Add(ModuleUi.Bouton("Risque sérieux : non", async (_, _) => await Evaluer(id, false), false));
            if (harm == SeriousHarmAssessment.Yes)
            {
                ln.Children.Add(ModuleUi.Bouton("Avis CAI envoyé", async (_, _) => await Aviser(id, "cai"), false));
                ln.Children.Add(ModuleUi.Bouton("Personnes avisées", async (_, _) => await Aviser(id, "individuals"), false));
            }
            _incidents.Children.Add(ln);
        }
    }

    private async Task Evaluer(Guid id, bool oui)
    {
        try
        {
            // Sends the yes/no assessment with no rationale, then redraws the incident list.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, $"privacy/incidents/{id}/assess", new { risquePrejudiceSerieux = oui, rationale = (string?)null });
            await ChargerIncidentsAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task Aviser(Guid id, string kind)
    {
        try
        {
            // kind is "cai" or "individuals", depending on the button pressed. The post carries no
            // body, and the reload then shows whether the row still lists that notice as
            // outstanding.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, $"privacy/incidents/{id}/notified/{kind}", null);
            await ChargerIncidentsAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    // ---------- Utilitaire ----------

    private async Task Telecharger(object source, string route, string nom)
    {
        try
        {
            // source is the clicked button; the downloaded bytes are saved through
            // ModuleUi.EnregistrerAsync under the suggested file name only when it is a Control.
            var bytes = await _api.DownloadTenantAsync(route);
            if (source is Control c)
                await ModuleUi.EnregistrerAsync(c, nom, bytes);
            // The request list is reloaded after every download, including the incident register
            // export.
            await ChargerDemandesAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
