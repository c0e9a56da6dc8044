/*
 * Builds a quality-and-capacity screen: a sample inspection form, a form to open a non-conformity,
 * a card for each open non-conformity, and the weekly load of each work center. Every write goes
 * through Appel. Appel sends the request, stores a success message in _info, then calls
 * ChargerAsync to rebuild the whole screen. ChargerAsync fetches the quality summary, the open
 * non-conformities and the 8-week capacity in turn, clearing and refilling _liste and _capacite.
 * Any failure in either method is written to the status line through AccesReserve.Texte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public sealed class QualiteCapaciteView : UserControl
{
    private readonly TenantApiClient _api;
    private readonly TextBlock _statut;
    private readonly TextBox _insp, _ech, _def, _acc, _notes, _ncDesc;
    private readonly ComboBox _ncGrav;
    private readonly StackPanel _liste;
    private readonly StackPanel _capacite;
    /// <summary>
    /// Last success message. ChargerAsync shows it on a second line under the summary, and each
    /// successful Appel replaces it, with an empty string when no message is given.
    /// </summary>
    private string _info;

    public QualiteCapaciteView()
    {
        _api = new TenantApiClient(AppState.Current);
        _statut = new TextBlock { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        _insp = ModuleUi.Champ("Inspecteur *", 160);
        _ech = ModuleUi.Champ("Échantillon *", 100);
        _def = ModuleUi.Champ("Défauts *", 80);
        _acc = ModuleUi.Champ("Max accepté", 100);
        _notes = ModuleUi.Champ("Notes", 260);
        _ncDesc = ModuleUi.Champ("Nouvelle non-conformité : description *", 420);
        _ncGrav = new ComboBox { Width = 120 };
        _liste = new StackPanel { Spacing = 6 };
        _capacite = new StackPanel { Spacing = 2 };
        _info = "";
        // Defaults of sample 20, defects 0 and max accepted 0 already pass the inspection checks,
        // so only the inspector name must be typed.
        _ech.Text = "20"; _def.Text = "0"; _acc.Text = "0";
        // The combo's selected index, not its label, is what OnNc sends as the severity.
        _ncGrav.ItemsSource = LectureUi.Gravites;
        _ncGrav.SelectedIndex = 0;

        var root = LectureUi.Racine("Qualité et capacité",
            "Inspections par échantillon (une inspection échouée ouvre une non-conformité), causes racines, actions correctives vérifiées, et charge des postes de travail par semaine.");
        root.Children.Add(_statut);

        root.Children.Add(ModuleUi.Titre("Inspection"));
        root.Children.Add(ModuleUi.Ligne(_insp, _ech, _def, _acc, _notes,
            ModuleUi.Bouton("Enregistrer l'inspection", OnInspection, true)));

        root.Children.Add(ModuleUi.Titre("Non-conformités"));
        root.Children.Add(ModuleUi.Ligne(_ncDesc, _ncGrav, ModuleUi.Bouton("Ouvrir", OnNc, true)));
        root.Children.Add(_liste);

        root.Children.Add(ModuleUi.Titre("Charge des postes (8 semaines)"));
        root.Children.Add(_capacite);

        Content = new ScrollViewer { Content = root };
        // The load task is discarded rather than awaited; ChargerAsync catches its own exceptions
        // and reports them in the status line.
        _ = ChargerAsync();
    }

    /// <summary>
    /// The response body is ignored. _info is set before the reload so the rebuilt status line
    /// already carries the message. A failed send skips the reload.
    /// </summary>
    private async Task Appel(HttpMethod m, string route, object? corps = null, string? ok = null)
    {
        try
        {
            await _api.SendTenantAsync<JsonElement?>(m, route, corps);
            _info = ok ?? "";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Checks run in order and the first failure returns before any request is sent. Example:
    /// sample 20 with defects 25 fails the second check, because defects may not exceed the sample.
    /// </summary>
    private async void OnInspection(object? s, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_insp.Text))
        {
            _statut.Text = "Indiquez le nom de l'inspecteur.";
            return;
        }

        if (!int.TryParse(_ech.Text, out int ech) || ech < 1)
        {
            _statut.Text = "Échantillon invalide : entrez un nombre entier plus grand que zéro.";
            return;
        }

        if (!int.TryParse(_def.Text, out int defauts) || defauts < 0 || defauts > ech)
        {
            _statut.Text = "Défauts invalides : entrez un nombre entre 0 et la taille de l'échantillon.";
            return;
        }

        // A blank "Max accepté" is read as 0, but a negative or non-integer value is rejected.
        if (!int.TryParse(string.IsNullOrWhiteSpace(_acc.Text) ? "0" : _acc.Text, out int max) || max < 0)
        {
            _statut.Text = "« Max accepté » invalide : entrez un nombre entier.";
            return;
        }

        // The type is always 1, and the form sends the raw counts rather than a pass/fail result.
        await Appel(HttpMethod.Post, "quality/inspections",
            new { type = 1, inspector = _insp.Text, sampleSize = ech, defects = defauts, maxAllowed = max, notes = _notes.Text },
            "Inspection enregistrée.");
    }

    /// <summary>
    /// The description is sent without a blank check. Math.Max turns a SelectedIndex of -1 (nothing
    /// selected) into severity 0.
    /// </summary>
    private async void OnNc(object? s, RoutedEventArgs e) =>
        await Appel(HttpMethod.Post, "quality/nonconformities",
            new { description = _ncDesc.Text, severity = Math.Max(0, _ncGrav.SelectedIndex) }, "Non-conformité ouverte.");

    private async Task ChargerAsync()
    {
        try
        {
            var q = await _api.GetTenantAsync<JsonElement>("quality/summary");
            // An empty passRatePercent shows "—". Otherwise the number is formatted as "0.#" in
            // fr-CA, so 87.5 becomes "87,5 %".
            _statut.Text = $"Taux de réussite des inspections (90 j) : {LectureUi.Txt(q, "passRatePercent") switch { var t when string.IsNullOrEmpty(t) => "—", var t => LectureUi.Nb(q, "passRatePercent").ToString("0.#", CultureInfo.GetCultureInfo("fr-CA")) + " %" }}  |  non-conformités ouvertes : {LectureUi.Txt(q, "openNonConformities")} (dont {LectureUi.Txt(q, "openCritical")} critiques)  |  actions en retard : {LectureUi.Txt(q, "overdueActions")}" + (_info != "" ? "\n" + _info : "");

            _liste.Children.Clear();
            // A null list response is treated as empty, which shows the "none open" note.
            var liste = await _api.GetTenantAsync<List<JsonElement>>("quality/nonconformities?open=true") ?? new();
            if (liste.Count == 0) _liste.Children.Add(ModuleUi.Note("Aucune non-conformité ouverte."));
            foreach (var nc in liste) _liste.Children.Add(Carte(nc));

            _capacite.Children.Clear();
            var cap = await _api.GetTenantAsync<JsonElement>("mfg/capacity?weeks=8");
            if (cap.TryGetProperty("workCenters", out var centres))
            {
                foreach (var c in centres.EnumerateArray())
                {
                    // Each week's percentage is rounded to a whole number, so 112.4 shows as
                    // "112%".
                    var semaines = c.GetProperty("semaines").EnumerateArray().Select(w => $"{LectureUi.Nb(w, "pourcentage"):0}%").ToList();
                    // The surchargeSurHorizon flag both appends "SURCHARGE" and is passed as the
                    // second argument to LectureUi.Texte.
                    _capacite.Children.Add(LectureUi.Texte($"{LectureUi.Txt(c, "code")} {LectureUi.Txt(c, "nom")} : {string.Join("  ", semaines)}{(LectureUi.Bool(c, "surchargeSurHorizon") ? "   SURCHARGE" : "")}",
                        LectureUi.Bool(c, "surchargeSurHorizon")));
                }
            }
            // A missing workCenters property or an empty array leaves no rows and gives the same
            // note. The assumption note is only added when at least one center was listed.
            if (_capacite.Children.Count == 0) _capacite.Children.Add(ModuleUi.Note("Aucun poste de travail actif (module Production)."));
            else if (!string.IsNullOrEmpty(LectureUi.Txt(cap, "assumption"))) _capacite.Children.Add(ModuleUi.Note(LectureUi.Txt(cap, "assumption")));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Builds one non-conformity card: a header line, a root-cause editor, one row per action with
    /// a button to move it to the next status, and a row to add an action or close. The buttons'
    /// lambdas capture this card's id and text boxes.
    /// </summary>
    private Control Carte(JsonElement nc)
    {
        var id = LectureUi.Id(nc);
        var panel = new StackPanel { Spacing = 2, Margin = new Avalonia.Thickness(0, 4) };
        // The second argument is true only when the severity label equals "Critique".
        panel.Children.Add(LectureUi.Texte(
            $"{LectureUi.Txt(nc, "number")} — {LectureUi.Etat(nc, "severity", LectureUi.Gravites)} — {LectureUi.Etat(nc, "status", LectureUi.StatutsNc)} — {LectureUi.Txt(nc, "description")}",
            LectureUi.Etat(nc, "severity", LectureUi.Gravites) == "Critique"));

        // Cause racine.
        var cause = ModuleUi.Champ("Cause racine", 360);
        cause.Text = LectureUi.Txt(nc, "rootCause");
        var act = ModuleUi.Champ("Nouvelle action (description)", 320);
        var resp = ModuleUi.Champ("Responsable", 140);
        // No success message is passed, so saving a cause clears _info.
        panel.Children.Add(ModuleUi.Ligne(cause, ModuleUi.Bouton("Enregistrer la cause", async (_, _) =>
            await Appel(HttpMethod.Put, $"quality/nonconformities/{id}/analysis", new { rootCause = cause.Text }), false)));

        // Actions.
        if (nc.TryGetProperty("actions", out var actions))
        {
            foreach (var a in actions.EnumerateArray())
            {
                var aid = LectureUi.Id(a);
                var statut = LectureUi.Etat(a, "status", LectureUi.StatutsAction);
                var ligne = ModuleUi.Ligne(LectureUi.Texte(
                    $"   • {(LectureUi.Bool(a, "preventive") ? "préventive" : "corrective")} : {LectureUi.Txt(a, "description")} — {LectureUi.Txt(a, "ownerName")} — {LectureUi.Dt(a, "dueDate")} — {statut}{(LectureUi.Bool(a, "late") ? " — EN RETARD" : "")}",
                    LectureUi.Bool(a, "late")));
                // The next status is the position of the current label in StatutsAction plus one.
                // An unknown label gives IndexOf -1, so suivant is 0 and no button appears. The
                // last status gives suivant equal to Length, which also shows no button. Example:
                // a label at index 1 gives a "→" button for StatutsAction[2].
                var suivant = Array.IndexOf(LectureUi.StatutsAction, statut) + 1;
                if (suivant > 0 && suivant < LectureUi.StatutsAction.Length)
                {
                    var index = suivant;
                    // Moving to status 3 posts the verification notes typed in the extra field,
                    // together with the status.
                    if (index == 3) // Vérifiée : preuve d'efficacité obligatoire.
                    {
                        var verif = ModuleUi.Champ("Comment l'efficacité a été vérifiée", 260);
                        ligne.Children.Add(verif);
                        ligne.Children.Add(ModuleUi.Bouton("Marquer vérifiée", async (_, _) =>
                            await Appel(HttpMethod.Post, $"quality/actions/{aid}/status", new { status = 3, verificationNotes = verif.Text }), false));
                    }
                    else
                        ligne.Children.Add(ModuleUi.Bouton($"→ {LectureUi.StatutsAction[index]}",
                            async (_, _) => await Appel(HttpMethod.Post, $"quality/actions/{aid}/status", new { status = index }), false));
                }
                panel.Children.Add(ligne);
            }
        }

        // Actions added from this row are always sent as non-preventive. Closing posts no body and
        // sets a success message.
        panel.Children.Add(ModuleUi.Ligne(act, resp, ModuleUi.Bouton("Ajouter l'action", async (_, _) =>
            await Appel(HttpMethod.Post, $"quality/nonconformities/{id}/actions",
                new { description = act.Text, owner = resp.Text, preventive = false }), false),
            ModuleUi.Bouton("Fermer la non-conformité", async (_, _) =>
            await Appel(HttpMethod.Post, $"quality/nonconformities/{id}/close", null, "Non-conformité fermée."), false)));

        return panel;
    }
}
