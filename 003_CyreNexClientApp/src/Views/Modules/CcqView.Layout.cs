/*
 * Builds this module's whole visual tree in code: a header with a title, status text and a refresh
 * button sits above a three-tab control for trades and rates, hours entries and a period report.
 * Controls that the rest of the partial class reads or fills are readonly fields created with the
 * instance, configured by the Build*Tab methods, and then registered by name in a NameScope so
 * name lookups on this view resolve to them. Small static factories build the cards, labeled
 * fields, header cells and summary tiles, so each tab gets the same spacing and borders. The
 * constructor lays everything out first and then starts LoadAsync without awaiting it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;

namespace CyreNex.Client.App.Views.Modules;

public partial class CcqView : UserControl
{
    /// <summary>
    /// Static immutable brushes are shared by every instance of the view; the two foreground
    /// brushes colour the gross pay and contribution tiles in the report summary.
    /// </summary>
    private static readonly IBrush CardBackground = new ImmutableSolidColorBrush(Colors.White);
    private static readonly IBrush HeaderBackground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFF4F6F8));
    private static readonly IBrush GrossPayForeground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF27AE60));
    private static readonly IBrush ContributionForeground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF2E86DE));

    /// <summary>
    /// Each field sets Name in its initializer because InitializeLayout registers controls under
    /// control.Name, and a null or repeated name would break that registration.
    /// </summary>
    private readonly TextBlock StatusText = new() { Name = "StatusText" };

    private readonly TextBox TradeCodeBox = new() { Name = "TradeCodeBox" };
    private readonly TextBox TradeNameBox = new() { Name = "TradeNameBox" };
    private readonly ComboBox TradeSectorCombo = new() { Name = "TradeSectorCombo" };
    private readonly NumericUpDown TradeRateBox = new() { Name = "TradeRateBox" };
    private readonly NumericUpDown TradeContribBox = new() { Name = "TradeContribBox" };
    private readonly ItemsControl TradesList = new() { Name = "TradesList" };

    private readonly ComboBox EntryEmployeeCombo = new() { Name = "EntryEmployeeCombo" };
    private readonly ComboBox EntryTradeCombo = new() { Name = "EntryTradeCombo" };
    private readonly DatePicker EntryDateBox = new() { Name = "EntryDateBox" };
    private readonly NumericUpDown EntryRegHoursBox = new() { Name = "EntryRegHoursBox" };
    private readonly NumericUpDown EntryOTHoursBox = new() { Name = "EntryOTHoursBox" };
    private readonly ItemsControl EntriesList = new() { Name = "EntriesList" };

    private readonly DatePicker ReportFromBox = new() { Name = "ReportFromBox" };
    private readonly DatePicker ReportToBox = new() { Name = "ReportToBox" };
    private readonly TextBlock ReportEntryCount = new() { Name = "ReportEntryCount" };
    private readonly TextBlock ReportTotalHours = new() { Name = "ReportTotalHours" };
    private readonly TextBlock ReportGrossPay = new() { Name = "ReportGrossPay" };
    private readonly TextBlock ReportCcqTotal = new() { Name = "ReportCcqTotal" };
    private readonly StackPanel ReportDetailPanel = new() { Name = "ReportDetailPanel" };
    private readonly TextBlock ReportEmptyText = new() { Name = "ReportEmptyText" };

    public CcqView()
    {
        // Layout runs first so templates, combo items and number ranges exist before loading
        // starts; the task is discarded, so the constructor returns before loading completes and
        // nothing here observes its exceptions.
        InitializeLayout();
        _ = LoadAsync();
    }

    private void InitializeLayout()
    {
        // The header row sizes to its content and the tab control takes the remaining height.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(32, 24, 32, 24)
        };

        var header = BuildHeader();
        Grid.SetRow(header, 0);
        root.Children.Add(header);

        var tabs = new TabControl();
        Grid.SetRow(tabs, 1);
        // Tabs appear in the order they are added: trades, hours entries, then report.
        tabs.Items.Add(BuildTradesTab());
        tabs.Items.Add(BuildEntriesTab());
        tabs.Items.Add(BuildReportTab());
        root.Children.Add(tabs);

        Content = root;

        // No XAML loader runs for this view, so a NameScope is built by hand and attached to the
        // view, letting name-based lookups reach the field controls.
        var scope = new NameScope();
        foreach (var control in new Control[]
        {
            StatusText,
            TradeCodeBox, TradeNameBox, TradeSectorCombo, TradeRateBox, TradeContribBox, TradesList,
            EntryEmployeeCombo, EntryTradeCombo, EntryDateBox, EntryRegHoursBox, EntryOTHoursBox, EntriesList,
            ReportFromBox, ReportToBox, ReportEntryCount, ReportTotalHours, ReportGrossPay, ReportCcqTotal,
            ReportDetailPanel, ReportEmptyText
        })
        {
            // Only controls listed in this array can be found by name; a new named field must be
            // added here as well. Complete is called after every registration because a completed
            // scope accepts no further names.
            scope.Register(control.Name!, control);
        }
        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    private Control BuildHeader()
    {
        // The title panel takes all spare width in column 0, pushing the refresh button to the
        // right edge in the Auto column.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 16)
        };

        var titlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        var title = new TextBlock { Text = "🏗 CCQ — Construction Québec" };
        title.Classes.Add("h1");
        titlePanel.Children.Add(title);

        // FindBrush can return null, for example when the resource key is absent, so this
        // foreground depends on the application defining TextSecondaryBrush.
        StatusText.Foreground = FindBrush("TextSecondaryBrush");
        StatusText.VerticalAlignment = VerticalAlignment.Bottom;
        StatusText.Margin = new Thickness(0, 0, 0, 4);
        titlePanel.Children.Add(StatusText);
        header.Children.Add(titlePanel);

        var refreshButton = new Button { Content = "↻ Actualiser" };
        refreshButton.Classes.Add("ghost");
        Grid.SetColumn(refreshButton, 1);
        refreshButton.Click += OnRefresh;
        header.Children.Add(refreshButton);

        return header;
    }

    private TabItem BuildTradesTab()
    {
        // The asterisk in the placeholders and field labels marks the required inputs.
        TradeCodeBox.PlaceholderText = "Code (ex: ELEC) *";
        TradeNameBox.PlaceholderText = "Nom du métier *";

        TradeSectorCombo.HorizontalAlignment = HorizontalAlignment.Stretch;
        // Each item shows French text in Content, while Tag holds a separate accent-free key, so
        // the selected sector can be identified without depending on the displayed label.
        TradeSectorCombo.Items.Add(new ComboBoxItem { Content = "Résidentiel", Tag = "Residentiel" });
        TradeSectorCombo.Items.Add(new ComboBoxItem { Content = "Instit./commercial", Tag = "InstitutionnelCommercial" });
        TradeSectorCombo.Items.Add(new ComboBoxItem { Content = "Industriel", Tag = "Industriel" });
        TradeSectorCombo.Items.Add(new ComboBoxItem { Content = "Génie civil/voirie", Tag = "GenieCivilVoirie" });
        // Preselecting index 0 means a sector is chosen (Résidentiel) even if the user never opens
        // the combo.
        TradeSectorCombo.SelectedIndex = 0;

        TradeRateBox.Minimum = 0m;
        TradeRateBox.Value = 42.50m;
        TradeRateBox.FormatString = "0.00";

        // The contribution is entered as a fraction limited to 0–1, so 0.18 means 18 %; four
        // decimals allow rates such as 0.1825.
        TradeContribBox.Minimum = 0m;
        TradeContribBox.Maximum = 1m;
        TradeContribBox.Value = 0.18m;
        TradeContribBox.FormatString = "0.0000";

        var form = new WrapPanel { Orientation = Orientation.Horizontal };
        form.Children.Add(CreateField("Code *", 120, TradeCodeBox));
        form.Children.Add(CreateField("Nom du métier *", 250, TradeNameBox));
        form.Children.Add(CreateField("Secteur", 170, TradeSectorCombo));
        form.Children.Add(CreateField("Taux horaire ($/h)", 140, TradeRateBox));
        form.Children.Add(CreateField("Cotisation (0,18 = 18 %)", 170, TradeContribBox));
        form.Children.Add(CreateButtonField(CreatePrimaryButton("+ Ajouter métier", AjouterMetier_Click)));

        TradesList.ItemTemplate = BuildTradeRowTemplate();
        // Header cells are placed by column index 0–5 to match the six-column spec; the last
        // column gets a blank header cell.
        var list = CreateListCard(
            "90,2*,130,110,100,50",
            new[]
            {
                CreateHeaderCell("CODE", 0, VerticalAlignment.Center, HorizontalAlignment.Stretch),
                CreateHeaderCell("MÉTIER", 1, VerticalAlignment.Center, HorizontalAlignment.Stretch),
                CreateHeaderCell("SECTEUR", 2, VerticalAlignment.Center, HorizontalAlignment.Stretch),
                CreateHeaderCell("TAUX HORAIRE", 3, VerticalAlignment.Center, HorizontalAlignment.Right),
                CreateHeaderCell("COTIS. CCQ", 4, VerticalAlignment.Center, HorizontalAlignment.Right),
                CreateEmptyHeaderCell(5)
            },
            TradesList);

        // The form card goes in the Auto row and the list card fills the remaining height.
        return CreateTab("Métiers / Taux", "Auto,*", CreateFormCard(form), list);
    }

    private TabItem BuildEntriesTab()
    {
        EntryEmployeeCombo.PlaceholderText = "Employé *";
        EntryEmployeeCombo.HorizontalAlignment = HorizontalAlignment.Stretch;

        EntryTradeCombo.PlaceholderText = "Métier *";
        EntryTradeCombo.HorizontalAlignment = HorizontalAlignment.Stretch;

        // Each hours box is limited to 0–24, regular hours default to 8 and overtime to 0, and
        // both show one decimal.
        EntryRegHoursBox.Minimum = 0m;
        EntryRegHoursBox.Maximum = 24m;
        EntryRegHoursBox.Value = 8m;
        EntryRegHoursBox.FormatString = "0.0";

        EntryOTHoursBox.Minimum = 0m;
        EntryOTHoursBox.Maximum = 24m;
        EntryOTHoursBox.Value = 0m;
        EntryOTHoursBox.FormatString = "0.0";

        var form = new WrapPanel { Orientation = Orientation.Horizontal };
        form.Children.Add(CreateField("Employé *", 230, EntryEmployeeCombo));
        form.Children.Add(CreateField("Métier *", 230, EntryTradeCombo));
        form.Children.Add(CreateField("Date", 280, EntryDateBox));
        form.Children.Add(CreateField("Heures régulières", 130, EntryRegHoursBox));
        form.Children.Add(CreateField("Heures sup. (x 1,5)", 130, EntryOTHoursBox));
        form.Children.Add(CreateButtonField(CreatePrimaryButton("+ Saisir heures", Saisir_Click)));

        EntriesList.ItemTemplate = BuildEntryRowTemplate();
        // This list uses eight columns, with header cells at indices 0–7; numeric columns are
        // right-aligned.
        var list = CreateListCard(
            "96,2*,2*,56,56,100,100,50",
            new[]
            {
                CreateHeaderCell("DATE", 0, VerticalAlignment.Center, HorizontalAlignment.Stretch),
                CreateHeaderCell("EMPLOYÉ", 1, VerticalAlignment.Center, HorizontalAlignment.Stretch),
                CreateHeaderCell("MÉTIER", 2, VerticalAlignment.Center, HorizontalAlignment.Stretch),
                CreateHeaderCell("RÉG.", 3, VerticalAlignment.Stretch, HorizontalAlignment.Right),
                CreateHeaderCell("SUP.", 4, VerticalAlignment.Stretch, HorizontalAlignment.Right),
                CreateHeaderCell("BRUT", 5, VerticalAlignment.Stretch, HorizontalAlignment.Right),
                CreateHeaderCell("COTIS. CCQ", 6, VerticalAlignment.Stretch, HorizontalAlignment.Right),
                CreateEmptyHeaderCell(7)
            },
            EntriesList);

        return CreateTab("Heures travaillées", "Auto,*", CreateFormCard(form), list);
    }

    private TabItem BuildReportTab()
    {
        // The two date pickers share the leftover width equally; the "au" separator and the
        // generate button size to their content.
        var filter = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto"),
            ColumnSpacing = 10
        };

        Grid.SetColumn(ReportFromBox, 0);
        filter.Children.Add(ReportFromBox);

        var separator = new TextBlock
        {
            Text = "au",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(separator, 1);
        filter.Children.Add(separator);

        Grid.SetColumn(ReportToBox, 2);
        filter.Children.Add(ReportToBox);

        var generateButton = CreatePrimaryButton("📊 Générer rapport", OnGenerateReport);
        Grid.SetColumn(generateButton, 3);
        filter.Children.Add(generateButton);

        // Four equal columns hold the summary tiles, and each tile places itself through the
        // column index passed to CreateSummaryTile.
        var summary = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            ColumnSpacing = 12,
            Margin = new Thickness(0, 0, 0, 12)
        };
        // A null foreground leaves the count and hours tiles in the default text colour; only the
        // money tiles get the static brushes.
        summary.Children.Add(CreateSummaryTile(0, "ENTRÉES", ReportEntryCount, null));
        summary.Children.Add(CreateSummaryTile(1, "HEURES TOTAL", ReportTotalHours, null));
        summary.Children.Add(CreateSummaryTile(2, "MASSE SALARIALE", ReportGrossPay, GrossPayForeground));
        summary.Children.Add(CreateSummaryTile(3, "🏗 COTISATION CCQ À REMETTRE", ReportCcqTotal, ContributionForeground));

        // ReportEmptyText starts as the only child of ReportDetailPanel and acts as the prompt
        // before any report is generated.
        ReportEmptyText.Text = "Cliquez « Générer rapport » pour produire la remise CCQ pour la période choisie.";
        ReportEmptyText.Foreground = FindBrush("TextSecondaryBrush");
        ReportEmptyText.FontStyle = FontStyle.Italic;

        ReportDetailPanel.Margin = new Thickness(14);
        ReportDetailPanel.Children.Add(ReportEmptyText);

        var detail = CreateCard();
        // The detail card is in the star row, so its height is bounded and a long report scrolls
        // inside the ScrollViewer instead of stretching the tab.
        detail.Child = new ScrollViewer { Content = ReportDetailPanel };

        // The three sections fill the rows "Auto,Auto,*" in order: filter, summary, detail.
        return CreateTab("Rapport de remise mensuelle", "Auto,Auto,*", CreateFormCard(filter), summary, detail);
    }

    /// <summary>
    /// Sections are assigned to rows in argument order, so the row spec should list one row per
    /// section.
    /// </summary>
    private static TabItem CreateTab(string header, string rows, params Control[] sections)
    {
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions(rows),
            Margin = new Thickness(0, 12, 0, 0)
        };
        for (var row = 0; row < sections.Length; row++)
        {
            Grid.SetRow(sections[row], row);
            grid.Children.Add(sections[row]);
        }
        return new TabItem { Header = header, Content = grid };
    }

    private static Border CreateCard()
    {
        // Every call returns a new Border; the border brush is looked up once here rather than
        // bound, so a later change to the BorderBrush resource does not reach cards already built.
        return new Border
        {
            Background = CardBackground,
            CornerRadius = new CornerRadius(8),
            BorderBrush = FindBrush("BorderBrush"),
            BorderThickness = new Thickness(1)
        };
    }

    private static Border CreateFormCard(Control child)
    {
        // Padding keeps the form away from the card edge, and the bottom margin of 12 separates it
        // from the next row.
        var card = CreateCard();
        card.Padding = new Thickness(14);
        card.Margin = new Thickness(0, 0, 0, 12);
        card.Child = child;
        return card;
    }

    /// <summary>
    /// Header and list share the same 14-pixel horizontal margin, so header cells line up with row
    /// content; the list's Margin and Grid row are overwritten on the control passed in.
    /// </summary>
    private static Border CreateListCard(string columns, TextBlock[] headerCells, ItemsControl list)
    {
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions(columns),
            Margin = new Thickness(14, 0, 14, 0)
        };
        foreach (var cell in headerCells)
            headerGrid.Children.Add(cell);

        var headerBorder = new Border
        {
            Background = HeaderBackground,
            BorderBrush = FindBrush("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = headerGrid
        };
        Grid.SetRow(headerBorder, 0);

        list.Margin = new Thickness(14, 0, 14, 0);
        Grid.SetRow(list, 1);

        // A fixed 40-pixel header row sits above the list, and both live inside one ScrollViewer,
        // so the header scrolls together with the rows.
        var content = new Grid { RowDefinitions = new RowDefinitions("40,*") };
        content.Children.Add(headerBorder);
        content.Children.Add(list);

        var card = CreateCard();
        card.Child = new ScrollViewer { Content = content };
        return card;
    }

    /// <summary>
    /// The value TextBlock passed in is modified in place: its text is reset to "—" and its font is
    /// enlarged, so calling this again would wipe a value already shown.
    /// </summary>
    private static Border CreateSummaryTile(int column, string caption, TextBlock value, IBrush? foreground)
    {
        value.Text = "—";
        value.FontSize = 22;
        value.FontWeight = FontWeight.Bold;
        if (foreground != null)
            value.Foreground = foreground;

        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(CreateLabel(caption));
        panel.Children.Add(value);

        var tile = CreateCard();
        tile.Padding = new Thickness(16, 12, 16, 12);
        tile.Child = panel;
        Grid.SetColumn(tile, column);
        return tile;
    }

    private static TextBlock CreateLabel(string text)
    {
        var label = new TextBlock { Text = text };
        label.Classes.Add("label");
        return label;
    }

    /// <summary>
    /// Fields have fixed widths, for example 120 for the trade code, so the WrapPanel moves them to
    /// a new line when the window is narrower than the row; the right margin of 10 spaces them
    /// apart.
    /// </summary>
    private static StackPanel CreateField(string label, double width, Control input)
    {
        var caption = CreateLabel(label);
        caption.Margin = new Thickness(0, 0, 0, 4);

        var field = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 8),
            Width = width
        };
        field.Children.Add(caption);
        field.Children.Add(input);
        return field;
    }

    /// <summary>
    /// Bottom alignment lines the button up with the inputs rather than with their captions,
    /// because the field panels in the same line are taller.
    /// </summary>
    private static StackPanel CreateButtonField(Button button)
    {
        var field = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 8),
            VerticalAlignment = VerticalAlignment.Bottom
        };
        field.Children.Add(button);
        return field;
    }

    /// <summary>
    /// The handler is attached directly to Click, so each button built here calls only the handler
    /// it was given.
    /// </summary>
    private static Button CreatePrimaryButton(string text, EventHandler<RoutedEventArgs> handler)
    {
        var button = new Button { Content = text };
        button.Classes.Add("primary");
        button.Click += handler;
        return button;
    }

    private static TextBlock CreateHeaderCell(string text, int column, VerticalAlignment vertical, HorizontalAlignment horizontal)
    {
        var cell = CreateLabel(text);
        cell.VerticalAlignment = vertical;
        cell.HorizontalAlignment = horizontal;
        Grid.SetColumn(cell, column);
        return cell;
    }

    /// <summary>
    /// A blank cell still occupies the last header column, keeping the header grid's column count
    /// equal to its spec.
    /// </summary>
    private static TextBlock CreateEmptyHeaderCell(int column)
    {
        var cell = new TextBlock { Text = "" };
        Grid.SetColumn(cell, column);
        return cell;
    }

    /// <summary>
    /// Returns null when there is no current Application, the key is not found, or the resource is
    /// not a brush.
    /// </summary>
    private static IBrush? FindBrush(string key) =>
        Application.Current?.FindResource(key) as IBrush;
}
