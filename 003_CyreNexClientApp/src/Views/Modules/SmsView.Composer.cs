/*
 * Builds the SMS module's four-tab layout in code and wires control events to their handlers,
 * registering named controls in a NameScope attached to the view so they can be looked up by name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class SmsView : UserControl
{
    private void OnBodyChanged(object? sender, TextChangedEventArgs e) => UpdateCounter();
    private void OnRecipientChanged(object? sender, SelectionChangedEventArgs e) => RenderRecipient();

    private void OnTemplatePicked(object? sender, SelectionChangedEventArgs e) => ApplyTemplateToComposer();

    public SmsView()
    {
        InitializeComponent();
    }

    private static IBrush? ResourceBrush(string key)
    {
        object? value = null;
        // Returns null when no application exists, the key is missing, or the resource is not a
        // brush.
        Application.Current?.TryFindResource(key, out value);
        return value as IBrush;
    }

    /// <summary>
    /// Named requires each control it gets to have Name set first, since that name is its
    /// registration key.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();
        T Named<T>(T control) where T : Control
        {
            scope.Register(control.Name!, control);
            return control;
        }
        static TextBlock Label(string text) => new TextBlock { Text = text, Classes = { "label" } };
        static TextBlock WrappedLabel(string text) => new TextBlock { Text = text, Classes = { "label" }, TextWrapping = TextWrapping.Wrap };
        static TextBlock ColumnHeader(string text, int column) => new TextBlock
        {
            [Grid.ColumnProperty] = column,
            Text = text,
            Classes = { "label" },
            VerticalAlignment = VerticalAlignment.Center
        };

        var secondaryBrush = ResourceBrush("TextSecondaryBrush");
        var borderBrush = ResourceBrush("BorderBrush");
        var white = new ImmutableSolidColorBrush(0xFFFFFFFF);
        var paleGrey = new ImmutableSolidColorBrush(0xFFF4F6F8);
        var warningBackground = new ImmutableSolidColorBrush(0xFFFFF4E5);
        var warningBorder = new ImmutableSolidColorBrush(0xFFE0A040);
        var warningForeground = new ImmutableSolidColorBrush(0xFF7A4A00);

        var refreshButton = new Button { [Grid.ColumnProperty] = 1, Classes = { "ghost" }, Content = "↻ Actualiser" };
        refreshButton.Click += OnRefresh;

        var header = new Grid
        {
            [Grid.RowProperty] = 0,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 12),
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 14,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock { Text = "SMS", Classes = { "h1" } },
                        Named(new TextBlock
                        {
                            Name = "StatusText",
                            Foreground = secondaryBrush,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Margin = new Thickness(0, 0, 0, 4)
                        })
                    }
                },
                refreshButton
            }
        };

        var warningBanner = Named(new Border
        {
            [Grid.RowProperty] = 1,
            Name = "WarningBanner",
            IsVisible = false,
            Background = warningBackground,
            BorderBrush = warningBorder,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 10),
            Margin = new Thickness(0, 0, 0, 12),
            Child = Named(new TextBlock { Name = "WarningText", TextWrapping = TextWrapping.Wrap, Foreground = warningForeground })
        });

        // Send tab
        var customerCombo = Named(new ComboBox { Name = "CustomerCombo", HorizontalAlignment = HorizontalAlignment.Stretch });
        customerCombo.SelectionChanged += OnRecipientChanged;
        var carrierCombo = Named(new ComboBox { Name = "CarrierCombo", HorizontalAlignment = HorizontalAlignment.Stretch });
        carrierCombo.SelectionChanged += OnRecipientChanged;
        var templateCombo = Named(new ComboBox { Name = "TemplateCombo", HorizontalAlignment = HorizontalAlignment.Stretch });
        templateCombo.SelectionChanged += OnTemplatePicked;
        var bodyBox = Named(new TextBox
        {
            Name = "BodyBox",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = 110,
            MaxLength = 480,
            PlaceholderText = "Écrivez votre message…"
        });
        bodyBox.TextChanged += OnBodyChanged;
        var sendButton = Named(new Button { Name = "SendBtn", Classes = { "primary" }, Content = "Envoyer le texto" });
        sendButton.Click += OnSend;

        var sendTab = new TabItem
        {
            Header = "Envoyer",
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,360"),
                ColumnSpacing = 16,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    new Border
                    {
                        [Grid.ColumnProperty] = 0,
                        Background = white,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(18),
                        VerticalAlignment = VerticalAlignment.Top,
                        Child = new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                new StackPanel { Spacing = 2, Children = { Label("DESTINATAIRE"), customerCombo } },
                                Named(new TextBlock
                                {
                                    Name = "RecipientInfo",
                                    TextWrapping = TextWrapping.Wrap,
                                    Foreground = secondaryBrush,
                                    FontSize = 12
                                }),
                                new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("*,*"),
                                    ColumnSpacing = 12,
                                    Children =
                                    {
                                        Named(new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 0,
                                            Spacing = 2,
                                            Name = "ManualPanel",
                                            Children =
                                            {
                                                Label("NUMÉRO (10 CHIFFRES)"),
                                                Named(new TextBox { Name = "ToBox", PlaceholderText = "418 555-0123" })
                                            }
                                        }),
                                        Named(new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 1,
                                            Spacing = 2,
                                            Name = "CarrierPanel",
                                            Children =
                                            {
                                                Named(new TextBlock { Name = "CarrierCaption", Text = "OPÉRATEUR", Classes = { "label" } }),
                                                carrierCombo
                                            }
                                        })
                                    }
                                },
                                new StackPanel { Spacing = 2, Children = { Label("GABARIT"), templateCombo } },
                                new StackPanel
                                {
                                    Spacing = 2,
                                    Children =
                                    {
                                        Label("MESSAGE"),
                                        bodyBox,
                                        Named(new TextBlock { Name = "CounterText", FontSize = 12, Foreground = secondaryBrush })
                                    }
                                },
                                Named(new Border
                                {
                                    Name = "PreviewBox",
                                    IsVisible = false,
                                    Background = paleGrey,
                                    CornerRadius = new CornerRadius(6),
                                    Padding = new Thickness(10, 8),
                                    Child = Named(new TextBlock { Name = "PreviewText", TextWrapping = TextWrapping.Wrap, FontSize = 12 })
                                }),
                                new StackPanel
                                {
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 14,
                                    Children =
                                    {
                                        sendButton,
                                        Named(new TextBlock
                                        {
                                            Name = "ResultText",
                                            VerticalAlignment = VerticalAlignment.Center,
                                            TextWrapping = TextWrapping.Wrap,
                                            MaxWidth = 560
                                        })
                                    }
                                }
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.ColumnProperty] = 1,
                        Background = paleGrey,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(16),
                        VerticalAlignment = VerticalAlignment.Top,
                        Child = new StackPanel
                        {
                            Spacing = 8,
                            Children =
                            {
                                Label("À SAVOIR"),
                                Named(new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Name = "HelpText" })
                            }
                        }
                    }
                }
            }
        };

        // Journal tab
        var statusFilter = Named(new ComboBox
        {
            [Grid.ColumnProperty] = 0,
            Name = "StatusFilter",
            HorizontalAlignment = HorizontalAlignment.Stretch
        });
        statusFilter.SelectionChanged += OnFilterChanged;
        var searchBox = Named(new TextBox
        {
            [Grid.ColumnProperty] = 1,
            Name = "SearchBox",
            PlaceholderText = "Rechercher un nom, un numéro ou un mot du message"
        });
        searchBox.KeyUp += OnSearchKey;

        var journalTab = new TabItem
        {
            Header = "Journal",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    new Grid
                    {
                        [Grid.RowProperty] = 0,
                        ColumnDefinitions = new ColumnDefinitions("200,*,Auto"),
                        ColumnSpacing = 10,
                        Margin = new Thickness(0, 0, 0, 10),
                        Children =
                        {
                            statusFilter,
                            searchBox,
                            Named(new TextBlock
                            {
                                [Grid.ColumnProperty] = 2,
                                Name = "JournalCount",
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = secondaryBrush
                            })
                        }
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 1,
                        Background = white,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Child = new Grid
                        {
                            RowDefinitions = new RowDefinitions("40,*"),
                            Children =
                            {
                                new Border
                                {
                                    [Grid.RowProperty] = 0,
                                    Background = paleGrey,
                                    BorderBrush = borderBrush,
                                    BorderThickness = new Thickness(0, 0, 0, 1),
                                    Child = new Grid
                                    {
                                        ColumnDefinitions = new ColumnDefinitions("130,170,100,2*,90,2*,125"),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                [Grid.ColumnProperty] = 0,
                                                Text = "DATE",
                                                Classes = { "label" },
                                                Margin = new Thickness(14, 0),
                                                VerticalAlignment = VerticalAlignment.Center
                                            },
                                            ColumnHeader("DESTINATAIRE", 1),
                                            ColumnHeader("OPÉRATEUR", 2),
                                            ColumnHeader("MESSAGE", 3),
                                            ColumnHeader("STATUT", 4),
                                            ColumnHeader("RAISON", 5),
                                            ColumnHeader("", 6)
                                        }
                                    }
                                },
                                new Grid
                                {
                                    [Grid.RowProperty] = 1,
                                    Children =
                                    {
                                        new ScrollViewer
                                        {
                                            Content = Named(new ItemsControl
                                            {
                                                Name = "SmsList",
                                                ItemTemplate = new FuncDataTemplate<SmsRow>((_, _) => BuildRow())
                                            })
                                        },
                                        Named(new TextBlock
                                        {
                                            Name = "JournalEmpty",
                                            Text = "Aucun texto pour ces critères.",
                                            IsVisible = false,
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            VerticalAlignment = VerticalAlignment.Center,
                                            Foreground = secondaryBrush
                                        })
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };

        // Bulk tab
        var bulkAllButton = new Button { Classes = { "ghost" }, Content = "Tout sélectionner" };
        bulkAllButton.Click += OnBulkAll;
        var bulkNoneButton = new Button { Classes = { "ghost" }, Content = "Aucun" };
        bulkNoneButton.Click += OnBulkNone;
        var bulkTemplateCombo = Named(new ComboBox { Name = "BulkTemplateCombo", HorizontalAlignment = HorizontalAlignment.Stretch });
        bulkTemplateCombo.SelectionChanged += OnBulkTemplatePicked;
        var bulkBodyBox = Named(new TextBox
        {
            Name = "BulkBodyBox",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = 100,
            MaxLength = 480,
            PlaceholderText = "Le même message part à chaque client choisi…"
        });
        bulkBodyBox.TextChanged += OnBulkBodyChanged;
        var bulkSendButton = Named(new Button { Name = "BulkSendBtn", Classes = { "primary" }, Content = "Envoyer" });
        bulkSendButton.Click += OnBulkSend;

        var bulkTab = new TabItem
        {
            Header = "Envoi groupé",
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                ColumnSpacing = 16,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    new Border
                    {
                        [Grid.ColumnProperty] = 0,
                        Background = white,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(14),
                        Child = new Grid
                        {
                            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                            RowSpacing = 8,
                            Children =
                            {
                                new TextBlock { [Grid.RowProperty] = 0, Text = "CLIENTS À TEXTER", Classes = { "label" } },
                                new StackPanel
                                {
                                    [Grid.RowProperty] = 1,
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 10,
                                    Children =
                                    {
                                        bulkAllButton,
                                        bulkNoneButton,
                                        Named(new TextBlock
                                        {
                                            Name = "BulkCountText",
                                            VerticalAlignment = VerticalAlignment.Center,
                                            Foreground = secondaryBrush
                                        })
                                    }
                                },
                                new ScrollViewer
                                {
                                    [Grid.RowProperty] = 2,
                                    Content = Named(new ItemsControl
                                    {
                                        Name = "BulkList",
                                        ItemTemplate = new FuncDataTemplate<BulkRow>((_, _) => BuildBulkItem())
                                    })
                                },
                                Named(new TextBlock
                                {
                                    [Grid.RowProperty] = 3,
                                    Name = "BulkIgnoredText",
                                    TextWrapping = TextWrapping.Wrap,
                                    FontSize = 12,
                                    Foreground = secondaryBrush
                                })
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.ColumnProperty] = 1,
                        Background = white,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(18),
                        VerticalAlignment = VerticalAlignment.Top,
                        Child = new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                new StackPanel { Spacing = 2, Children = { Label("GABARIT"), bulkTemplateCombo } },
                                new StackPanel
                                {
                                    Spacing = 2,
                                    Children =
                                    {
                                        Label("MESSAGE"),
                                        bulkBodyBox,
                                        Named(new TextBlock { Name = "BulkCounterText", FontSize = 12, Foreground = secondaryBrush })
                                    }
                                },
                                new Border
                                {
                                    Background = warningBackground,
                                    BorderBrush = warningBorder,
                                    BorderThickness = new Thickness(1),
                                    CornerRadius = new CornerRadius(6),
                                    Padding = new Thickness(10, 8),
                                    Child = new TextBlock
                                    {
                                        TextWrapping = TextWrapping.Wrap,
                                        FontSize = 12,
                                        Foreground = warningForeground,
                                        Text = "Loi canadienne anti-pourriel : un texto commercial exige le consentement du destinataire. Les rappels et relances liés à une transaction sont permis. Les clients cochés « Ne pas texter » sont exclus automatiquement."
                                    }
                                },
                                new StackPanel
                                {
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 14,
                                    Children = { bulkSendButton }
                                },
                                Named(new TextBlock { Name = "BulkResultText", TextWrapping = TextWrapping.Wrap })
                            }
                        }
                    }
                }
            }
        };

        // Templates and settings tab
        var templateList = Named(new Avalonia.Controls.ListBox { [Grid.RowProperty] = 1, Name = "TemplateList" });
        templateList.SelectionChanged += OnTemplateSelected;
        var tplBodyBox = Named(new TextBox
        {
            Name = "TplBodyBox",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = 90,
            MaxLength = 480
        });
        tplBodyBox.TextChanged += OnTplBodyChanged;
        var tplNewButton = new Button { Classes = { "ghost" }, Content = "Nouveau" };
        tplNewButton.Click += OnTplNew;
        var tplSaveButton = Named(new Button { Name = "TplSaveBtn", Classes = { "primary" }, Content = "Enregistrer le gabarit" });
        tplSaveButton.Click += OnTplSave;
        var tplDeleteButton = Named(new Button { Name = "TplDeleteBtn", Classes = { "ghost" }, Content = "Supprimer" });
        tplDeleteButton.Click += OnTplDelete;
        var cfgSaveButton = Named(new Button { Name = "CfgSaveBtn", Classes = { "primary" }, Content = "Enregistrer les réglages" });
        cfgSaveButton.Click += OnCfgSave;

        var settingsTab = new TabItem
        {
            Header = "Gabarits et réglages",
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                ColumnSpacing = 16,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    new Border
                    {
                        [Grid.ColumnProperty] = 0,
                        Background = white,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(16),
                        Child = new Grid
                        {
                            RowDefinitions = new RowDefinitions("Auto,150,Auto,*"),
                            RowSpacing = 10,
                            Children =
                            {
                                new TextBlock { [Grid.RowProperty] = 0, Text = "GABARITS", Classes = { "label" } },
                                templateList,
                                new StackPanel
                                {
                                    [Grid.RowProperty] = 2,
                                    Spacing = 8,
                                    Children =
                                    {
                                        Label("NOM"),
                                        Named(new TextBox { Name = "TplNameBox", MaxLength = 120 }),
                                        WrappedLabel("TEXTE (variables : {{companyName}} {{customerName}} {{invoiceNumber}} {{amountDue}} {{dueDate}} {{date}})"),
                                        tplBodyBox,
                                        Named(new TextBlock
                                        {
                                            Name = "TplPreviewText",
                                            TextWrapping = TextWrapping.Wrap,
                                            FontSize = 12,
                                            Foreground = secondaryBrush
                                        }),
                                        new StackPanel
                                        {
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 10,
                                            Children = { tplNewButton, tplSaveButton, tplDeleteButton }
                                        }
                                    }
                                },
                                Named(new TextBlock { [Grid.RowProperty] = 3, Name = "TplResultText", TextWrapping = TextWrapping.Wrap })
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.ColumnProperty] = 1,
                        Background = white,
                        CornerRadius = new CornerRadius(8),
                        BorderBrush = borderBrush,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(16),
                        VerticalAlignment = VerticalAlignment.Top,
                        Child = new StackPanel
                        {
                            Spacing = 10,
                            Children =
                            {
                                Label("RÉGLAGES DU MODULE"),
                                Named(new TextBlock { Name = "ProviderText", TextWrapping = TextWrapping.Wrap, FontSize = 12 }),
                                new StackPanel
                                {
                                    Spacing = 2,
                                    Children =
                                    {
                                        WrappedLabel("PRÉFIXE (NOM COURT DE L'ENTREPRISE, EN TÊTE DE CHAQUE TEXTO)"),
                                        Named(new TextBox
                                        {
                                            Name = "PrefixBox",
                                            MaxLength = 40,
                                            PlaceholderText = "Laissez vide si vos gabarits nomment déjà l'entreprise"
                                        })
                                    }
                                },
                                new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                                    ColumnSpacing = 10,
                                    Children =
                                    {
                                        new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 0,
                                            Spacing = 2,
                                            Children =
                                            {
                                                WrappedLabel("PLAFOND PAR JOUR"),
                                                Named(new NumericUpDown
                                                {
                                                    Name = "DailyLimitBox",
                                                    Minimum = 1,
                                                    Maximum = 5000,
                                                    Increment = 10,
                                                    FormatString = "0"
                                                })
                                            }
                                        },
                                        new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 1,
                                            Spacing = 2,
                                            Children =
                                            {
                                                WrappedLabel("MAX. PAR ENVOI GROUPÉ"),
                                                Named(new NumericUpDown
                                                {
                                                    Name = "MaxBatchBox",
                                                    Minimum = 1,
                                                    Maximum = 100,
                                                    Increment = 5,
                                                    FormatString = "0"
                                                })
                                            }
                                        },
                                        new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 2,
                                            Spacing = 2,
                                            Children =
                                            {
                                                WrappedLabel("LONGUEUR MAX."),
                                                Named(new NumericUpDown
                                                {
                                                    Name = "MaxLenBox",
                                                    Minimum = 70,
                                                    Maximum = 160,
                                                    Increment = 10,
                                                    FormatString = "0"
                                                })
                                            }
                                        }
                                    }
                                },
                                Named(new CheckBox
                                {
                                    Name = "StripAccentsBox",
                                    Content = "Retirer les accents (é → e) : un texto sans accents tient dans 160 caractères au lieu de 70"
                                }),
                                new StackPanel
                                {
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 12,
                                    Children =
                                    {
                                        cfgSaveButton,
                                        Named(new TextBlock
                                        {
                                            Name = "CfgResultText",
                                            VerticalAlignment = VerticalAlignment.Center,
                                            TextWrapping = TextWrapping.Wrap
                                        })
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };

        var mainTabs = Named(new TabControl
        {
            [Grid.RowProperty] = 2,
            Name = "MainTabs",
            Items = { sendTab, journalTab, bulkTab, settingsTab }
        });

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Margin = new Thickness(32, 24),
            Children = { header, warningBanner, mainTabs }
        };

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    private async void OnRefresh(object? sender, RoutedEventArgs e) => await LoadAllAsync();
    private void OnSend(object? sender, RoutedEventArgs e) => OnSendClick(sender, e);
}
