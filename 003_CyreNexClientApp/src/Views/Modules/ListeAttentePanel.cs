/*
 * This panel lets staff put a customer on the salon waitlist, see who is waiting or has been
 * offered a slot, offer a slot, and remove entries, all through tenant API calls. The constructor
 * builds the layout and starts ChargerAsync. ChargerAsync fills the three combo boxes from the
 * fetched lists and rebuilds one row per waitlist entry. In every combo, index 0 is a placeholder,
 * so item i maps to element i-1 of the matching cached list. Each successful action reloads
 * through ChargerAsync, and any exception becomes a message in the status text.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using B4 = CyreNex.Client.App.Views.Modules.LectureUi;
using W = CyreNex.Client.App.Views.Modules.ModuleUi;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>La liste d'attente. Un client attend (sélectionné dans le
/// tableau, ou recherché sur son nom ou son courriel). Quand un rendez-vous est
/// annulé, sa place est offerte par courriel au premier qui convient : il
/// l'accepte une fois.</summary>
public sealed class ListeAttentePanel : UserControl
{
    readonly TenantApiClient _api = new(AppState.Current);
    readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap };
    readonly ComboBox _client = RdvUi.Liste(300), _service = RdvUi.Liste(260), _employe = RdvUi.Liste(220);
    readonly TextBox _cherche = W.Champ("Chercher un client (nom, courriel)", 260);
    readonly TextBox _de = W.Champ("Dès le (AAAA-MM-JJ HH:MM)", 220);
    readonly TextBox _jusqua = W.Champ("Jusqu'au (AAAA-MM-JJ HH:MM)", 220);
    readonly TextBox _notes = W.Champ("Notes (ex. plutôt le matin)", 360);
    readonly StackPanel _liste = new() { Spacing = 4 };
    /// <summary>
    /// These caches stay aligned with the combo items, shifted by the placeholder, so they must be
    /// replaced together with the items they feed.
    /// </summary>
    List<JsonElement> _clients = [], _services = [], _employes = [];

    public ListeAttentePanel()
    {
        var contenu = B4.Racine("Liste d'attente",
            "Quand un rendez-vous est annulé, sa place est offerte par courriel au premier client en attente qui convient (service, employé, dates). Il l'accepte en un clic.");
        contenu.Children.Add(_statut);
        contenu.Children.Add(W.Titre("Ajouter un client en attente"));
        contenu.Children.Add(W.Ligne(_cherche, W.Bouton("Chercher", async (_, _) => await ChercherClientAsync())));
        contenu.Children.Add(W.Ligne(_client, _service, _employe));
        contenu.Children.Add(W.Ligne(_de, _jusqua, _notes));
        contenu.Children.Add(W.Ligne(W.Bouton("Ajouter à la liste", OnAjouter, primaire: true)));
        contenu.Children.Add(W.Titre("En attente et places offertes"));
        contenu.Children.Add(_liste);

        Content = new ScrollViewer { Content = contenu };
        // The task is not awaited. ChargerAsync catches its own exceptions and writes them to
        // _statut, so a failed first load only shows a message.
        _ = ChargerAsync();
    }

    // ---------- Données ----------

    static string Nom(JsonElement e)
    {
        // The fallback to "nom" applies only when the "name" text is empty.
        var name = B4.Txt(e, "name");
        return name.Length > 0 ? name : B4.Txt(e, "nom");
    }

    private async Task ChargerAsync()
    {
        try
        {
            // Customers are fetched only when the cache is empty, so a search result survives the
            // reloads after an offer or removal. OnAjouter empties the cache to force the default
            // lookup again.
            if (_clients.Count == 0)
                _clients = await _api.GetTenantAsync<List<JsonElement>>("customers/lookup?take=50") ?? [];
            _services = (await _api.GetTenantAsync<List<JsonElement>>("salon/services") ?? [])
                .Where(x => B4.Txt(x, "isActive") != "False").ToList();
            _employes = await _api.GetTenantAsync<List<JsonElement>>("employees/directory") ?? [];
            Remplir(_client, _clients.Select(Nom), "Client *");
            Remplir(_service, _services.Select(c => $"{B4.Txt(c, "name")} ({B4.Txt(c, "durationMinutes")} min)"),
                "Service *");
            Remplir(_employe, _employes.Select(Nom), "N'importe quel employé");

            // The rows are cleared before the waitlist fetch. If that call throws, the list stays
            // empty and the status shows the error.
            _liste.Children.Clear();
            var waits = await _api.GetTenantAsync<List<JsonElement>>("salon/waitlist") ?? [];
            if (waits.Count == 0)
                _liste.Children.Add(W.Note("Personne n'est en attente."));
            foreach (var w in waits)
            {
                var id = B4.Id(w, "id");
                var offerte = B4.Txt(w, "status") == "Offered";
                // The label depends on which bounds have text. With both present you get "du … au
                // …", with only earliest "dès le …", with only latest "jusqu'au …", and with
                // neither nothing.
                var fenetre = (B4.Txt(w, "earliest"), B4.Txt(w, "latest")) switch
                {
                    ({ Length: > 0 } d, { Length: > 0 } u) => $" — du {RdvUi.Quand(d)} au {RdvUi.Quand(u)}",
                    ({ Length: > 0 } d, _) => $" — dès le {RdvUi.Quand(d)}",
                    (_, { Length: > 0 } u) => $" — jusqu'au {RdvUi.Quand(u)}",
                    _ => ""
                };
                var preference = B4.Txt(w, "preferredEmployeeName");
                var ligne = $"{B4.Txt(w, "customerName")} — {B4.Txt(w, "serviceName")}"
                    + (preference.Length > 0 ? $" avec {preference}" : "") + fenetre
                    + $" — {RdvUi.Statut(B4.Txt(w, "status"))}"
                    + (offerte
                        ? $" : {RdvUi.Quand(B4.Txt(w, "offerStart"))} avec {B4.Txt(w, "offerEmployeeName")}, "
                          + "valable jusqu'à " + ModuleUi.Local(B4.Txt(w, "offerExpiresAtUtc"), true) : "")
                    + (B4.Txt(w, "notes") is { Length: > 0 } n ? $" — {n}" : "")
                    + (B4.Txt(w, "customerEmail").Length == 0 ? " — client sans courriel" : "");
                var rangee = W.Ligne(B4.Texte(ligne, false));
                // Entries already in the Offered status get no offer controls, only the Retirer
                // button.
                if (!offerte)
                {
                    // Each row gets its own employee combo and date box, captured with the entry
                    // id by the button's lambda.
                    var emp = RdvUi.Liste(200);
                    Remplir(emp, _employes.Select(Nom), "Employé *");
                    var quand = W.Champ("AAAA-MM-JJ HH:MM", 170);
                    rangee.Children.Add(emp);
                    rangee.Children.Add(quand);
                    rangee.Children.Add(W.Bouton("Offrir ce créneau", async (_, _) =>
                        await Offrir(id, emp, quand)));
                }
                rangee.Children.Add(W.Bouton("Retirer", async (_, _) => await Retirer(id)));
                _liste.Children.Add(rangee);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task ChercherClientAsync()
    {
        try
        {
            var q = (_cherche.Text ?? "").Trim();
            _clients = await _api.GetTenantAsync<List<JsonElement>>(
                "customers/lookup?take=50" + (q.Length > 0 ? "&q=" + Uri.EscapeDataString(q) : "")) ?? [];
            // Resetting to -1 first makes Remplir fall back to the placeholder instead of keeping
            // an index from the previous result list.
            _client.SelectedIndex = -1;
            Remplir(_client, _clients.Select((JsonElement c) => Nom(c)), "Client *");
            _statut.Text = _clients.Count == 0 ? "Aucun client ne correspond."
                : _clients.Count == 1 ? "1 client trouvé." : $"{_clients.Count} clients trouvés.";
            // Index 1 is the first match, just past the placeholder.
            if (_clients.Count > 0) _client.SelectedIndex = 1;
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// The items are rebuilt with the placeholder at 0. The previous selection is kept only if it
    /// was above 0 and still fits. For example, with index 3 selected and two new names, the count
    /// is 3, so 3 is out of range and the selection goes back to 0.
    /// </summary>
    static void Remplir(ComboBox c, IEnumerable<string> noms, string vide)
    {
        var i = c.SelectedIndex;
        c.Items.Clear();
        c.Items.Add(vide);
        foreach (var n in noms) c.Items.Add(n);
        c.SelectedIndex = i > 0 && i < c.Items.Count ? i : 0;
    }

    private async Task Offrir(Guid id, ComboBox emp, TextBox quand)
    {
        // Index 0 is the placeholder, so no employee is chosen.
        if (emp.SelectedIndex <= 0) { _statut.Text = "Choisissez l'employé qui recevra le client."; return; }
        // A parse that succeeds but gives null is rejected here. A slot needs a start, unlike the
        // optional window bounds in OnAjouter.
        if (!RdvUi.LireDate(quand.Text, out var debut) || debut is null)
        { _statut.Text = "Entrez la date et l'heure du créneau (AAAA-MM-JJ HH:MM)."; return; }
        try
        {
            await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"salon/waitlist/{id}/offer",
                new { employeeId = B4.Id(_employes[emp.SelectedIndex - 1], "id"), start = debut.Value });
            _statut.Text = "Offre envoyée par courriel. Le client a quelques heures pour l'accepter.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task Retirer(Guid id)
    {
        try
        {
            // The DELETE is sent without a body.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"salon/waitlist/{id}", null);
            _statut.Text = "Retiré de la liste.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// This is an async void event handler. Validation returns early with a status message, and the
    /// awaited call sits inside try so its failures reach the status text rather than escaping the
    /// handler.
    /// </summary>
    private async void OnAjouter(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_client.SelectedIndex <= 0) { _statut.Text = "Choisissez le client."; return; }
        if (_service.SelectedIndex <= 0) { _statut.Text = "Choisissez le service souhaité."; return; }
        if (!RdvUi.LireDate(_de.Text, out var debut)) { _statut.Text = "« Dès le » : format AAAA-MM-JJ HH:MM."; return; }
        if (!RdvUi.LireDate(_jusqua.Text, out var fin)) { _statut.Text = "« Jusqu'au » : format AAAA-MM-JJ HH:MM."; return; }
        // Both bounds are optional, so their order is checked only when both were given.
        if (debut is not null && fin is not null && fin.Value < debut.Value)
        { _statut.Text = "La fin de la fenêtre précède son début."; return; }

        // The placeholder "N'importe quel employé" becomes a null preferredEmployeeId.
        var preferred = _employe.SelectedIndex <= 0 ? null as Guid?
            : B4.Id(_employes[_employe.SelectedIndex - 1], "id");
        try
        {
            await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "salon/waitlist", new
            {
                customerId = B4.Id(_clients[_client.SelectedIndex - 1], "id"),
                serviceId = B4.Id(_services[_service.SelectedIndex - 1], "id"),
                preferredEmployeeId = preferred,
                earliest = debut, latest = fin, notes = _notes.Text
            });
            _statut.Text = "Ajouté à la liste d'attente.";
            // The form is cleared after a successful add so the next entry starts empty.
            _de.Text = _jusqua.Text = _notes.Text = _cherche.Text = "";
            // Emptying the cache makes ChargerAsync fetch the default customer lookup again and
            // drop the last search.
            _clients = [];
            // The selections are set to 0 before reloading, so Remplir keeps the placeholders
            // selected.
            _client.SelectedIndex = _service.SelectedIndex = _employe.SelectedIndex = 0;
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
