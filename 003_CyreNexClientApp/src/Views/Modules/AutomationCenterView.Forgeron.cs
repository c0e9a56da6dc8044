/*
 * Loads and shows the automation center's settings, run statistics and scanned mailboxes.
 * ReloadAsync refreshes the server settings and then the rest of the view. LoadStatsAsync turns
 * the seven-day statistics JSON into one row per automation job. The scanned IMAP mailboxes are
 * kept in _scanAccounts and rendered as editable rows. Each row's save or delete goes through
 * SurBoiteAsync, which reloads the list only after a successful call. Small Try helpers apply a
 * JSON property through a setter only when it has the expected JSON kind.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Dtos.Automations;
using CyreNex.Shared.Dtos.EmailScans;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Centre d'automatisation : rechargement, exécutions des 7 derniers jours et boîtes courriel scannées.</summary>
public partial class AutomationCenterView
{
    /// <summary>Réglages tels que le serveur les a rendus au dernier chargement.</summary>
    private AutomationConfigDto _cfg = new();
    private readonly List<CheckBox> _mismatchCheckBoxes = [];
    private CheckBox? ChkCashFlowForecast;

    /// <summary>Une ligne des exécutions ; Kind porte l'automatisation que ▶ Exécuter lance.</summary>
    public sealed record LigneAutomatisation(string Icon, string Label, string Detail, string ItemsLabel, string LastRunLabel, AutomationJobInfoDto Kind);

    /// <summary>
    /// If reading the settings fails, the error is logged, _cfg keeps its previous value, and
    /// LoadAsync still runs.
    /// </summary>
    private async Task ReloadAsync()
    {
        try { _cfg = await _api.GetAutomationConfigAsync(); }
        catch (Exception ex) { CrashGuard.Log("Réglages d'automatisation", ex); }
        await LoadAsync();
    }

    private async Task LoadStatsAsync()
    {
        // The stats query always asks for a seven-day window, matching the "sur 7 jours" text
        // built below.
        var stats = await _api.GetTenantAsync<JsonElement>("automations/stats?days=7");
        StatsSummary.Text = $"{LectureUi.Txt(stats, "totalRuns")} exécution(s), {LectureUi.Txt(stats, "totalItems")} élément(s) traité(s).";
        // The item template is created only on the first load, thanks to ??=. Later reloads
        // replace only the items.
        StatsList.ItemTemplate ??= new FuncDataTemplate<LigneAutomatisation>((_, _) => CreerLigneAutomatisation());
        // The icon is ⚙ when the last run succeeded or the job has never run (empty lastRunAtUtc).
        // It is ⚠ only for a job that ran and whose last run failed. Kind carries just the job
        // name.
        StatsList.ItemsSource = stats.GetProperty("jobs").EnumerateArray().Select(j => new LigneAutomatisation(
            LectureUi.Bool(j, "lastSuccess") || LectureUi.Txt(j, "lastRunAtUtc") == "" ? "⚙" : "⚠",
            LectureUi.Txt(j, "name"),
            $"{LectureUi.Txt(j, "runs")} exécution(s) sur 7 jours",
            $"{LectureUi.Txt(j, "items")} élément(s)",
            LectureUi.Txt(j, "lastRunAtUtc") is { Length: > 0 } d ? "Dernier : " + ModuleUi.Local(d, true) : "Jamais exécutée",
            new AutomationJobInfoDto { Name = LectureUi.Txt(j, "name") })).ToList();
    }

    private async Task LoadEmailScanAccountsAsync()
    {
        // A null response counts as an empty list.
        var comptes = await _api.GetTenantAsync<List<EmailScanAccountDto>>("email-scans") ?? [];
        // The shared list is emptied and refilled in place, and then every row control is rebuilt
        // from it.
        _scanAccounts.Clear();
        _scanAccounts.AddRange(comptes);
        RenderEmailScanList();
    }

    private void RenderEmailScanList()
    {
        NoScanAccountsText.IsVisible = _scanAccounts.Count == 0;
        // Rows are rebuilt from the account objects. Text typed in a row reaches its object only
        // on 💾, so a re-render shows the last saved values.
        EmailScanList.ItemsSource = _scanAccounts.Select(LigneBoite).ToList();
    }

    /// <summary>Une boîte : ses champs modifiables, 💾 l'enregistre (création ou mise à jour), 🗑 la retire.</summary>
    private Control LigneBoite(EmailScanAccountDto compte)
    {
        // Local factory for a labelled text box with the row's common right and bottom spacing.
        TextBox Champ(string? texte, string filigrane, double largeur) =>
            new() { Text = texte, PlaceholderText = filigrane, Width = largeur, Margin = new Thickness(0, 0, 6, 4) };
        var libelle = Champ(compte.AccountLabel, "Nom", 140);
        var hote = Champ(compte.ImapHost, "Serveur IMAP", 160);
        var port = Champ(compte.ImapPort.ToString(), "Port", 60);
        var usager = Champ(compte.Username, "Utilisateur", 170);
        var dossier = Champ(compte.MailboxFolder, "Dossier", 80);
        var active = new CheckBox { Content = "Active", IsChecked = compte.IsActive, Margin = new Thickness(0, 0, 6, 4) };
        var enregistrer = new Button { Content = "💾", Margin = new Thickness(0, 0, 4, 4) };
        enregistrer.Click += async (_, _) =>
        {
            compte.AccountLabel = libelle.Text ?? "";
            compte.ImapHost = hote.Text ?? "";
            // A port that does not parse as an integer keeps the previous port. For example, "99x"
            // leaves 993 unchanged.
            compte.ImapPort = int.TryParse(port.Text, out var p) ? p : compte.ImapPort;
            compte.Username = usager.Text ?? "";
            compte.MailboxFolder = dossier.Text ?? "";
            compte.IsActive = active.IsChecked == true;
            // An account with an Id already exists on the server and is updated with PUT. One
            // without an Id is created with POST.
            await SurBoiteAsync(() => compte.Id is { } id
                ? _api.SendTenantAsync<EmailScanAccountDto>(HttpMethod.Put, $"email-scans/{id}", compte)
                : _api.SendTenantAsync<EmailScanAccountDto>(HttpMethod.Post, "email-scans", compte));
        };
        var supprimer = new Button { Content = "🗑", Margin = new Thickness(0, 0, 4, 4) };
        supprimer.Click += async (_, _) =>
        {
            // A saved mailbox is deleted on the server and the list reloaded. A row never saved is
            // only removed from the local list and re-rendered.
            if (compte.Id is { } id) await SurBoiteAsync(() => _api.SendTenantAsync<object?>(HttpMethod.Delete, $"email-scans/{id}"));
            else { _scanAccounts.Remove(compte); RenderEmailScanList(); }
        };
        return new WrapPanel { Children = { libelle, hote, port, usager, dossier, active, enregistrer, supprimer } };
    }

    /// <summary>Envoie le geste puis relit la liste ; un refus s'affiche dans le badge d'état, comme l'enregistrement.</summary>
    private async Task SurBoiteAsync(Func<Task> geste)
    {
        // The reload runs only after the call succeeds. On failure the list is left as shown and
        // the message goes to HealthText.
        try { await geste(); await LoadEmailScanAccountsAsync(); }
        catch (Exception ex) { HealthText.Text = "Erreur boîte courriel : " + ex.Message; }
    }

    /// <summary>
    /// Same behaviour as the per-job run handler OnRunJob.
    /// </summary>
    private void OnRunNow(object? sender, RoutedEventArgs e) => OnRunJob(sender, e);

    /// <summary>Remet le libellé du bouton ▶ Exécuter et le réactive après quelques secondes.</summary>
    private static async Task HideAfterTimeoutAsync(Button btn, object? previous)
    {
        // After 3000 ms the button gets back its earlier content and is enabled again.
        await Task.Delay(3000);
        btn.Content = previous;
        btn.IsEnabled = true;
    }

    /// <summary>
    /// The setter is called only when the property exists and is a JSON string. Otherwise the
    /// target keeps its current value. The same rule applies to the other Try helpers.
    /// </summary>
    private static void TryString(JsonElement c, string name, Action<string> set)
    {
        if (c.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String) set(v.GetString()!);
    }

    private static void TryInt(JsonElement c, string name, Action<int> set)
    {
        // A number that does not fit an Int32, such as 3.5 or 1e10, is skipped rather than
        // rounded.
        if (c.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i)) set(i);
    }

    private static void TryDecimal(JsonElement c, string name, Action<decimal> set)
    {
        if (c.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out var d)) set(d);
    }

    private static void TryBool(JsonElement c, string name, Action<bool> set)
    {
        // Only JSON true or false are accepted. A string such as "true" leaves the value
        // unchanged.
        if (c.TryGetProperty(name, out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False) set(v.GetBoolean());
    }
}
