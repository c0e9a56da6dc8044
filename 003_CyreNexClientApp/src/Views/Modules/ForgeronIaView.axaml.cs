/*
 * Builds the Forgeron IA chat screen entirely in code: a fixed-width sidebar for conversations, a
 * chat column with a header bar, a scrolling message thread and a composer, and a hidden
 * activation offer laid over both. InitializeComponent calls the three builders, which assign the
 * named control fields, and then registers those fields in a NameScope so they can be found by
 * name. Most colours come from theme resources through Themed, which keeps them live as the theme
 * changes, while the offer panel reads its brushes once through StaticBrush. Buttons, the list and
 * the profile selector are wired to the view's On… handlers, and visibility flags set here fix the
 * starting state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class ForgeronIaView : UserControl
{
    /// <summary>
    /// Each of these fields is assigned inside one of the Build… methods, so it stays null until
    /// InitializeComponent has run; the null-forgiving initialisers only silence the nullable
    /// warning.
    /// </summary>
    private Grid MainLayout = null!;
    private TextBlock BotNameText = null!;
    private Button NewConvBtn = null!;
    private ListBox ConvList = null!;
    private TextBlock ConvEmptyHint = null!;
    private TextBlock SidebarModeText = null!;
    private TextBlock ConvTitleText = null!;
    private ComboBox ProfileSelector = null!;
    private Border ModelChip = null!;
    private Ellipse ModelDot = null!;
    private TextBlock ModelChipText = null!;
    private ScrollViewer MessagesScroll = null!;
    private StackPanel MessagesPanel = null!;
    private Border WelcomeCard = null!;
    private WrapPanel AttachmentsPanel = null!;
    private Button AttachBtn = null!;
    private TextBox InputBox = null!;
    private Button SendBtn = null!;
    private Button StopBtn = null!;
    private Border UpsellPanel = null!;

    /// <summary>
    /// The order matters: the builders must run before the name array is created, because that
    /// array reads the fields and a field still null would throw on named.Name!. Every control
    /// listed must carry a Name, and Register rejects a second, different control under a name that
    /// is already taken. Complete() closes the scope, so no names can be registered after this
    /// point. In the root Grid, MainLayout and UpsellPanel share the single cell, and the later
    /// child, UpsellPanel, draws on top of the chat whenever it is made visible.
    /// </summary>
    private void InitializeComponent()
    {
        MainLayout = new Grid
        {
            Name = "MainLayout",
            ColumnDefinitions = new ColumnDefinitions("270,*"),
        };
        MainLayout.Children.Add(BuildSidebar());
        MainLayout.Children.Add(BuildChatArea());
        UpsellPanel = BuildUpsell();

        Content = new Grid { Children = { MainLayout, UpsellPanel } };

        var scope = new NameScope();
        foreach (var named in new Control[]
                 {
                     MainLayout, BotNameText, NewConvBtn, ConvList, ConvEmptyHint, SidebarModeText,
                     ConvTitleText, ProfileSelector, ModelChip, ModelDot, ModelChipText, MessagesScroll,
                     MessagesPanel, WelcomeCard, AttachmentsPanel, AttachBtn, InputBox, SendBtn, StopBtn,
                     UpsellPanel,
                 })
            scope.Register(named.Name!, named);
        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    /// <summary>Lie une propriété à une ressource du thème (équivalent d'un DynamicResource).</summary>
    private static T Themed<T>(T control, AvaloniaProperty property, string key) where T : Control
    {
        // GetResourceObservable pushes the resource's current value and then pushes it again each
        // time the resource changes, so a theme switch recolours the control. Returning the same
        // control lets a call wrap an initialiser, or be nested to bind two properties on one
        // Border.
        control.Bind(property, control.GetResourceObservable(key));
        return control;
    }

    /// <summary>Pinceau lu une seule fois dans les ressources de l'application (équivalent d'un StaticResource).</summary>
    private static IBrush? StaticBrush(string key) =>
        Application.Current?.FindResource(key) as IBrush;

    // ---------- barre latérale : en-tête, conversations, réglages ----------
    private Control BuildSidebar()
    {
        // The bot name is kept in a field so it can be changed later. Its white foreground is
        // fixed and relies on the dark gradient bound behind the header.
        BotNameText = new TextBlock
        {
            Name = "BotNameText",
            Text = "Forgeron IA",
            FontWeight = FontWeight.Bold,
            FontSize = 15,
            Foreground = Brushes.White,
        };

        // The header sits in row 0 of the sidebar grid. Its background follows the
        // "FT.TopBarGradient" theme resource instead of a fixed brush.
        var header = Themed(new Border
        {
            [Grid.RowProperty] = 0,
            Padding = new Thickness(16, 14),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 11,
                Children =
                {
                    new Border
                    {
                        // The value is ARGB, so the high byte 0x26 (38 of 255, about 15 %) gives a
                        // faint white tile that lets the gradient show through behind the hammer
                        // icon.
                        Background = new ImmutableSolidColorBrush(0x26FFFFFF),
                        CornerRadius = new CornerRadius(11),
                        Width = 40,
                        Height = 40,
                        Child = new TextBlock
                        {
                            Text = "🔨",
                            FontSize = 21,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                    },
                    new StackPanel
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            BotNameText,
                            new TextBlock
                            {
                                Text = "IA privée, sur votre serveur",
                                FontSize = 11,
                                Foreground = new ImmutableSolidColorBrush(0xFFB8C7D9),
                            },
                        },
                    },
                },
            },
        }, Border.BackgroundProperty, "FT.TopBarGradient");

        // Row 1 of the sidebar, stretched across the full width with 12 px side margins, styled
        // through the "ft-primary" class.
        NewConvBtn = new Button
        {
            Name = "NewConvBtn",
            [Grid.RowProperty] = 1,
            Classes = { "ft-primary" },
            Margin = new Thickness(12, 12, 12, 6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = "＋  Nouvelle conversation",
        };
        // A click only calls OnNewConversation; this builder does not clear any of the chat
        // controls itself.
        NewConvBtn.Click += OnNewConversation;

        // Rows are drawn with a FuncDataTemplate typed to ConversationItem that binds Title
        // against the row's DataContext. An item of any other type does not match this template.
        ConvList = new ListBox
        {
            Name = "ConvList",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            ItemTemplate = new FuncDataTemplate<ConversationItem>((_, _) =>
                new TextBlock { [!TextBlock.TextProperty] = new Binding("Title") }),
        };
        // SelectionChanged also fires when the selection is changed from code, not only when the
        // user clicks a row.
        ConvList.SelectionChanged += OnConversationSelected;

        // The hint starts hidden and is top-aligned 18 px down, so once shown it sits near the top
        // of the list area instead of in the middle of it.
        ConvEmptyHint = Themed(new TextBlock
        {
            Name = "ConvEmptyHint",
            Text = "Aucune conversation pour l'instant.",
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 18, 0, 0),
            IsVisible = false,
        }, TextBlock.ForegroundProperty, "FT.TextMutedBrush");

        // A plain Panel stacks its children in the same space, so the empty hint is drawn over the
        // ScrollViewer. This is the only row sized "*", so it takes all the height the header,
        // button and footer leave over.
        var conversations = new Panel
        {
            [Grid.RowProperty] = 2,
            Children =
            {
                new ScrollViewer { Padding = new Thickness(8, 4, 8, 8), Content = ConvList },
                ConvEmptyHint,
            },
        };

        // Starts with empty text, so it takes up no visible room until its Text is set; wrapping
        // keeps longer text inside the 270 px sidebar.
        SidebarModeText = Themed(new TextBlock
        {
            Name = "SidebarModeText",
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Text = "",
        }, TextBlock.ForegroundProperty, "FT.TextSecondaryBrush");

        // No Name, so it is not registered in the name scope. It is reached only through its Click
        // handler.
        var settingsBtn = new Button
        {
            Classes = { "navitem" },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Content = "⚙  Réglages de Forgeron",
        };
        settingsBtn.Click += OnShowSettings;

        // A 1 px top border separates the footer from the list, and its colour is bound to
        // "FT.BorderBrush".
        var footer = Themed(new Border
        {
            [Grid.RowProperty] = 3,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(10),
            Child = new StackPanel { Spacing = 6, Children = { SidebarModeText, settingsBtn } },
        }, Border.BorderBrushProperty, "FT.BorderBrush");

        // The sidebar takes column 0, which MainLayout fixes at 270 px. Its inner rows
        // "Auto,Auto,*,Auto" line up with header, NewConvBtn, conversations and footer, in that
        // order.
        var sidebar = new Border
        {
            [Grid.ColumnProperty] = 0,
            BorderThickness = new Thickness(0, 0, 1, 0),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                Children = { header, NewConvBtn, conversations, footer },
            },
        };
        // Two separate bindings are placed on one Border. The first call's return value is
        // discarded because the control is the same object either way.
        Themed(sidebar, Border.BackgroundProperty, "FT.SurfaceMutedBrush");
        return Themed(sidebar, Border.BorderBrushProperty, "FT.BorderBrush");
    }

    // ---------- zone de conversation : titre, profil, fil, saisie ----------
    private Control BuildChatArea()
    {
        // Column 0 of the top bar is "*", so the title takes whatever width the profile selector
        // and model chip leave over, and it is cut with an ellipsis when it does not fit.
        ConvTitleText = new TextBlock
        {
            Name = "ConvTitleText",
            [Grid.ColumnProperty] = 0,
            Text = "Nouvelle conversation",
            Classes = { "h2" },
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

        // At a fixed 230 px width, long profile names are truncated by the ComboBox template
        // rather than pushing the title to the side. The drop-down is capped at 420 px.
        ProfileSelector = new ComboBox
        {
            Name = "ProfileSelector",
            Width = 230,
            MaxDropDownHeight = 420,
        };
        // Like the list, this handler also runs when the selection is set from code.
        ProfileSelector.SelectionChanged += OnProfileChanged;

        // Label and selector form column 1 as one unit, with 14 px of right margin to keep them
        // apart from the model chip.
        var profile = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 14, 0),
            Children =
            {
                Themed(new TextBlock
                {
                    Text = "Profil",
                    FontSize = 11.5,
                    VerticalAlignment = VerticalAlignment.Center,
                }, TextBlock.ForegroundProperty, "FT.TextSecondaryBrush"),
                ProfileSelector,
            },
        };

        // The dot starts grey, and together with "Connexion…" this is the chip's starting state
        // before any connection status is shown.
        ModelDot = new Ellipse
        {
            Name = "ModelDot",
            Width = 8,
            Height = 8,
            Fill = new ImmutableSolidColorBrush(0xFF9AA5B1),
            VerticalAlignment = VerticalAlignment.Center,
        };

        ModelChipText = Themed(new TextBlock
        {
            Name = "ModelChipText",
            Text = "Connexion…",
            FontSize = 11.5,
            VerticalAlignment = VerticalAlignment.Center,
        }, TextBlock.ForegroundProperty, "FT.TextSecondaryBrush");

        // Column 2, with a fixed light background rather than a themed one. The dot and its text
        // are laid out side by side with 6 px between them.
        ModelChip = new Border
        {
            Name = "ModelChip",
            [Grid.ColumnProperty] = 2,
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Background = new ImmutableSolidColorBrush(0xFFEEF3F8),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { ModelDot, ModelChipText },
            },
        };

        // The inner Themed binds the background and the outer one binds the border brush on the
        // same Border. Only its bottom edge is 1 px thick.
        var topBar = Themed(Themed(new Border
        {
            [Grid.RowProperty] = 0,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(18, 10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                Children = { ConvTitleText, profile, ModelChip },
            },
        }, Border.BackgroundProperty, "FT.SurfaceBrush"), Border.BorderBrushProperty, "FT.BorderBrush");

        // The card is built first so it can be the first child of the message stack.
        WelcomeCard = BuildWelcomeCard();

        // The stack starts with the welcome card as its only child. The 32 px bottom margin leaves
        // a gap between the last message and the composer when the thread is scrolled to the end.
        MessagesPanel = new StackPanel
        {
            Name = "MessagesPanel",
            Spacing = 14,
            Margin = new Thickness(0, 0, 0, 32),
            Children = { WelcomeCard },
        };

        // Row 1 of the chat grid is "*", so the thread fills the height between the top bar and
        // the composer. The vertical scrollbar appears only once the messages overflow.
        MessagesScroll = Themed(new ScrollViewer
        {
            Name = "MessagesScroll",
            [Grid.RowProperty] = 1,
            Padding = new Thickness(28, 20, 28, 0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = MessagesPanel,
        }, TemplatedControl.BackgroundProperty, "FT.SurfaceMutedBrush");

        // The chat grid goes in MainLayout's "*" column. BuildComposer runs inside this
        // initialiser, so its fields are assigned before InitializeComponent gathers the names.
        return new Grid
        {
            [Grid.ColumnProperty] = 1,
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Children = { topBar, MessagesScroll, BuildComposer() },
        };
    }

    /// <summary>
    /// Returns a Border named "WelcomeCard"; BuildChatArea stores it in the field that gets
    /// registered under that name.
    /// </summary>
    private Border BuildWelcomeCard()
    {
        // Each string added to the InlineCollection becomes a Run. A single LineBreak ends a
        // bullet, and the pair before the last paragraph leaves a blank line.
        var intro = Themed(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 22,
            Inlines = new InlineCollection
            {
                "Je travaille sur le serveur de votre entreprise : vos données ne sortent jamais. Demandez-moi, en français :",
                new LineBreak(),
                "• vos clients, factures impayées ou en retard, ventes, dépenses, stocks, fournisseurs, soumissions et tâches ;",
                new LineBreak(),
                "• une analyse chiffrée (comparer deux mois, meilleurs clients, comptes à recevoir), en tableau ;",
                new LineBreak(),
                "• de créer un client, de préparer un brouillon de facture, de rédiger un article de blogue (brouillon), de modifier une page de votre site ou d'activer une automatisation ;",
                new LineBreak(),
                "• une formule Excel, un script, une page HTML ou un logo SVG.",
                new LineBreak(),
                new LineBreak(),
                "Avant toute modification, je vous montre exactement ce que je vais faire et j'attends votre confirmation (réglable dans ⚙). Je ne dis « fait » qu'après avoir relu le résultat dans votre logiciel.",
            },
        }, TextBlock.ForegroundProperty, "FT.TextPrimaryBrush");

        // The background is fixed to white while the border colour is themed. MaxWidth 700 with
        // left alignment keeps the card from stretching across wide windows.
        return Themed(new Border
        {
            Name = "WelcomeCard",
            Background = Brushes.White,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(22),
            HorizontalAlignment = HorizontalAlignment.Left,
            MaxWidth = 700,
            Child = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock { Text = "🔨", FontSize = 20 },
                            Themed(new TextBlock
                            {
                                Text = "Bonjour, je suis Forgeron.",
                                FontWeight = FontWeight.Bold,
                                FontSize = 15,
                            }, TextBlock.ForegroundProperty, "FT.NavyBrush"),
                        },
                    },
                    intro,
                    Themed(new TextBlock
                    {
                        FontSize = 11,
                        Margin = new Thickness(0, 4, 0, 0),
                        Text = "Essayez par exemple :",
                    }, TextBlock.ForegroundProperty, "FT.TextSecondaryBrush"),
                    new StackPanel
                    {
                        Spacing = 6,
                        Children =
                        {
                            Suggestion("🧾  « Quelles factures sont en retard ? »",
                                "Quelles factures sont en retard ?"),
                            Suggestion("📊  « Compare mes ventes de septembre et d'octobre »",
                                "Compare mes ventes de septembre et d'octobre, avec mes meilleurs clients."),
                            Suggestion("👤  « Crée le client Tremblay Construction à Lévis »",
                                "Crée le client Tremblay Construction à Lévis."),
                            Suggestion("📈  « Une formule Excel pour le total avec TPS et TVQ »",
                                "Donne-moi une formule Excel qui calcule le total avec TPS et TVQ à partir d'un montant en A2."),
                        },
                    },
                },
            },
        }, Border.BorderBrushProperty, "FT.BorderBrush");
    }

    /// <summary>
    /// Builds one clickable example. The label that is shown and the prompt that is sent can
    /// differ: for the Excel example the label is a short quoted phrase, while Tag holds the longer
    /// request that names cell A2.
    /// </summary>
    private Button Suggestion(string text, string prompt)
    {
        // Tag carries the prompt text, so one shared handler can read it from the sender instead
        // of needing one handler per button.
        var button = new Button
        {
            Classes = { "ghost" },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Content = text,
            Tag = prompt,
        };
        // Each suggestion subscribes the same OnUseSuggestion method, so all four buttons share
        // one handler.
        button.Click += OnUseSuggestion;
        return button;
    }

    /// <summary>
    /// Lays out the bottom bar: an attachment strip above a row made of the attach button, the
    /// input field and the send/stop actions.
    /// </summary>
    private Control BuildComposer()
    {
        // Hidden at first. Because it is a WrapPanel, attachment items flow onto new lines instead
        // of widening the composer.
        AttachmentsPanel = new WrapPanel
        {
            Name = "AttachmentsPanel",
            IsVisible = false,
            Margin = new Thickness(2, 0, 0, 2),
        };

        // Column 0 is Auto and the button stretches vertically, so it stays as tall as the input
        // frame as that frame grows.
        AttachBtn = new Button
        {
            Name = "AttachBtn",
            [Grid.ColumnProperty] = 0,
            Classes = { "ghost" },
            Content = "🖼",
            Padding = new Thickness(13, 10),
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Stretch,
            FontSize = 16,
            [ToolTip.TipProperty] = "Joindre une image (photo, capture d'écran, croquis)",
        };
        AttachBtn.Click += OnAttach;

        // AcceptsReturn lets the text hold line breaks. With wrapping on and MaxHeight 170, the
        // box grows with its content until 170 px, then scrolls inside itself.
        InputBox = new TextBox
        {
            Name = "InputBox",
            PlaceholderText = "Écrivez votre demande…  (Entrée = envoyer · Maj+Entrée = nouvelle ligne)",
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            FontSize = 14,
            Padding = new Thickness(12, 10),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 170,
        };

        // The box itself is borderless and transparent; this rounded frame draws the visible edge,
        // bound to "FT.BorderBrush", and fills the "*" column.
        var inputFrame = Themed(new Border
        {
            [Grid.ColumnProperty] = 1,
            Background = Brushes.White,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(4),
            Child = InputBox,
        }, Border.BorderBrushProperty, "FT.BorderBrush");

        // Sits in the same Panel cell as StopBtn, so which one the user sees depends only on their
        // IsVisible flags.
        SendBtn = new Button
        {
            Name = "SendBtn",
            Classes = { "ft-primary" },
            Content = "Envoyer  ➤",
            Padding = new Thickness(22, 12),
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        SendBtn.Click += OnSend;

        // Starts hidden and has no style class. When both buttons are visible they overlap, with
        // StopBtn drawn on top because it was added last.
        StopBtn = new Button
        {
            Name = "StopBtn",
            Content = "■  Arrêter",
            IsVisible = false,
            Padding = new Thickness(22, 12),
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        StopBtn.Click += OnStop;

        // A plain Panel overlaps its children, which is what lets the two buttons swap in place
        // inside the Auto column.
        var actions = new Panel
        {
            [Grid.ColumnProperty] = 2,
            Margin = new Thickness(10, 0, 0, 0),
            Children = { SendBtn, StopBtn },
        };

        // Row 2 of the chat grid, with a 1 px top border; background and border brush are bound by
        // the two nested Themed calls.
        return Themed(Themed(new Border
        {
            [Grid.RowProperty] = 2,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(20, 12),
            Child = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    AttachmentsPanel,
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        Children = { AttachBtn, inputFrame, actions },
                    },
                },
            },
        }, Border.BackgroundProperty, "FT.SurfaceBrush"), Border.BorderBrushProperty, "FT.BorderBrush");
    }

    // ---------- offre d'activation du module ----------
    private Border BuildUpsell()
    {
        // Uses the "primary" class, unlike the "ft-primary" class on the chat buttons, so it is
        // styled by a different rule.
        var activateBtn = new Button
        {
            Classes = { "primary" },
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(28, 12),
            FontSize = 14,
            Content = "Comment l'activer ?",
        };
        activateBtn.Click += OnRequestActivation;

        // Hidden at first and drawn over MainLayout when shown. Its brushes come from StaticBrush
        // with keys that have no "FT." prefix; they are read once at build time, so they do not
        // follow later theme changes, and a key that is missing or not a brush leaves that
        // property null.
        return new Border
        {
            Name = "UpsellPanel",
            Background = Brushes.White,
            CornerRadius = new CornerRadius(12),
            Margin = new Thickness(48),
            BorderBrush = StaticBrush("BorderBrush"),
            BorderThickness = new Thickness(1),
            IsVisible = false,
            Child = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Margin = new Thickness(40),
                    Spacing = 20,
                    MaxWidth = 700,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "🔨",
                            FontSize = 56,
                            HorizontalAlignment = HorizontalAlignment.Center,
                        },
                        new TextBlock
                        {
                            Text = "Forgeron IA",
                            FontSize = 32,
                            FontWeight = FontWeight.Bold,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Foreground = StaticBrush("BrandPrimaryBrush"),
                        },
                        new TextBlock
                        {
                            Text = "Votre assistant d'affaires, hébergé sur le serveur CyreNex : vos données ne sortent pas.",
                            HorizontalAlignment = HorizontalAlignment.Center,
                            TextWrapping = TextWrapping.Wrap,
                            TextAlignment = TextAlignment.Center,
                            Foreground = StaticBrush("TextSecondaryBrush"),
                            FontSize = 14,
                        },
                        new Border
                        {
                            Background = new ImmutableSolidColorBrush(0xFFFFF8E7),
                            BorderBrush = new ImmutableSolidColorBrush(0xFFF4D58E),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(8),
                            Padding = new Thickness(20),
                            Child = new StackPanel
                            {
                                Spacing = 10,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        Text = "✨ Ce que Forgeron fait pour vous :",
                                        FontWeight = FontWeight.Bold,
                                    },
                                    new TextBlock
                                    {
                                        TextWrapping = TextWrapping.Wrap,
                                        LineHeight = 22,
                                        Inlines = new InlineCollection
                                        {
                                            "• Répond en français sur vos clients, factures, ventes, dépenses, stocks et fournisseurs",
                                            new LineBreak(),
                                            "• Analyse vos chiffres et les présente en tableaux",
                                            new LineBreak(),
                                            "• Crée des clients et des brouillons de factures, rédige vos articles de blogue, met à jour vos pages et vos automatisations — toujours avec votre confirmation",
                                            new LineBreak(),
                                            "• Écrit des formules Excel, des scripts, des pages HTML et des logos SVG",
                                        },
                                    },
                                },
                            },
                        },
                        new Border
                        {
                            Background = new ImmutableSolidColorBrush(0xFFE8F4F8),
                            BorderBrush = new ImmutableSolidColorBrush(0xFF2E86DE),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(8),
                            Padding = new Thickness(20),
                            Child = new StackPanel
                            {
                                Spacing = 6,
                                Children =
                                {
                                    new TextBlock { Text = "💰 Tarif", FontWeight = FontWeight.Bold },
                                    new TextBlock
                                    {
                                        Inlines = new InlineCollection
                                        {
                                            new Run("24,99 $")
                                            {
                                                // The price is a larger, bold Run inside the same
                                                // TextBlock as " / mois", so both parts stay on one
                                                // line and share a baseline.
                                                FontSize = 28,
                                                FontWeight = FontWeight.Bold,
                                                Foreground = StaticBrush("BrandPrimaryBrush"),
                                            },
                                            " ",
                                            new Run(" / mois"),
                                        },
                                    },
                                    new TextBlock
                                    {
                                        Text = "Aucune limite d'utilisation. L'IA tourne sur notre serveur sécurisé.",
                                        FontSize = 11,
                                        Foreground = StaticBrush("TextSecondaryBrush"),
                                    },
                                },
                            },
                        },
                        activateBtn,
                        new TextBlock
                        {
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            FontSize = 11,
                            Foreground = StaticBrush("TextSecondaryBrush"),
                            Text = "Inclus dès le forfait Pro, ou 24,99 $/mois à la carte dans Modules complémentaires.",
                        },
                    },
                },
            },
        };
    }
}
