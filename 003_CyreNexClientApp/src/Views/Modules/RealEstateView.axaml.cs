/*
 * Builds the real-estate screen's whole visual tree in code rather than from markup.
 * InitializeComponent creates a three-row root grid holding a header with action buttons, a row of
 * four KPI cards and a four-tab control. Each builder places its own result in the right grid row
 * or column, and shared helpers make the toolbars, column-header rows and scrollers. Controls that
 * other code must update are stored in fields and registered by name in one NameScope. That scope
 * is attached to the view and completed only after every builder has run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class RealEstateView : UserControl
{
    /// <summary>
    /// These fields are null! until InitializeComponent runs the builders, which assign them.
    /// Reading one earlier gives null despite the non-nullable type.
    /// </summary>
    private TextBlock KpiPropertiesText = null!;
    private TextBlock KpiActiveLeasesText = null!;
    private TextBlock KpiMonthlyRevenueText = null!;
    private TextBlock KpiDelinquentText = null!;
    private ItemsControl PropertiesList = null!;
    private ItemsControl LeasesList = null!;
    private ItemsControl DelinquentList = null!;
    private NumericUpDown YearNum = null!;
    private StackPanel AnnualSummaryPanel = null!;

    /// <summary>
    /// Created once for the type from fixed ARGB hex strings, not from theme resources, so every
    /// KPI caption, delinquent label and column-header row shares the same immutable brush.
    /// </summary>
    private static readonly IBrush CaptionBrush = new ImmutableSolidColorBrush(Color.Parse("#FF5A6675"));
    private static readonly IBrush HeaderRowBrush = new ImmutableSolidColorBrush(Color.Parse("#FFF5F7FA"));

    /// <summary>
    /// The root rows are Auto, Auto, * so the header and KPI row take their natural height and the
    /// tabs fill what is left. Each child sets its own Grid.Row inside its builder, so add order
    /// does not decide placement. The scope is attached and completed only after all three builders
    /// have called Register.
    /// </summary>
    private void InitializeComponent()
    {
        var names = new NameScope();

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
        Content = root;

        root.Children.Add(BuildHeader());
        root.Children.Add(BuildKpis(names));
        root.Children.Add(BuildTabs(names));

        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// Returns null when there is no current application, the key is absent or the resource is not
    /// a brush. The receiving property then gets a null brush rather than an exception.
    /// </summary>
    private static IBrush? FindBrush(string key) =>
        Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// Sets Name and registers the control under that same string, then returns it so a field can
    /// be assigned and registered in one expression.
    /// </summary>
    private static T Register<T>(NameScope names, string name, T control) where T : Control
    {
        control.Name = name;
        names.Register(name, control);
        return control;
    }

    /// <summary>
    /// The titles sit in the star column and stretch, while the buttons sit in the Auto column on
    /// the right. The bottom-only border draws a single separator line under the header.
    /// </summary>
    private Border BuildHeader()
    {
        var titles = new StackPanel();
        Grid.SetColumn(titles, 0);
        titles.Children.Add(new TextBlock
        {
            Text = "🏘 Module Immobilier",
            FontSize = 22,
            FontWeight = FontWeight.Bold,
            Foreground = FindBrush("TextPrimaryBrush")
        });
        titles.Children.Add(new TextBlock
        {
            Text = "Gestion de propriétés locatives, baux, paiements de loyer et rapports d'occupation.",
            FontSize = 13,
            Foreground = FindBrush("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 0)
        });

        // The three buttons only attach Click handlers here; what they do is defined by those
        // handlers.
        var refresh = new Button { Content = "🔄 Actualiser", Padding = new Thickness(12, 6, 12, 6) };
        refresh.Click += OnRefresh;

        var rl31 = new Button { Content = "📄 Relevé 31", Padding = new Thickness(12, 6, 12, 6) };
        rl31.Click += OnRl31;
        ToolTip.SetTip(rl31, "Relevés 31 (RL-31) des logements loués : préparation pour Revenu Québec");

        var generate = new Button { Content = "▶ Générer paiements manquants", Padding = new Thickness(14, 6, 14, 6) };
        generate.Click += OnGeneratePayments;
        // The "primary" class is a hook for style selectors and sets no look by itself.
        generate.Classes.Add("primary");

        // A WrapPanel lets the action buttons move onto a new line instead of overflowing when the
        // header is narrow.
        var actions = new WrapPanel { Orientation = Orientation.Horizontal };
        Grid.SetColumn(actions, 1);
        actions.Children.Add(refresh);
        actions.Children.Add(rl31);
        actions.Children.Add(generate);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        grid.Children.Add(titles);
        grid.Children.Add(actions);

        var header = new Border
        {
            Background = Brushes.White,
            Padding = new Thickness(28, 18, 28, 18),
            BorderBrush = FindBrush("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = grid
        };
        Grid.SetRow(header, 0);
        return header;
    }

    /// <summary>
    /// Each field is assigned and registered before its card is built, so the card holds the very
    /// TextBlock the field points to. Later writes through the field appear in the card.
    /// </summary>
    private Grid BuildKpis(NameScope names)
    {
        KpiPropertiesText = Register(names, "KpiPropertiesText", KpiValue("#FF0F2A47"));
        KpiActiveLeasesText = Register(names, "KpiActiveLeasesText", KpiValue("#FF27AE60"));
        KpiMonthlyRevenueText = Register(names, "KpiMonthlyRevenueText", KpiValue("#FF0F2A47"));
        KpiDelinquentText = Register(names, "KpiDelinquentText", KpiValue("#FFE74C3C"));

        // Four star columns give the cards equal widths, with 14 px between them.
        var grid = new Grid
        {
            Background = FindBrush("BackgroundBrush"),
            Margin = new Thickness(28, 16, 28, 0),
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            ColumnSpacing = 14
        };
        Grid.SetRow(grid, 1);
        grid.Children.Add(KpiCard(0, "Propriétés actives", KpiPropertiesText));
        grid.Children.Add(KpiCard(1, "Baux actifs", KpiActiveLeasesText));
        grid.Children.Add(KpiCard(2, "Revenu locatif mensuel", KpiMonthlyRevenueText));
        grid.Children.Add(KpiCard(3, "Paiements en retard", KpiDelinquentText));
        return grid;
    }

    /// <summary>
    /// Every KPI value starts as an em dash placeholder. The colour string is ARGB hex, so
    /// "#FFE74C3C" is fully opaque because of the leading FF.
    /// </summary>
    private static TextBlock KpiValue(string color) => new()
    {
        Text = "—",
        FontSize = 22,
        FontWeight = FontWeight.Bold,
        Foreground = new ImmutableSolidColorBrush(Color.Parse(color))
    };

    /// <summary>
    /// Stacks the small caption above the value and places the card in the given grid column.
    /// </summary>
    private static Border KpiCard(int column, string caption, TextBlock value)
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = caption, FontSize = 11, Foreground = CaptionBrush });
        panel.Children.Add(value);

        var card = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 12, 16, 12),
            BorderBrush = FindBrush("BorderBrush"),
            BorderThickness = new Thickness(1),
            Child = panel
        };
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// Tabs appear in the order they are added: properties, leases, overdue payments, annual
    /// summary.
    /// </summary>
    private TabControl BuildTabs(NameScope names)
    {
        var tabs = new TabControl
        {
            Margin = new Thickness(28, 12, 28, 16),
            Background = Brushes.Transparent
        };
        Grid.SetRow(tabs, 2);
        tabs.Items.Add(BuildPropertiesTab(names));
        tabs.Items.Add(BuildLeasesTab(names));
        tabs.Items.Add(BuildDelinquentTab(names));
        tabs.Items.Add(BuildAnnualSummaryTab(names));
        return tabs;
    }

    private TabItem BuildPropertiesTab(NameScope names)
    {
        // The row template ignores the bound item and builds an empty row shape; any data display
        // has to come from bindings inside PropertyRowTemplate.Build.
        PropertiesList = Register(names, "PropertiesList", new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => PropertyRowTemplate.Build(this))
        });

        // Row 0 holds the toolbar, row 1 the column headers and row 2 the scrolling list. Each
        // helper receives or sets its row itself.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
        grid.Children.Add(ListToolbar("Liste des propriétés", "➕ Nouvelle propriété", OnNewProperty));
        // The spec "100,*,130,180,70,110,80" defines seven columns with fixed pixel widths, except
        // NOM, which takes the remaining width. The label indexes 0 to 6 must match those columns.
        grid.Children.Add(ColumnHeaderRow(1, "100,*,130,180,70,110,80",
            ColumnLabel("CODE", 0),
            ColumnLabel("NOM", 1),
            ColumnLabel("TYPE", 2),
            ColumnLabel("ADRESSE", 3),
            ColumnLabel("UNITÉS", 4, alignRight: true),
            ColumnLabel("TAXES/AN", 5, alignRight: true),
            ColumnLabel("ACTIONS", 6, alignRight: true)));
        grid.Children.Add(ListScroller(2, PropertiesList));

        return new TabItem { Header = "📍 Propriétés", Content = grid };
    }

    private TabItem BuildLeasesTab(NameScope names)
    {
        // Like the properties list, the row template discards both lambda arguments and builds a
        // fresh row for each item.
        LeasesList = Register(names, "LeasesList", new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildLeaseRow())
        });

        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
        grid.Children.Add(ListToolbar("Liste des baux", "➕ Nouveau bail", OnNewLease));
        // This spec has nine columns, including two star columns. PROPRIÉTÉ and LOCATAIRE split
        // the leftover width equally.
        grid.Children.Add(ColumnHeaderRow(1, "110,*,70,*,100,90,90,90,80",
            ColumnLabel("N°", 0),
            ColumnLabel("PROPRIÉTÉ", 1),
            ColumnLabel("UNITÉ", 2),
            ColumnLabel("LOCATAIRE", 3),
            ColumnLabel("LOYER", 4, alignRight: true),
            ColumnLabel("DÉBUT", 5),
            ColumnLabel("FIN", 6),
            ColumnLabel("STATUT", 7),
            ColumnLabel("ACTIONS", 8, alignRight: true)));
        grid.Children.Add(ListScroller(2, LeasesList));

        return new TabItem { Header = "📜 Baux", Content = grid };
    }

    private TabItem BuildDelinquentTab(NameScope names)
    {
        DelinquentList = Register(names, "DelinquentList", new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildOverdueLeaseRow())
        });

        // This tab has no toolbar, so it uses only two rows with the header at row 0. The top
        // margin supplies the spacing a toolbar would give.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };
        // This tab uses DelinquentLabel, with a fixed font, weight and brush, instead of the
        // "label" style class the other headers use.
        grid.Children.Add(ColumnHeaderRow(0, "120,100,100,*,*,110,100,110",
            DelinquentLabel("Bail", 0),
            DelinquentLabel("Propriété", 1),
            DelinquentLabel("Unité", 2),
            DelinquentLabel("Locataire", 3),
            DelinquentLabel("Email", 4),
            DelinquentLabel("Échéance", 5),
            DelinquentLabel("Jrs retard", 6),
            DelinquentLabel("Solde dû", 7)));
        grid.Children.Add(ListScroller(1, DelinquentList));

        return new TabItem { Header = "⚠ Paiements en retard", Content = grid };
    }

    private TabItem BuildAnnualSummaryTab(NameScope names)
    {
        // The year is limited to 2020 through 2099 and starts at 2026. FormatString "0" shows it
        // as a whole number with no decimals.
        YearNum = Register(names, "YearNum", new NumericUpDown
        {
            Minimum = 2020,
            Maximum = 2099,
            Value = 2026,
            Width = 130,
            FormatString = "0"
        });

        // Clicking Calculer calls OnLoadAnnualSummary. The year itself is only read through the
        // YearNum field.
        var calculate = new Button { Content = "Calculer", Padding = new Thickness(14, 6, 14, 6) };
        calculate.Click += OnLoadAnnualSummary;
        calculate.Classes.Add("primary");

        var yearBar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Margin = new Thickness(0, 0, 0, 12)
        };
        Grid.SetRow(yearBar, 0);
        yearBar.Children.Add(new TextBlock { Text = "Année :", VerticalAlignment = VerticalAlignment.Center });
        yearBar.Children.Add(YearNum);
        yearBar.Children.Add(calculate);

        // Unlike the other tabs there is no ItemsControl or template here; whatever is added as
        // children stacks with 10 px spacing inside the scroller.
        AnnualSummaryPanel = Register(names, "AnnualSummaryPanel", new StackPanel { Spacing = 10 });

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };
        grid.Children.Add(yearBar);
        grid.Children.Add(ListScroller(1, AnnualSummaryPanel));

        return new TabItem { Header = "📊 Sommaire annuel (T776)", Content = grid };
    }

    /// <summary>
    /// Shared by the properties and leases tabs. The caller's handler is attached directly to the
    /// button's Click, and the bar is pinned to row 0 of the caller's grid.
    /// </summary>
    private static Grid ListToolbar(string title, string buttonText, EventHandler<RoutedEventArgs> onClick)
    {
        var heading = new TextBlock
        {
            Text = title,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(heading, 0);

        var button = new Button { Content = buttonText, Padding = new Thickness(12, 6, 12, 6) };
        Grid.SetColumn(button, 1);
        button.Click += onClick;
        button.Classes.Add("primary");

        var bar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 12, 0, 8)
        };
        Grid.SetRow(bar, 0);
        bar.Children.Add(heading);
        bar.Children.Add(button);
        return bar;
    }

    /// <summary>
    /// Every label carries its own Grid.Column, so the columns string and the label indexes must
    /// agree. The border leaves out its bottom edge so it joins the list below it.
    /// </summary>
    private static Border ColumnHeaderRow(int row, string columns, params Control[] labels)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
        grid.Children.AddRange(labels);

        var border = new Border
        {
            Background = HeaderRowBrush,
            Padding = new Thickness(12, 8, 12, 8),
            BorderBrush = FindBrush("BorderBrush"),
            BorderThickness = new Thickness(1, 1, 1, 0),
            Child = grid
        };
        Grid.SetRow(border, row);
        return border;
    }

    /// <summary>
    /// Right-aligned labels also get a 12 px right margin, which keeps them off the column edge.
    /// </summary>
    private static TextBlock ColumnLabel(string text, int column, bool alignRight = false)
    {
        var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
        label.Classes.Add("label");
        if (alignRight)
        {
            label.HorizontalAlignment = HorizontalAlignment.Right;
            label.Margin = new Thickness(0, 0, 12, 0);
        }
        Grid.SetColumn(label, column);
        return label;
    }

    private static TextBlock DelinquentLabel(string text, int column)
    {
        var label = new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = CaptionBrush
        };
        Grid.SetColumn(label, column);
        return label;
    }

    /// <summary>
    /// Wrapping the content in a ScrollViewer in a star row lets a long list scroll inside the tab
    /// instead of stretching the page.
    /// </summary>
    private static ScrollViewer ListScroller(int row, Control content)
    {
        var scroller = new ScrollViewer { Content = content };
        Grid.SetRow(scroller, row);
        return scroller;
    }
}
