/*
 * Builds a scrollable Avalonia form for keeping a pay-equity record: job categories, evaluation
 * factors, points per category and factor, a comparison analysis, salary adjustments and a posted
 * report. Every change goes through the tenant API client and then calls ChargerAsync.
 * ChargerAsync clears and rebuilds all four lists, the items of both scoring pickers and the
 * status line from the server. The two cached id/name lists map the pickers' selected indexes back
 * to ids. Failures of any call are caught and shown as status text through AccesReserve.Texte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public sealed class PayEquityView : UserControl
{
    /// <summary>
    /// Bound to whatever AppState.Current is when the view is constructed.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.8, TextWrapping = TextWrapping.Wrap };

    private readonly TextBox _catNom = ModuleUi.Champ("Catégorie d'emplois *", 220);
    private readonly TextBox _catF = ModuleUi.Champ("Femmes", 80);
    private readonly TextBox _catH = ModuleUi.Champ("Hommes", 80);
    private readonly TextBox _catSal = ModuleUi.Champ("Salaire annuel moyen", 150);
    private readonly TextBox _facNom = ModuleUi.Champ("Facteur *", 220);
    private readonly TextBox _facPoids = ModuleUi.Champ("Pondération", 100);
    private readonly ComboBox _facDim = new() { Width = 170 };
    private readonly ComboBox _scCat = new() { Width = 220 };
    private readonly ComboBox _scFac = new() { Width = 220 };
    private readonly TextBox _scPts = ModuleUi.Champ("Points", 80);
    private readonly StackPanel _cats = new() { Spacing = 3 };
    private readonly StackPanel _facs = new() { Spacing = 3 };
    private readonly StackPanel _analyse = new() { Spacing = 3 };
    private readonly StackPanel _ajust = new() { Spacing = 3 };
    private readonly TextBox _rapport = new() { AcceptsReturn = true, IsReadOnly = true, MinHeight = 160, TextWrapping = TextWrapping.Wrap };

    /// <summary>
    /// Filled by ChargerAsync in server order, and _scCat's items are projected from this same
    /// list, so a picker index is also an index here; OnScore relies on that.
    /// </summary>
    private List<(Guid id, string nom)> _catL = new();
    private List<(Guid id, string nom)> _facL = new();

    public PayEquityView()
    {
        // These exact strings are sent as the factor's dimension by OnAddFac.
        _facDim.ItemsSource = new[] { "Qualifications", "Responsabilités", "Efforts", "Conditions" };
        _facDim.SelectedIndex = 0;
        var root = new StackPanel { Margin = new Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Left };
        root.Children.Add(ModuleUi.Titre("Équité salariale"));
        root.Children.Add(ModuleUi.Note("Aide à la tenue du dossier (catégories, facteurs, comparaison, ajustements, affichage). Ne remplace pas un avis juridique ni la méthode complète de la CNESST : valeurs légales à confirmer à la source officielle (cnesst.gouv.qc.ca)."));
        root.Children.Add(_statut);
        root.Children.Add(ModuleUi.Titre("1. Catégories d'emplois"));
        root.Children.Add(ModuleUi.Ligne(_catNom, _catF, _catH, _catSal, ModuleUi.Bouton("Ajouter", OnAddCat)));
        root.Children.Add(_cats);
        root.Children.Add(ModuleUi.Titre("2. Facteurs d'évaluation (Qualifications, Responsabilités, Efforts, Conditions)"));
        root.Children.Add(ModuleUi.Ligne(_facNom, _facDim, _facPoids, ModuleUi.Bouton("Ajouter", OnAddFac)));
        root.Children.Add(_facs);
        root.Children.Add(ModuleUi.Titre("3. Pointage"));
        root.Children.Add(ModuleUi.Ligne(_scCat, _scFac, _scPts, ModuleUi.Bouton("Enregistrer le pointage", OnScore)));
        root.Children.Add(ModuleUi.Titre("4. Comparaison"));
        root.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Actualiser l'analyse", async (_, _) => await ChargerAsync(), false), ModuleUi.Bouton("Proposer les ajustements", OnGenerate)));
        root.Children.Add(_analyse);
        root.Children.Add(_ajust);
        root.Children.Add(ModuleUi.Titre("5. Rapport d'affichage"));
        root.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Prévisualiser", async (_, _) => await Rapport(false), false), ModuleUi.Bouton("Afficher (figer le rapport)", async (_, _) => await Rapport(true))));
        root.Children.Add(_rapport);
        Content = new ScrollViewer { Content = root };
        // The task is discarded; ChargerAsync catches its own exceptions and reports them in the
        // status line.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Gives "" when the property is missing or JSON null; strings are unwrapped, and other kinds
    /// fall back to their text form, so a number 42.5 yields "42.5".
    /// </summary>
    private static string Txt(JsonElement e, string p)
        => e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "") : v.ToString())
            : "";

    /// <summary>
    /// Predominance can come as a number (1 = Female, 2 = Male, anything else Mixed) or as a
    /// string; the English label is then passed through ModuleUi.Fr for display.
    /// </summary>
    private static string Pred(JsonElement e, string p)
        => !e.TryGetProperty(p, out var v) ? ""
            : v.ValueKind == JsonValueKind.Number
                ? (v.GetInt32() == 1 ? "Female" : v.GetInt32() == 2 ? "Male" : "Mixed")
                : (v.GetString() ?? "");

    /// <summary>
    /// Accepts a decimal comma and spaces as grouping: "1 234,50" becomes "1234.50" and parses to
    /// 1234.50. Null or unparseable text yields 0.
    /// </summary>
    private static decimal Dec(string? s)
        => decimal.TryParse((s ?? "").Replace(',', '.').Replace(" ", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;

    private async Task ChargerAsync()
    {
        try
        {
            // Sections are cleared before any request, so if a later fetch throws, the sections
            // already rebuilt stay filled and the rest stay empty.
            _cats.Children.Clear();
            _facs.Children.Clear();
            _analyse.Children.Clear();
            _ajust.Children.Clear();
            // Each item wraps the category under "category"; predominance sits on the outer item.
            var cats = await _api.GetTenantAsync<List<JsonElement>>("pay-equity/categories") ?? new();
            // Guid.Parse throws on a missing or malformed id, which drops to the outer catch and
            // stops the rest of the load.
            _catL = cats.Select(c => (Guid.Parse(Txt(c.GetProperty("category"), "id")), Txt(c.GetProperty("category"), "name"))).ToList();
            foreach (var c in cats)
            {
                var k = c.GetProperty("category");
                var id = Guid.Parse(Txt(k, "id"));
                var row = ModuleUi.Ligne(new TextBlock { Text = $"{Txt(k, "name")} — F {Txt(k, "femaleCount")} / H {Txt(k, "maleCount")} — {Dec(Txt(k, "annualSalary")):N2} $ — prédominance {ModuleUi.Fr(Pred(c, "predominance"))}", VerticalAlignment = VerticalAlignment.Center });
                // Each row captures its own id and element, so the button deletes that category
                // only after the user confirms.
                row.Children.Add(ModuleUi.Bouton("Supprimer", async (_, _) => { if (await ConfirmerSuppression.DemanderAsync(this, "Supprimer la catégorie", $"Supprimer la catégorie « {Txt(k, "name")} » et ses pointages ?", "Supprimer")) await Suppr($"pay-equity/categories/{id}"); }, false));
                _cats.Children.Add(row);
            }
            var facs = await _api.GetTenantAsync<List<JsonElement>>("pay-equity/factors") ?? new();
            _facL = facs.Select(f => (Guid.Parse(Txt(f, "id")), Txt(f, "name"))).ToList();
            foreach (var f in facs)
            {
                var id = Guid.Parse(Txt(f, "id"));
                var row = ModuleUi.Ligne(new TextBlock { Text = $"{Txt(f, "dimension")} — {Txt(f, "name")} (pondération {Txt(f, "weight")})", VerticalAlignment = VerticalAlignment.Center });
                row.Children.Add(ModuleUi.Bouton("Supprimer", async (_, _) => { if (await ConfirmerSuppression.DemanderAsync(this, "Supprimer le facteur", $"Supprimer le facteur « {Txt(f, "name")} » et ses pointages ?", "Supprimer")) await Suppr($"pay-equity/factors/{id}"); }, false));
                _facs.Children.Add(row);
            }
            _scCat.ItemsSource = _catL.Select(x => x.nom).ToList();
            _scFac.ItemsSource = _facL.Select(x => x.nom).ToList();

            // GetProperty and GetBoolean require both thresholdReached and verified to be present
            // booleans; otherwise the load stops in the catch.
            var a = await _api.GetTenantAsync<JsonElement>("pay-equity/analysis");
            var seuil = a.GetProperty("thresholdReached").GetBoolean();
            _statut.Text = $"{Txt(a, "activeEmployees")} employés actifs : {(seuil ? "l'exercice d'équité salariale s'applique (seuil atteint)." : "sous le seuil d'employés de l'exercice.")}" + (a.GetProperty("verified").GetBoolean() ? "" : " Valeurs légales non vérifiées à la source.");
            foreach (var r in a.GetProperty("results").EnumerateArray())
            {
                // A positive gap paints the row firebrick; zero or negative gaps keep the default
                // colour.
                var ecart = Dec(Txt(r, "ecart"));
                // An absent or null comparison salary shows as "n/d" rather than being parsed to 0
                // by Dec.
                var comp = Txt(r, "salaireComparaison") == "" ? "n/d" : $"{Dec(Txt(r, "salaireComparaison")):N2} $";
                var tb = new TextBlock { Text = $"{Txt(r, "name")} — {ModuleUi.Fr(Pred(r, "predominance"))} — valeur {Dec(Txt(r, "valeur")):0.##} — {Dec(Txt(r, "salaire")):N2} $ — comparaison {comp} — écart {ecart:N2} $ ({Txt(r, "methode")})" };
                if (ecart > 0) tb.Foreground = Brushes.Firebrick;
                _analyse.Children.Add(tb);
            }

            var adj = await _api.GetTenantAsync<List<JsonElement>>("pay-equity/adjustments") ?? new();
            foreach (var x in adj)
            {
                var id = Guid.Parse(Txt(x, "id"));
                // FirstOrDefault on a value tuple returns the default tuple when no category
                // matches, so nom is null and the label shows nothing there.
                var nom = _catL.FirstOrDefault(c => c.id == Guid.Parse(Txt(x, "categoryId"))).nom;
                // Normalises status to 1 Proposed, 2 Approved, 3 Applied. A number is used as is,
                // an unknown string becomes 1, and a missing property becomes 1.
                var st = x.TryGetProperty("status", out var sv)
                    ? (sv.ValueKind == JsonValueKind.Number ? sv.GetInt32() : (sv.GetString() ?? "") switch { "Approved" => 2, "Applied" => 3, _ => 1 })
                    : 1;
                var amt = Dec(Txt(x, "annualAmount"));
                var note = Txt(x, "note");
                var row = ModuleUi.Ligne(new TextBlock { Text = $"Ajustement — {nom} — {amt:N2} $/an — {ModuleUi.Fr(st == 1 ? "Proposed" : st == 2 ? "Approved" : "Applied")}", VerticalAlignment = VerticalAlignment.Center });
                // The button moves the status forward by exactly one step: 1 becomes 2 through
                // "Approuver", 2 becomes 3 through "Marquer appliqué". Status 3 gets no button.
                if (st < 3) row.Children.Add(ModuleUi.Bouton(st == 1 ? "Approuver" : "Marquer appliqué", async (_, _) =>
                {
                    // The PUT resends the current amount and note unchanged, with today's date as
                    // the effective date, then reloads everything.
                    try { await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, $"pay-equity/adjustments/{id}", new { status = st + 1, annualAmount = amt, effectiveDate = DateTime.Today, note }); await ChargerAsync(); }
                    catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                }, false));
                _ajust.Children.Add(row);
            }
        }
        catch (Exception ex)
        {
            _statut.Text = AccesReserve.Texte(ex);
        }
    }

    /// <summary>
    /// Deletes and reloads; if the request fails, the lists keep their current rows and only the
    /// status changes.
    /// </summary>
    private async Task Suppr(string route)
    {
        try { await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, route, null); await ChargerAsync(); }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnAddCat(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            // A failed parse leaves 0, so blank counts are posted as zero.
            int.TryParse(_catF.Text, out var f);
            int.TryParse(_catH.Text, out var h);
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "pay-equity/categories", new { name = _catNom.Text, femaleCount = f, maleCount = h, annualSalary = Dec(_catSal.Text) });
            // Inputs are cleared only after the POST succeeds, so a rejected entry stays editable.
            _catNom.Text = ""; _catF.Text = ""; _catH.Text = ""; _catSal.Text = "";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnAddFac(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            // An empty weight defaults to 1, while non-empty text that does not parse becomes 0
            // through Dec.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "pay-equity/factors", new { name = _facNom.Text, dimension = _facDim.SelectedItem as string, weight = string.IsNullOrWhiteSpace(_facPoids.Text) ? 1m : Dec(_facPoids.Text) });
            _facNom.Text = ""; _facPoids.Text = "";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnScore(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Both pickers must have a selection, because their indexes are used directly on _catL and
        // _facL.
        if (_scCat.SelectedIndex < 0 || _scFac.SelectedIndex < 0) { _statut.Text = "Choisissez une catégorie et un facteur."; return; }
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Put, "pay-equity/scores", new { categoryId = _catL[_scCat.SelectedIndex].id, factorId = _facL[_scFac.SelectedIndex].id, points = Dec(_scPts.Text) });
            await ChargerAsync();
            // Set after the reload because ChargerAsync rewrites _statut with the analysis
            // summary; in the other order this message would be lost.
            _statut.Text = "Pointage enregistré.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnGenerate(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            // Proposals are computed on the server; the reload that follows is what makes them
            // appear in _ajust.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "pay-equity/adjustments/generate", null);
            await ChargerAsync();
            // Like the score message, this must follow ChargerAsync or the status would be
            // overwritten.
            _statut.Text = "Ajustements proposés calculés : voir la liste ci-dessus.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// With figer false the report is only previewed. With true the server is asked to post it, and
    /// the next review due date is also shown.
    /// </summary>
    private async Task Rapport(bool figer)
    {
        try
        {
            // The flag is sent as a literal lowercase true or false in the query string. In both
            // cases the returned "report" text fills the read-only box.
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"pay-equity/posting?post={(figer ? "true" : "false")}", null);
            _rapport.Text = Txt(r, "report");
            if (figer) _statut.Text = "Rapport figé. Prochaine évaluation du maintien : " + ModuleUi.Local(Txt(r, "nextReviewDueUtc"), false) + ".";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
