/*
 * Builds the entire invoices screen in code and sets it as the view's content. The screen has a
 * header with a count, filter buttons and actions; a fixed-width left column with search, the
 * invoice list and a pager; and a scrollable invoice sheet on the right. The sheet holds the
 * company block, dates, status, customer, references, ship-to, the lines editor, tax options,
 * totals, terms, notes, custom fields and document buttons. Each interactive control is wired to a
 * handler of this partial class. Controls needed later get a name in a private name scope, which
 * is attached to the view and completed at the very end, so every named control must be created
 * before those final two lines.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class InvoicesView : UserControl
    {
        /// <summary>
        /// Creates every control of the view, wires the event handlers and replaces Content with
        /// the new tree. Looking up a control by name on this view finds nothing until the last two
        /// lines attach and complete the scope built here.
        /// </summary>
        private void BuildLayout()
        {
            // Collects every control passed through Named below. The scope stays detached from the
            // view until the end of the method, so the registrations build up without being
            // visible to lookups.
            var nameScope = new NameScope();

            // Sets the control's Name, registers it under the same name and returns it unchanged,
            // so it can wrap an object initializer inline. NameScope.Register refuses a second,
            // different control under a name already used, and it refuses any registration once
            // Complete has run. Names must therefore be unique within this method, and every call
            // must come before the end. Each call here is made on a freshly created control,
            // before it has a parent.
            T Named<T>(T control, string name) where T : Control
            {
                control.Name = name;
                nameScope.Register(name, control);
                return control;
            }

            // Binds the property to the resource lookup observable instead of assigning a value
            // once. The value resolves through the control's resource chain after it joins the
            // tree, and it is pushed again whenever the resources it can see change. The bound
            // brushes therefore follow theme or resource changes, while the literal brushes below
            // do not.
            void BindResource(Control target, AvaloniaProperty property, string key)
            {
                target.Bind(property, target.GetResourceObservable(key));
            }

            // Returns a TextBlock with the "label" style class, so any style selecting that class
            // applies. Several callers then set Margin or alignment locally, and a local value
            // takes precedence over one coming from a style.
            TextBlock LabelText(string text)
            {
                var label = new TextBlock { Text = text };
                label.Classes.Add("label");
                return label;
            }

            // Brush values are ARGB, with the high byte as alpha. The transparent brush below has
            // alpha 00, so its RGB bytes have no visible effect. Immutable brushes can be shared,
            // which is why each one here is a single instance reused by many controls.
            var white = new ImmutableSolidColorBrush(0xFFFFFFFF);
            var transparent = new ImmutableSolidColorBrush(0x00FFFFFF);
            var navy = new ImmutableSolidColorBrush(0xFF14233D);
            var muted = new ImmutableSolidColorBrush(0xFF5A6675);
            var paleBackground = new ImmutableSolidColorBrush(0xFFF4F6F8);
            var totalsCaption = new ImmutableSolidColorBrush(0xFFA8B5C7);
            var gold = new ImmutableSolidColorBrush(0xFFFFD46A);

            // Row 0 is Auto, so the header takes only its desired height; row 1 is star-sized and
            // gives the body all remaining height. The 24/18 margin insets the whole screen.
            var rootGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(24, 18, 24, 18)
            };
            // Assigning Content replaces whatever the UserControl held before, so the tree built
            // here becomes the view's only visual content.
            Content = rootGrid;

            // Header: title, count, filters and actions
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 14)
            };
            // The header sits in the Auto row; its columns give the title panel the flexible width
            // and the action buttons only the width they need.
            Grid.SetRow(headerGrid, 0);
            rootGrid.Children.Add(headerGrid);

            var titlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            // No column is set, so the title panel falls into column 0, the star column.
            headerGrid.Children.Add(titlePanel);

            var title = new TextBlock { Text = "Factures" };
            title.Classes.Add("h1");
            titlePanel.Children.Add(title);

            // Starts with no text. The bottom alignment with a 4-pixel bottom margin sets the
            // smaller count low beside the larger "h1" title.
            var countText = Named(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 4)
            }, "CountText");
            // Takes its colour from the "TextSecondaryBrush" resource through the binding, so it
            // tracks resource changes.
            BindResource(countText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            titlePanel.Children.Add(countText);

            var actions = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 1 is Auto, so the actions keep their natural width and the title takes
            // whatever is left.
            Grid.SetColumn(actions, 1);
            headerGrid.Children.Add(actions);

            // At build time only this filter button carries the "primary" class, while the other
            // three filter buttons do not. All four filter buttons are named, so they can be found
            // by name later; the Échéances and new-invoice buttons below are not named.
            var filterAllBtn = Named(new Button { Content = "Toutes", Padding = new Thickness(12, 6, 12, 6) }, "FilterAllBtn");
            filterAllBtn.Classes.Add("primary");
            filterAllBtn.Click += OnFilterAll;
            actions.Children.Add(filterAllBtn);

            var filterDraftBtn = Named(new Button { Content = "📝 Brouillons", Padding = new Thickness(12, 6, 12, 6) }, "FilterDraftBtn");
            filterDraftBtn.Click += OnFilterDraft;
            actions.Children.Add(filterDraftBtn);

            var filterOverdueBtn = Named(new Button { Content = "⚠ En retard", Padding = new Thickness(12, 6, 12, 6) }, "FilterOverdueBtn");
            filterOverdueBtn.Click += OnFilterOverdue;
            actions.Children.Add(filterOverdueBtn);

            var filterPaidBtn = Named(new Button { Content = "✓ Payées", Padding = new Thickness(12, 6, 12, 6) }, "FilterPaidBtn");
            filterPaidBtn.Click += OnFilterPaid;
            actions.Children.Add(filterPaidBtn);

            // Unnamed, so it cannot be found by name lookup; only its Click handler connects it to
            // the rest of the class.
            var echeancesBtn = new Button { Content = "📅 Échéances", Padding = new Thickness(12, 6, 12, 6) };
            echeancesBtn.Click += OnOpenEcheances;
            actions.Children.Add(echeancesBtn);

            var newBtn = new Button { Content = "+ Nouvelle facture" };
            newBtn.Classes.Add("primary");
            newBtn.Click += OnNew;
            actions.Children.Add(newBtn);

            // Body: invoice list and invoice sheet
            var bodyGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("340,*") };
            // Body columns are "340,*": the invoice list keeps a fixed 340-pixel width, and the
            // invoice sheet gets all remaining width as the window resizes.
            Grid.SetRow(bodyGrid, 1);
            rootGrid.Children.Add(bodyGrid);

            // The 14-pixel right margin separates the list card from the sheet column. The white
            // background is fixed, while the border colour comes from the "BorderBrush" resource
            // below.
            var listCard = new Border
            {
                Background = white,
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 14, 0)
            };
            Grid.SetColumn(listCard, 0);
            BindResource(listCard, Border.BorderBrushProperty, "BorderBrush");
            bodyGrid.Children.Add(listCard);

            // Rows are "36,Auto,*,Auto": a fixed 36-pixel column header, the search box at its own
            // height, the scrolling list filling the rest, and the pager at the bottom at its own
            // height.
            var listGrid = new Grid { RowDefinitions = new RowDefinitions("36,Auto,*,Auto") };
            listCard.Child = listGrid;

            // Only the bottom edge has thickness, so the header reads as a strip separated from
            // the search box by a single line.
            var listHeader = new Border
            {
                Background = paleBackground,
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            Grid.SetRow(listHeader, 0);
            BindResource(listHeader, Border.BorderBrushProperty, "BorderBrush");
            listGrid.Children.Add(listHeader);

            var listHeaderGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(18, 0, 18, 0)
            };
            listHeader.Child = listHeaderGrid;

            // Margin is reset to zero to cancel any label-style margin, and the centre alignment
            // keeps the caption vertically centred in the fixed 36-pixel row.
            var numberHeader = LabelText("N° · CLIENT");
            numberHeader.Margin = new Thickness(0);
            numberHeader.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(numberHeader, 0);
            listHeaderGrid.Children.Add(numberHeader);

            // Right-aligned in the Auto column so this caption lines up with the status and total
            // shown on the right side of each row.
            var statusHeader = LabelText("STATUT · TOTAL");
            statusHeader.Margin = new Thickness(0);
            statusHeader.VerticalAlignment = VerticalAlignment.Center;
            statusHeader.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(statusHeader, 1);
            listHeaderGrid.Children.Add(statusHeader);

            // Search is driven by KeyDown instead of text changes. The placeholder tells the user
            // to press Enter, so the handler decides when a search actually runs.
            var searchBox = Named(new TextBox
            {
                Margin = new Thickness(10, 8, 10, 4),
                PlaceholderText = "Rechercher (numéro, client, bon de commande) puis Entrée…"
            }, "SearchBox");
            Grid.SetRow(searchBox, 1);
            searchBox.KeyDown += OnSearchKeyDown;
            listGrid.Children.Add(searchBox);

            // Placed in the star row, so the list gets all the height that the header, search box
            // and pager do not use.
            var listScroll = new ScrollViewer();
            Grid.SetRow(listScroll, 2);
            listGrid.Children.Add(listScroll);

            // Background and border are cleared, so the list shows the white card behind it
            // instead of its own frame.
            var invoicesList = Named(new ListBox
            {
                Background = transparent,
                BorderThickness = new Thickness(0)
            }, "InvoicesList");
            invoicesList.SelectionChanged += OnSelectionChanged;
            // FuncDataTemplate<InvoiceRow> only matches items that are InvoiceRow instances. Both
            // lambda arguments are ignored: each row container gets a fresh control from
            // BuildInvoiceRow, and the item reaches that control through its DataContext, not
            // through the lambda.
            invoicesList.ItemTemplate = new FuncDataTemplate<InvoiceRow>((_, _) => BuildInvoiceRow());
            listScroll.Content = invoicesList;

            // Holds the "load more" button and the page information side by side, with 10-pixel
            // spacing, under the list.
            var pager = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Margin = new Thickness(10, 6, 10, 8)
            };
            Grid.SetRow(pager, 3);
            listGrid.Children.Add(pager);

            // Starts hidden, so it takes no space in the pager until code elsewhere makes it
            // visible.
            var loadMoreBtn = Named(new Button
            {
                Content = "Charger plus",
                IsVisible = false,
                Padding = new Thickness(12, 6, 12, 6)
            }, "LoadMoreBtn");
            loadMoreBtn.Click += OnLoadMore;
            pager.Children.Add(loadMoreBtn);

            // Empty at build time; the smaller 11-point text and secondary-brush colour keep it
            // less prominent than the list.
            var pageInfoText = Named(new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            }, "PageInfoText");
            BindResource(pageInfoText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            pager.Children.Add(pageInfoText);

            // The detail column scrolls independently of the list, and its own background colour
            // frames the white sheet card.
            var detailScroll = new ScrollViewer { Background = new ImmutableSolidColorBrush(0xFFE8EDF2) };
            Grid.SetColumn(detailScroll, 1);
            bodyGrid.Children.Add(detailScroll);

            // MaxWidth 820 caps the sheet's width on wide windows, while Stretch lets it fill
            // narrower columns. The shadow colour has alpha 0x33, so the 24-pixel blur offset 6
            // pixels down is only partly opaque.
            var sheetCard = new Border
            {
                Background = white,
                CornerRadius = new CornerRadius(4),
                Margin = new Thickness(14, 10, 14, 24),
                MaxWidth = 820,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                BorderBrush = new ImmutableSolidColorBrush(0xFFD7DEE6),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromUInt32(0x33000000),
                    BlurRadius = 24,
                    OffsetX = 0,
                    OffsetY = 6
                }
            };
            detailScroll.Content = sheetCard;

            // The 22-pixel Spacing is the gap between every section appended to the sheet below.
            // The 44/38 margin gives the inner padding of the page.
            var sheet = new StackPanel
            {
                Margin = new Thickness(44, 38, 44, 38),
                Spacing = 22
            };
            sheetCard.Child = sheet;

            // Sheet header: logo, company, document type and dates
            var sheetHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            // Columns "Auto,*,Auto" place the logo, the company block taking the flexible width,
            // and the right-hand document metadata.
            sheet.Children.Add(sheetHeader);

            // Starts hidden. An invisible control measures to zero, its 18-pixel margin included,
            // so the Auto column collapses and the company block starts at the left edge until the
            // logo is shown.
            var sheetLogo = Named(new Image
            {
                Width = 78,
                Height = 78,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 18, 0),
                Stretch = Stretch.Uniform,
                IsVisible = false
            }, "SheetLogo");
            Grid.SetColumn(sheetLogo, 0);
            sheetHeader.Children.Add(sheetLogo);

            var companyPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                Spacing = 1
            };
            Grid.SetColumn(companyPanel, 1);
            sheetHeader.Children.Add(companyPanel);

            // The company name is the only company line with a fixed starting text. The address,
            // city, contact and tax lines below start empty and wrap when they are long.
            companyPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "CyreNex inc.",
                FontSize = 20,
                FontWeight = FontWeight.Bold,
                Foreground = navy
            }, "CoName"));

            companyPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11,
                Foreground = muted
            }, "CoAddr"));

            companyPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11,
                Foreground = muted
            }, "CoCity"));

            companyPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11,
                Foreground = muted
            }, "CoContact"));

            companyPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 10,
                Foreground = muted,
                Margin = new Thickness(0, 2, 0, 0)
            }, "CoTax"));

            // MinWidth 220 keeps the document type, number and dates column from shrinking below
            // that width, however long the company text is.
            var metaPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 220
            };
            Grid.SetColumn(metaPanel, 2);
            sheetHeader.Children.Add(metaPanel);

            metaPanel.Children.Add(Named(new TextBlock
            {
                Text = "FACTURE",
                FontSize = 30,
                FontWeight = FontWeight.Bold,
                Foreground = navy,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "DocTypeLabel"));

            // Empty apart from its placeholder. The bottom-only border and transparent background
            // make it look like an underlined field, right-aligned to match the "FACTURE" heading
            // above it.
            metaPanel.Children.Add(Named(new TextBox
            {
                PlaceholderText = "N° auto",
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 160,
                TextAlignment = TextAlignment.Right,
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(2),
                Background = transparent
            }, "NumberBox"));

            // Each date row uses "Auto,*" so the caption keeps its width and the picker is pushed
            // right. The trailing spaces in the caption text add a small gap before the picker.
            var issueDateGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Margin = new Thickness(0, 8, 0, 0)
            };
            metaPanel.Children.Add(issueDateGrid);

            var issueDateLabel = new TextBlock
            {
                Text = "Date  ",
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = muted
            };
            Grid.SetColumn(issueDateLabel, 0);
            issueDateGrid.Children.Add(issueDateLabel);

            // Named so the issue date can be read and set through the name scope. The due date
            // picker below follows the same pattern.
            var issueDatePicker = Named(new DatePicker { HorizontalAlignment = HorizontalAlignment.Right }, "IssueDatePicker");
            Grid.SetColumn(issueDatePicker, 1);
            issueDateGrid.Children.Add(issueDatePicker);

            var dueDateGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Margin = new Thickness(0, 4, 0, 0)
            };
            metaPanel.Children.Add(dueDateGrid);

            var dueDateLabel = new TextBlock
            {
                Text = "Échéance  ",
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = muted
            };
            Grid.SetColumn(dueDateLabel, 0);
            dueDateGrid.Children.Add(dueDateLabel);

            var dueDatePicker = Named(new DatePicker { HorizontalAlignment = HorizontalAlignment.Right }, "DueDatePicker");
            Grid.SetColumn(dueDatePicker, 1);
            dueDateGrid.Children.Add(dueDatePicker);

            // Draws a 2-pixel rule under the header. The -6 top margin pulls it into the 22-pixel
            // StackPanel spacing, so the gap above it is 22 - 6 = 16 pixels, while the next
            // section still gets the full 22.
            sheet.Children.Add(new Border
            {
                Height = 2,
                Background = navy,
                Margin = new Thickness(0, -6, 0, 0)
            });

            // Currency, status and form title
            var statusRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
            // Columns "*,Auto,Auto". The empty star column pushes the currency and status controls
            // to the right edge.
            sheet.Children.Add(statusRow);

            var currencyPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetColumn(currencyPanel, 1);
            statusRow.Children.Add(currencyPanel);

            currencyPanel.Children.Add(new TextBlock
            {
                Text = "Devise",
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = muted
            });

            // Items are ComboBoxItem objects, so SelectedItem is a ComboBoxItem and the code text
            // is in its Content. SelectedIndex 0 makes CAD the starting currency.
            var currencyBox = Named(new ComboBox { Width = 90 }, "CurrencyBox");
            currencyBox.Items.Add(new ComboBoxItem { Content = "CAD" });
            currencyBox.Items.Add(new ComboBoxItem { Content = "USD" });
            currencyBox.Items.Add(new ComboBoxItem { Content = "EUR" });
            currencyBox.SelectedIndex = 0;
            currencyPanel.Children.Add(currencyBox);

            // Each item's Tag holds a plain status key, and Content holds the displayed text. Code
            // reading the choice should use Tag, not the display string. The handler is attached
            // before the items are added, and no selection is made here. Any later assignment of
            // SelectedIndex or SelectedItem in code will run OnStatusChanged, just like a user
            // pick.
            var statusCombo = Named(new ComboBox { Width = 160 }, "StatusCombo");
            Grid.SetColumn(statusCombo, 2);
            statusCombo.SelectionChanged += OnStatusChanged;
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Draft", Content = "📝 Brouillon" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Sent", Content = "📤 Envoyée" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "PartiallyPaid", Content = "💰 Partielle" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Overdue", Content = "⚠ En retard" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Paid", Content = "✓ Payée" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Cancelled", Content = "⊘ Annulée" });
            statusRow.Children.Add(statusCombo);

            // No column is set, so it shares the empty star column 0. It is hidden, so it takes no
            // space until it is made visible.
            statusRow.Children.Add(Named(new TextBlock
            {
                IsVisible = false,
                Text = "Nouvelle facture"
            }, "FormTitle"));

            // Bill-to section
            var billToCard = new Border
            {
                Background = paleBackground,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16)
            };
            // The customer section is a pale rounded card with 16-pixel padding. The references
            // and ship-to cards below share the same styling.
            sheet.Children.Add(billToCard);

            var billToPanel = new StackPanel { Spacing = 8 };
            billToCard.Child = billToPanel;

            var billToHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            billToPanel.Children.Add(billToHeader);

            var billToCaption = new TextBlock
            {
                Text = "FACTURÉ À",
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = muted,
                LetterSpacing = 2,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(billToCaption, 0);
            billToHeader.Children.Add(billToCaption);

            // The "ghost" class and the small padding and font keep this shortcut visually lighter
            // than the main actions. It sits in the Auto column, right-aligned opposite the
            // caption.
            var quickNewCustomerBtn = new Button
            {
                Content = "+ Nouveau client",
                Padding = new Thickness(8, 3, 8, 3),
                FontSize = 11
            };
            Grid.SetColumn(quickNewCustomerBtn, 1);
            quickNewCustomerBtn.Click += OnQuickNewCustomer;
            quickNewCustomerBtn.Classes.Add("ghost");
            billToHeader.Children.Add(quickNewCustomerBtn);

            // The picker is configured with PartyKind.Customer and stretches across the card; it
            // is named "CustomerPicker" for later lookups.
            billToPanel.Children.Add(Named(new PartyPicker
            {
                Kind = PartyKind.Customer,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                PlaceholderText = "Chercher un client (nom, numéro, ville, téléphone)…"
            }, "CustomerPicker"));

            // Hidden at build time, so only the picker shows. The two equal "*,*" columns split
            // identity and address on the left, and contact, tax number and terms on the right.
            var clientCard = Named(new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                IsVisible = false,
                Margin = new Thickness(0, 4, 0, 0)
            }, "ClientCard");
            billToPanel.Children.Add(clientCard);

            var clientLeft = new StackPanel { Spacing = 2 };
            Grid.SetColumn(clientLeft, 0);
            clientCard.Children.Add(clientLeft);

            clientLeft.Children.Add(Named(new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                Foreground = navy
            }, "ClientCardName"));

            // Only the legal name line and the email line below take bound theme colours; the
            // other client lines keep the inherited foreground.
            var clientCardLegal = Named(new TextBlock { FontSize = 11 }, "ClientCardLegal");
            BindResource(clientCardLegal, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            clientLeft.Children.Add(clientCardLegal);

            clientLeft.Children.Add(Named(new TextBlock { FontSize = 11 }, "ClientCardAddress"));
            clientLeft.Children.Add(Named(new TextBlock { FontSize = 11 }, "ClientCardCityProv"));

            var clientRight = new StackPanel { Spacing = 2 };
            Grid.SetColumn(clientRight, 1);
            clientCard.Children.Add(clientRight);

            var clientCardEmail = Named(new TextBlock { FontSize = 11 }, "ClientCardEmail");
            BindResource(clientCardEmail, TextBlock.ForegroundProperty, "BrandAccentBrush");
            clientRight.Children.Add(clientCardEmail);

            clientRight.Children.Add(Named(new TextBlock { FontSize = 11 }, "ClientCardPhone"));
            clientRight.Children.Add(Named(new TextBlock { FontSize = 11 }, "ClientCardTaxNum"));
            clientRight.Children.Add(Named(new TextBlock
            {
                FontSize = 11,
                FontStyle = FontStyle.Italic
            }, "ClientCardTerms"));

            // References section
            var referencesCard = new Border
            {
                Background = paleBackground,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16)
            };
            sheet.Children.Add(referencesCard);

            var referencesPanel = new StackPanel { Spacing = 10 };
            referencesCard.Child = referencesPanel;

            referencesPanel.Children.Add(new TextBlock
            {
                Text = "RÉFÉRENCES",
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = muted,
                LetterSpacing = 2
            });

            // A 3×2 grid with 12-pixel column spacing and 10-pixel row spacing. Row 0 holds the
            // order number, quote number and salesperson; row 1 holds the delivery date, spanning
            // two columns, and the shipping method.
            var referencesGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                ColumnSpacing = 12,
                RowSpacing = 10
            };
            referencesPanel.Children.Add(referencesGrid);

            var customerPoPanel = new StackPanel();
            Grid.SetRow(customerPoPanel, 0);
            Grid.SetColumn(customerPoPanel, 0);
            // The MaxLength values of 60, 30 and 120 on these reference boxes cap how many
            // characters can be typed into each field.
            customerPoPanel.Children.Add(LabelText("Nº de commande du client"));
            customerPoPanel.Children.Add(Named(new TextBox
            {
                MaxLength = 60,
                PlaceholderText = "facultatif"
            }, "CustomerPoBox"));
            referencesGrid.Children.Add(customerPoPanel);

            var quoteNumberPanel = new StackPanel();
            Grid.SetRow(quoteNumberPanel, 0);
            Grid.SetColumn(quoteNumberPanel, 1);
            quoteNumberPanel.Children.Add(LabelText("Nº de soumission"));
            quoteNumberPanel.Children.Add(Named(new TextBox
            {
                MaxLength = 30,
                PlaceholderText = "facultatif"
            }, "QuoteNumberBox"));
            referencesGrid.Children.Add(quoteNumberPanel);

            var salespersonPanel = new StackPanel();
            Grid.SetRow(salespersonPanel, 0);
            Grid.SetColumn(salespersonPanel, 2);
            salespersonPanel.Children.Add(LabelText("Vendeur"));
            salespersonPanel.Children.Add(Named(new TextBox
            {
                MaxLength = 120,
                PlaceholderText = "facultatif"
            }, "SalespersonBox"));
            referencesGrid.Children.Add(salespersonPanel);

            // ColumnSpan 2 gives the delivery date row columns 0 and 1, leaving column 2 for the
            // shipping method.
            var deliveryPanel = new StackPanel();
            Grid.SetRow(deliveryPanel, 1);
            Grid.SetColumn(deliveryPanel, 0);
            Grid.SetColumnSpan(deliveryPanel, 2);
            deliveryPanel.Children.Add(LabelText("Date de livraison"));
            referencesGrid.Children.Add(deliveryPanel);

            var deliveryDateRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            deliveryPanel.Children.Add(deliveryDateRow);

            deliveryDateRow.Children.Add(Named(new DatePicker(), "DeliveryDatePicker"));

            // A compact ghost-styled "✕" next to the delivery picker, with a tooltip reading
            // "Aucune date de livraison"; its Click goes to OnClearDeliveryDate.
            var clearDeliveryBtn = new Button
            {
                Content = "✕",
                Padding = new Thickness(8, 4, 8, 4)
            };
            clearDeliveryBtn.Click += OnClearDeliveryDate;
            clearDeliveryBtn.Classes.Add("ghost");
            ToolTip.SetTip(clearDeliveryBtn, "Aucune date de livraison");
            deliveryDateRow.Children.Add(clearDeliveryBtn);

            var shippingMethodPanel = new StackPanel();
            Grid.SetRow(shippingMethodPanel, 1);
            Grid.SetColumn(shippingMethodPanel, 2);
            shippingMethodPanel.Children.Add(LabelText("Mode d'expédition"));
            shippingMethodPanel.Children.Add(Named(new TextBox
            {
                MaxLength = 120,
                PlaceholderText = "ex. camion, ramassage"
            }, "ShippingMethodBox"));
            referencesGrid.Children.Add(shippingMethodPanel);

            // Ship-to section
            var shipToCard = new Border
            {
                Background = paleBackground,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16)
            };
            // The ship-to card follows the same layout as the bill-to card: a caption on the left
            // and a ghost button on the right in a "*,Auto" header.
            sheet.Children.Add(shipToCard);

            var shipToPanel = new StackPanel { Spacing = 8 };
            shipToCard.Child = shipToPanel;

            var shipToHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            shipToPanel.Children.Add(shipToHeader);

            var shipToCaption = new TextBlock
            {
                Text = "LIVRER À (SI DIFFÉRENT DU CLIENT)",
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = muted,
                LetterSpacing = 2,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(shipToCaption, 0);
            shipToHeader.Children.Add(shipToCaption);

            var copyAddressBtn = new Button
            {
                Content = "Copier l'adresse du client",
                Padding = new Thickness(8, 3, 8, 3),
                FontSize = 11
            };
            Grid.SetColumn(copyAddressBtn, 1);
            copyAddressBtn.Click += OnCopyCustomerAddress;
            copyAddressBtn.Classes.Add("ghost");
            shipToHeader.Children.Add(copyAddressBtn);

            shipToPanel.Children.Add(Named(new TextBox
            {
                MaxLength = PageSize,
                PlaceholderText = "Nom du lieu (chantier, entrepôt, succursale)"
            }, "ShipToNameBox"));

            // AcceptsReturn lets Enter insert new lines, as the placeholder asks for one address
            // line per row. Its fixed 70-pixel height means longer text scrolls inside the box
            // instead of growing the card.
            shipToPanel.Children.Add(Named(new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 70,
                PlaceholderText = "Adresse de livraison, une ligne par rangée"
            }, "ShipToAddressBox"));

            // Lines and taxes
            sheet.Children.Add(Named(new DocumentLinesEditor(), "LinesEditor"));

            // Columns "*,Auto". Column 0 stays empty, so the tax check boxes sit at the right edge
            // under the lines editor.
            var optionsRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            sheet.Children.Add(optionsRow);

            var taxOptions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(taxOptions, 1);
            optionsRow.Children.Add(taxOptions);

            // Both boxes are created unchecked. Their captions carry fixed rates, while the named
            // GstLabel and QstLabel in the totals block below can be changed independently.
            taxOptions.Children.Add(Named(new CheckBox { Content = "TPS 5%" }, "ApplyGstBox"));
            taxOptions.Children.Add(Named(new CheckBox { Content = "TVQ 9,975%" }, "ApplyQstBox"));

            // Totals
            var totalsCard = new Border
            {
                Background = navy,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(20, 14, 20, 14),
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 320
            };
            // Right-aligned with MinWidth 320, so the totals block keeps at least that width and
            // does not stretch across the sheet.
            sheet.Children.Add(totalsCard);

            var totalsPanel = new StackPanel { Spacing = 6 };
            totalsCard.Child = totalsPanel;

            // Each totals row is a "*,Auto" grid with the caption on the left and the amount
            // right-aligned in the Auto column. The fees, tax, total, paid and balance rows below
            // repeat this pattern.
            var subtotalRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            totalsPanel.Children.Add(subtotalRow);

            var subtotalLabel = new TextBlock { Text = "Sous-total", Foreground = totalsCaption, FontSize = 12 };
            Grid.SetColumn(subtotalLabel, 0);
            subtotalRow.Children.Add(subtotalLabel);

            // "0,00 $" is only the starting text, written with a comma decimal separator and a
            // trailing dollar sign; the shown amounts come from whatever code later sets this
            // block's Text.
            var subtotalText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = white,
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "SubtotalText");
            Grid.SetColumn(subtotalText, 1);
            subtotalRow.Children.Add(subtotalText);

            // Hidden at build time. Invisible children of the totals StackPanel take no height, so
            // the card shrinks until this row is shown.
            var feesRow = Named(new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                IsVisible = false
            }, "FeesRow");
            totalsPanel.Children.Add(feesRow);

            var feesLabel = new TextBlock { Text = "Frais", Foreground = totalsCaption, FontSize = 12 };
            Grid.SetColumn(feesLabel, 0);
            feesRow.Children.Add(feesLabel);

            var feesText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = white,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "FeesText");
            Grid.SetColumn(feesText, 1);
            feesRow.Children.Add(feesText);

            var gstRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            totalsPanel.Children.Add(gstRow);

            // Named, unlike the subtotal and fees captions, so the GST caption text can be changed
            // at run time. The QST caption below is named for the same reason.
            var gstLabel = Named(new TextBlock { Text = "TPS (5%)", Foreground = totalsCaption, FontSize = 12 }, "GstLabel");
            Grid.SetColumn(gstLabel, 0);
            gstRow.Children.Add(gstLabel);

            var gstText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = white,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "GstText");
            Grid.SetColumn(gstText, 1);
            gstRow.Children.Add(gstText);

            var qstRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            totalsPanel.Children.Add(qstRow);

            var qstLabel = Named(new TextBlock { Text = "TVQ (9,975%)", Foreground = totalsCaption, FontSize = 12 }, "QstLabel");
            Grid.SetColumn(qstLabel, 0);
            qstRow.Children.Add(qstLabel);

            var qstText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = white,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "QstText");
            Grid.SetColumn(qstText, 1);
            qstRow.Children.Add(qstText);

            // A 1-pixel divider using white with alpha 0x33, so it shows only faintly on the navy
            // card. The 4-pixel margins space it from the tax rows above and the total below.
            totalsPanel.Children.Add(new Border
            {
                Height = 1,
                Background = new ImmutableSolidColorBrush(0x33FFFFFF),
                Margin = new Thickness(0, 4, 0, 4)
            });

            var totalRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            totalsPanel.Children.Add(totalRow);

            // The total caption is named, and the total amount uses the gold brush at 22 points,
            // the most prominent figure on the card.
            var totalLabel = Named(new TextBlock
            {
                Text = "TOTAL À PAYER",
                Foreground = gold,
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            }, "TotalLabel");
            Grid.SetColumn(totalLabel, 0);
            totalRow.Children.Add(totalLabel);

            var totalText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = gold,
                FontSize = 22,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "TotalText");
            Grid.SetColumn(totalText, 1);
            totalRow.Children.Add(totalText);

            // The paid and balance rows both start hidden, so a fresh card shows subtotal, taxes
            // and total only.
            var paidRow = Named(new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                IsVisible = false
            }, "PaidRow");
            totalsPanel.Children.Add(paidRow);

            var paidLabel = new TextBlock { Text = "Paiements reçus", Foreground = totalsCaption, FontSize = 12 };
            Grid.SetColumn(paidLabel, 0);
            paidRow.Children.Add(paidLabel);

            var paidText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = white,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "PaidText");
            Grid.SetColumn(paidText, 1);
            paidRow.Children.Add(paidText);

            var balanceRow = Named(new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                IsVisible = false
            }, "BalanceRow");
            totalsPanel.Children.Add(balanceRow);

            // Unlike TotalLabel, this caption is not named, so its text stays fixed; only
            // BalanceText and the row's visibility can be reached by name.
            var balanceLabel = new TextBlock
            {
                Text = "SOLDE À PAYER",
                Foreground = gold,
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(balanceLabel, 0);
            balanceRow.Children.Add(balanceLabel);

            var balanceText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = gold,
                FontSize = 22,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            }, "BalanceText");
            Grid.SetColumn(balanceText, 1);
            balanceRow.Children.Add(balanceText);

            // Terms and internal notes
            var notesTermsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            // Two equal columns, with 8-pixel inner margins on each panel making a 16-pixel gap
            // between terms and notes.
            sheet.Children.Add(notesTermsGrid);

            var termsPanel = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
            Grid.SetColumn(termsPanel, 0);
            notesTermsGrid.Children.Add(termsPanel);

            termsPanel.Children.Add(LabelText("CONDITIONS DE PAIEMENT"));
            // Starts with a default payment-terms text instead of a placeholder, so this field has
            // content from the moment the sheet is built.
            termsPanel.Children.Add(Named(new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 70,
                Text = "Net 30 — Paiement par virement Interac, chèque ou virement bancaire."
            }, "TermsBox"));

            var notesPanel = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            Grid.SetColumn(notesPanel, 1);
            notesTermsGrid.Children.Add(notesPanel);

            // Unlike the terms box, the notes box starts empty and shows only its placeholder.
            notesPanel.Children.Add(LabelText("NOTES INTERNES (non visibles sur le PDF)"));
            notesPanel.Children.Add(Named(new TextBox
            {
                AcceptsReturn = true,
                Height = 70,
                TextWrapping = TextWrapping.Wrap,
                PlaceholderText = "Notes internes"
            }, "NotesBox"));

            // Custom fields
            var customFieldsCard = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(0, 12, 0, 0)
            };
            // Only the top border line is drawn, in the "BorderBrush" resource colour, separating
            // the custom fields from the notes above.
            BindResource(customFieldsCard, Border.BorderBrushProperty, "BorderBrush");
            customFieldsCard.Child = Named(new CustomFieldsPanel(), "CustomFieldsPanelCtl");
            sheet.Children.Add(customFieldsCard);

            // Hidden at build time and styled through the "error" class; it takes no space in the
            // sheet until it is made visible.
            var statusText = Named(new TextBlock { IsVisible = false }, "StatusText");
            statusText.Classes.Add("error");
            sheet.Children.Add(statusText);

            // Document actions
            var buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            // Document actions are laid out in one horizontal row with no wrapping, as the last
            // section of the sheet.
            sheet.Children.Add(buttonRow);

            var saveBtn = new Button { Content = "💾 Enregistrer" };
            saveBtn.Classes.Add("primary");
            saveBtn.Click += OnSave;
            buttonRow.Children.Add(saveBtn);

            var pdfBtn = new Button { Content = "📄 PDF" };
            pdfBtn.Classes.Add("accent");
            pdfBtn.Click += OnGeneratePdf;
            buttonRow.Children.Add(pdfBtn);

            // Styled with inline values for background, foreground, corner radius, padding and
            // weight instead of a style class, so theme or class styles do not change its look.
            var emailBtn = new Button
            {
                Background = new ImmutableSolidColorBrush(0xFF27AE60),
                Foreground = white,
                Content = "✉ Envoyer",
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 10, 14, 10),
                FontWeight = FontWeight.SemiBold
            };
            emailBtn.Click += OnSendEmail;
            buttonRow.Children.Add(emailBtn);

            var paymentsBtn = new Button { Content = "💰 Paiements" };
            paymentsBtn.Classes.Add("ghost");
            paymentsBtn.Click += OnOpenPayments;
            buttonRow.Children.Add(paymentsBtn);

            var creditNotesBtn = new Button { Content = "📝 Notes de crédit" };
            creditNotesBtn.Classes.Add("ghost");
            creditNotesBtn.Click += OnOpenCreditNotes;
            buttonRow.Children.Add(creditNotesBtn);

            var acomptesBtn = new Button { Content = "💵 Acomptes" };
            acomptesBtn.Classes.Add("ghost");
            acomptesBtn.Click += OnOpenAcomptes;
            buttonRow.Children.Add(acomptesBtn);

            var paymentPlanBtn = new Button { Content = "📅 Plan de paiement" };
            paymentPlanBtn.Classes.Add("ghost");
            paymentPlanBtn.Click += OnOpenPaymentPlan;
            buttonRow.Children.Add(paymentPlanBtn);

            // Attaching the scope makes every name registered through Named resolvable from this
            // view. Before this line, lookups by name on the view find nothing.
            NameScope.SetNameScope(this, nameScope);
            // Completing the scope closes it to further registrations, so any control named after
            // this line would make Register fail. It must stay the last step of the method.
            nameScope.Complete();
        }
    }
}
