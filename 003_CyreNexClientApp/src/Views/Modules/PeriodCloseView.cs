/*
 * Lists a year's closing periods and lets the user attest or waive tasks, and close or reopen a
 * period, through the tenant API. ChargerAnneeAsync fetches the year's quarters and months and
 * builds one button per period. Clicking one runs OuvrirAsync, which remembers the period and
 * fetches its detail for Afficher to render into _detail. Attester and Action post a change and
 * redraw from the period the server sends back; Action also reloads the year so the lock icons
 * follow the new status. Any failure is shown in _statut through AccesReserve.Texte.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Clôture guidée d'une période (trimestre / mois) — le comptable n'a plus à retenir les rapprochements,
/// taxes, DAS, contrôles et amortissements à faire. L'état des tâches est CALCULÉ par le serveur ; l'utilisateur
/// ne peut qu'attester (■, vérifié ✔ / dispensé) ou dispenser avec un motif. Le serveur refuse toute
/// écriture dans une période close ; seul un administrateur peut rouvrir, avec un motif.
/// </summary>
public sealed class PeriodCloseView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut;
    private readonly TextBox _annee;
    private readonly TextBox _motif;
    private readonly StackPanel _periodes;
    private readonly StackPanel _detail;
    /// <summary>
    /// Kind and index of the last opened period, kept so a year reload or Actualiser can fetch it
    /// again.
    /// </summary>
    private string? _kind;
    private int _year, _index;

    public PeriodCloseView()
    {
        _statut = new TextBlock { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        _annee = ModuleUi.Champ("Année", 90);
        _motif = ModuleUi.Champ("Motif / note (dispense, réouverture)", 360);
        _periodes = new StackPanel { Spacing = 3 };
        _detail = new StackPanel { Spacing = 4 };
        _annee.Text = DateTime.Today.Year.ToString();

        var panel = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Left };
        panel.Children.Add(ModuleUi.Titre("Clôture de période"));
        panel.Children.Add(ModuleUi.Note("Chaque tâche est calculée depuis vos données (rapprochements, TPS/TVQ, paie, amortissements, comptes de transit). Une période close refuse toute écriture au grand livre ; seul un administrateur peut la rouvrir, avec un motif tracé."));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Ligne(_annee, ModuleUi.Bouton("Afficher l'année", async (_, _) => await ChargerAnneeAsync(), true)));
        panel.Children.Add(_periodes);
        panel.Children.Add(_detail);
        Content = new ScrollViewer { Content = panel };
        // The task is discarded, but ChargerAnneeAsync catches its own exceptions, so the first
        // load only reports failures in the status line.
        _ = ChargerAnneeAsync();
    }

    // Lecture sûre : les champs absents ou NULL reviennent en "".
    private static string T(JsonElement e, string p) =>
        e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString()) : "";

    private async Task ChargerAnneeAsync()
    {
        try
        {
            // Text that does not parse, such as "abc", loads the current year while the box keeps
            // showing "abc".
            _year = int.TryParse(_annee.Text, out var y) ? y : DateTime.Today.Year;
            var d = await _api.GetTenantAsync<JsonElement>($"closing/periods?year={_year}");
            _periodes.Children.Clear();
            foreach (var kind in new[] { "quarters", "months" })
            {
                var ligne = new WrapPanel { Orientation = Avalonia.Layout.Orientation.Horizontal };
                // A missing "quarters" or "months" array throws here and lands in the catch below,
                // leaving _periodes half built.
                foreach (var p in d.GetProperty(kind).EnumerateArray())
                {
                    // Copied into locals so each button's lambda captures its own period rather
                    // than the loop variable.
                    var periodeKind = T(p, "kind");
                    // T turns a JSON number into its text, e.g. 3 becomes "3", which int.Parse
                    // reads back.
                    var periodeIndex = int.Parse(T(p, "index"));
                    var bouton = ModuleUi.Bouton((T(p, "status") == "closed" ? "🔒 " : "") + T(p, "libelle"),
                        async (_, _) => await OuvrirAsync(periodeKind, periodeIndex));
                    bouton.Margin = new Thickness(0, 0, 6, 6);
                    ligne.Children.Add(bouton);
                }
                _periodes.Children.Add(ligne);
            }

            // Reopens the same kind and index, now in _year, so switching from 2024 to 2025 with
            // Q2 open shows Q2 of 2025.
            if (_kind is not null) await OuvrirAsync(_kind, _index);
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task OuvrirAsync(string kind, int index)
    {
        // Stored before the request, so Actualiser targets this period even when the fetch fails.
        _kind = kind; _index = index;
        try
        {
            var d = await _api.GetTenantAsync<JsonElement>($"closing/periods/{kind}/{_year}/{index}");
            Afficher(d); _statut.Text = "";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private void Afficher(JsonElement d)
    {
        // Le champ motif est réutilisé : on le détache de son ancien parent avant de vider.
        if (_motif.Parent is Panel ancien) ancien.Children.Remove(_motif);

        _detail.Children.Clear();
        // Throws on a missing id; every caller runs Afficher inside its try, so the error reaches
        // _statut.
        var id = Guid.Parse(T(d, "id"));
        var close = T(d, "status") == "closed";
        var closedAt = T(d, "closedAtUtc");
        _detail.Children.Add(ModuleUi.Titre(
            $"{T(d, "libelle")} — " + (close ? $"CLOSE le {ModuleUi.Local(closedAt, false)} par {T(d, "closedByEmail")}" : "ouverte")));
        if (!close && T(d, "reopenReason") != "")
            _detail.Children.Add(ModuleUi.Note($"Dernière réouverture par {T(d, "reopenedByEmail")} : {T(d, "reopenReason")}"));

        foreach (var t in d.GetProperty("taches").EnumerateArray())
        {
            var cle = T(t, "cle");
            var etat = T(t, "etat");
            var auto = t.GetProperty("auto").GetBoolean();
            // Any state not listed, "a_faire" included, gets the empty box.
            var icone = etat switch { "fait" => "✅", "sans_objet" => "➖", "dispense" => "🟦", "en_cours" => "🟡", _ => "⬜" };
            var texte = new TextBlock
            {
                Text = $"{icone} {T(t, "libelle")} — {T(t, "detail")}",
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                MaxWidth = 640,
            };
            if (etat == "a_faire") texte.Foreground = Brushes.Firebrick;
            var ligne = ModuleUi.Ligne(texte);
            // A closed period lists its tasks with no buttons; only reopening is offered.
            if (!close)
            {
                // Tasks marked auto are computed by the server and cannot be attested. For the
                // others the button toggles: a task in "fait" sends attested false, any other
                // state sends true.
                if (!auto)
                    ligne.Children.Add(ModuleUi.Bouton(etat == "fait" ? "Retirer l'attestation" : "Attester",
                        async (_, _) => await Attester(id, cle, attested: etat != "fait", waived: false), primaire: etat != "fait"));
                // Waiving posts the current motif text as the note, so the reason must be typed
                // before clicking.
                if (etat is "a_faire" or "en_cours")
                    ligne.Children.Add(ModuleUi.Bouton("Dispenser (motif)", async (_, _) => await Attester(id, cle, attested: false, waived: true)));
            }
            _detail.Children.Add(ligne);
        }

        // The server's list of blocking items is shown only while the period is open.
        if (d.GetProperty("bloquantes").GetArrayLength() > 0 && !close)
            _detail.Children.Add(ModuleUi.Note("Reste à faire avant de fermer : " + string.Join(" ; ",
                d.GetProperty("bloquantes").EnumerateArray().Select(x => x.GetString()))));

        _detail.Children.Add(ModuleUi.Ligne(_motif));
        var actions = ModuleUi.Ligne(ModuleUi.Bouton("Actualiser", async (_, _) => await OuvrirAsync(_kind!, _index)));
        if (!close)
            actions.Children.Add(ModuleUi.Bouton("Fermer la période", async (_, _) => await Action(id, "close", null), d.GetProperty("peutFermer").GetBoolean()));
        else
            actions.Children.Add(ModuleUi.Bouton("Rouvrir (motif obligatoire)", async (_, _) => await Action(id, "reopen", new { reason = _motif.Text })));
        _detail.Children.Add(actions);

        // Only the first eight journal entries are shown, in the order the server returns them.
        foreach (var j in d.GetProperty("journal").EnumerateArray().Take(8))
        {
            var at = T(j, "atUtc");
            _detail.Children.Add(ModuleUi.Note(
                $"{ModuleUi.Local(at, true)} — {T(j, "action")} — {T(j, "byEmail")} — {T(j, "detail")}"));
        }
    }

    private async Task Attester(Guid id, string cle, bool attested, bool waived)
    {
        try
        {
            // The note always carries the motif field's current text, even for a plain
            // attestation.
            var d = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"closing/periods/{id}/tasks/{cle}/attest",
                new { attested, waived, note = _motif.Text });
            Afficher(d);
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task Action(Guid id, string action, object? corps)
    {
        try
        {
            // A null body becomes an empty JSON object, so a close posts {}.
            var d = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"closing/periods/{id}/{action}", corps ?? new { });
            Afficher(d);
            // Reloading the year refreshes the lock icons and, through _kind, fetches the current
            // period again.
            await ChargerAnneeAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
