/*
 * Lets the user create, list and revoke access tokens for external AI assistants, choose each
 * token's scopes, approve or refuse the drafts those assistants submit, and read the recent call
 * log. The constructor builds the page, and ChargerAsync then fills the status line, scope
 * checkboxes, token list, pending list and log from the tenant API. OnCreer and Envoyer post
 * changes and then call ChargerAsync again, so each section is rebuilt after every action. The
 * _info message is shown under the status line on each reload after it is set.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using B = CyreNex.Client.App.Views.Modules.LectureUi;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>MCP : jetons d'assistants IA, portées, propositions à approuver, journal d'accès.</summary>
public sealed class McpAssistantsView : UserControl
{
    /// <summary>
    /// Bound to AppState.Current when the view is built, so every request in this view uses that
    /// state's server and tenant.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = .85, TextWrapping = TextWrapping.Wrap };
    private readonly TextBox _nom = ModuleUi.Champ("Nom du jeton (ex. Claude Bureau) *", 260);
    private readonly TextBox _jours = ModuleUi.Champ("Expire dans (jours)", 150);
    private readonly TextBox _nouveau = new() { IsReadOnly = true, Width = 640, TextWrapping = TextWrapping.Wrap, IsVisible = false };
    private readonly StackPanel _portees = new() { Spacing = 2 };
    private readonly StackPanel _jetons = new() { Spacing = 4 };
    private readonly StackPanel _pending = new() { Spacing = 4 };
    private readonly StackPanel _audit = new() { Spacing = 2 };
    /// <summary>
    /// Pairs each scope identifier from the server with its checkbox, so OnCreer can send the
    /// identifiers of the ticked scopes.
    /// </summary>
    private readonly List<(string Scope, CheckBox Case)> _cases = new();
    /// <summary>
    /// Set after a successful action and appended under the status on every later reload; nothing
    /// resets it to empty.
    /// </summary>
    private string _info = "";

    public McpAssistantsView()
    {
        // The default of 90 lies within the 1–3650 range that OnCreer checks.
        _jours.Text = "90";
        var page = LectureUi.Racine("Assistants IA (MCP)",
            "Connectez Claude, ChatGPT ou un autre assistant à vos factures, clients, soldes et rapports. Chaque jeton a des permissions " +
            "limitées, expire, se révoque en un clic, et chaque appel est consigné. Un assistant ne crée jamais rien seul : ses brouillons " +
            "attendent votre approbation. Attention : les données lues sont envoyées au fournisseur de l'assistant (souvent hors Québec).");
        page.Children.Add(_statut);
        page.Children.Add(ModuleUi.Titre("Nouveau jeton"));
        page.Children.Add(ModuleUi.Ligne(_nom, _jours));
        page.Children.Add(_portees);
        page.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Créer le jeton", OnCreer, true)));
        page.Children.Add(_nouveau);
        page.Children.Add(ModuleUi.Titre("Jetons"));
        page.Children.Add(_jetons);
        page.Children.Add(ModuleUi.Titre("Propositions à approuver"));
        page.Children.Add(_pending);
        page.Children.Add(ModuleUi.Titre("Journal des appels (50 derniers)"));
        page.Children.Add(_audit);
        Content = new ScrollViewer { Content = page };
        // Fire-and-forget: ChargerAsync catches its own exceptions and shows them in the status
        // line.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            // The status call comes first, so if it fails, the catch shows the error and no
            // section is refreshed.
            var etat = await _api.GetTenantAsync<System.Text.Json.JsonElement>("mcp/status");
            _statut.Text = $"Adresse du serveur : {AppState.Current.ApiBaseUrl.TrimEnd('/')}{B.Txt(etat, "endpoint")}  |  jetons actifs : {B.Txt(etat, "activeTokens")}  |  propositions en attente : {B.Txt(etat, "pending")}"
                + (B.Bool(etat, "externalAiAllowed") ? "" : "  |  L'IA externe est DÉSACTIVÉE pour cette entreprise : aucun jeton ne fonctionnera.")
                + (_info != "" ? "\n" + _info : "");
            // Scopes are loaded only once, so reloads keep the user's ticks; if the server
            // returned no scopes, the request is retried on the next reload.
            if (_cases.Count == 0)
            {
                var scopes = await _api.GetTenantAsync<List<System.Text.Json.JsonElement>>("mcp/scopes") ?? new List<System.Text.Json.JsonElement>();
                foreach (var sc in scopes)
                {
                    // Write scopes start unticked and read-only scopes start ticked, so a new
                    // token gets read access unless write is chosen.
                    var c = new CheckBox { Content = B.Txt(sc, "label") + (B.Bool(sc, "write") ? " — écriture proposée" : ""), IsChecked = !B.Bool(sc, "write") };
                    _cases.Add((B.Txt(sc, "scope"), c));
                    _portees.Children.Add(c);
                }
            }
            // The list is cleared before the request, so if the request fails, the section stays
            // empty until the next successful reload.
            _jetons.Children.Clear();
            var tokens = await _api.GetTenantAsync<List<System.Text.Json.JsonElement>>("mcp/tokens") ?? new List<System.Text.Json.JsonElement>();
            if (tokens.Count == 0) _jetons.Children.Add(ModuleUi.Note("Aucun jeton."));
            foreach (var token in tokens)
            {
                var id = B.Id(token, "id");
                var revoque = B.Bool(token, "isRevoked");
                var expire = B.Bool(token, "expired");
                // A revoked token shows "RÉVOQUÉ" even if it has also expired; an empty last-use
                // date is shown as "jamais".
                var ligne = ModuleUi.Ligne(B.Texte($"{B.Txt(token, "name")} — {B.Txt(token, "prefix")} — {(revoque ? "RÉVOQUÉ" : expire ? "EXPIRÉ" : "actif")} — expire le {B.Dt(token, "expiresAtUtc")} — dernier usage : {(B.Dt(token, "lastUsedAtUtc") is { Length: > 0 } d ? d : "jamais")}", revoque || expire));
                // Expired but unrevoked tokens still get a Revoke button; revoked ones get none.
                if (!revoque) ligne.Children.Add(ModuleUi.Bouton("Révoquer", async (_, __) => await Envoyer(HttpMethod.Post, $"mcp/tokens/{id}/revoke"), false));
                _jetons.Children.Add(ligne);
            }
            _pending.Children.Clear();
            // Only the first 30 proposals returned are shown.
            var brouillons = (await _api.GetTenantAsync<List<System.Text.Json.JsonElement>>("mcp/pending") ?? new List<System.Text.Json.JsonElement>()).Take(30).ToList();
            if (brouillons.Count == 0) _pending.Children.Add(ModuleUi.Note("Aucune proposition."));
            foreach (var p in brouillons)
            {
                var id = B.Id(p, "id");
                // Only proposals whose status maps to "En attente" get the Approve and Refuse
                // buttons.
                var ouverte = B.Etat(p, "status", "En attente", "Approuvée", "Refusée", "Expirée") == "En attente";
                var ligne = ModuleUi.Ligne(B.Texte($"{B.Dt(p, "createdAtUtc")} — {B.Txt(p, "tokenName")} — {B.Txt(p, "summary")} — {B.Etat(p, "status", "En attente", "Approuvée", "Refusée", "Expirée")} {B.Txt(p, "resultNumber")}", false));
                if (ouverte)
                {
                    ligne.Children.Add(ModuleUi.Bouton("Approuver (créer le brouillon)", async (_, __) => await Envoyer(HttpMethod.Post, $"mcp/pending/{id}/approve"), true));
                    ligne.Children.Add(ModuleUi.Bouton("Refuser", async (_, __) => await Envoyer(HttpMethod.Post, $"mcp/pending/{id}/reject"), false));
                }
                _pending.Children.Add(ligne);
            }
            _audit.Children.Clear();
            var appels = await _api.GetTenantAsync<List<System.Text.Json.JsonElement>>("mcp/audit?limit=50") ?? new List<System.Text.Json.JsonElement>();
            // Any entry whose outcome is not exactly "ok" is flagged in the log.
            foreach (var a in appels)
                _audit.Children.Add(B.Texte($"{ModuleUi.Local(B.Txt(a, "atUtc"), true)} — {B.Txt(a, "tokenName")} — {B.Txt(a, "tool")}{B.Txt(a, "method")} — {B.Txt(a, "outcome")} ({B.Txt(a, "httpStatus")})", B.Txt(a, "outcome") != "ok"));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Sends a bodyless request to the route. On success it sets "Fait.", hides any newly created
    /// token and reloads the view. On failure the status line shows the error.
    /// </summary>
    private async Task Envoyer(HttpMethod m, string route)
    {
        try { await _api.SendTenantAsync<System.Text.Json.JsonElement?>(m, route, null); _info = "Fait."; _nouveau.Text = ""; _nouveau.IsVisible = false; await ChargerAsync(); }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Async void event handler; it catches its own API errors so none escape the UI event.
    /// </summary>
    private async void OnCreer(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Builds the list of ticked scope identifiers; if no box is ticked, an empty list is sent.
        var portees = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(_cases, c => c.Case.IsChecked == true), c => c.Scope));
        if (string.IsNullOrWhiteSpace(_nom.Text)) { _statut.Text = "Donnez un nom au jeton."; return; }
        // For example, "90" passes, while "0", "4000" and "abc" are rejected before any request is
        // made.
        if (!int.TryParse(_jours.Text, out var jours) || jours < 1 || jours > 3650) { _statut.Text = "Durée invalide : entrez un nombre de jours entre 1 et 3650."; return; }
        try
        {
            var resultat = await _api.SendTenantAsync<System.Text.Json.JsonElement>(HttpMethod.Post, "mcp/tokens", new { name = _nom.Text, scopes = portees, expiresInDays = jours });
            // The full token text is returned only in this response; the list shows just its
            // prefix, hence the warning in _info.
            _nouveau.Text = B.Txt(resultat, "token");
            _nouveau.IsVisible = true;
            _info = "Copiez ce jeton maintenant (il ne sera plus jamais affiché) et collez-le dans la configuration de votre assistant, avec l'adresse du serveur suivie de /mcp.";
            _nom.Text = "";
            // The token box stays visible through this reload, but any later Envoyer call clears
            // and hides it.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
