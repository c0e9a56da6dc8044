/*
 * Drives the assistant chat screen. The constructor sets up an HttpClient with a bearer token,
 * then starts loading the engine status and the conversation list without awaiting either.
 * Conversations are read and deleted through the forgeron-v2 endpoints; status, model installs and
 * settings go through forgeron-v3, and a 402 on status replaces the whole layout with the upsell
 * panel. TrackJobAsync polls ForgeronAideClient and updates a single AssistantBubble until the job
 * ends. _runningJobId is the shared busy marker: while it is set, switching or starting
 * conversations is ignored, and it is cleared before the conversation list is reloaded.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Modules;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Forgeron : constructeur, état du moteur et des profils, conversations (forgeron-v2), pièces jointes,
/// bulles et suivi des travaux (forgeron-v3, lus par ForgeronAideClient).
/// </summary>
public partial class ForgeronIaView
{
    /// <summary>
    /// Immutable brushes shared by every bubble and note, instead of allocating one brush per
    /// control.
    /// </summary>
    private static readonly IBrush BodyBrush = new ImmutableSolidColorBrush(0xFF1B2733);
    private static readonly IBrush MutedBrush = new ImmutableSolidColorBrush(0xFF5A6675);
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching, which fits lower-case keys
    /// such as sessionId read below.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// One client per view. The access token is read only once, at construction.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Images picked in OnAttach wait here until they are sent; each one gets its own remove button
    /// in the attachments panel.
    /// </summary>
    private readonly List<Attachment> _pendingAttachments = new();
    /// <summary>
    /// Null means a new conversation with no session yet. It is compared with list item ids to keep
    /// the sidebar selection in step.
    /// </summary>
    private string? _sessionId;
    /// <summary>
    /// Set only while TrackJobAsync runs. Handlers that would clear or switch the message panel
    /// return early while it is non-null.
    /// </summary>
    private string? _runningJobId;
    /// <summary>
    /// Null when the status call threw, failed, or returned 402; later handlers check it before
    /// using profile or mode data.
    /// </summary>
    private StatusDto? _status;

    /// <summary>Une image jointe à la demande, en base 64.</summary>
    private sealed record Attachment(string Name, string MediaType, string DataBase64);

    public ForgeronIaView()
    {
        // Every request goes through ReessayezHandler before reaching the platform handler. The
        // 90-second timeout applies to each call made through _http.
        _http = new HttpClient(new ReessayezHandler(new HttpClientHandler()))
        {
            BaseAddress = new Uri(AppState.Current.ApiBaseUrl),
            Timeout = TimeSpan.FromSeconds(90),
        };
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AppState.Current.AccessToken ?? "");
        // Must run before the lines below, because the named controls (ConvList, InputBox) only
        // exist after it.
        InitializeComponent();
        // Chaque ligne porte ses boutons renommer et supprimer.
        ConvList.ItemTemplate = new FuncDataTemplate<ConversationItem>((_, _) => BuildConvRow());
        // Entrée envoie, Maj+Entrée passe à la ligne : capté avant que la zone n'insère le retour.
        InputBox.AddHandler(KeyDownEvent, (_, e) =>
        {
            if (e.Key != Key.Enter || e.KeyModifiers.HasFlag(KeyModifiers.Shift)) return;
            e.Handled = true;
            // A plain Enter follows the same path as the send button.
            OnAskClick(this, e);
        }, RoutingStrategies.Tunnel);
        // forceRenderForm is true on first load so the profile selector gets filled.
        _ = LoadStatusAsync(forceRenderForm: true);
        _ = LoadConversationsAsync();
    }

    private void OnSend(object? sender, RoutedEventArgs e) => OnAskClick(sender, e);

    private void OnStop(object? sender, RoutedEventArgs e) => OnCancelClick(sender, e);

    private void OnShowSettings(object? sender, RoutedEventArgs e) => OnSettingsClick(sender, e);

    private void OnRenameConversation(object? sender, RoutedEventArgs e) => OnConversationRenameClick(sender, e);

    /// <summary>La suggestion porte la demande complète dans son Tag ; elle part comme si on l'avait tapée.</summary>
    private void OnUseSuggestion(object? sender, RoutedEventArgs e)
    {
        // Buttons without a string Tag are ignored.
        if ((sender as Button)?.Tag is not string prompt) return;
        InputBox.Text = prompt;
        OnAskClick(sender, e);
    }

    private void OnNewConversation(object? sender, RoutedEventArgs e)
    {
        // Ignored while a job runs, so the bubble TrackJobAsync is updating is never cleared away.
        if (_runningJobId is not null) return;
        _sessionId = null;
        ConvList.SelectedItem = null;
        ClearMessages();
        WelcomeCard.IsVisible = true;
        ConvTitleText.Text = "Nouvelle conversation";
        InputBox.Focus();
    }

    private async void OnConversationSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Also fires when LoadConversationsAsync sets SelectedItem in code. In that case the ids
        // match and nothing reloads, and clicking the open conversation again does nothing either.
        if (ConvList.SelectedItem is not ConversationItem conv || conv.SessionId == _sessionId || _runningJobId is not null) return;
        // The session is switched before the fetch, so it stays on this conversation even if
        // reading its messages fails.
        _sessionId = conv.SessionId;
        ConvTitleText.Text = conv.Title;
        ClearMessages();
        WelcomeCard.IsVisible = false;
        try
        {
            var messages = await _http.GetFromJsonAsync<List<JsonElement>>(
                $"/api/forgeron-v2/conversations/{Uri.EscapeDataString(conv.SessionId)}/messages", Json) ?? [];
            foreach (var m in messages)
            {
                // Any role other than "user" is shown as an assistant answer. Stored history
                // carries no attachments, so user bubbles get an empty list.
                if (LectureUi.Txt(m, "role") == "user") AppendUserBubble(LectureUi.Txt(m, "content"), []);
                else NewAssistantBubble().SetAnswer(LectureUi.Txt(m, "content"));
            }
        }
        catch (Exception ex) { AppendSystemNote("⚠ " + ex.Message); }
    }

    private async void OnDeleteConversation(object? sender, RoutedEventArgs e)
    {
        // The conversation comes from the row's DataContext, because the delete button lives
        // inside the item template.
        if ((sender as Control)?.DataContext is not ConversationItem conv) return;
        try
        {
            using var resp = await _http.DeleteAsync($"/api/forgeron-v2/conversations/{Uri.EscapeDataString(conv.SessionId)}");
            if (!resp.IsSuccessStatusCode)
            {
                AppendSystemNote($"⚠ Impossible de supprimer ({(int)resp.StatusCode}).");
                return;
            }
        }
        catch (Exception ex)
        {
            AppendSystemNote("⚠ " + ex.Message);
            return;
        }
        // Deleting the open conversation first resets to a blank one, then the list is reloaded.
        if (conv.SessionId == _sessionId) OnNewConversation(sender, e);
        await LoadConversationsAsync();
    }

    private void OnProfileChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Only updated while the engine is healthy; otherwise the offline text set by
        // LoadStatusAsync stays.
        if (SelectedProfile() is not { } p || _status is not { Healthy: true }) return;
        // Chip text by state: installed and loaded gives "model · prêt", installed only gives
        // "model · installé", and otherwise "model · non installé".
        ModelChipText.Text = p.Model + (p.Installed ? (p.Loaded ? " · prêt" : " · installé") : " · non installé");
        ModelDot.Fill = new ImmutableSolidColorBrush(p.Installed ? 0xFF27AE60 : 0xFFE67E22);
    }

    private async void OnAttach(object? sender, RoutedEventArgs e)
    {
        // With no top level there is no storage provider, and nothing happens.
        var sp = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (sp is null) return;
        var files = await sp.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Joindre une image",
            AllowMultiple = true,
            FileTypeFilter = [FilePickerFileTypes.ImageAll],
        });
        foreach (var f in files)
        {
            // Each file is read completely into memory so it can be base64-encoded in one step.
            await using var s = await f.OpenReadAsync();
            using var ms = new MemoryStream();
            await s.CopyToAsync(ms);
            // The media type comes from the extension: photo.JPG gives image/jpeg, and icon.png
            // gives image/png.
            var ext = Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant();
            _pendingAttachments.Add(new Attachment(f.Name, ext is "jpg" or "jpeg" ? "image/jpeg" : "image/" + ext, Convert.ToBase64String(ms.ToArray())));
        }
        RefreshAttachmentsUi();
    }

    private void RefreshAttachmentsUi()
    {
        AttachmentsPanel.Children.Clear();
        foreach (var a in _pendingAttachments)
        {
            var retirer = new Button { Content = "✕", Classes = { "ghost" }, Padding = new Thickness(4, 0) };
            // Remove relies on record value equality, so among identical attachments the first
            // match is removed. The panel is then rebuilt from the list.
            retirer.Click += (_, _) => { _pendingAttachments.Remove(a); RefreshAttachmentsUi(); };
            AttachmentsPanel.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 8, 0),
                Children = { new TextBlock { Text = "🖼 " + a.Name, Foreground = MutedBrush, VerticalAlignment = VerticalAlignment.Center }, retirer },
            });
        }
        // The panel is hidden when no images are pending.
        AttachmentsPanel.IsVisible = _pendingAttachments.Count > 0;
    }

    private void OnRequestActivation(object? sender, RoutedEventArgs e)
    {
        // The toast always appears; navigation to the marketplace module happens only when the top
        // level is a ShellWindow.
        ToastService.Show("Forgeron IA est inclus dès le forfait Pro, ou à 24,99 $/mois dans Modules complémentaires.", ToastKind.Info, 8000);
        (TopLevel.GetTopLevel(this) as ShellWindow)?.NavigateToModuleByKey(nameof(ModuleId.ModulesMarketplace));
    }

    /// <summary>
    /// Lit l'état du Forgeron ; un 402 montre l'offre d'activation. <paramref name="forceRenderForm"/> refait
    /// la liste des profils (au départ, après une installation) ; sinon seul l'état est relu.
    /// </summary>
    private async Task LoadStatusAsync(bool forceRenderForm)
    {
        try
        {
            using var resp = await _http.GetAsync("/api/forgeron-v3/status");
            // 402 clears the status and shows the upsell, skipping the offline chip and profile
            // handling below.
            if (resp.StatusCode == HttpStatusCode.PaymentRequired)
            {
                _status = null;
                ShowUpsell();
                return;
            }
            // A failing status code and a thrown error both end with a null status.
            _status = resp.IsSuccessStatusCode ? await resp.Content.ReadFromJsonAsync<StatusDto>(Json) : null;
        }
        catch { _status = null; }
        // An unhealthy but parsed status still goes on to show the mode text and profiles; only a
        // null status stops here.
        if (_status is not { Healthy: true })
        {
            ModelChipText.Text = "Moteur d'IA hors ligne";
            ModelDot.Fill = new ImmutableSolidColorBrush(0xFFC0392B);
            if (_status is null) return;
        }
        // WriteEnabled false takes priority over Mode. Mode "skip" shows the no-confirmation text,
        // and any other value, including the default "confirm", shows the confirmation text.
        SidebarModeText.Text = !_status.WriteEnabled ? "Consultation seulement : les actions de Forgeron sont désactivées."
            : _status.Mode == "skip" ? "Actions sans confirmation (relues et journalisées)."
            : "Chaque action attend votre confirmation.";
        // Without forceRenderForm, the profile list is rebuilt only while the selector is still
        // empty.
        if (!forceRenderForm && ProfileSelector.ItemCount > 0) return;
        // The current choice is read before ItemsSource is replaced and then restored by Id. If
        // that fails, the first installed profile is chosen, then the first profile, then none.
        var choisi = SelectedProfile()?.Id;
        ProfileSelector.ItemsSource = _status.Profiles;
        ProfileSelector.SelectedItem = _status.Profiles.FirstOrDefault(p => p.Id == choisi)
            ?? _status.Profiles.FirstOrDefault(p => p.Installed) ?? _status.Profiles.FirstOrDefault();
    }

    private async Task LoadConversationsAsync()
    {
        try
        {
            var liste = await _http.GetFromJsonAsync<List<JsonElement>>("/api/forgeron-v2/conversations", Json) ?? [];
            // An empty title shows a placeholder. The subtitle joins the message count with the
            // last activity time, converted through ModuleUi.Local.
            var items = liste.Select(c => new ConversationItem
            {
                SessionId = LectureUi.Txt(c, "sessionId"),
                Title = LectureUi.Txt(c, "title") is { Length: > 0 } t ? t : "(nouvelle conversation)",
                Subtitle = $"{LectureUi.Txt(c, "messageCount")} message(s) · {ModuleUi.Local(LectureUi.Txt(c, "lastAtUtc"), true)}",
            }).ToList();
            ConvList.ItemsSource = items;
            // Reselects the open conversation; this is null when _sessionId is null or missing
            // from the new list.
            ConvList.SelectedItem = items.FirstOrDefault(i => i.SessionId == _sessionId);
            ConvEmptyHint.IsVisible = items.Count == 0;
        }
        catch { ConvEmptyHint.IsVisible = ConvList.ItemCount == 0; }
    }

    private async Task InstallProfileAsync(ProfileDto p, Button install, TextBlock info, Button? btn)
    {
        // The install button stays disabled for the whole request. The optional btn is disabled
        // too and always re-enabled in finally.
        install.IsEnabled = false;
        if (btn is not null) btn.IsEnabled = false;
        info.Text = $"Installation de {p.Model}…";
        try
        {
            using var resp = await _http.PostAsync($"/api/forgeron-v3/profiles/{Uri.EscapeDataString(p.Id)}/install", null);
            // On failure, install is re-enabled for a retry and the server's message is shown
            // through ErrorText.
            if (!resp.IsSuccessStatusCode)
            {
                info.Text = "⚠ " + ErrorText(await resp.Content.ReadAsStringAsync(), resp.StatusCode);
                install.IsEnabled = true;
                return;
            }
            info.Text = $"✔ {p.Label} : {p.Model} installé.";
            install.IsVisible = false;
            // A forced reload picks up the new Installed flags and keeps the current profile
            // selected by Id.
            await LoadStatusAsync(forceRenderForm: true);
        }
        catch (Exception ex)
        {
            info.Text = "⚠ " + ex.Message;
            install.IsEnabled = true;
        }
        finally
        {
            if (btn is not null) btn.IsEnabled = true;
        }
    }

    /// <summary>Enregistre les actions de l'entreprise et le mode de confirmation ; faux si refusé ou injoignable.</summary>
    private async Task<bool> SaveSettingsAsync(bool writeEnabled, string mode)
    {
        try
        {
            // Sends { writeEnabled, mode } as the JSON body.
            using var resp = await _http.PutAsJsonAsync("/api/forgeron-v3/settings", new { writeEnabled, mode });
            if (!resp.IsSuccessStatusCode) return false;
            // Refreshes the mode text without rebuilding the profile list.
            await LoadStatusAsync(forceRenderForm: false);
            return true;
        }
        catch { return false; }
    }

    /// <summary>Suit le travail jusqu'à sa fin (réponse, erreur ou arrêt) ; les conversations sont relues ensuite.</summary>
    private async Task TrackJobAsync(string jobId, AssistantBubble bubble)
    {
        // Blocks conversation switching and new conversations until the finally block clears it.
        _runningJobId = jobId;
        int perdues = 0;
        try
        {
            while (true)
            {
                // Polls every 600 ms, waiting before the first read.
                await Task.Delay(600);
                var job = await ForgeronAideClient.GetAsync(jobId, CancellationToken.None);
                if (job is null)
                {
                    // Une lecture perdue n'arrête pas le suivi ; 15 de suite, si.
                    if (++perdues < 15) continue;
                    bubble.SetError(ForgeronAideClient.LastError ?? "Connexion perdue.", null);
                    return;
                }
                // A successful read resets the counter, so only consecutive misses count toward
                // giving up.
                perdues = 0;
                if (job.Status == "running")
                {
                    // Shows the latest progress line, or a default text when none has arrived yet.
                    bubble.SetProgress(job.Progress is { Count: > 0 } p ? p[^1] : "Forgeron réfléchit…");
                    continue;
                }
                // Any status other than running or done ends as an error. The job's own Error text
                // comes first, then the cancelled message, then a generic one.
                if (job.Status != "done")
                {
                    bubble.SetError(job.Error ?? (job.Status == "cancelled" ? "Demande arrêtée." : "Forgeron n'a pas pu terminer."), null);
                    return;
                }
                bubble.SetAnswer(job.Text ?? "");
                // Added after SetAnswer, because SetAnswer clears the bubble and would remove the
                // proposal card.
                if (job.Proposal is { } proposition) bubble.AddProposal(proposition);
                return;
            }
        }
        finally
        {
            // Runs even if polling throws. The flag is cleared before the reload, so the refreshed
            // list can update the selection.
            _runningJobId = null;
            await LoadConversationsAsync();
        }
    }

    private ProfileDto? SelectedProfile() => ProfileSelector.SelectedItem as ProfileDto;

    private void SetBusy(bool busy)
    {
        // Send and stop swap visibility; attaching and starting a conversation are disabled while
        // busy.
        SendBtn.IsVisible = !busy;
        StopBtn.IsVisible = busy;
        StopBtn.IsEnabled = busy;
        AttachBtn.IsEnabled = !busy;
        NewConvBtn.IsEnabled = !busy;
    }

    private void ShowUpsell()
    {
        // The upsell replaces the whole main layout rather than sitting beside it.
        MainLayout.IsVisible = false;
        UpsellPanel.IsVisible = true;
    }

    /// <summary>Le message français du serveur (<c>{ error }</c>), sinon le statut.</summary>
    private static string ErrorText(string body, HttpStatusCode code)
    {
        try
        {
            // Returns the body's "error" string when it is a non-empty JSON string. Any other
            // body, including text that is not JSON, gives the status message, for example 503
            // becomes "Forgeron est indisponible (503).".
            if (JsonNode.Parse(body)?["error"] is JsonValue v && v.TryGetValue(out string? e) && e.Length > 0) return e;
        }
        catch (JsonException) { }
        return $"Forgeron est indisponible ({(int)code}).";
    }

    private void ClearMessages()
    {
        // WelcomeCard stays in the panel and is only hidden or shown. The list is copied first,
        // because children cannot be removed while enumerating them.
        foreach (var c in MessagesPanel.Children.Where(c => c != WelcomeCard).ToList()) MessagesPanel.Children.Remove(c);
    }

    private void Append(Control c)
    {
        MessagesPanel.Children.Add(c);
        // Scrolling is posted at Background priority so it runs after layout has measured the new
        // child.
        Dispatcher.UIThread.Post(() => MessagesScroll.ScrollToEnd(), DispatcherPriority.Background);
    }

    private void AppendSystemNote(string text) =>
        Append(new TextBlock { Text = text, FontSize = 12, FontStyle = FontStyle.Italic, Foreground = MutedBrush, TextWrapping = TextWrapping.Wrap });

    private void AppendUserBubble(string text, List<Attachment> attachments)
    {
        var corps = new StackPanel { Spacing = 4 };
        // When the text is empty, the bubble shows only the attachment line.
        if (text.Length > 0) corps.Children.Add(new SelectableTextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Foreground = BodyBrush });
        if (attachments.Count > 0)
            corps.Children.Add(new TextBlock { Text = "🖼 " + string.Join(", ", attachments.Select(a => a.Name)), FontSize = 11, Foreground = MutedBrush });
        Append(new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFDCEBFA),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 10),
            MaxWidth = 640,
            HorizontalAlignment = HorizontalAlignment.Right,
            Child = corps,
        });
    }

    private AssistantBubble NewAssistantBubble()
    {
        var bulle = new AssistantBubble();
        // Appended while still empty, so progress appears in place before any answer arrives.
        Append(bulle);
        return bulle;
    }

    /// <summary>Bulle de Forgeron : progression, puis la réponse en Markdown (ou l'erreur) et l'action proposée.</summary>
    private sealed class AssistantBubble : Border
    {
        /// <summary>
        /// Holds one main element that each Set call replaces; the error detail and the proposal
        /// are added below it.
        /// </summary>
        private readonly StackPanel _corps = new() { Spacing = 8 };

        public AssistantBubble()
        {
            Background = Brushes.White;
            BorderBrush = new ImmutableSolidColorBrush(0xFFE2E5EA);
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(12);
            Padding = new Thickness(16, 12);
            MaxWidth = 760;
            HorizontalAlignment = HorizontalAlignment.Left;
            Child = _corps;
        }

        public void SetProgress(string texte) => Montrer(new TextBlock { Text = "⏳ " + texte, FontSize = 12.5, Foreground = MutedBrush });

        public void SetError(string message, string? detail)
        {
            Montrer(new TextBlock { Text = "⚠ " + message, TextWrapping = TextWrapping.Wrap, Foreground = new ImmutableSolidColorBrush(0xFFC0392B) });
            // The detail goes under the message without clearing it.
            if (detail is not null) _corps.Children.Add(new TextBlock { Text = detail, FontSize = 11, TextWrapping = TextWrapping.Wrap, Foreground = MutedBrush });
        }

        public void SetAnswer(string markdown) => Montrer(MarkdownRenderer.Render(markdown, BodyBrush));

        /// <summary>
        /// Appends without clearing, so it must follow SetAnswer.
        /// </summary>
        public void AddProposal(ForgeronAideProposal proposition) => _corps.Children.Add(ForgeronAideWindow.CarteProposition(proposition));

        private void Montrer(Control c)
        {
            // Progress, answer and error each replace whatever was shown before.
            _corps.Children.Clear();
            _corps.Children.Add(c);
        }
    }
}
