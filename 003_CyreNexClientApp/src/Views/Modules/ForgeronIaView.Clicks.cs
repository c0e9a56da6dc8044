/*
 * Click handlers for the Forgeron assistant view: renaming a conversation, sending a question as a
 * server job, stopping the running job, and editing settings in a modal dialog. They share view
 * state held elsewhere in the partial class, mainly _http, _sessionId, _runningJobId,
 * _pendingAttachments and _status. A question is posted to the jobs endpoint, and the returned job
 * id goes to TrackJobAsync, which drives the assistant bubble until the job ends. Stopping only
 * posts a cancel request and leaves the tracking to report the outcome. The rename prompt and the
 * settings dialog are built in code, and the prompt returns null when dismissed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Chrome;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Forgeron — assistant IA privé du client.
/// Le modèle local tourne sur le serveur ; cette vue poste la demande, affiche la progression et
/// une bulle de réponse.
/// La conversation est persistée côté serveur (fil, pièces jointes, renommage).
/// </summary>
public partial class ForgeronIaView : UserControl
{
    /// <summary>
    /// Reads the conversation from the clicked control's DataContext, asks for a new name and PUTs
    /// it to the server. An empty name is sent as is, so the server can go back to its automatic
    /// title.
    /// </summary>
    private async void OnConversationRenameClick(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is not ConversationItem conv)
        {
            return;
        }
        // The placeholder title is not put into the text box, so a conversation titled "(nouvelle
        // conversation)" opens the prompt empty.
        string current = conv.Title == "(nouvelle conversation)" ? "" : conv.Title;
        string? title = await PromptForTextAsync(
            "Renommer la conversation",
            "Nouveau nom (laissez vide pour revenir au nom automatique) :",
            current);
        // Null means the prompt was cancelled or no main window exists, so no request is made.
        if (title is null)
        {
            return;
        }
        title = title.Trim();
        try
        {
            using HttpResponseMessage resp = await _http.PutAsJsonAsync(
                $"/api/forgeron-v2/conversations/{Uri.EscapeDataString(conv.SessionId)}/title",
                new { title });
            // On a failed status or an exception, the local title stays unchanged and the error
            // appears as a system note.
            if (!resp.IsSuccessStatusCode)
            {
                AppendSystemNote($"⚠ Impossible de renommer ({(int)resp.StatusCode}).");
                return;
            }
        }
        catch (Exception ex)
        {
            AppendSystemNote("⚠ " + ex.Message);
            return;
        }
        // The local title changes only after the server accepts the name. A blank name shows the
        // placeholder again.
        conv.Title = string.IsNullOrWhiteSpace(title) ? "(nouvelle conversation)" : title;
        // The header text follows the new name only when the renamed conversation is the one
        // currently open.
        if (conv.SessionId == _sessionId)
        {
            ConvTitleText.Text = conv.Title;
        }
        // Reloads the list without awaiting it, so the handler returns at once.
        _ = LoadConversationsAsync();
    }
    /// <summary>
    /// Sends the typed text and pending attachments as a new job. The reply is written into a fresh
    /// assistant bubble, whose progress and errors TrackJobAsync updates.
    /// </summary>
    private async void OnAskClick(object? sender, RoutedEventArgs e)
    {
        // A non-null running job id means a job is still being tracked, so a second send is
        // ignored.
        if (_runningJobId is not null)
        {
            return;
        }
        string question = InputBox.Text?.Trim() ?? "";
        // Takes a copy, because the pending list is cleared below before the request is built.
        var attachments = _pendingAttachments.ToList();
        // Either text or at least one attachment is required.
        if (question.Length == 0 && attachments.Count == 0)
        {
            return;
        }

        ProfileDto? profile = SelectedProfile();
        if (profile is null)
        {
            AppendSystemNote("⚠ Aucun profil disponible : le moteur d'IA du serveur ne répond pas.");
            return;
        }

        WelcomeCard.IsVisible = false;
        // The first question becomes the header title. A 75-character question shows its first 60
        // characters followed by "…".
        if (ConvTitleText.Text == "Nouvelle conversation" && question.Length > 0)
        {
            ConvTitleText.Text = question.Length > 60 ? question[..60] + "…" : question;
        }
        // The question is displayed and the input cleared before the request, so any later failure
        // is reported in the progress bubble.
        AppendUserBubble(question, attachments);
        InputBox.Text = "";
        _pendingAttachments.Clear();
        RefreshAttachmentsUi();

        AssistantBubble progress = NewAssistantBubble();
        progress.SetProgress("Envoi de la demande…");
        SetBusy(true);
        try
        {
            using HttpResponseMessage resp = await _http.PostAsJsonAsync(
                "/api/forgeron-v3/jobs",
                new
                {
                    input = question,
                    sessionId = _sessionId,
                    profile = profile.Id,
                    attachments = attachments.Select(a => new { mediaType = a.MediaType, data = a.DataBase64 }).ToList(),
                });
            string body = await resp.Content.ReadAsStringAsync();

            // A 402 response shows the upsell and stops. The finally block still clears the busy
            // state.
            if (resp.StatusCode == HttpStatusCode.PaymentRequired)
            {
                ShowUpsell();
                return;
            }

            // A 409 that names a running job makes this bubble follow that earlier job instead.
            // Without an id, control falls through to the non-202 branch below.
            if (resp.StatusCode == HttpStatusCode.Conflict)
            {
                string? runningJobId = JsonNode.Parse(body)?["runningJobId"]?.ToString();
                if (runningJobId is not null)
                {
                    progress.SetProgress("Forgeron termine votre demande précédente…");
                    await TrackJobAsync(runningJobId, progress);
                    return;
                }
            }

            // Any status other than 202 Accepted is shown as an error built from the response
            // body.
            if (resp.StatusCode != HttpStatusCode.Accepted)
            {
                progress.SetError(ErrorText(body, resp.StatusCode), null);
                return;
            }

            JsonNode? data = JsonNode.Parse(body);
            string? jobId = data?["jobId"]?.ToString();
            string? newSessionId = data?["sessionId"]?.ToString();
            // The server may return a session for a new conversation. Storing it makes the next
            // question continue the same thread.
            if (!string.IsNullOrEmpty(newSessionId))
            {
                _sessionId = newSessionId;
            }
            if (string.IsNullOrEmpty(jobId))
            {
                progress.SetError("Réponse inattendue du serveur.", null);
                return;
            }
            await TrackJobAsync(jobId, progress);
        }
        catch (Exception ex)
        {
            // This also catches a body that fails to parse as JSON.
            progress.SetError("Le serveur ne répond pas : " + ex.Message, null);
        }
        finally
        {
            // Runs on every return path, including the upsell and conflict branches.
            SetBusy(false);
            InputBox.Focus();
        }
    }
    /// <summary>
    /// Asks the server to cancel the running job. Only the Stop button is disabled here, and
    /// _runningJobId is left for the tracking code to clear. Network errors are ignored.
    /// </summary>
    private async void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        if (_runningJobId is null)
        {
            return;
        }
        StopBtn.IsEnabled = false;
        try
        {
            using HttpResponseMessage resp = await _http.PostAsync($"/api/forgeron-v3/jobs/{Uri.EscapeDataString(_runningJobId)}/cancel", null);
        }
        catch
        {
        }
    }
    /// <summary>
    /// Reloads the status without re-rendering the form, then builds the settings dialog from it.
    /// If no status is available, it shows an error toast instead.
    /// </summary>
    private async void OnSettingsClick(object? sender, RoutedEventArgs e)
    {
        await LoadStatusAsync(forceRenderForm: false);
        StatusDto? st = _status;
        if (st is null)
        {
            ToastService.Show("Réglages indisponibles : le serveur ne répond pas.", ToastKind.Error);
            return;
        }

        var writeToggle = new ToggleSwitch { IsChecked = st.WriteEnabled, IsEnabled = st.CanManageWrite, OnContent = "Activées", OffContent = "Désactivées" };
        var confirm = new RadioButton { GroupName = "mode", IsChecked = st.Mode != "skip", Content = "Demander confirmation (recommandé) : je vous montre l'action et j'attends votre accord." };
        var skip = new RadioButton { GroupName = "mode", IsChecked = st.Mode == "skip", Content = "Ignorer les confirmations : l'action se fait tout de suite, puis elle est relue et journalisée." };
        skip.IsEnabled = st.CanManageWrite;
        // Users who cannot manage writes may not choose "skip". If the saved mode is "skip", the
        // choice is switched to "confirm", so saving would send "confirm".
        if (!st.CanManageWrite)
        {
            skip.Content = "Ignorer les confirmations : réservé aux administrateurs de l'entreprise.";
            if (skip.IsChecked == true)
            {
                skip.IsChecked = false;
                confirm.IsChecked = true;
            }
        }
        var info = new TextBlock { Text = "", FontSize = 12, Foreground = MutedBrush, TextWrapping = Avalonia.Media.TextWrapping.Wrap };

        var list = new StackPanel { Spacing = 6 };
        foreach (var p in st.Profiles)
        {
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            row.Children.Add(new TextBlock
            {
                Text = $"{p.Icon} {p.Label} — {p.Model} : " + (p.Installed ? (p.Loaded ? "prêt (en mémoire)" : "installé") : "NON INSTALLÉ"),
                FontSize = 12.5,
                Foreground = p.Installed ? BodyBrush : Brush.Parse("#C0392B"),
                VerticalAlignment = VerticalAlignment.Center,
            });
            // An install button appears only for models that are not installed, and only when the
            // status allows installing. Its messages go to the shared info text.
            if (!p.Installed && st.CanInstallModels)
            {
                var install = new Button { Content = "Installer", FontSize = 11.5, Padding = new Thickness(10, 3) };
                install.Click += async (_, _) => await InstallProfileAsync(p, install, info, btn: null);
                Grid.SetColumn(install, 1);
                row.Children.Add(install);
            }
            list.Children.Add(row);
        }

        var save = new Button { Content = "Enregistrer", IsDefault = true };
        save.Classes.Add("ft-primary");
        var cancel = new Button { Content = "Fermer", IsCancel = true, Margin = new Thickness(8, 0, 0, 0) };
        cancel.Classes.Add("ghost");

        var body = new StackPanel { Spacing = 14 };
        body.Children.Add(new TextBlock { Text = "Actions de Forgeron pour l'entreprise", FontWeight = FontWeight.Bold, FontSize = 14, Foreground = BodyBrush });
        body.Children.Add(new TextBlock { Text = st.CanManageWrite ? "Créer des clients et des brouillons de factures, rédiger des articles (brouillons), modifier des pages du site, régler des automatisations. Jamais de suppression, d'envoi, de publication ni de paiement. Désactivées : Forgeron consulte seulement." : "Seul un administrateur de l'entreprise peut activer ou désactiver les actions de Forgeron.", TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12, Foreground = MutedBrush });
        body.Children.Add(writeToggle);
        body.Children.Add(new Separator());
        body.Children.Add(new TextBlock { Text = "Mon mode de confirmation", FontWeight = FontWeight.Bold, FontSize = 14, Foreground = BodyBrush });
        body.Children.Add(confirm);
        body.Children.Add(skip);
        body.Children.Add(new TextBlock { Text = $"Au plus {st.MaxActionsPerHour} actions par heure pour l'entreprise. Chaque action est inscrite au journal d'audit.", FontSize = 11.5, Foreground = MutedBrush, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        body.Children.Add(new Separator());
        body.Children.Add(new TextBlock { Text = "Modèles d'IA locaux (sur le serveur)", FontWeight = FontWeight.Bold, FontSize = 14, Foreground = BodyBrush });
        body.Children.Add(list);
        body.Children.Add(info);
        body.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { save, cancel },
        });

        // The owner window comes from the visual tree. Without one, the dialog opens non-modally.
        var window = TopLevel.GetTopLevel(this) as Window;
        var dlg = new Window
        {
            Title = "Réglages de Forgeron",
            Width = 560,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Content = new Border { Padding = new Thickness(24), Child = body },
        };
        cancel.Click += (_, _) => dlg.Close();
        save.Click += async (_, _) =>
        {
            // The mode is "skip" only when that radio is checked. A null toggle state counts as
            // off.
            bool ok = await SaveSettingsAsync(writeToggle.IsChecked == true, skip.IsChecked == true ? "skip" : "confirm");
            if (ok)
            {
                // On success it asks for a refresh of the Forgeron module and closes. On failure
                // the dialog stays open with a message.
                ModuleHighlightBus.RequestRefresh("forgeron", "/modules/forgeron");
                dlg.Close();
            }
            else
            {
                info.Text = "Enregistrement impossible (droit ou serveur indisponible).";
            }
        };
        if (window is not null)
        {
            await dlg.ShowDialog(window);
        }
        else
        {
            dlg.Show();
        }
    }
    /// <summary>
    /// Shows a modal text prompt and returns the entered text, or null on Cancel, on closing the
    /// window, or when there is no main window.
    /// </summary>
    private async Task<string?> PromptForTextAsync(string title, string message, string initial)
    {
        var box = new TextBox { Text = initial, MinWidth = 320 };
        var ok = new Button { Content = "OK", IsDefault = true };
        ok.Classes.Add("ft-primary");
        var cancel = new Button { Content = "Annuler", IsCancel = true, Margin = new Thickness(8, 0, 0, 0) };
        cancel.Classes.Add("ghost");

        var body = new StackPanel { Spacing = 14 };
        body.Children.Add(new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Foreground = BodyBrush });
        body.Children.Add(box);
        body.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { ok, cancel },
        });

        // The owner is the main window of a classic desktop lifetime. Under any other lifetime it
        // is null.
        var window = (Avalonia.Application.Current?.ApplicationLifetime
            as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        var dlg = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, CanResize = false, WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = new Border { Padding = new Thickness(24), Child = body } };
        // Returns before showing anything, which the caller treats the same as a cancel.
        if (window is null)
        {
            return null;
        }
        // The first of OK, Cancel or Closed sets the result. Closing after OK fires Closed, but
        // TrySetResult then has no effect. The ShowDialog task is discarded, and the caller awaits
        // this source instead.
        var source = new TaskCompletionSource<string?>();
        ok.Click += (_, _) => { source.TrySetResult(box.Text); dlg.Close(); };
        cancel.Click += (_, _) => { source.TrySetResult(null); dlg.Close(); };
        dlg.Closed += (_, _) => source.TrySetResult(null);
        _ = dlg.ShowDialog(window);
        return await source.Task;
    }
}
