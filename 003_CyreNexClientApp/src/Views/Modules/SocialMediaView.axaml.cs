/*
 * Builds a social-media screen entirely in code and fills it from ApiService. The screen has three
 * tabs: a composer with a live preview, a list of posts, and the connected accounts.
 * RefreshAllAsync reloads the targets, posts and accounts into observable collections that the
 * constructor binds to ItemsControls. Submitting a post or deleting an account calls the API on a
 * thread-pool task, sends status text back through the UI dispatcher, and then runs
 * RefreshAllAsync again. _accountEntities is kept in the same order as _accounts, so a clicked
 * account card can be traced back to its entity.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Api;
using CyreNex.Tenant.Domain;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// 📣 Module Réseaux Sociaux (premium). Composer (titre interne + texte + hashtags +
/// forgeron IA + image + aperçu), planification, calendrier des posts
/// ainsi que la gestion des comptes connectés (Bluesky, Mastodon, Facebook Page, Instagram,
/// LinkedIn, Threads publiés automatiquement ; X, TikTok, YouTube, Pinterest, Reddit
/// en attente). La connexion de compte ouvre une fenêtre dédiée.
/// </summary>
public partial class SocialMediaView : UserControl
{
    /// <summary>
    /// CanPublish and Brush are set together in RefreshAllAsync: publishable rows get the amber
    /// brush and the others get grey.
    /// </summary>
    private sealed record TargetRow(string AccountId, string Label, bool CanPublish, IBrush Brush);
    private sealed record PostCard(string Id, string Title);
    private sealed record AccountCard(string Name, string Badge);

    /// <summary>
    /// These collections are cleared and refilled, never replaced, so the ItemsSource bindings set
    /// in the constructor stay valid.
    /// </summary>
    private readonly ObservableCollection<TargetRow> _targets = new();
    private readonly ObservableCollection<PostCard> _posts = new();
    private readonly ObservableCollection<AccountCard> _accounts = new();
    /// <summary>
    /// Replaced on each BuildAccountsCardsAsync call and ordered by CreatedAt, which is the same
    /// order as the cards later put into _accounts.
    /// </summary>
    private System.Collections.Generic.List<CyreNex.Tenant.Domain.Entities.SocialMediaManagerAccount> _accountEntities = new();

    /// <summary>
    /// All controls are assigned in InitializeComponent and are null until the constructor has
    /// called it.
    /// </summary>
    private Button RefreshBtn = null!;
    private Button NewPostBtn = null!;
    private TextBox ComposerTitle = null!;
    private TextBox ComposerContent = null!;
    private TextBox ComposerHashtags = null!;
    private Button AiDraftBtn = null!;
    private Button AddImageBtn = null!;
    private ItemsControl AccountsCheckList = null!;
    private RadioButton PublishNowRadio = null!;
    private RadioButton ScheduleRadio = null!;
    private DatePicker ScheduleDate = null!;
    private TimePicker ScheduleTime = null!;
    private Button SubmitBtn = null!;
    private TextBlock ComposerStatus = null!;
    private TextBlock PreviewText = null!;
    private TextBlock PreviewHashtags = null!;
    private TextBlock CharCountText = null!;
    private ItemsControl PostsList = null!;
    private ItemsControl AccountsList = null!;

    public SocialMediaView()
    {
        // Must run first, because the ItemsSource assignments and event hookups below dereference
        // the fields it fills.
        InitializeComponent();
        AccountsCheckList.ItemsSource = _targets;
        PostsList.ItemsSource = _posts;
        AccountsList.ItemsSource = _accounts;
        // Any text change in the title, content or hashtag box redraws the preview.
        ComposerContent.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBox.TextProperty) RefreshPreview();
        };
        ComposerTitle.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBox.TextProperty) RefreshPreview();
        };
        ComposerHashtags.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBox.TextProperty) RefreshPreview();
        };
    }

    /// <summary>
    /// Fire-and-forget is acceptable here because RefreshAllAsync catches its own exceptions and
    /// reports them in ComposerStatus.
    /// </summary>
    private void OnRefresh(object? sender, RoutedEventArgs e) => _ = RefreshAllAsync();
    private void OnNewPost(object? sender, RoutedEventArgs e) => ClearComposer();

    private async Task RefreshAllAsync()
    {
        // The three loads run in sequence, so a failure in one leaves the collections already
        // refreshed updated and the later ones unchanged.
        try
        {
            var supported = await ApiService.ListSocialMediaSupportedAccountsAsync();
            _targets.Clear();
            foreach (var s in supported)
                _targets.Add(new TargetRow(s.AccountId, $"{s.DisplayName} ({s.Network})", s.CanPublish,
                    Brush.Parse(s.CanPublish ? "#B45309" : "#94A3B8")));
            // When targets exist, ComposerStatus is left as it was; it is not cleared.
            if (_targets.Count == 0)
                ComposerStatus.Text = "Aucun compte connecté : ouvre l'onglet 🔌 Comptes connectés pour en ajouter un.";

            var posts = await ApiService.ListSocialMediaManagerPostsAsync();
            _posts.Clear();
            // Newest posts come first; each card shows the title followed by the status in
            // brackets.
            foreach (var p in posts.OrderByDescending(x => x.CreatedAt))
                _posts.Add(new PostCard(p.Id, $"{p.Title}  [{p.Status}]"));

            // Also replaces _accountEntities before _accounts is refilled, which keeps the two
            // lists aligned by index.
            var accs = await BuildAccountsCardsAsync();
            _accounts.Clear();
            foreach (var a in accs)
                _accounts.Add(new AccountCard(a.Name, a.Badge));
            RefreshPreview();
        }
        catch (System.Exception ex) { ComposerStatus.Text = "Erreur réseaux sociaux: " + ex.Message; }
    }

    private void RefreshPreview()
    {
        // The count uses the raw text, spaces included; for example "Hi  " gives "4 caractères"
        // even though the preview shows it.
        PreviewText.Text = string.IsNullOrWhiteSpace(ComposerContent.Text)
            ? "(Le contenu de ton post apparaîtra ici)" : ComposerContent.Text;
        PreviewHashtags.Text = ComposerHashtags.Text ?? "";
        CharCountText.Text = $"{(ComposerContent.Text ?? "").Length} caractères";
    }

    /// <summary>Labels des comptes cibles pouvant publier.</summary>
    private string[] GetSelectedTargetLabels()
    {
        // Returns the label of every row whose CanPublish is true; rows that cannot publish are
        // skipped.
        return _targets.Where(t => t.CanPublish).Select(t => t.Label).ToArray();
    }

    private DateTime GetScheduledAt()
    {
        // For immediate publishing this returns a time one minute in the past, so the check `when
        // <= DateTime.UtcNow` in OnSubmit picks "queued".
        if (ScheduleRadio.IsChecked != true) return DateTime.UtcNow.AddMinutes(-1);
        // With no date picked, today is used; the resulting DateTime is then treated as local time
        // when converted below.
        var date = ScheduleDate.SelectedDate?.Date ?? DateTime.Today;
        var time = ScheduleTime.SelectedTime;
        if (time.HasValue)
        {
            var t = time.Value;
            // The picked date and time are local. For example, 14:30 local at UTC−5 becomes 19:30
            // UTC; seconds are dropped.
            var dateTime = new DateTime(date.Year, date.Month, date.Day, t.Hours, t.Minutes, 0, DateTimeKind.Local);
            return dateTime.ToUniversalTime();
        }
        // With no time picked, local midnight of the date is converted to UTC.
        return date.ToUniversalTime();
    }

    private void ClearComposer()
    {
        ComposerTitle.Text = "";
        ComposerContent.Text = "";
        ComposerHashtags.Text = "";
        // Switching back to "publish now" makes GetScheduledAt return a past time again.
        PublishNowRadio.IsChecked = true;
        ScheduleDate.SelectedDate = null;
        ScheduleTime.SelectedTime = null;
        SubmitBtn.Content = "🚀 Publier / Planifier";
        RefreshPreview();
        ComposerStatus.Text = "Nouveau post";
    }

    private async void OnAddImage(object? sender, RoutedEventArgs e)
    {
        var ofd = new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            Title = "🖼 Choisir une image à joindre", AllowMultiple = false,
            FileTypeFilter = new[] { new Avalonia.Platform.Storage.FilePickerFileType("Images")
                { Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.gif", "*.webp" } } }
        };

        var topLevel = TopLevel.GetTopLevel(this);
        // There is no top level while the control is detached from a window, so the picker cannot
        // open.
        if (topLevel is null) return;
        var mediaResult = await topLevel.StorageProvider.OpenFilePickerAsync(ofd);
        // AllowMultiple is false, so at most one file comes back; only its name is reported.
        if (mediaResult.Count > 0) ComposerStatus.Text = $"• Image jointe : {mediaResult[0].Name}";
    }

    private void OnAiDraft(object? sender, RoutedEventArgs e)
    {
        var title = ComposerTitle.Text ?? "";
        var body = ComposerContent.Text ?? "";
        // Used only to decide whether a confirmation is needed; the draft itself is built from
        // title and body separately.
        var combined = title + (string.IsNullOrWhiteSpace(title) ? "" : "\n\n") + body;
        // The draft is requested before the confirmation, so an unavailable draft returns without
        // showing the dialog.
        var draft = CyreNex.Client.App.Services.AppServices.Forgeron.Draft(title, body, null);
        if (draft is null) { ComposerStatus.Text = "Forgeron IA : brouillon indisponible."; return; }

        if (combined.Length > 0)
        {
            var confirm = ConfirmDialog.Show(this,
                "🔨 Générer avec Forgeron IA",
                "Le texte actuel sera remplacé par une suggestion du Forgeron.\n\nContinuer ?",
                "Remplacer", "Annuler");
            if (!confirm) return;
        }

        ComposerContent.Text = draft.TextSuggestion ?? "";
        if (draft.Hashtags is { Length: > 0 })
            ComposerHashtags.Text = string.Join(" ", draft.Hashtags.Select(h => h.StartsWith("#") ? h : "#" + h));
        if (draft.Warnings is { Length: > 0 })
            ComposerStatus.Text = "Forgeron : " + draft.Warnings[0];
        else
            ComposerStatus.Text = $"Forgeron IA : brouillon généré. Relis avant de publier.";
        RefreshPreview();
    }

    /// <summary>
    /// Lets background tasks run an action on the UI thread and await its completion.
    /// </summary>
    private static Task UI(Action action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();

    private void OnSubmit(object? sender, RoutedEventArgs e)
    {
        // Every control value is read here on the UI thread before the work moves to Task.Run.
        var title = ComposerTitle.Text ?? "";
        var content = ComposerContent.Text ?? "";
        if (string.IsNullOrWhiteSpace(content) && string.IsNullOrWhiteSpace(title))
        {
            ComposerStatus.Text = "Écris au moins un titre ou un contenu.";
            return;
        }

        var targetLabels = GetSelectedTargetLabels();
        var when = GetScheduledAt();
        var hashtags = ComposerHashtags.Text ?? "";

        _ = Task.Run(async () =>
        {
            try
            {
                await ApiService.CreateSocialMediaManagerPostAsync("client.local", "Desk", title, content,
                    hashtags, targetLabels,
                    when <= DateTime.UtcNow ? "queued" : "scheduled", when);
                await UI(() => { ComposerStatus.Text = when <= DateTime.UtcNow ? "Publication envoyée ! " : "Post planifié ! "; });
                // InvokeAsync with the async method awaits the whole refresh on the UI thread.
                await Dispatcher.UIThread.InvokeAsync(RefreshAllAsync);
            }
            catch (System.Exception ex) { _ = UI(() => ComposerStatus.Text = "Erreur : " + ex.Message); }
        });
    }

    // --------------------- Comptes / connexion ---------------------

    /// <summary>Ouvre la fenêtre de connexion d'un compte.</summary>
    private void OnConnectAccount(object? sender, RoutedEventArgs e)
    {
        // The connect window returns the text to display as the status.
        try { ComposerStatus.Text = CyreNex.Client.App.Views.SocialConnectWindow.ShowConnect(this); }
        catch (System.Exception ex) { ComposerStatus.Text = "Erreur : " + ex.Message; }
    }

    private CyreNex.Tenant.Domain.Entities.SocialMediaManagerAccount? GetSelectedAccount(object? sender)
    {
        // The card is the DataContext of the clicked control; a missing card or blank name returns
        // null.
        var card = (sender as Control)?.DataContext as AccountCard;
        var name = card?.Name;
        if (string.IsNullOrWhiteSpace(name)) return null;
        // The lookup uses the accounts kept by BuildAccountsCardsAsync, in the same order as the
        // cards, so the position of the clicked card gives its account even if names repeat.
        var index = -1;
        for (var i = 0; i < _accounts.Count; i++)
            if (ReferenceEquals(_accounts[i], card)) { index = i; break; }
        if (index < 0 || index >= _accountEntities.Count) return null;
        var found = _accountEntities[index];
        // Rejects a match if the entity's display name differs from the card, for example when the
        // two lists fell out of step between a refresh and the click.
        return (found.DisplayName ?? found.PlatformKey ?? found.Id) == name ? found : null;
    }

    private void OnRemoveAccount(object? sender, RoutedEventArgs e)
    {
        var account = GetSelectedAccount(sender);
        if (account is null) return;
        // The name and the account are captured before the background task, so the task never
        // touches the controls directly.
        var name = account.DisplayName ?? account.PlatformKey ?? account.Id;
        var confirm = ConfirmDialog.Show(this, "🗑 Supprimer un compte",
            $"Supprimer le compte « {name} » ?\nL'historique des posts sera conservé.",
            "Supprimer", "Annuler");
        if (!confirm) return;
        _ = Task.Run(async () =>
        {
            try
            {
                await ApiService.DeleteSocialMediaManagerAccountAsync(CyreNex.Client.App.Services.CommandActor.Request(), account.Id);
                await UI(() => ComposerStatus.Text = $"Compte supprimé : {name}.");
                await Dispatcher.UIThread.InvokeAsync(RefreshAllAsync);
            }
            catch (System.Exception ex) { _ = UI(() => ComposerStatus.Text = "Erreur : " + ex.Message); }
        });
    }

    /// <summary>Construit les cartes comptes connectés (Bluesky, Mastodon, Facebook Page, X, …).</summary>
    private async System.Threading.Tasks.Task<System.Collections.Generic.List<AccountCard>> BuildAccountsCardsAsync()
    {
        var all = await ApiService.ListSocialMediaManagerAccountsAsync();
        var cards = new System.Collections.Generic.List<AccountCard>();
        var ordered = all.OrderBy(a => a.CreatedAt).ToList();
        _accountEntities = ordered;
        foreach (var a in ordered)
        {
            var name = a.DisplayName ?? a.PlatformKey ?? a.Id;
            // Status is compared in lower case, so "Token_Expired" maps to "⏳ En attente"; any
            // unrecognised status is shown unchanged.
            var badge = a.Status.ToLowerInvariant() switch
            {
                "active" or "publishable" => "✅ Prêt (mode réel)",
                "pending" or "credential_missing" or "token_expired" => "⏳ En attente",
                _ => a.Status
            };
            cards.Add(new AccountCard(name, badge));
        }
        return cards;
    }

    /// <summary>
    /// Returns null when there is no application or the resource under that key is not a brush.
    /// </summary>
    private static IBrush? ThemeBrush(string key) => Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// Builds the whole visual tree: a header with the refresh and new-post buttons, then a
    /// TabControl. The composer tab is split into a flexible column and a 400-pixel preview column.
    /// The date and time pickers are shown only while ScheduleRadio is checked, through a binding
    /// to its IsChecked.
    /// </summary>
    private void InitializeComponent()
    {
        RefreshBtn = new Button { Name = "RefreshBtn", Classes = { "ghost" }, Content = "↻ Actualiser" };
        RefreshBtn.Click += OnRefresh;
        NewPostBtn = new Button { Name = "NewPostBtn", Classes = { "primary" }, Content = "✏ Nouveau post" };
        NewPostBtn.Click += OnNewPost;

        var header = new Grid
        {
            [Grid.RowProperty] = 0,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 16),
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 14,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock { Text = "📱 Réseaux sociaux", Classes = { "h1" } },
                        new Border
                        {
                            Background = Brush.Parse("#D17B3F"),
                            CornerRadius = new CornerRadius(12),
                            Padding = new Thickness(10, 4),
                            Child = new TextBlock
                            {
                                Text = "MODULE PREMIUM",
                                Foreground = Brushes.White,
                                FontSize = 11,
                                FontWeight = FontWeight.Bold,
                                LetterSpacing = 2
                            }
                        }
                    }
                },
                new WrapPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    Children = { RefreshBtn, NewPostBtn }
                }
            }
        };

        ComposerTitle = new TextBox { Name = "ComposerTitle", PlaceholderText = "Ex : Annonce de notre nouveau service" };
        ComposerContent = new TextBox
        {
            Name = "ComposerContent",
            AcceptsReturn = true,
            PlaceholderText = "Écris ton post ici, ou utilise le bouton 🔨 Forgeron IA pour le générer...",
            Height = 280
        };
        ComposerHashtags = new TextBox { Name = "ComposerHashtags", PlaceholderText = "#comptabilite #PME #quebec" };
        AiDraftBtn = new Button { Name = "AiDraftBtn", Classes = { "ghost" }, Content = "🔨 Générer avec Forgeron IA" };
        AiDraftBtn.Click += OnAiDraft;
        AddImageBtn = new Button { Name = "AddImageBtn", Classes = { "ghost" }, Content = "🖼 Ajouter une image" };
        AddImageBtn.Click += OnAddImage;
        AccountsCheckList = new ItemsControl { Name = "AccountsCheckList" };
        PublishNowRadio = new RadioButton
        {
            Name = "PublishNowRadio", Content = "Publier maintenant", GroupName = "ScheduleMode", IsChecked = true
        };
        ScheduleRadio = new RadioButton { Name = "ScheduleRadio", Content = "Planifier", GroupName = "ScheduleMode" };
        ScheduleDate = new DatePicker { Name = "ScheduleDate", [Grid.ColumnProperty] = 0, Margin = new Thickness(0, 0, 8, 0) };
        ScheduleTime = new TimePicker { Name = "ScheduleTime", [Grid.ColumnProperty] = 1 };
        var scheduleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Children = { ScheduleDate, ScheduleTime }
        };
        scheduleGrid.Bind(IsVisibleProperty, new Binding(nameof(RadioButton.IsChecked)) { Source = ScheduleRadio });
        SubmitBtn = new Button
        {
            Name = "SubmitBtn",
            Classes = { "primary" },
            Content = "🚀 Publier / Planifier",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 12, 0, 0)
        };
        SubmitBtn.Click += OnSubmit;
        ComposerStatus = new TextBlock
        {
            Name = "ComposerStatus",
            Foreground = ThemeBrush("TextSecondaryBrush"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };

        var composerCard = new Border
        {
            [Grid.ColumnProperty] = 0,
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            BorderBrush = ThemeBrush("BorderBrush"),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 16, 0),
            Padding = new Thickness(24),
            Child = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Spacing = 14,
                    Children =
                    {
                        new TextBlock { Text = "Titre interne", Classes = { "label" } },
                        ComposerTitle,
                        new TextBlock { Text = "Contenu", Classes = { "label" } },
                        ComposerContent,
                        new TextBlock { Text = "Hashtags (optionnel)", Classes = { "label" } },
                        ComposerHashtags,
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 10,
                            Children = { AiDraftBtn, AddImageBtn }
                        },
                        new Border { Height = 1, Background = ThemeBrush("BorderBrush"), Margin = new Thickness(0, 8) },
                        new TextBlock { Text = "Plateformes cibles", Classes = { "label" } },
                        AccountsCheckList,
                        new Border { Height = 1, Background = ThemeBrush("BorderBrush"), Margin = new Thickness(0, 8) },
                        new TextBlock { Text = "Quand publier ?", Classes = { "label" } },
                        PublishNowRadio,
                        ScheduleRadio,
                        scheduleGrid,
                        SubmitBtn,
                        ComposerStatus
                    }
                }
            }
        };

        PreviewText = new TextBlock
        {
            Name = "PreviewText",
            Text = "(Le contenu de ton post apparaîtra ici)",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            Foreground = ThemeBrush("TextPrimaryBrush")
        };
        PreviewHashtags = new TextBlock { Name = "PreviewHashtags", Foreground = Brush.Parse("#3C8CDC"), FontSize = 13 };
        CharCountText = new TextBlock { Name = "CharCountText", FontSize = 11, Foreground = ThemeBrush("TextSecondaryBrush") };

        var previewCard = new Border
        {
            [Grid.ColumnProperty] = 1,
            Background = Brush.Parse("#F4F6F8"),
            CornerRadius = new CornerRadius(8),
            BorderBrush = ThemeBrush("BorderBrush"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(20),
            Child = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Spacing = 14,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "APERÇU",
                            FontSize = 11,
                            FontWeight = FontWeight.Bold,
                            LetterSpacing = 2,
                            Foreground = ThemeBrush("TextSecondaryBrush")
                        },
                        new Border
                        {
                            Background = Brushes.White,
                            CornerRadius = new CornerRadius(6),
                            Padding = new Thickness(14),
                            BorderBrush = ThemeBrush("BorderBrush"),
                            BorderThickness = new Thickness(1),
                            Child = new StackPanel
                            {
                                Spacing = 8,
                                Children =
                                {
                                    new StackPanel
                                    {
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 8,
                                        Children =
                                        {
                                            new Border
                                            {
                                                Width = 32,
                                                Height = 32,
                                                Background = Brush.Parse("#0F2A47"),
                                                CornerRadius = new CornerRadius(16),
                                                Child = new TextBlock
                                                {
                                                    Text = "F",
                                                    Foreground = Brushes.White,
                                                    FontWeight = FontWeight.Bold,
                                                    HorizontalAlignment = HorizontalAlignment.Center,
                                                    VerticalAlignment = VerticalAlignment.Center
                                                }
                                            },
                                            new StackPanel
                                            {
                                                Children =
                                                {
                                                    new TextBlock { Text = "CyreNex", FontWeight = FontWeight.SemiBold, FontSize = 13 },
                                                    new TextBlock
                                                    {
                                                        Text = "à l'instant",
                                                        FontSize = 11,
                                                        Foreground = ThemeBrush("TextSecondaryBrush")
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    PreviewText,
                                    PreviewHashtags,
                                    new StackPanel
                                    {
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 20,
                                        Margin = new Thickness(0, 8, 0, 0),
                                        Children =
                                        {
                                            new TextBlock { Text = "♥ 0", Foreground = ThemeBrush("TextSecondaryBrush"), FontSize = 12 },
                                            new TextBlock { Text = "💬 0", Foreground = ThemeBrush("TextSecondaryBrush"), FontSize = 12 },
                                            new TextBlock { Text = "↻ 0", Foreground = ThemeBrush("TextSecondaryBrush"), FontSize = 12 }
                                        }
                                    }
                                }
                            }
                        },
                        CharCountText
                    }
                }
            }
        };

        PostsList = new ItemsControl { Name = "PostsList", Margin = new Thickness(14) };
        AccountsList = new ItemsControl { Name = "AccountsList", Margin = new Thickness(14) };

        var connectBtn = new Button { [Grid.ColumnProperty] = 1, Classes = { "primary" }, Content = "+ Connecter un compte" };
        connectBtn.Click += OnConnectAccount;

        var accountsGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(0, 16, 0, 0),
            Children =
            {
                new Border
                {
                    [Grid.RowProperty] = 0,
                    Background = Brush.Parse("#FFF8E7"),
                    BorderBrush = Brush.Parse("#F4D58E"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(14),
                    Margin = new Thickness(0, 0, 0, 16),
                    Child = new StackPanel
                    {
                        Spacing = 6,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "💡 Comment connecter un compte",
                                FontWeight = FontWeight.Bold,
                                Foreground = Brush.Parse("#7C4A00")
                            },
                            new TextBlock
                            {
                                TextWrapping = TextWrapping.Wrap,
                                FontSize = 12,
                                Foreground = Brush.Parse("#7C4A00"),
                                Inlines = new InlineCollection
                                {
                                    new Run("• Bluesky : crée un App Password dans Settings → App Passwords sur bsky.app (pas ton mot de passe principal)"),
                                    new LineBreak(),
                                    new Run("• Mastodon : génère un access token dans Settings → Development → New Application (scopes: write:statuses, write:media)"),
                                    new LineBreak(),
                                    new Run("• Facebook (Page) / Instagram (compte professionnel) : jeton de Page Meta (Graph API) — publication automatique"),
                                    new LineBreak(),
                                    new Run("• LinkedIn / Threads : jeton d'accès généré dans le portail développeur — publication automatique"),
                                    new LineBreak(),
                                    new Run("• X (Twitter), TikTok, YouTube, Pinterest, Reddit : le compte est enregistré et chiffré ; la publication automatique arrive dans une prochaine version (publication manuelle entre-temps)")
                                }
                            }
                        }
                    }
                },
                new Border
                {
                    [Grid.RowProperty] = 1,
                    Background = Brushes.White,
                    CornerRadius = new CornerRadius(8),
                    BorderBrush = ThemeBrush("BorderBrush"),
                    BorderThickness = new Thickness(1),
                    Child = new Grid
                    {
                        RowDefinitions = new RowDefinitions("Auto,*"),
                        Children =
                        {
                            new Border
                            {
                                [Grid.RowProperty] = 0,
                                Background = Brush.Parse("#F4F6F8"),
                                Padding = new Thickness(14, 10),
                                Child = new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            Text = "COMPTES CONNECTÉS",
                                            FontWeight = FontWeight.Bold,
                                            FontSize = 11,
                                            LetterSpacing = 2,
                                            Foreground = ThemeBrush("TextSecondaryBrush")
                                        },
                                        connectBtn
                                    }
                                }
                            },
                            new ScrollViewer
                            {
                                [Grid.RowProperty] = 1,
                                Content = AccountsList
                            }
                        }
                    }
                }
            }
        };

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(32, 24),
            Children =
            {
                header,
                new TabControl
                {
                    [Grid.RowProperty] = 1,
                    Items =
                    {
                        new TabItem
                        {
                            Header = "✏ Composer",
                            Content = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*,400"),
                                Margin = new Thickness(0, 16, 0, 0),
                                Children = { composerCard, previewCard }
                            }
                        },
                        new TabItem
                        {
                            Header = "📅 Calendrier",
                            Content = new Border
                            {
                                Background = Brushes.White,
                                CornerRadius = new CornerRadius(8),
                                BorderBrush = ThemeBrush("BorderBrush"),
                                BorderThickness = new Thickness(1),
                                Margin = new Thickness(0, 16, 0, 0),
                                Child = new ScrollViewer { Content = PostsList }
                            }
                        },
                        new TabItem
                        {
                            Header = "🔌 Comptes connectés",
                            Content = accountsGrid
                        }
                    }
                }
            }
        };
    }
}
