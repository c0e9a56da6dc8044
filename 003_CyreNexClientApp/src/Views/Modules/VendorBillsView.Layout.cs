/*
 * Builds the supplier-bill screen entirely in code. InitializeComponent creates a three-row root
 * grid and fills it from BuildHeader, BuildSummary and BuildBody, and BuildBody splits into the
 * bill list on the left and the printable document sheet on the right. Every control kept in a
 * field is created through Named, which registers it in a single NameScope. That scope is attached
 * to the view and completed only after all builders have run. Buttons get their Click handlers at
 * construction through ActionButton, and theme brushes are read once through Resource.
 */
namespace CyreNex.Client.App.Views.Modules;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;

/// <summary>
/// Supplier bills: one totals strip (amount due / overdue / due within 7 days /
/// open bills), a bill list with vendor header rows and its own filter chips,
/// and the document pane — vendor picker, both dates, currency, status, tax
/// flags and the save / payments / credits / delete actions in the footer.
/// </summary>
public partial class VendorBillsView : UserControl
{
    /// <summary>
    /// Parsed once and shared by every instance of the view: InkBrush for headings, rules and the
    /// totals box, MutedBrush for captions, TintBrush for tinted panels, TotalsLabelBrush and
    /// HighlightBrush for the totals box, ClearBrush for list and number-box backgrounds.
    /// </summary>
    private static readonly IBrush InkBrush = Brush.Parse("#0F2A47");
    private static readonly IBrush MutedBrush = Brush.Parse("#5A6675");
    private static readonly IBrush TintBrush = Brush.Parse("#F4F6F8");
    private static readonly IBrush TotalsLabelBrush = Brush.Parse("#A8B5C7");
    private static readonly IBrush HighlightBrush = Brush.Parse("#FFD46A");
    private static readonly IBrush ClearBrush = Brush.Parse("#00FFFFFF");

    /// <summary>
    /// Each field below is assigned only inside InitializeComponent through Named, so it is null
    /// until that method has run and refers to the control registered under the same name
    /// afterwards.
    /// </summary>
    private TextBlock CountText;
    private Button FilterAllBtn;
    private Button FilterPendingBtn;
    private Button FilterOverdueBtn;
    private Button FilterPaidBtn;
    private TextBlock TotalDueText;
    private TextBlock OverdueText;
    private TextBlock UpcomingText;
    private TextBlock OpenCountText;
    private ListBox BillsList;
    private Image SheetLogo;
    private TextBlock CoName;
    private TextBlock CoAddr;
    private TextBlock CoCity;
    private TextBlock CoContact;
    private TextBlock CoTax;
    private TextBox NumberBox;
    private DatePicker IssueDatePicker;
    private DatePicker DueDatePicker;
    private ComboBox CurrencyBox;
    private ComboBox StatusCombo;
    private PartyPicker VendorPicker;
    private Grid VendorCard;
    private TextBlock VendorCardName;
    private TextBlock VendorCardAddress;
    private TextBlock VendorCardCity;
    private TextBlock VendorCardEmail;
    private TextBlock VendorCardPhone;
    private TextBlock VendorCardTax;
    private ItemsControl LinesItems;
    private CheckBox ApplyGstBox;
    private CheckBox ApplyQstBox;
    private TextBlock SubtotalText;
    private TextBlock GstText;
    private TextBlock QstText;
    private TextBlock TotalText;
    private TextBox NotesBox;
    private TextBlock StatusText;

    /// <summary>
    /// Creates a fresh NameScope, builds the tree into it, then attaches it to the view; Complete
    /// is called last, so every Named registration made by the Build methods has to happen before
    /// it.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Margin = new Thickness(24, 18)
        };
        Content = root;

        root.Children.Add(BuildHeader(scope));
        root.Children.Add(BuildSummary(scope));
        root.Children.Add(BuildBody(scope));

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    /// <summary>
    /// Returns the title row for root row 0: the heading plus CountText on the left, and a wrapping
    /// strip of filter, report and new-bill buttons on the right.
    /// </summary>
    private Control BuildHeader(INameScope scope)
    {
        // "Auto,*" lets the title take its natural width while the button strip gets the rest and
        // wraps onto more lines when the pane is narrow.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(0, 0, 0, 12)
        };
        // Row placement is set inside each builder, so the order in which InitializeComponent adds
        // the three parts does not decide where they appear.
        Grid.SetRow(header, 0);

        var title = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        var heading = new TextBlock { Text = "Factures fournisseurs" };
        heading.Classes.Add("h1");
        title.Children.Add(heading);

        // Bottom alignment with a 4-pixel bottom margin sets the smaller count text on the lower
        // edge of the h1 heading.
        CountText = Named(scope, "CountText", new TextBlock
        {
            Foreground = Resource("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 4)
        });
        title.Children.Add(CountText);
        header.Children.Add(title);

        // WrapPanel rather than StackPanel, so the eight buttons reflow instead of being clipped
        // when column 1 is narrower than their combined width.
        var actions = new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(14, 0, 0, 0)
        };
        Grid.SetColumn(actions, 1);

        // Only the "Toutes" filter starts with the "primary" class; the other three filters pass
        // null and get no class. Each filter button is kept in a field, unlike the report buttons
        // below.
        FilterAllBtn = Named(scope, "FilterAllBtn", ActionButton("Toutes", "primary", OnFilterAll));
        // Padding is set after construction because ActionButton takes no padding argument; the
        // four filter chips share 12×6 while the other buttons keep their style's padding.
        FilterAllBtn.Padding = new Thickness(12, 6);
        actions.Children.Add(FilterAllBtn);

        FilterPendingBtn = Named(scope, "FilterPendingBtn", ActionButton("📥 À approuver", null, OnFilterPending));
        FilterPendingBtn.Padding = new Thickness(12, 6);
        actions.Children.Add(FilterPendingBtn);

        FilterOverdueBtn = Named(scope, "FilterOverdueBtn", ActionButton("⚠ En retard", null, OnFilterOverdue));
        FilterOverdueBtn.Padding = new Thickness(12, 6);
        actions.Children.Add(FilterOverdueBtn);

        FilterPaidBtn = Named(scope, "FilterPaidBtn", ActionButton("✓ Payées", null, OnFilterPaid));
        FilterPaidBtn.Padding = new Thickness(12, 6);
        actions.Children.Add(FilterPaidBtn);

        // The report and template buttons are local only: they are not registered in the scope,
        // and nothing but their Click handler and tooltip refers to them.
        var aging = ActionButton("📊 Vieillissement", "ghost", OnOpenAging);
        ToolTip.SetTip(aging, "Âge des comptes à payer par fournisseur (PDF, Excel)");
        actions.Children.Add(aging);

        var spending = ActionButton("📈 Dépenses par catégorie", "ghost", OnOpenSpending);
        ToolTip.SetTip(spending, "Achats par compte de dépense (12, 6, 3 derniers mois)");
        actions.Children.Add(spending);

        var recurring = ActionButton("📅 Modèles récurrents", "ghost", OnOpenRecurring);
        ToolTip.SetTip(recurring, "Factures fournisseurs récurrentes (loyer, internet, etc.)");
        actions.Children.Add(recurring);

        // The new-bill button is added last, so it sits at the right end of the strip, or at the
        // end of the last line once the strip wraps.
        actions.Children.Add(ActionButton("+ Nouvelle facture", "primary", OnNew));

        header.Children.Add(actions);
        return header;
    }

    /// <summary>
    /// Returns the totals strip for root row 1: four equal cards, each holding a caption and a
    /// large value text that starts at zero.
    /// </summary>
    private Control BuildSummary(INameScope scope)
    {
        // "*,*,*,*" splits the width evenly; on a 1000-pixel strip each column gets 250 pixels
        // before card margins.
        var strip = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            Margin = new Thickness(0, 0, 0, 14)
        };
        Grid.SetRow(strip, 1);

        TotalDueText = Named(scope, "TotalDueText", SummaryValue("0,00 $"));
        TotalDueText.Foreground = Resource("BrandPrimaryBrush");
        // The first card has no left margin and the last has no right margin, so the strip's outer
        // edges line up with the header and body; inner gaps come from the 8 and 4 margins.
        strip.Children.Add(SummaryCard(0, new Thickness(0, 0, 8, 0), "TOTAL À PAYER", TotalDueText));

        OverdueText = Named(scope, "OverdueText", SummaryValue("0,00 $"));
        OverdueText.Foreground = Resource("DangerBrush");
        strip.Children.Add(SummaryCard(1, new Thickness(4, 0), "EN RETARD", OverdueText));

        UpcomingText = Named(scope, "UpcomingText", SummaryValue("0,00 $"));
        // The upcoming card is the only one with a literal colour instead of a theme resource, and
        // the open-count card keeps the default foreground.
        UpcomingText.Foreground = Brush.Parse("#E67E22");
        strip.Children.Add(SummaryCard(2, new Thickness(4, 0), "ÉCHÉANCE 7 JOURS", UpcomingText));

        OpenCountText = Named(scope, "OpenCountText", SummaryValue("0"));
        strip.Children.Add(SummaryCard(3, new Thickness(8, 0, 0, 0), "FACTURES OUVERTES", OpenCountText));

        return strip;
    }

    /// <summary>
    /// Returns root row 2: the bill list in a fixed 450-pixel column and the document sheet filling
    /// the remaining width.
    /// </summary>
    private Control BuildBody(INameScope scope)
    {
        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("450,*") };
        Grid.SetRow(body, 2);

        body.Children.Add(BuildBillList(scope));
        body.Children.Add(BuildDocument(scope));

        return body;
    }

    /// <summary>
    /// Returns the left panel: a 36-pixel column-title bar above a scrolling ListBox of bills,
    /// wrapped in a rounded white border.
    /// </summary>
    private Control BuildBillList(INameScope scope)
    {
        // Fixed widths of 140, 84, 92 and 84 (400 pixels in total) for the number, date, total and
        // status titles.
        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("140,84,92,84") };

        var number = Label("N°");
        number.Margin = new Thickness(12, 0);
        number.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(number, 0);
        columns.Children.Add(number);

        var date = Label("DATE");
        date.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(date, 1);
        columns.Children.Add(date);

        var total = Label("TOTAL");
        total.VerticalAlignment = VerticalAlignment.Center;
        total.HorizontalAlignment = HorizontalAlignment.Right;
        total.Margin = new Thickness(0, 0, 8, 0);
        Grid.SetColumn(total, 2);
        columns.Children.Add(total);

        var status = Label("STATUT");
        status.VerticalAlignment = VerticalAlignment.Center;
        status.Margin = new Thickness(0, 0, 8, 0);
        Grid.SetColumn(status, 3);
        columns.Children.Add(status);

        // A bottom-only border of 1 draws a single separator line between the title bar and the
        // list.
        var columnHeader = new Border
        {
            Background = TintBrush,
            BorderBrush = Resource("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = columns
        };
        Grid.SetRow(columnHeader, 0);

        BillsList = Named(scope, "BillsList", new ListBox
        {
            Background = ClearBrush,
            BorderThickness = new Thickness(0)
        });
        // SelectionChanged fires for any item the user selects in this list, including vendor
        // header rows.
        BillsList.SelectionChanged += OnSelectionChanged;
        // Two type-keyed templates let one list hold both kinds of items: a VendorHeaderItem is
        // drawn by BuildGroupHeader and a VendorBillItem by BuildBillRow. Both lambdas ignore
        // their arguments, so each row gets its data only through the DataContext of its generated
        // container.
        BillsList.DataTemplates.Add(new FuncDataTemplate<VendorHeaderItem>((_, _) => BuildGroupHeader()));
        BillsList.DataTemplates.Add(new FuncDataTemplate<VendorBillItem>((_, _) => BuildBillRow()));

        var listScroller = new ScrollViewer { Content = BillsList };
        Grid.SetRow(listScroller, 1);

        // "36,*" fixes the title bar height and gives the scrolling list the rest of the panel.
        var layout = new Grid { RowDefinitions = new RowDefinitions("36,*") };
        layout.Children.Add(columnHeader);
        layout.Children.Add(listScroller);

        // The 14-pixel right margin is the gap between the list panel and the document scroller in
        // the next column.
        var panel = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            BorderBrush = Resource("BorderBrush"),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 14, 0),
            Child = layout
        };
        Grid.SetColumn(panel, 0);
        return panel;
    }

    /// <summary>
    /// Returns the right pane: a white page holding the sheet sections in print order, inside a
    /// scroller with a coloured background. The order of the Children.Add calls is the order in
    /// which the sections appear from top to bottom.
    /// </summary>
    private Control BuildDocument(INameScope scope)
    {
        var sheet = new StackPanel
        {
            Margin = new Thickness(44, 38),
            Spacing = 22
        };

        sheet.Children.Add(BuildSheetHeader(scope));
        // A 2-pixel rule under the sheet header. The −6 top margin pulls it up, so the gap above
        // it is 16 pixels (22 − 6) while the next section still sits 22 below.
        sheet.Children.Add(new Border
        {
            Height = 2,
            Background = InkBrush,
            Margin = new Thickness(0, -6, 0, 0)
        });
        sheet.Children.Add(BuildOptionsRow(scope));
        sheet.Children.Add(BuildVendorBlock(scope));
        sheet.Children.Add(BuildLinesTable(scope));
        sheet.Children.Add(BuildLinesFooter(scope));
        sheet.Children.Add(BuildTotals(scope));
        sheet.Children.Add(BuildNotes(scope));

        // StatusText is hidden at construction and carries the "error" class; it sits just above
        // the footer buttons.
        StatusText = Named(scope, "StatusText", new TextBlock { IsVisible = false });
        StatusText.Classes.Add("error");
        sheet.Children.Add(StatusText);

        sheet.Children.Add(BuildFooterActions());

        // The page stretches with the pane but is capped at 820 pixels wide; the drop shadow,
        // border and outer margins set it apart from the scroller background.
        var page = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(14, 10, 14, 24),
            MaxWidth = 820,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            BorderBrush = Brush.Parse("#D7DEE6"),
            BorderThickness = new Thickness(1),
            Effect = new DropShadowEffect
            {
                Color = Color.Parse("#33000000"),
                BlurRadius = 24,
                OffsetX = 0,
                OffsetY = 6
            },
            Child = sheet
        };

        var scroller = new ScrollViewer
        {
            Background = Brush.Parse("#E8EDF2"),
            Content = page
        };
        Grid.SetColumn(scroller, 1);
        return scroller;
    }

    /// <summary>
    /// Returns the three-column sheet header: an optional logo, the company block and the document
    /// block with number and dates. With "Auto,*,Auto", the company block absorbs all spare width.
    /// </summary>
    private Control BuildSheetHeader(INameScope scope)
    {
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        // The logo starts hidden, and its Auto column then collapses to zero width; Uniform
        // stretch keeps the image's aspect ratio inside the 78×78 box.
        SheetLogo = Named(scope, "SheetLogo", new Image
        {
            Width = 78,
            Height = 78,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 18, 0),
            Stretch = Stretch.Uniform,
            IsVisible = false
        });
        Grid.SetColumn(SheetLogo, 0);
        header.Children.Add(SheetLogo);

        var company = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            Spacing = 1
        };
        Grid.SetColumn(company, 1);

        CoName = Named(scope, "CoName", new TextBlock
        {
            Text = "Entreprise Exemple inc.",
            FontSize = 20,
            FontWeight = FontWeight.Bold,
            Foreground = InkBrush
        });
        company.Children.Add(CoName);

        // Address, city, contact and tax lines start empty; an empty TextBlock still takes up a
        // line's height in the StackPanel.
        CoAddr = Named(scope, "CoAddr", new TextBlock { FontSize = 11, Foreground = MutedBrush });
        company.Children.Add(CoAddr);

        CoCity = Named(scope, "CoCity", new TextBlock { FontSize = 11, Foreground = MutedBrush });
        company.Children.Add(CoCity);

        CoContact = Named(scope, "CoContact", new TextBlock { FontSize = 11, Foreground = MutedBrush });
        company.Children.Add(CoContact);

        CoTax = Named(scope, "CoTax", new TextBlock
        {
            FontSize = 10,
            Foreground = MutedBrush,
            Margin = new Thickness(0, 2, 0, 0)
        });
        company.Children.Add(CoTax);

        header.Children.Add(company);

        // MinWidth 220 keeps the right-aligned title and date rows from being squeezed when the
        // company block grows.
        var document = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Right,
            MinWidth = 220
        };
        Grid.SetColumn(document, 2);

        document.Children.Add(new TextBlock
        {
            Text = "FACTURE FOURNISSEUR",
            FontSize = 22,
            FontWeight = FontWeight.Bold,
            Foreground = InkBrush,
            HorizontalAlignment = HorizontalAlignment.Right
        });

        // Only a bottom border and a background from ClearBrush, so the number reads as an
        // underlined field on the page; the "N° auto" placeholder shows only while the text is
        // empty.
        NumberBox = Named(scope, "NumberBox", new TextBox
        {
            PlaceholderText = "N° auto",
            HorizontalAlignment = HorizontalAlignment.Right,
            MinWidth = 160,
            TextAlignment = TextAlignment.Right,
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(2),
            Background = ClearBrush
        });
        document.Children.Add(NumberBox);

        IssueDatePicker = Named(scope, "IssueDatePicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Right });
        // The two trailing spaces in each caption are the only gap between the caption and its
        // picker, because DateRow adds no margin between its columns.
        document.Children.Add(DateRow("Date  ", IssueDatePicker, new Thickness(0, 8, 0, 0)));

        DueDatePicker = Named(scope, "DueDatePicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Right });
        document.Children.Add(DateRow("Échéance  ", DueDatePicker, new Thickness(0, 4, 0, 0)));

        header.Children.Add(document);
        return header;
    }

    /// <summary>
    /// Returns a row with an empty star column 0 that pushes the currency selector and status combo
    /// to the right edge.
    /// </summary>
    private Control BuildOptionsRow(INameScope scope)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };

        var currency = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(currency, 1);
        currency.Children.Add(FieldCaption("Devise"));

        // Three fixed currencies; SelectedIndex 0 makes the first, "CAD", the default for a new
        // sheet.
        CurrencyBox = Named(scope, "CurrencyBox", new ComboBox { Width = 90 });
        CurrencyBox.Items.Add(new ComboBoxItem { Content = "CAD" });
        CurrencyBox.Items.Add(new ComboBoxItem { Content = "USD" });
        CurrencyBox.Items.Add(new ComboBoxItem { Content = "EUR" });
        CurrencyBox.SelectedIndex = 0;
        currency.Children.Add(CurrencyBox);
        row.Children.Add(currency);

        // Each status item carries an English key in Tag and a French label in Content, so code
        // can read the key without parsing the display text. No item is selected here, so
        // SelectedIndex stays −1 until something sets it.
        StatusCombo = Named(scope, "StatusCombo", new ComboBox { Width = 180 });
        Grid.SetColumn(StatusCombo, 2);
        StatusCombo.Items.Add(new ComboBoxItem { Tag = "Draft", Content = "📝 Brouillon" });
        StatusCombo.Items.Add(new ComboBoxItem { Tag = "Pending", Content = "📥 À approuver" });
        StatusCombo.Items.Add(new ComboBoxItem { Tag = "Approved", Content = "✅ Approuvée" });
        StatusCombo.Items.Add(new ComboBoxItem { Tag = "Paid", Content = "✓ Payée" });
        StatusCombo.Items.Add(new ComboBoxItem { Tag = "Disputed", Content = "⚠ Contestée" });
        row.Children.Add(StatusCombo);

        return row;
    }

    /// <summary>
    /// Returns the tinted "FACTURÉ PAR" box: the vendor search picker on top and, below it, a
    /// two-column card of vendor details.
    /// </summary>
    private Control BuildVendorBlock(INameScope scope)
    {
        var block = new StackPanel { Spacing = 8 };

        block.Children.Add(new TextBlock
        {
            Text = "FACTURÉ PAR",
            FontSize = 9,
            FontWeight = FontWeight.Bold,
            Foreground = MutedBrush,
            LetterSpacing = 2
        });

        // PartyPicker is given PartyKind.Vendor; only its placeholder and stretch alignment are
        // set here.
        VendorPicker = Named(scope, "VendorPicker", new PartyPicker
        {
            Kind = PartyKind.Vendor,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = "Chercher un fournisseur (nom, numéro, ville, téléphone)…"
        });
        block.Children.Add(VendorPicker);

        // The card starts hidden and has two equal columns: name, address and city on the left,
        // email, phone and tax on the right.
        VendorCard = Named(scope, "VendorCard", new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            IsVisible = false,
            Margin = new Thickness(0, 4, 0, 0)
        });

        var identity = new StackPanel { Spacing = 2 };
        Grid.SetColumn(identity, 0);
        VendorCardName = Named(scope, "VendorCardName", new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            Foreground = InkBrush
        });
        identity.Children.Add(VendorCardName);
        VendorCardAddress = Named(scope, "VendorCardAddress", new TextBlock { FontSize = 11 });
        identity.Children.Add(VendorCardAddress);
        VendorCardCity = Named(scope, "VendorCardCity", new TextBlock { FontSize = 11 });
        identity.Children.Add(VendorCardCity);
        VendorCard.Children.Add(identity);

        var contact = new StackPanel { Spacing = 2 };
        Grid.SetColumn(contact, 1);
        VendorCardEmail = Named(scope, "VendorCardEmail", new TextBlock
        {
            FontSize = 11,
            Foreground = Resource("BrandAccentBrush")
        });
        contact.Children.Add(VendorCardEmail);
        VendorCardPhone = Named(scope, "VendorCardPhone", new TextBlock { FontSize = 11 });
        contact.Children.Add(VendorCardPhone);
        VendorCardTax = Named(scope, "VendorCardTax", new TextBlock { FontSize = 11 });
        contact.Children.Add(VendorCardTax);
        VendorCard.Children.Add(contact);

        block.Children.Add(VendorCard);

        return new Border
        {
            Background = TintBrush,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(16),
            Child = block
        };
    }

    /// <summary>
    /// Returns the line-items table: a 32-pixel title bar above an ItemsControl that grows with its
    /// items, inside a rounded border.
    /// </summary>
    private Control BuildLinesTable(INameScope scope)
    {
        // "6*,64,100,100,34" gives the description all the spare width. The fifth, 34-pixel column
        // gets no title here.
        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("6*,64,100,100,34") };

        var description = new TextBlock
        {
            Text = "DESCRIPTION",
            Foreground = Brushes.White,
            Margin = new Thickness(12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            FontWeight = FontWeight.Bold
        };
        Grid.SetColumn(description, 0);
        columns.Children.Add(description);

        var quantity = LineColumnTitle("QTÉ", HorizontalAlignment.Center);
        Grid.SetColumn(quantity, 1);
        columns.Children.Add(quantity);

        var unitPrice = LineColumnTitle("PRIX UN.", HorizontalAlignment.Center);
        Grid.SetColumn(unitPrice, 2);
        columns.Children.Add(unitPrice);

        var lineTotal = LineColumnTitle("TOTAL", HorizontalAlignment.Right);
        lineTotal.Margin = new Thickness(0, 0, 10, 0);
        Grid.SetColumn(lineTotal, 3);
        columns.Children.Add(lineTotal);

        // Only the top corners are rounded, so the bar fits the top of the outer border while the
        // items below stay square.
        var titleBar = new Border
        {
            Background = InkBrush,
            CornerRadius = new CornerRadius(6, 6, 0, 0),
            Child = columns
        };
        Grid.SetRow(titleBar, 0);

        // The lambda's scope parameter shadows the method's own scope, so BuildLineRow receives
        // the scope the template supplies for that row, not the view's.
        LinesItems = Named(scope, "LinesItems", new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<VendorBillLineRow>((line, scope) => BuildLineRow(line, scope))
        });
        Grid.SetRow(LinesItems, 1);

        // "32,Auto" sizes the items row to its content, so the table's height follows the number
        // of lines.
        var table = new Grid { RowDefinitions = new RowDefinitions("32,Auto") };
        table.Children.Add(titleBar);
        table.Children.Add(LinesItems);

        return new Border
        {
            BorderBrush = Resource("BorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Child = table
        };
    }

    /// <summary>
    /// Returns the row under the table: the add-line button on the left and the two tax check boxes
    /// pushed right by the star column.
    /// </summary>
    private Control BuildLinesFooter(INameScope scope)
    {
        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var addLine = ActionButton("+ Ajouter une ligne", "ghost", OnAddLine);
        Grid.SetColumn(addLine, 0);
        footer.Children.Add(addLine);

        var taxes = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(taxes, 2);

        // Both check boxes start unchecked; the percentages in their captions are text only and
        // are not used in any calculation here.
        ApplyGstBox = Named(scope, "ApplyGstBox", new CheckBox { Content = "TPS 5%" });
        taxes.Children.Add(ApplyGstBox);
        ApplyQstBox = Named(scope, "ApplyQstBox", new CheckBox { Content = "TVQ 9,975%" });
        taxes.Children.Add(ApplyQstBox);

        footer.Children.Add(taxes);
        return footer;
    }

    /// <summary>
    /// Returns the right-aligned totals box: subtotal, the two tax amounts, a thin rule and the
    /// grand total in HighlightBrush, all starting at "0,00 $".
    /// </summary>
    private Control BuildTotals(INameScope scope)
    {
        var rows = new StackPanel { Spacing = 6 };

        // TotalValue creates a new TextBlock on each call, and TotalRow moves that block into its
        // row's grid, so every row gets its own value control.
        SubtotalText = Named(scope, "SubtotalText", TotalValue());
        SubtotalText.FontWeight = FontWeight.SemiBold;
        rows.Children.Add(TotalRow("Sous-total", SubtotalText));

        GstText = Named(scope, "GstText", TotalValue());
        rows.Children.Add(TotalRow("TPS (5%)", GstText));

        QstText = Named(scope, "QstText", TotalValue());
        rows.Children.Add(TotalRow("TVQ (9,975%)", QstText));

        rows.Children.Add(new Border
        {
            Height = 1,
            Background = Brush.Parse("#33FFFFFF"),
            Margin = new Thickness(0, 4)
        });

        var grandTotal = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var grandLabel = new TextBlock
        {
            Text = "TOTAL À PAYER",
            Foreground = HighlightBrush,
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(grandLabel, 0);
        grandTotal.Children.Add(grandLabel);

        TotalText = Named(scope, "TotalText", new TextBlock
        {
            Text = "0,00 $",
            Foreground = HighlightBrush,
            FontSize = 22,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right
        });
        Grid.SetColumn(TotalText, 1);
        grandTotal.Children.Add(TotalText);
        rows.Children.Add(grandTotal);

        // MinWidth 320 keeps the box from shrinking to its widest amount.
        return new Border
        {
            Background = InkBrush,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(20, 14),
            HorizontalAlignment = HorizontalAlignment.Right,
            MinWidth = 320,
            Child = rows
        };
    }

    /// <summary>
    /// Returns the notes caption and a multi-line box. AcceptsReturn lets Enter insert line breaks,
    /// and the fixed 70-pixel height keeps the sheet layout stable however much is typed.
    /// </summary>
    private Control BuildNotes(INameScope scope)
    {
        var notes = new StackPanel();
        notes.Children.Add(Label("NOTES"));

        NotesBox = Named(scope, "NotesBox", new TextBox
        {
            AcceptsReturn = true,
            Height = 70,
            TextWrapping = TextWrapping.Wrap,
            PlaceholderText = "Notes internes (non imprimées)"
        });
        notes.Children.Add(NotesBox);

        return notes;
    }

    /// <summary>
    /// Returns the sheet's action buttons. None are named or stored in fields; they interact only
    /// through their Click handlers.
    /// </summary>
    private Control BuildFooterActions()
    {
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        actions.Children.Add(ActionButton("💾 Enregistrer", "primary", OnSave));
        actions.Children.Add(ActionButton("💰 Paiements", "ghost", OnPay));

        var credits = ActionButton("✅ Crédits", "ghost", OnCredits);
        ToolTip.SetTip(credits, "Crédit reçu du fournisseur sur cette facture (retour, escompte)");
        actions.Children.Add(credits);

        var delete = ActionButton("🗑 Supprimer", "ghost", OnDelete);
        // Only the delete button overrides its foreground, with the theme's danger brush.
        delete.Foreground = Resource("DangerBrush");
        actions.Children.Add(delete);

        return actions;
    }

    /// <summary>
    /// Places a bordered card in the given strip column, with the caption on top and the value
    /// below. The value is added as a child, so a given TextBlock can be in only one card.
    /// </summary>
    private static Border SummaryCard(int column, Thickness margin, string label, TextBlock value)
    {
        var card = new Border
        {
            Margin = margin,
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            BorderBrush = Resource("BorderBrush"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16),
            Child = new StackPanel { Children = { Label(label), value } }
        };
        Grid.SetColumn(card, column);
        return card;
    }

    private static TextBlock SummaryValue(string text) => new TextBlock
    {
        Text = text,
        FontSize = 22,
        FontWeight = FontWeight.Bold
    };

    /// <summary>
    /// Returns a two-column grid with an Auto caption and the picker in the star column. It moves
    /// the picker by setting its Grid.Column, so the picker must not already have a parent.
    /// </summary>
    private static Grid DateRow(string caption, DatePicker picker, Thickness margin)
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = margin
        };

        var label = FieldCaption(caption);
        Grid.SetColumn(label, 0);
        row.Children.Add(label);

        Grid.SetColumn(picker, 1);
        row.Children.Add(picker);

        return row;
    }

    private static TextBlock FieldCaption(string text) => new TextBlock
    {
        Text = text,
        FontSize = 11,
        VerticalAlignment = VerticalAlignment.Center,
        Foreground = MutedBrush
    };

    private static TextBlock LineColumnTitle(string text, HorizontalAlignment alignment) => new TextBlock
    {
        Text = text,
        Foreground = Brushes.White,
        VerticalAlignment = VerticalAlignment.Center,
        FontSize = 10,
        FontWeight = FontWeight.Bold,
        HorizontalAlignment = alignment
    };

    /// <summary>
    /// Creates the white right-aligned amount text for one totals row, starting at "0,00 $".
    /// </summary>
    private static TextBlock TotalValue() => new TextBlock
    {
        Text = "0,00 $",
        Foreground = Brushes.White,
        FontSize = 13,
        HorizontalAlignment = HorizontalAlignment.Right
    };

    /// <summary>
    /// Returns a caption/amount grid: the "*" caption column takes the spare width and the Auto
    /// amount column hugs the right edge. It sets the amount's column before adding it.
    /// </summary>
    private static Grid TotalRow(string caption, TextBlock value)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var label = new TextBlock
        {
            Text = caption,
            Foreground = TotalsLabelBrush,
            FontSize = 12
        };
        Grid.SetColumn(label, 0);
        row.Children.Add(label);

        Grid.SetColumn(value, 1);
        row.Children.Add(value);

        return row;
    }

    /// <summary>
    /// Returns a TextBlock styled only through the "label" class, used for list column titles,
    /// summary-card captions and the notes caption.
    /// </summary>
    private static TextBlock Label(string text)
    {
        var label = new TextBlock { Text = text };
        label.Classes.Add("label");
        return label;
    }

    /// <summary>
    /// Creates a button and subscribes onClick once per call. A null styleClass leaves the button
    /// with no class, which is how three of the filter buttons are built.
    /// </summary>
    private static Button ActionButton(string content, string styleClass, EventHandler<RoutedEventArgs> onClick)
    {
        var button = new Button { Content = content };
        if (styleClass != null)
            button.Classes.Add(styleClass);
        button.Click += onClick;
        return button;
    }

    /// <summary>
    /// Sets the control's Name and registers it in the given scope under the same string, then
    /// returns the control so it can be assigned to a field inline. Each name has to be unique
    /// within the scope.
    /// </summary>
    private static T Named<T>(INameScope scope, string name, T control) where T : StyledElement
    {
        control.Name = name;
        scope.Register(name, control);
        return control;
    }

    /// <summary>
    /// Reads a theme resource once, for the current theme variant. The brush is assigned as a fixed
    /// value and not kept in sync with later changes. The result is null when there is no running
    /// Application, when the key is absent, or when the value is not an IBrush, and callers assign
    /// that null as it is.
    /// </summary>
    private static IBrush Resource(string key)
    {
        var app = Application.Current;
        if (app != null && app.TryGetResource(key, app.ActualThemeVariant, out var value))
            return value as IBrush;
        return null;
    }
}
