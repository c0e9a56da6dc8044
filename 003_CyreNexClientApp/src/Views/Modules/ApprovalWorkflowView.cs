/*
 * Lets a user define amount-range approval rules per document type and act on approval requests,
 * all through a tenant API client. The constructor builds the form and two list panels, then
 * starts ChargerAsync, which fetches rules and requests and rebuilds both panels with one action
 * button per row. Every write goes through Envoyer, which sends the call, clears the status on
 * success and reloads both lists, so the screen is rebuilt after each change. Errors from loading
 * or sending are turned into status text by AccesReserve.Texte. The shared comment box is read by
 * the approve and reject buttons at the moment they are clicked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using System.Globalization;
using System.Text.Json;
namespace CyreNex.Client.App.Views.Modules;
public sealed class ApprovalWorkflowView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut; private readonly ComboBox _type, _role1, _role2;
    private readonly TextBox _nom, _min, _max, _mail1, _mail2, _commentaire;
    private readonly StackPanel _regles, _demandes;
    /// <summary>
    /// V is the numeric code sent as documentType; the order must match the combo box, because
    /// OnAdd indexes this array by the selected index.
    /// </summary>
    private static readonly (int V, string T)[] Types = [(1, "Facture fournisseur"), (2, "Dépense"), (3, "Écriture manuelle"), (4, "Paie")];
    public ApprovalWorkflowView()
    {
        _statut = new TextBlock { Opacity = 0.85, TextWrapping = TextWrapping.Wrap };
        _type = new ComboBox { Width = 200 };
        _role1 = new ComboBox { Width = 110 };
        _role2 = new ComboBox { Width = 110 };
        _nom = ModuleUi.Champ("Nom de la règle *", 220); _min = ModuleUi.Champ("Dès (montant $)", 120); _max = ModuleUi.Champ("Avant (vide = sans limite)", 170);
        _mail1 = ModuleUi.Champ("Courriel imposé (étape 1, optionnel)", 250);
        _mail2 = ModuleUi.Champ("Courriel imposé (étape 2, optionnel)", 250);
        _commentaire = ModuleUi.Champ("Commentaire (obligatoire pour refuser)", 360);
        _regles = new StackPanel { Spacing = 3 }; _demandes = new StackPanel { Spacing = 3 };
        _type.ItemsSource = Types.Select(t => t.T).ToList(); _type.SelectedIndex = 0;
        _role1.ItemsSource = new[] { "Admin", "Owner" }; _role1.SelectedIndex = 0;
        // Index 0 means no second step; OnAdd adds step 2 only when the index is above 0.
        _role2.ItemsSource = new[] { "(aucune)", "Admin", "Owner" }; _role2.SelectedIndex = 0;
        var panel = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Left };
        panel.Children.Add(ModuleUi.Titre("Flux d'approbation"));
        panel.Children.Add(ModuleUi.Note("Sans règle, rien ne change. Avec une règle, un document dont le montant tombe dans la plage exige l'approbation d'un AUTRE administrateur (jamais le créateur) avant d'être comptabilisé. Facture fournisseur, dépense, écriture manuelle (contrepassation), paie."));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Titre("Nouvelle règle"));
        panel.Children.Add(ModuleUi.Ligne(_type, _nom, _min, _max));
        panel.Children.Add(ModuleUi.Ligne(new TextBlock { Text = "Étape 1", VerticalAlignment = VerticalAlignment.Center }, _role1, _mail1,
            new TextBlock { Text = "Étape 2", VerticalAlignment = VerticalAlignment.Center }, _role2, _mail2,
            ModuleUi.Bouton("Ajouter la règle", OnAdd, true)));
        panel.Children.Add(ModuleUi.Titre("Règles"));
        panel.Children.Add(_regles);
        panel.Children.Add(ModuleUi.Titre("Demandes")); panel.Children.Add(ModuleUi.Ligne(_commentaire)); panel.Children.Add(_demandes);
        Content = new ScrollViewer { Content = panel };
        // The task is not awaited; ChargerAsync catches its own exceptions and shows them in the
        // status line.
        _ = ChargerAsync();
    }
    /// <summary>
    /// Returns "" for a missing or null property; strings are unwrapped and other kinds give their
    /// raw JSON text, so a number 1500.5 becomes "1500.5".
    /// </summary>
    private static string T(JsonElement e, string p) { if (!e.TryGetProperty(p, out var v) || v.ValueKind == JsonValueKind.Null) return ""; return v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString(); }
    /// <summary>
    /// Commas become dots and spaces are removed before an invariant parse, so "1 234,50" becomes
    /// "1234.50" and gives 1234.50; empty or unparsable input gives 0.
    /// </summary>
    private static decimal Dec(string s) => decimal.TryParse((s ?? "").Replace(',', '.').Replace(" ", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;
    /// <summary>
    /// Unknown status values are shown unchanged.
    /// </summary>
    private static string StatutFr(string s) => s switch { "Pending" => "En attente", "Approved" => "Approuvée", "Rejected" => "Refusée", "Cancelled" => "Annulée", _ => s };
    private async Task ChargerAsync()
    {
        try
        {
            // Both panels are emptied before the fetch, so after a failed load they stay empty and
            // only the status text shows.
            _regles.Children.Clear(); _demandes.Children.Clear();
            foreach (var r in await _api.GetTenantAsync<List<JsonElement>>("approvals/rules") ?? new())
            {
                // An absent id gives "" and Guid.Parse throws; the outer catch then stops building
                // the remaining rows.
                var id = Guid.Parse(T(r, "id"));
                // Steps are joined in the order returned, with the imposed email in parentheses
                // when present, for example "Admin → Owner".
                var roles = string.Join(" → ", r.GetProperty("steps").EnumerateArray().Select(s => T(s, "requiredRole") + (T(s, "approverEmail") != "" ? $" ({T(s, "approverEmail")})" : "")));
                // An empty maxAmount is shown as "sans limite" instead of parsing to 0.
                var plage = $"{Dec(T(r, "minAmount")):N2} $ à {(T(r, "maxAmount") == "" ? "sans limite" : $"{Dec(T(r, "maxAmount")):N2} $")}";
                var ligne = ModuleUi.Ligne(
                    new TextBlock { Text = $"{T(r, "docTypeName")} — {T(r, "name")} — de {plage} — {roles}" + (r.GetProperty("isActive").GetBoolean() ? "" : " (inactive)"), VerticalAlignment = VerticalAlignment.Center });
                // id is a fresh variable per iteration, so each button deletes its own rule.
                ligne.Children.Add(ModuleUi.Bouton("Supprimer", async (_, _) => await Envoyer(HttpMethod.Delete, $"approvals/rules/{id}", null), false));
                _regles.Children.Add(ligne);
            }
            foreach (var d in await _api.GetTenantAsync<List<JsonElement>>("approvals/requests") ?? new())
            {
                var id = Guid.Parse(T(d, "id"));
                var st = T(d, "status");
                var etapes = string.Join(" ; ", d.GetProperty("decisions").EnumerateArray().Select(x => $"étape {T(x, "stepOrder")} {(x.GetProperty("approved").GetBoolean() ? "approuvée" : "refusée")} par {T(x, "byEmail")}" + (T(x, "comment") != "" ? $" ({T(x, "comment")})" : "")));
                var ligne = ModuleUi.Ligne(
                    new TextBlock { Text = $"{T(d, "docTypeName")} {T(d, "docRef")} — {Dec(T(d, "amount")):N2} $ — {StatutFr(st)} (étape {T(d, "currentStep")}/{T(d, "totalSteps")}) — demandée par {T(d, "createdByEmail")}" + (etapes != "" ? " — " + etapes : ""), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 700 });
                // Only pending requests get Approuver, Refuser and Annuler buttons.
                if (st == "Pending")
                {
                    // The comment box is read when the button is clicked, not when the row is
                    // built.
                    ligne.Children.Add(ModuleUi.Bouton("Approuver", async (_, _) => await Envoyer(HttpMethod.Post, $"approvals/requests/{id}/approve", new { commentaire = _commentaire.Text }), true));
                    ligne.Children.Add(ModuleUi.Bouton("Refuser", async (_, _) => await Envoyer(HttpMethod.Post, $"approvals/requests/{id}/reject", new { commentaire = _commentaire.Text }), false));
                    ligne.Children.Add(ModuleUi.Bouton("Annuler", async (_, _) => await Envoyer(HttpMethod.Post, $"approvals/requests/{id}/cancel", null), false));
                }
                _demandes.Children.Add(ligne);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
    private async Task Envoyer(HttpMethod m, string route, object? corps)
    {
        // The response body is ignored; the status is cleared and the lists reloaded only when the
        // send does not throw.
        try { await _api.SendTenantAsync<JsonElement?>(m, route, corps); _statut.Text = ""; await ChargerAsync(); }
        catch (Exception e) { _statut.Text = AccesReserve.Texte(e); }
    }
    /// <summary>
    /// async void is needed for an event handler; Envoyer catches send failures.
    /// </summary>
    private async void OnAdd(object? s, RoutedEventArgs e)
    {
        // Without a selected role the step falls back to "Admin"; a blank email is sent as null,
        // otherwise trimmed.
        var etapes = new List<object> { new { stepOrder = 1, requiredRole = (_role1.SelectedItem as string) ?? "Admin", approverEmail = string.IsNullOrWhiteSpace(_mail1.Text) ? null : _mail1.Text.Trim() } };
        if (_role2.SelectedIndex > 0) etapes.Add(new { stepOrder = 2, requiredRole = (_role2.SelectedItem as string) ?? "Admin", approverEmail = string.IsNullOrWhiteSpace(_mail2.Text) ? null : _mail2.Text.Trim() });
        // Math.Max maps a selected index of -1 to the first type, and a blank maximum is sent as
        // null rather than 0.
        await Envoyer(HttpMethod.Post, "approvals/rules", new
        {
            documentType = Types[Math.Max(0, _type.SelectedIndex)].V,
            name = _nom.Text,
            minAmount = Dec(_min.Text),
            maxAmount = string.IsNullOrWhiteSpace(_max.Text) ? (decimal?)null : Dec(_max.Text),
            isActive = true,
            steps = etapes
        });
        // Only the name is cleared, and this runs after Envoyer returns whether the send succeeded
        // or failed.
        _nom.Text = "";
    }
}
