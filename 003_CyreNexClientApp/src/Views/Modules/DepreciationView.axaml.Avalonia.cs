/*
 * Builds the whole depreciation screen in code and installs it as the content of one
 * DepreciationView instance. PopulateLayout assembles, top to bottom, a header with a status line
 * and refresh button, a toolbar for picking a month and year and previewing or posting it, a
 * hidden error banner, and three tabs: month preview, per-asset schedule and run history. Controls
 * that must be reachable later are named and registered in one NameScope, which is attached to the
 * root and completed only after the tree exists. The static helpers supply theme brushes, column
 * headings, labelled info cells and the bordered table each list sits in.
 */
namespace CyreNex.Client.App.Views.Modules
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;

    public partial class DepreciationView : Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Static, so everything it does to the view goes through rootDepreciationView: that
        /// instance's handlers are subscribed and its Content is replaced at the end. Parts are
        /// built into locals first and then composed, and every Named call runs before the scope is
        /// completed on the last line.
        /// </summary>
        private static void PopulateLayout(IServiceProvider serviceProvider, DepreciationView rootDepreciationView)
        {
            // One scope collects every named control in the layout, from toolbar to tab contents,
            // so names must be unique across the whole view, not just within a tab.
            var nameScope = new NameScope();

            // Sets Name and registers the element in the shared scope, then returns the same
            // instance typed as T. This lets it be used inline inside initializers while call
            // sites keep the concrete control type. Registering a name already held by a different
            // element throws, so a duplicate name fails while the layout is being built.
            T Named<T>(T element, string name) where T : StyledElement
            {
                element.Name = name;
                nameScope.Register(name, element);
                return element;
            }

            // Placed in column 1 of the header grid, the Auto column, so it takes only its own
            // width at the right edge. Top alignment keeps it level with the title rather than
            // centred on the two-line title stack.
            var refreshButton = new Button
            {
                Classes = { "ghost" },
                Content = "↻ Actualiser",
                VerticalAlignment = VerticalAlignment.Top,
                [Grid.ColumnProperty] = 1
            };
            // OnRefresh, OnPreview and OnRun belong to the view instance passed in, so this static
            // builder ties each button to that particular view.
            refreshButton.Click += rootDepreciationView.OnRefresh;

            // Not registered in the name scope, so it cannot be looked up by name. Its Click
            // subscription is its only link to the view. The 10-pixel right margin spaces it from
            // the run button beside it.
            var previewButton = new Button
            {
                Classes = { "ghost" },
                Content = "👁 Aperçu du mois",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            previewButton.Click += rootDepreciationView.OnPreview;

            // Created disabled and registered as RunButton, the name through which its IsEnabled
            // can be changed after construction. While it is disabled, its Click handler cannot
            // fire.
            var runButton = Named(new Button
            {
                Classes = { "primary" },
                Content = "Passer l'amortissement du mois",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            }, "RunButton");
            runButton.Click += rootDepreciationView.OnRun;
            // Lets a tooltip attached to the button still appear while it is disabled, which is
            // its starting state. No tooltip text is set in this method.
            ToolTip.SetShowOnDisabled(runButton, true);

            // Row 0 of the root grid. The columns "*, Auto" give the title stack all the width the
            // refresh button doesn't need, and the 16-pixel bottom margin separates the header
            // from the toolbar.
            var header = new Grid
            {
                [Grid.RowProperty] = 0,
                ColumnDefinitions = new ColumnDefinitions("*, Auto"),
                Margin = new Thickness(0, 0, 0, 16),
                Children =
                {
                    new StackPanel
                    {
                        // Holds the h1 title above StatusText, which starts empty and wraps, so a
                        // long status message makes the header taller instead of being clipped.
                        Spacing = 2,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock { Text = "Amortissement", Classes = { "h1" } },
                            Named(new TextBlock
                            {
                                Foreground = FindBrush("TextSecondaryBrush"),
                                TextWrapping = TextWrapping.Wrap
                            }, "StatusText"),
                        }
                    },
                    refreshButton,
                }
            };

            // Row 1 of the root grid: a bordered card with the period selectors and action buttons
            // above an explanatory note, spaced 10 apart. The note only tells the user the posting
            // rule; nothing in this layout enforces it.
            var toolbar = new Border
            {
                [Grid.RowProperty] = 1,
                Background = new ImmutableSolidColorBrush(4294967295),
                CornerRadius = new CornerRadius(8),
                BorderBrush = FindBrush("BorderBrush"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 0, 12),
                Child = new StackPanel
                {
                    Spacing = 10,
                    Children =
                    {
                        new WrapPanel
                        {
                            // A horizontal WrapPanel moves later controls, such as the year box
                            // and buttons, onto a new line when the card is too narrow instead of
                            // clipping them.
                            Orientation = Orientation.Horizontal,
                            Children =
                            {
                                new TextBlock
                                {
                                    // MonthCombo gets no items here. YearBox accepts 2000 through
                                    // 2100 in steps of 1, and FormatString "0" shows the decimal
                                    // value with no fractional part, e.g. 2024 rather than
                                    // 2024.00. Neither control gets an initial value.
                                    Text = "Mois :",
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Margin = new Thickness(0, 0, 8, 0),
                                    FontWeight = FontWeight.SemiBold
                                },
                                Named(new ComboBox
                                {
                                    Width = 160,
                                    Margin = new Thickness(0, 0, 10, 0),
                                    VerticalAlignment = VerticalAlignment.Center
                                }, "MonthCombo"),
                                Named(new NumericUpDown
                                {
                                    Width = 130,
                                    Minimum = 2000m,
                                    Maximum = 2100m,
                                    Increment = 1m,
                                    FormatString = "0",
                                    Margin = new Thickness(0, 0, 16, 0),
                                    VerticalAlignment = VerticalAlignment.Center
                                }, "YearBox"),
                                previewButton,
                                runButton,
                            }
                        },
                        new TextBlock
                        {
                            Foreground = FindBrush("TextSecondaryBrush"),
                            TextWrapping = TextWrapping.Wrap,
                            FontSize = 12,
                            Text = "Chaque mois passé crée une seule écriture au journal général : DT 6600 Amortissement / CT 1599 Amortissement cumulé. Un mois déjà passé ne peut pas l'être une deuxième fois."
                        },
                    }
                }
            };

            // Row 2 of the root grid, hidden at start. Because that row is Auto-sized, the
            // collapsed banner takes no height and the tabs sit directly under the toolbar;
            // showing it pushes them down. The message goes in the separately named ErrorText, so
            // visibility and text are each reachable by name.
            var errorBanner = Named(new Border
            {
                [Grid.RowProperty] = 2,
                IsVisible = false,
                Background = new ImmutableSolidColorBrush(4294962158),
                BorderBrush = new ImmutableSolidColorBrush(4293348412),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 12),
                Child = Named(new TextBlock
                {
                    Foreground = new ImmutableSolidColorBrush(4290190364),
                    TextWrapping = TextWrapping.Wrap
                }, "ErrorText")
            }, "ErrorBanner");

            // Preview rows. FuncDataTemplate builds a fresh grid for each DepreciationPreviewRow
            // and ignores both lambda parameters. The bindings resolve against each generated
            // item's DataContext, so a property name missing from the item leaves its cell empty.
            var previewList = Named(new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<DepreciationPreviewRow>((_, _) => new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("110,*,190,200,200,2"),
                    Children =
                    {
                        new TextBlock
                        {
                            // Rows have six columns and the header given to BuildTable has five.
                            // The trailing 2-pixel column holds nothing but is taken from the star
                            // column, so edit the fixed widths 110, 190, 200 and 200 in both
                            // strings together to keep cells under their headings. Right-aligned
                            // amounts use right margins of 12 and 14, matching their header
                            // labels.
                            [Grid.ColumnProperty] = 0,
                            [!TextBlock.TextProperty] = new Binding("DisplayNumber"),
                            Margin = new Thickness(14, 0, 14, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            VerticalAlignment = VerticalAlignment.Center,
                            Children =
                            {
                                new TextBlock { [!TextBlock.TextProperty] = new Binding("Description") },
                                new TextBlock
                                {
                                    Foreground = FindBrush("TextSecondaryBrush"),
                                    [!TextBlock.TextProperty] = new Binding("TypeAndMonths"),
                                    FontSize = 11
                                },
                            }
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            Foreground = FindBrush("TextSecondaryBrush"),
                            [!TextBlock.TextProperty] = new Binding("MethodLabel"),
                            Margin = new Thickness(0, 0, 12, 0),
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 3,
                            [!TextBlock.TextProperty] = new Binding("BookValueBefore"),
                            Margin = new Thickness(0, 0, 12, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 4,
                            [!TextBlock.TextProperty] = new Binding("MonthlyAmount"),
                            FontWeight = FontWeight.SemiBold,
                            Margin = new Thickness(0, 0, 14, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                    }
                })
            }, "PreviewList");

            // First tab. Its rows are title, warning, table and total, and only the table row is
            // star-sized, so it alone absorbs spare height. PreviewTitle and PreviewTotal start
            // empty, and PreviewWarning starts hidden, so its Auto row costs no height until it is
            // shown.
            var previewTab = new TabItem
            {
                Header = "Aperçu du mois",
                Content = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        Named(new TextBlock
                        {
                            [Grid.RowProperty] = 0,
                            FontWeight = FontWeight.SemiBold,
                            FontSize = 15,
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 0, 0, 6)
                        }, "PreviewTitle"),
                        Named(new TextBlock
                        {
                            [Grid.RowProperty] = 1,
                            Foreground = new ImmutableSolidColorBrush(4290344718),
                            TextWrapping = TextWrapping.Wrap,
                            IsVisible = false,
                            Margin = new Thickness(0, 0, 0, 8)
                        }, "PreviewWarning"),
                        BuildTable(2, "110,*,190,200,200", previewList,
                            HeaderLabel("N°", 0, new Thickness(14, 0, 14, 0), HorizontalAlignment.Stretch),
                            HeaderLabel("IMMOBILISATION", 1, new Thickness(0), HorizontalAlignment.Stretch),
                            HeaderLabel("MÉTHODE", 2, new Thickness(0), HorizontalAlignment.Stretch),
                            HeaderLabel("VAL. COMPT. (DÉBUT)", 3, new Thickness(0, 0, 12, 0), HorizontalAlignment.Right),
                            HeaderLabel("AMORTISSEMENT DU MOIS", 4, new Thickness(0, 0, 14, 0), HorizontalAlignment.Right)),
                        Named(new TextBlock
                        {
                            [Grid.RowProperty] = 3,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            FontWeight = FontWeight.Bold,
                            FontSize = 15,
                            Margin = new Thickness(0, 10, 14, 0)
                        }, "PreviewTotal"),
                    }
                }
            };

            // Schedule rows. The column string is identical to the header's,
            // "150,150,150,150,160,*", so each cell lines up under its heading. The last column
            // stacks StatusLabel over EntryLabel.
            var scheduleList = Named(new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<DepreciationScheduleRow>((_, _) => new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("150,150,150,150,160,*"),
                    Children =
                    {
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 0,
                            [!TextBlock.TextProperty] = new Binding("PeriodLabel"),
                            FontWeight = FontWeight.SemiBold,
                            Margin = new Thickness(14, 0, 14, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 1,
                            [!TextBlock.TextProperty] = new Binding("OpeningLabel"),
                            Margin = new Thickness(0, 0, 12, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            [!TextBlock.TextProperty] = new Binding("MonthlyLabel"),
                            Margin = new Thickness(0, 0, 12, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 3,
                            [!TextBlock.TextProperty] = new Binding("AccumulatedLabel"),
                            Margin = new Thickness(0, 0, 12, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 4,
                            [!TextBlock.TextProperty] = new Binding("ClosingLabel"),
                            Margin = new Thickness(0, 0, 12, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 5,
                            Spacing = 4,
                            VerticalAlignment = VerticalAlignment.Center,
                            Children =
                            {
                                new TextBlock
                                {
                                    // EntryLabel's IsVisible is bound to HasEntry, so the second
                                    // line appears only when the item's HasEntry is true. When
                                    // hidden it takes no space in the stack panel and the row
                                    // shrinks to one line.
                                    FontSize = 12,
                                    [!TextBlock.TextProperty] = new Binding("StatusLabel"),
                                    FontWeight = FontWeight.SemiBold
                                },
                                new TextBlock
                                {
                                    FontSize = 11,
                                    [!TextBlock.TextProperty] = new Binding("EntryLabel"),
                                    Foreground = FindBrush("TextSecondaryBrush"),
                                    [!Visual.IsVisibleProperty] = new Binding("HasEntry")
                                },
                            }
                        },
                    }
                })
            }, "ScheduleList");

            // Second tab. Its rows are asset picker, info card, ScheduleNote (hidden at start) and
            // the table in the only star row. The info card divides its width into eight equal
            // star columns 10 pixels apart; each InfoCell value is a named TextBlock showing "—"
            // until its text is replaced.
            var scheduleTab = new TabItem
            {
                Header = "Tableau par immobilisation",
                Content = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new StackPanel
                        {
                            // Label and AssetCombo side by side. The combo has a 380-pixel minimum
                            // width and shows placeholder text while nothing is selected; it gets
                            // no items here.
                            [Grid.RowProperty] = 0,
                            Orientation = Orientation.Horizontal,
                            Spacing = 10,
                            Margin = new Thickness(0, 0, 0, 10),
                            Children =
                            {
                                new TextBlock
                                {
                                    Text = "Immobilisation :",
                                    VerticalAlignment = VerticalAlignment.Center,
                                    FontWeight = FontWeight.SemiBold
                                },
                                Named(new ComboBox
                                {
                                    MinWidth = 380,
                                    PlaceholderText = "Choisis une immobilisation"
                                }, "AssetCombo"),
                            }
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 1,
                            Background = new ImmutableSolidColorBrush(4294967295),
                            CornerRadius = new CornerRadius(8),
                            BorderBrush = FindBrush("BorderBrush"),
                            BorderThickness = new Thickness(1),
                            Padding = new Thickness(14),
                            Margin = new Thickness(0, 0, 0, 10),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*, *, *, *, *, *, *, *"),
                                ColumnSpacing = 10,
                                Children =
                                {
                                    InfoCell(0, "ACQUISITION", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold }, "InfoAcquisition")),
                                    InfoCell(1, "COÛT", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold }, "InfoCost")),
                                    InfoCell(2, "VAL. RÉSIDUELLE", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold }, "InfoResidual")),
                                    InfoCell(3, "DURÉE", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold }, "InfoLife")),
                                    InfoCell(4, "MÉTHODE", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap }, "InfoMethod")),
                                    InfoCell(5, "TAUX", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold }, "InfoRate")),
                                    InfoCell(6, "CUMUL ACTUEL", Named(new TextBlock { Text = "—", FontWeight = FontWeight.SemiBold, Foreground = new ImmutableSolidColorBrush(4293295650) }, "InfoAccumulated")),
                                    InfoCell(7, "VAL. COMPTABLE", Named(new TextBlock { Text = "—", FontWeight = FontWeight.Bold }, "InfoBookValue")),
                                }
                            }
                        },
                        Named(new TextBlock
                        {
                            [Grid.RowProperty] = 2,
                            Foreground = FindBrush("TextSecondaryBrush"),
                            TextWrapping = TextWrapping.Wrap,
                            IsVisible = false,
                            Margin = new Thickness(0, 0, 0, 10)
                        }, "ScheduleNote"),
                        BuildTable(3, "150,150,150,150,160,*", scheduleList,
                            HeaderLabel("MOIS", 0, new Thickness(14, 0, 14, 0), HorizontalAlignment.Stretch),
                            HeaderLabel("OUVERTURE", 1, new Thickness(0, 0, 12, 0), HorizontalAlignment.Right),
                            HeaderLabel("AMORTISSEMENT", 2, new Thickness(0, 0, 12, 0), HorizontalAlignment.Right),
                            HeaderLabel("CUMUL", 3, new Thickness(0, 0, 12, 0), HorizontalAlignment.Right),
                            HeaderLabel("VAL. COMPTABLE", 4, new Thickness(0, 0, 12, 0), HorizontalAlignment.Right),
                            HeaderLabel("ÉTAT", 5, new Thickness(14, 0, 14, 0), HorizontalAlignment.Stretch)),
                    }
                }
            };

            // History rows, with the same column string as the header. Period, entry number and
            // date are left-aligned, and count and total are right-aligned with margins matching
            // their headings.
            var historyList = Named(new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<DepreciationRunRow>((_, _) => new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("180,170,140,120,*"),
                    Children =
                    {
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 0,
                            [!TextBlock.TextProperty] = new Binding("PeriodText"),
                            FontWeight = FontWeight.SemiBold,
                            Margin = new Thickness(14, 0, 14, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 1,
                            [!TextBlock.TextProperty] = new Binding("JournalNumber"),
                            Foreground = FindBrush("TextSecondaryBrush"),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            [!TextBlock.TextProperty] = new Binding("DateText"),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 3,
                            [!TextBlock.TextProperty] = new Binding("CountText"),
                            Margin = new Thickness(0, 0, 12, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 4,
                            [!TextBlock.TextProperty] = new Binding("TotalText"),
                            FontWeight = FontWeight.SemiBold,
                            Margin = new Thickness(0, 0, 14, 0),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                    }
                })
            }, "HistoryList");

            // Third tab: HistoryNote above the table. Unlike the notes on the other tabs, it
            // starts visible, and it gets no text here.
            var historyTab = new TabItem
            {
                Header = "Historique",
                Content = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        Named(new TextBlock
                        {
                            [Grid.RowProperty] = 0,
                            Foreground = FindBrush("TextSecondaryBrush"),
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 0, 0, 10)
                        }, "HistoryNote"),
                        BuildTable(1, "180,170,140,120,*", historyList,
                            HeaderLabel("PÉRIODE", 0, new Thickness(14, 0, 14, 0), HorizontalAlignment.Stretch),
                            HeaderLabel("N° ÉCRITURE", 1, new Thickness(0), HorizontalAlignment.Stretch),
                            HeaderLabel("DATE", 2, new Thickness(0), HorizontalAlignment.Stretch),
                            HeaderLabel("NB IMMO.", 3, new Thickness(0, 0, 12, 0), HorizontalAlignment.Right),
                            HeaderLabel("TOTAL", 4, new Thickness(0, 0, 14, 0), HorizontalAlignment.Right)),
                    }
                }
            };

            // Registered as Tabs so the control can be reached by name. The tabs are in the order
            // preview, schedule, history, which are indexes 0, 1 and 2.
            var tabs = Named(new TabControl
            {
                [Grid.RowProperty] = 3,
                Items = { previewTab, scheduleTab, historyTab }
            }, "Tabs");

            // Replaces the view's Content with a four-row root grid. Header, toolbar and error
            // banner size to their content, and the tab control takes the remaining height. Each
            // child's row, 0 to 3, comes from the Grid.RowProperty set where that child was built,
            // not from its position in Children.
            rootDepreciationView.Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
                Margin = new Thickness(32, 24, 32, 24),
                Children = { header, toolbar, errorBanner, tabs }
            };

            // Attaching the scope to the root is what lets name lookups that start at this view
            // find the controls registered above.
            NameScope.SetNameScope(rootDepreciationView, nameScope);
            // Marks registration as finished; after this the scope rejects further registrations,
            // so every Named call must come before this line.
            nameScope.Complete();
        }

        /// <summary>
        /// Looks the key up in the application's resources for the theme variant active at call
        /// time. Returns null when there is no current Application, the key is missing, or the
        /// resource is not an IBrush. The brush is assigned as a plain value, so a later theme
        /// switch does not update brushes already set.
        /// </summary>
        private static IBrush? FindBrush(string key)
        {
            var app = Application.Current;
            return app != null && app.TryFindResource(key, app.ActualThemeVariant, out var value) ? value as IBrush : null;
        }

        /// <summary>
        /// Builds one column heading as a "label"-class TextBlock in the given column, vertically
        /// centred. The caller picks margin and alignment to match the cells below, e.g. Right with
        /// a 12-pixel right margin over a right-aligned amount.
        /// </summary>
        private static TextBlock HeaderLabel(string text, int column, Thickness margin, HorizontalAlignment horizontalAlignment)
        {
            return new TextBlock
            {
                [Grid.ColumnProperty] = column,
                Text = text,
                Classes = { "label" },
                Margin = margin,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Stacks a "label"-class caption above a value TextBlock supplied by the caller, in the
        /// given column. The value control is inserted as it is, so its name and registration stay
        /// with the caller.
        /// </summary>
        private static StackPanel InfoCell(int column, string label, TextBlock value)
        {
            return new StackPanel
            {
                [Grid.ColumnProperty] = column,
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = label, Classes = { "label" } },
                    value,
                }
            };
        }

        /// <summary>
        /// Wraps a list in a bordered card, placed in the given row of the caller's grid, with a
        /// fixed 40-pixel header band above a ScrollViewer. Only the rows scroll, and the headings
        /// stay in place. The columns string should match the list's item template, or headings and
        /// cells drift apart.
        /// </summary>
        private static Border BuildTable(int row, string columns, ItemsControl list, params Control[] headerCells)
        {
            // Each header cell already carries its own column index, so the order of headerCells
            // doesn't affect placement. An empty params array leaves the band blank.
            var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
            headerGrid.Children.AddRange(headerCells);

            // The list becomes the ScrollViewer's content. A control can have only one parent, so
            // each ItemsControl can go into only one table.
            return new Border
            {
                [Grid.RowProperty] = row,
                Background = new ImmutableSolidColorBrush(4294967295),
                CornerRadius = new CornerRadius(8),
                BorderBrush = FindBrush("BorderBrush"),
                BorderThickness = new Thickness(1),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("40,*"),
                    Children =
                    {
                        new Border
                        {
                            // The header band has a 1-pixel bottom border only, which separates
                            // the headings from the scrolling rows.
                            [Grid.RowProperty] = 0,
                            Background = new ImmutableSolidColorBrush(4294244088),
                            BorderBrush = FindBrush("BorderBrush"),
                            BorderThickness = new Thickness(0, 0, 0, 1),
                            Child = headerGrid
                        },
                        new ScrollViewer
                        {
                            [Grid.RowProperty] = 1,
                            Content = list
                        },
                    }
                }
            };
        }
    }
}
