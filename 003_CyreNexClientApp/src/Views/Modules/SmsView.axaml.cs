/*
 * Backs the SMS screen: journal filtering and retry, picking bulk recipients, editing templates
 * and saving settings. It is one part of a partial class, and its handlers share fields such as
 * _customers, _bulk, _templates, _editing, _config and _status. Template and settings changes go
 * through _api. The screen then reloads from the server, and the combos, counters and header are
 * rebuilt from the fresh values. Failures are reported both in the tab's result text and as a
 * toast.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Sms;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>SMS au client du tenant : envoi manuel, publipostage à plusieurs clients, gabarits
/// éditables, journal détaillé, réglages.</summary>
public partial class SmsView : UserControl
{
    private async void OnFilterChanged(object? s, SelectionChangedEventArgs e)
    {
        // Selection changes raised while _loading is set or before the control is loaded are
        // ignored, so filling the filters does not trigger journal reloads; the catch keeps an
        // exception in this async void handler from escaping to the UI thread.
        if (_loading || !IsLoaded) return;
        try { await LoadJournalAsync(); } catch (Exception ex) { Fail("Erreur : " + ex.Message); }
    }

    private async void OnSearchKey(object? s, KeyEventArgs e)
    {
        // Only Enter reloads the journal; other keys just edit the search text.
        if (e.Key != Key.Enter) return;
        try { await LoadJournalAsync(); } catch (Exception ex) { Fail("Erreur : " + ex.Message); }
    }

    private async void OnRetry(object s, RoutedEventArgs e)
    {
        // The button's Tag must carry the message Guid, otherwise nothing happens; the button
        // stays disabled during the call to block double submission, and finally re-enables it
        // even on failure.
        if (s is not Button { Tag: Guid id } b) return;
        b.IsEnabled = false;
        try
        {
            var r = await _api.RetrySmsAsync(id);
            if (r.Success)
            {
                Show(ResultText, "La fiche a été ressoumise à ClickSend.", Ok);
                ToastService.Show("Envoi ressoumis.", ToastKind.Success);
            }
            else
            {
                Show(ResultText, r.ErrorMessage ?? "Échec de la nouvelle soumission.", Bad);
                ToastService.Show(r.ErrorMessage ?? "Nouvelle soumission en échec", ToastKind.Error, 4000);
            }
            // On success and on refusal alike, _loaded is reset and _api is asked to invalidate
            // its journal before reloading, so the row shows its new state.
            _loaded = false;
            _api.InvalidateSmsJournal();
            await LoadJournalAsync();
        }
        catch (Exception ex) { Fail("Erreur : " + ex.Message); }
        finally { b.IsEnabled = true; }
    }

    private void FillBulk()
    {
        // Les lignes déjà cochées gardent leur état ; les nouvelles arrivent décochées.
        var keep = _bulk.Where(b => b.Selected).Select(b => b.CustomerId).ToHashSet();
        // A customer is eligible only with a non-blank mobile, IsCarrier false and no opt-out;
        // with 40 customers and 32 eligible, the text reports 8 left out.
        var eligible = _customers.Where(c => !string.IsNullOrWhiteSpace(c.Mobile)
                                             && !IsCarrier(c.Mobile)
                                             && !c.SmsOptOut).ToList();
        // _bulk is replaced wholesale and reassigned to ItemsSource, so the list shows the rebuilt
        // rows.
        _bulk = eligible.Select(c => new BulkRow
        {
            Selected = keep.Contains(c.Id),
            CustomerId = c.Id,
            Name = c.Name,
            Phone = c.Mobile ?? ""
        }).ToList();
        BulkList.ItemsSource = _bulk;
        var ignored = _customers.Count - eligible.Count;
        BulkIgnoredText.Text = ignored == 0
            ? ""
            : $"{ignored} client(s) absent(s) de la liste : sans numéro, opérateur inconnu ou désabonné. Complétez leur fiche client pour les ajouter.";
        UpdateBulkCount();
    }

    /// <summary>Plafond de destinataires par envoi (50 par défaut).</summary>
    private int BulkMax => _status?.MaxRecipientsPerBatch ?? 50;

    private void UpdateBulkCount()
    {
        // Going over the cap is only flagged here: with a cap of 50 and 55 checked, the text turns
        // red and the button reads "Envoyer à 55 clients"; the plural "s" is added only when n >
        // 1.
        var n = _bulk.Count(b => b.Selected);
        BulkCountText.Text = $"{n} sélectionné(s) sur un maximum de {BulkMax} par envoi";
        BulkCountText.Foreground = n > BulkMax ? Bad : Brushes.Gray;
        BulkSendBtn.Content = n == 0 ? "Envoyer" : $"Envoyer à {n} client{(n > 1 ? "s" : "")}";
    }

    private void OnBulkToggled(object? s, RoutedEventArgs e) => UpdateBulkCount();

    private void OnBulkAll(object? s, RoutedEventArgs e)
    {
        // Coche les premiers clients, jusqu'au plafond par envoi.
        int n = 0;
        // Rows are checked in list order while n++ stays under the cap: with 120 rows and a cap of
        // 50, rows 0–49 are checked and every later row is unchecked, including earlier picks.
        foreach (var b in _bulk) b.Selected = n++ < BulkMax;
        UpdateBulkCount();
    }

    private void OnBulkNone(object? s, RoutedEventArgs e)
    {
        foreach (var b in _bulk) b.Selected = false;
        UpdateBulkCount();
    }

    private void OnBulkTemplatePicked(object? s, SelectionChangedEventArgs e)
    {
        // The placeholder item has a null Tag, so choosing it leaves the body text as it is.
        if (BulkTemplateCombo.SelectedItem is ComboBoxItem { Tag: SmsTemplate t }) BulkBodyBox.Text = t.Body;
    }

    private void OnBulkBodyChanged(object? s, TextChangedEventArgs e) => UpdateCounter();

    private async Task<bool> DemanderConfirmation(string message)
    {
        // Without a hosting Window the answer is false, the same as cancelling.
        var owner = TopLevel.GetTopLevel(this) as Window;
        if (owner is null) return false;
        var dlg = new ConfirmDialog("Envoi groupé", message, "Envoyer", "Annuler");
        return await dlg.ShowDialog<bool>(owner);
    }

    private void FillTemplateCombos()
    {
        // Both combos get the same placeholder followed by every template, then reset to the
        // placeholder, so any earlier pick is dropped.
        foreach (var (combo, placeholder) in new[] { (TemplateCombo, "— Message libre —"), (BulkTemplateCombo, "— Message libre —") })
        {
            combo.Items.Clear();
            combo.Items.Add(new ComboBoxItem { Content = placeholder, Tag = null });
            foreach (var t in _templates)
                combo.Items.Add(new ComboBoxItem { Content = t.Name, Tag = t });
            combo.SelectedIndex = 0;
        }
        // The names list keeps the order of _templates, which lets OnTemplateSelected map the
        // index straight back; the template being edited is reselected by Id if it still exists,
        // otherwise the editor resets to a blank template.
        TemplateList.ItemsSource = _templates.Select(t => t.Name).ToList();
        if (_editing is not null)
        {
            var i = _templates.FindIndex(t => t.Id == _editing.Id);
            if (i >= 0) TemplateList.SelectedIndex = i;
            else NewTemplate();
        }
        else NewTemplate();
    }

    private void NewTemplate()
    {
        // With _editing null, the next save creates a template instead of updating one.
        _editing = null;
        TemplateList.SelectedIndex = -1;
        TplNameBox.Text = "";
        TplBodyBox.Text = "";
        TplPreviewText.Text = "";
        TplDeleteBtn.IsEnabled = false;
    }

    private void OnTplNew(object? s, RoutedEventArgs e)
    {
        NewTemplate();
        TplResultText.Text = "";
    }

    private void OnTemplateSelected(object? s, SelectionChangedEventArgs e)
    {
        var i = TemplateList.SelectedIndex;
        // Index -1, set by NewTemplate or a list refresh, or an index past the list is ignored.
        if (i < 0 || i >= _templates.Count) return;
        _editing = _templates[i];
        TplNameBox.Text = _editing.Name;
        TplBodyBox.Text = _editing.Body;
        TplDeleteBtn.IsEnabled = true;
    }

    private void OnTplBodyChanged(object? s, TextChangedEventArgs e)
    {
        // Restarting the timer on each keystroke delays the preview until typing pauses.
        _tplPreviewTimer.Stop();
        _tplPreviewTimer.Start();
    }

    private async void OnTplSave(object? s, RoutedEventArgs e)
    {
        var name = TplNameBox.Text?.Trim() ?? "";
        var body = TplBodyBox.Text?.Trim() ?? "";
        // Both fields are trimmed first, so whitespace-only input is refused.
        if (name.Length == 0 || body.Length == 0){
            Show(TplResultText, "Le nom et le texte du gabarit sont requis.", Bad);
            return;
        }
        try
        {
            SmsTemplate saved;
            if (_editing is null)
                saved = await _api.CreateSmsTemplateAsync(new SmsTemplate { Name = name, Body = body });
            else
            {
                _editing.Name = name;
                _editing.Body = body;
                saved = await _api.SaveSmsTemplateAsync(_editing);
            }
            // The list is refetched and _editing is found again by saved.Id, so it points into the
            // new list and FillTemplateCombos can reselect it.
            _templates = await _api.ListSmsTemplatesAsync();
            _editing = _templates.FirstOrDefault(t => t.Id == saved.Id);
            FillTemplateCombos();
            Show(TplResultText, "Gabarit « " + saved.Name + " » enregistré.", Ok);
        }
        catch (Exception ex)
        {
            Show(TplResultText, "Refusé : " + ex.Message, Bad);
            ToastService.Show(ex.Message, ToastKind.Error, 4000);
        }
    }

    private async void OnTplDelete(object? s, RoutedEventArgs e)
    {
        if (_editing is null) return;
        try
        {
            // The name is kept because _editing is cleared before the message is shown.
            var name = _editing.Name;
            await _api.DeleteSmsTemplateAsync(_editing.Id);
            _templates = await _api.ListSmsTemplatesAsync();
            _editing = null;
            FillTemplateCombos();
            Show(TplResultText, "Gabarit « " + name + " » supprimé.", Ok);
        }
        catch (Exception ex)
        {
            Show(TplResultText, "Refusé : " + ex.Message, Bad);
            ToastService.Show(ex.Message, ToastKind.Error, 4000);
        }
    }

    private void FillSettings()
    {
        // Both config and status must have been fetched; otherwise the form is left untouched.
        if (_config is null || _status is null) return;
        PrefixBox.Text = _config.Prefix;
        DailyLimitBox.Value = _config.DailyLimit;
        MaxBatchBox.Value = _config.MaxRecipientsPerBatch;
        MaxLenBox.Value = _config.MaxBodyLength;
        StripAccentsBox.IsChecked = _config.StripAccents;
        // The provider label is followed by a period when configured, otherwise by its problem
        // text; the dedicated-number note starts on its own line only when that provider is
        // unavailable.
        ProviderText.Text =
            "Fournisseur actif : " + _status.ProviderLabel
            + (_status.ProviderConfigured ? "." : " — " + _status.ProviderProblem)
            + (_status.VoipMsAvailable
                ? " voip.ms est disponible."
                : "\nvoip.ms (numéro dédié) : non configuré sur le serveur.");
    }

    private async void OnCfgSave(object? s, RoutedEventArgs e)
    {
        if (_config is null) return;
        // A blank prefix is stored as null, an empty numeric box keeps the current value, and an
        // indeterminate checkbox counts as false.
        _config.Prefix = string.IsNullOrWhiteSpace(PrefixBox.Text) ? null : PrefixBox.Text.Trim();
        _config.DailyLimit = (int)(DailyLimitBox.Value ?? _config.DailyLimit);
        _config.MaxRecipientsPerBatch = (int)(MaxBatchBox.Value ?? _config.MaxRecipientsPerBatch);
        _config.MaxBodyLength = (int)(MaxLenBox.Value ?? _config.MaxBodyLength);
        _config.StripAccents = StripAccentsBox.IsChecked ?? false;
        try
        {
            // The server's copy replaces the local config, and status is refetched because BulkMax
            // reads the per-batch cap from _status, so UpdateBulkCount applies the new cap.
            _config = await _api.SaveSmsConfigAsync(_config);
            _status = await _api.GetSmsStatusAsync();
            RenderHeader();
            FillSettings();
            UpdateCounter();
            UpdateBulkCount();
            Show(CfgResultText, "Réglages enregistrés.", Ok);
            ToastService.Show("Réglages SMS enregistrés.", ToastKind.Success);
        }
        catch (Exception ex)
        {
            Show(CfgResultText, "Refusé : " + ex.Message, Bad);
            ToastService.Show(ex.Message, ToastKind.Error, 4000);
        }
    }

    /// <summary>
    /// Static brushes are shared by every instance: Ok for success messages, Bad for refusals and
    /// an over-cap count.
    /// </summary>
    private static readonly IBrush Ok = new SolidColorBrush(Color.Parse("#1E7B34"));
    private static readonly IBrush Bad = new SolidColorBrush(Color.Parse("#C62828"));
    private static readonly IBrush Wait = new SolidColorBrush(Color.Parse("#8A6D00"));
}
