/*
 * Builds an Avalonia screen where a user writes a rule in French, checks it with the server, saves
 * it and manages saved automations through tenant API routes under "agents". Each successful
 * action ends by calling ChargerAsync, which rebuilds the examples, the stop button, the
 * automation list and the run log from fresh server data. The _arrete flag read during that reload
 * decides whether the stop button posts to stop or resume, so the button is only as current as the
 * last successful reload. Errors from any call are turned into text by AccesReserve.Texte and
 * shown in the status line or the preview line.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Studio d'agents IA assistés : règles en français que
/// l'agent surveille pour apporter une aide concrète — créer une tâche,
/// préparer un brouillon d'achat — marquée « créé par IA ». Bouton
/// « Arrêter tous les agents ». Aucun envoi, paiement ou modification.</summary>
public sealed class AgentsStudioView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut;
    private readonly TextBlock _apercu;
    private readonly TextBox _texte;
    private readonly TextBox _nom;
    private readonly Panel _liste;
    private readonly Panel _journal;
    private readonly Panel _exemples;
    private readonly Button _arret;
    /// <summary>
    /// Mirrors the server's "stopped" value from the last ChargerAsync; it stays false until a load
    /// succeeds, so a click before then posts to agents/stop.
    /// </summary>
    private bool _arrete;

    public AgentsStudioView()
    {
        _statut = new TextBlock { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        _apercu = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        _texte = new TextBox
        {
            Width = 760,
            AcceptsReturn = false,
            PlaceholderText = "Quand un écart de rapprochement dépasse 500, créer une tâche : vérifier la facture {numero}",
        };
        _nom = ModuleUi.Champ("Nom (facultatif)", 240);
        _liste = new StackPanel { Spacing = 4 };
        _journal = new StackPanel { Spacing = 2 };
        _exemples = new StackPanel { Spacing = 2 };
        // Text and colours for this button are set only in ChargerAsync, so it stays blank until
        // the first load succeeds.
        _arret = new Button { Padding = new Avalonia.Thickness(14, 8), FontWeight = Avalonia.Media.FontWeight.Bold };

        var racine = LectureUi.Racine("Studio d'agents",
            "Écrivez une règle en français : « Quand … alors … ». L'agent la surveille et agit seulement par des actions prévues (créer une tâche, préparer une demande d'achat en brouillon), toujours marquées « créé par IA ». Aucun courriel, paiement ou modification de facture. Le bouton rouge arrête tout.");
        racine.Children.Add(_statut);
        _arret.Click += async (_, _) => await BasculerAsync();
        racine.Children.Add(ModuleUi.Ligne(
            _arret,
            ModuleUi.Bouton("Balayer le stock bas maintenant", async (_, _) => await Appel(HttpMethod.Post, "agents/scan-stock", "Balayage terminé."))));
        racine.Children.Add(ModuleUi.Titre("Nouvelle automatisation"));
        racine.Children.Add(ModuleUi.Ligne(_texte));
        racine.Children.Add(ModuleUi.Ligne(_nom,
            ModuleUi.Bouton("Vérifier la phrase", OnApercu),
            ModuleUi.Bouton("Enregistrer", OnCreer, true)));
        racine.Children.Add(_apercu);
        racine.Children.Add(_exemples);
        racine.Children.Add(ModuleUi.Titre("Automatisations"));
        racine.Children.Add(_liste);
        racine.Children.Add(ModuleUi.Titre("Journal (100 dernières exécutions)"));
        racine.Children.Add(_journal);

        Content = new ScrollViewer { Content = racine };
        // Starts the first load without awaiting it; ChargerAsync catches its own exceptions, so
        // none escape the constructor.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Sends a request with no body and ignores the response, then shows the success message and
    /// reloads; on failure the reload is skipped and the status line shows the error instead.
    /// </summary>
    private async Task Appel(HttpMethod m, string route, string ok)
    {
        try
        {
            await _api.SendTenantAsync<JsonElement?>(m, route);
            _statut.Text = ok;
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// For example, if the last reload reported stopped as true, a click posts to agents/resume and
    /// shows "Studio repris."; otherwise it posts to agents/stop.
    /// </summary>
    private async Task BasculerAsync() =>
        await Appel(HttpMethod.Post, _arrete ? "agents/resume" : "agents/stop",
            _arrete ? "Studio repris." : "Tous les agents sont arrêtés.");

    /// <summary>
    /// A server rejection is shown in red in the preview line, while an exception from the call
    /// goes to the status line.
    /// </summary>
    private async void OnApercu(object? s, RoutedEventArgs e)
    {
        try
        {
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "agents/preview", new { text = _texte.Text });
            _apercu.Text = LectureUi.Bool(r, "ok") ? "Phrase comprise." : LectureUi.Txt(r, "error");
            // Setting the brush back to null drops the red left by an earlier rejection.
            _apercu.Foreground = LectureUi.Bool(r, "ok") ? null : Brushes.Firebrick;
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// On failure the typed rule and name are kept so the user can correct them, and the error
    /// appears in red in the preview line.
    /// </summary>
    private async void OnCreer(object? s, RoutedEventArgs e)
    {
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "agents", new { name = _nom.Text, text = _texte.Text });
            _texte.Text = ""; _nom.Text = ""; _apercu.Text = "";
            _statut.Text = "Automatisation enregistrée.";
            await ChargerAsync();
        }
        catch (Exception ex) { _apercu.Text = AccesReserve.Texte(ex); _apercu.Foreground = Brushes.Firebrick; }
    }

    private async Task ChargerAsync()
    {
        try
        {
            // Examples are fetched once per view, because after the first success the panel holds
            // at least the "Exemples :" note; if this call fails, the exception skips the rest of
            // the reload.
            if (_exemples.Children.Count == 0)
            {
                var lg = await _api.GetTenantAsync<JsonElement>("agents/language");
                _exemples.Children.Add(ModuleUi.Note("Exemples :"));
                // A response without an "examples" property throws here and is caught by the outer
                // handler.
                foreach (var ex in lg.GetProperty("examples").EnumerateArray())
                    _exemples.Children.Add(ModuleUi.Note("• " + ex.GetString()));
            }
            var a = await _api.GetTenantAsync<JsonElement>("agents");
            _arrete = LectureUi.Bool(a, "stopped");
            _arret.Content = _arrete ? "Studio ARRÊTÉ — cliquer pour reprendre" : "ARRÊTER TOUS LES AGENTS";
            _arret.Background = _arrete ? Brushes.DarkGreen : Brushes.Firebrick;
            _arret.Foreground = Brushes.White;
            // The list is rebuilt on every reload, and each row's buttons capture that row's id
            // and state at the time it is drawn.
            _liste.Children.Clear();
            var liste = a.GetProperty("agents").EnumerateArray().ToList();
            if (liste.Count == 0) _liste.Children.Add(ModuleUi.Note("Aucune automatisation."));
            foreach (var ag in liste)
            {
                var id = LectureUi.Id(ag, "id");
                var actif = LectureUi.Bool(ag, "isEnabled");
                var ligne = ModuleUi.Ligne(LectureUi.Texte(
                    $"{LectureUi.Txt(ag, "name")} — « {LectureUi.Txt(ag, "ruleText")} » — {(actif ? "actif" : "désactivé")} — {LectureUi.Txt(ag, "runCount")} exécution(s), {LectureUi.Txt(ag, "errorCount")} erreur(s)"));
                // Sends the opposite of the state captured when the row was drawn; for example, an
                // enabled agent sends active = false, and the reload then redraws the row as
                // disabled.
                ligne.Children.Add(ModuleUi.Bouton(actif ? "Désactiver" : "Activer", async (_, _) =>
                {
                    try { await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, $"agents/{id}", new { active = !actif }); await ChargerAsync(); }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }));
                ligne.Children.Add(ModuleUi.Bouton("Supprimer", async (_, _) =>
                {
                    try { await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"agents/{id}"); await ChargerAsync(); }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }));
                _liste.Children.Add(ligne);
            }
            _journal.Children.Clear();
            // A null response is treated as an empty log.
            foreach (var r in await _api.GetTenantAsync<List<JsonElement>>("agents/runs?limit=100") ?? new List<JsonElement>())
            {
                var issue = LectureUi.Txt(r, "outcome");
                // Passes true as the second argument to LectureUi.Texte for the outcomes "erreur",
                // "limite" and "arrete", and false for any other outcome.
                _journal.Children.Add(LectureUi.Texte(
                    $"{ModuleUi.Local(LectureUi.Txt(r, "atUtc"), true)} — {LectureUi.Txt(r, "automationName")} — {issue} {LectureUi.Txt(r, "createdEntity")} {LectureUi.Txt(r, "detail")}",
                    issue is "erreur" or "limite" or "arrete"));
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
