/*
 * Runs the sales-journal part of the restaurant view: listing recent journal lines, checking the
 * journal's integrity, showing a day's Z report, exporting the journal as CSV and posting a
 * reversal entry. Every journal action reports failures through the shared status text, and a
 * reversal reloads the list afterwards. The rest keeps the kitchen display fresh: timer ticks
 * reload only while the kitchen tab is shown, the timer stops when the view leaves the visual
 * tree, and closing the overlay triggers a reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;
using CyreNex.Client.App.Services;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using System.Globalization;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView : UserControl
{
    private async Task JChargerAsync()
    {
        try
        {
            // Asks for at most 40 lines; a null response becomes an empty list, so the
            // empty-journal note is shown instead of an error.
            var lignes = await _api.GetTenantAsync<List<JsonElement>>("restaurant/journal?take=40") ?? new List<JsonElement>();
            // Cleared first so repeated loads replace the list instead of appending to it.
            _jLignes.Children.Clear();
            if (lignes.Count == 0) { _jLignes.Children.Add(ModuleUi.Note("Aucune ligne au journal pour le mois en cours.")); }
            foreach (var l in lignes)
            {
                // Timestamps parse as UTC (a zoneless value is taken as UTC, a zone marker is
                // honoured); Heure then shows them in local time. An unparseable value shows an
                // empty time rather than failing the line.
                var quand = DateTime.TryParse(JT(l, "occurredAtUtc"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? RestaurantFr.Heure(d) : "";
                // A parseable service day is shown as yyyy-MM-dd, dropping any time part;
                // otherwise the raw text is shown unchanged.
                var jour = DateTime.TryParse(JT(l, "serviceDay"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var jd) ? jd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : JT(l, "serviceDay");
                // The correction link is added only when the line names the sequence it reverses.
                var lien = JT(l, "reversesSequence") != "" ? " (corrige la ligne " + JT(l, "reversesSequence") + ")" : "";
                var raison = JT(l, "reason") != "" ? " — " + JT(l, "reason") : "";
                _jLignes.Children.Add(new TextBlock { Text = $"N° {JT(l, "sequence")} — {jour} {quand} — {JType(JT(l, "entryType"))} — commande {JT(l, "orderNumber")} — {RestaurantFr.Mode(JT(l, "paymentMethod"))} — total {RestaurantFr.Money(JD(l, "total"))}{lien}{raison}", TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            }
        }
        catch (Exception ex) { _jStatut.Text = AccesReserve.Texte(ex); }
    }

    private async Task JVerifierAsync()
    {
        try
        {
            var r = await _api.GetTenantAsync<JsonElement>("restaurant/journal/verify");
            // Only a present JSON true counts as intact; a missing field, false, or the string
            // "true" all show the altered message.
            var intact = r.TryGetProperty("intact", out var b) && b.ValueKind == JsonValueKind.True;
            _jStatut.Text = intact ? "Journal intact : " + JT(r, "lines") + " ligne(s), aucun trou de séquence, empreintes cohérentes." : "JOURNAL ALTÉRÉ à la ligne " + JT(r, "firstAnomalySequence") + " : " + JT(r, "message");
            _jStatut.Foreground = intact ? Avalonia.Media.Brushes.SeaGreen : Avalonia.Media.Brushes.Firebrick;
        }
        catch (Exception ex) { _jStatut.Text = AccesReserve.Texte(ex); _jStatut.Foreground = null; }
    }

    private async Task JRapportZAsync()
    {
        // The day is checked locally with the strict yyyy-MM-dd format after trimming, so no
        // request is sent for a malformed or empty entry.
        if (!DateTime.TryParseExact((_jJour.Text ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var jour)) { _jStatut.Text = "Date invalide (AAAA-MM-JJ)."; return; }
        try
        {
            var z = await _api.GetTenantAsync<JsonElement>($"restaurant/journal/end-of-day?day={jour:yyyy-MM-dd}");
            _jZ.Children.Clear();
            _jZ.Children.Add(new TextBlock { Text = $"Journée du {jour:yyyy-MM-dd} : {JT(z, "ventes")} vente(s), {JT(z, "annulations")} commande(s) annulée(s), {JT(z, "contreEcritures")} contre-écriture(s).", FontWeight = Avalonia.Media.FontWeight.SemiBold, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            _jZ.Children.Add(new TextBlock { Text = $"Sous-total {RestaurantFr.Money(JD(z, "subtotal"))} · rabais {RestaurantFr.Money(JD(z, "discount"))} · TPS {RestaurantFr.Money(JD(z, "gst"))} · TVQ {RestaurantFr.Money(JD(z, "qst"))} · pourboires {RestaurantFr.Money(JD(z, "tip"))} · TOTAL {RestaurantFr.Money(JD(z, "total"))}", TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            // The per-payment-method breakdown is optional; each array entry becomes one indented
            // note.
            if (z.TryGetProperty("parMode", out var modes)) { foreach (var m in modes.EnumerateArray()) { _jZ.Children.Add(ModuleUi.Note($"   {RestaurantFr.Mode(JT(m, "paymentMethod"))} : {JT(m, "count")} vente(s), {RestaurantFr.Money(JD(m, "total"))}")); } }
            // An empty first sequence means the day has no journal lines, so no range is shown.
            var plage = JT(z, "premiereSequence") == "" ? "aucune ligne ce jour-là" : "lignes " + JT(z, "premiereSequence") + " à " + JT(z, "derniereSequence");
            var intact = z.TryGetProperty("journalIntegre", out var ji) && ji.ValueKind == JsonValueKind.True;
            _jZ.Children.Add(ModuleUi.Note($"{plage} · code de contrôle {JT(z, "codeControle")} · journal {(intact ? "intact" : "ALTÉRÉ : " + JT(z, "anomalie"))}"));
            // Clears any earlier error once the report is built.
            _jStatut.Text = "";
        }
        catch (Exception ex) { _jStatut.Text = AccesReserve.Texte(ex); }
    }

    private async Task JExporterAsync()
    {
        // The file name uses the local date in yyyyMMdd form; the downloaded bytes are handed to
        // the save dialog helper as they are.
        try { var octets = await _api.DownloadTenantAsync("restaurant/journal/export"); await ModuleUi.EnregistrerAsync(this, $"journal-ventes-{DateTime.Today:yyyyMMdd}.csv", octets); }
        catch (Exception ex) { _jStatut.Text = AccesReserve.Texte(ex); }
    }

    private async Task JContrePasserAsync()
    {
        // The sequence must be a whole number of at least 1; blank or null text fails here.
        if (!long.TryParse((_jSeq.Text ?? "").Trim(), out var seq) || seq < 1) { _jStatut.Text = "Entrez le numéro de séquence de la vente à contre-passer."; return; }
        // Length is counted after trimming, so five spaces fail.
        if ((_jRaison.Text ?? "").Trim().Length < 5) { _jStatut.Text = "Le motif doit compter au moins 5 caractères."; return; }
        // Declining the confirmation returns before any request is made.
        if (!await ConfirmerSuppression.DemanderAsync(this, "Contre-passer la vente", $"Inscrire une contre-écriture pour la vente n° {seq} ? Elle ne peut pas être retirée du journal.", "Contre-passer")) { return; }
        try
        {
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"restaurant/journal/{seq}/reverse", new { reason = _jRaison.Text });
            _jStatut.Text = "Contre-écriture inscrite (ligne " + JT(r, "sequence") + "). " + JT(r, "warning");
            // The inputs are cleared and the list reloaded so the new reversal line appears.
            _jSeq.Text = ""; _jRaison.Text = ""; await JChargerAsync();
        }
        catch (Exception ex) { _jStatut.Text = AccesReserve.Texte(ex); }
    }

    private void OnKitchenTimerTick(object? sender, EventArgs e)
    {
        // Ticks on other tabs do nothing; the reload task is kept in LoadedTask.
        if (IsKitchenTab()) { LoadedTask = LoadAsync(); }
    }

    private void OnViewDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // Stops the periodic kitchen reloads once the view is no longer displayed.
        _kitchenTimer.Stop();
    }

    private void OnOverlayClosed()
    {
        HideOverlay();
        // Reloads after hiding the overlay so the view reflects whatever the overlay changed.
        LoadedTask = LoadAsync();
    }
}
