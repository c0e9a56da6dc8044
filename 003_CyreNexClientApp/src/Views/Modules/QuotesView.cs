/*
 * Builds the whole quotes screen in code: a header with the title, a count and status filter
 * buttons, then a body that splits into a quote list on the left and an editable quote sheet on
 * the right. Local helper functions create the repeated styled pieces. Every control that needs a
 * name goes through Named, which records it in one NameScope. That scope is attached to the view
 * and completed only after the whole tree is built, so name lookups such as FindControl can
 * resolve those controls. Clicks, text edits and list selection are wired to handlers such as
 * OnSave and OnSelectionChanged.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class QuotesView : UserControl
    {
        /// <summary>
        /// Creates every control and wires every event. Each call adds another full set of controls
        /// with their own handlers, and it replaces whatever Content the view had before.
        /// </summary>
        private void BuildLayout()
        {
            // Collects every named control so the scope can be attached to the view in one step at
            // the end. Registering two different controls under the same name throws, so each name
            // passed to Named must be unique.
            var names = new NameScope();

            // Colours are ARGB values. The leading byte is alpha, so 0xFF is opaque and 0x00 is
            // fully transparent.
            IBrush whiteBrush = new ImmutableSolidColorBrush(0xFFFFFFFFu);
            // Transparent white lets the quote list and the number box show whatever lies behind
            // them, with no fill of their own.
            IBrush clearWhiteBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);
            IBrush inkBrush = new ImmutableSolidColorBrush(0xFF14233Du);
            IBrush mutedBrush = new ImmutableSolidColorBrush(0xFF5A6675u);
            IBrush panelBrush = new ImmutableSolidColorBrush(0xFFF4F6F8u);
            IBrush totalsLabelBrush = new ImmutableSolidColorBrush(0xFFA8B5C7u);
            IBrush totalsAccentBrush = new ImmutableSolidColorBrush(0xFFFFD46Au);

            // Sets the control's Name and records it in the shared scope, then returns the same
            // instance so the call can be nested inside Children.Add. It must run before
            // names.Complete at the end of BuildLayout; a completed NameScope rejects further
            // registrations.
            T Named<T>(T control, string name) where T : Control
            {
                control.Name = name;
                names.Register(name, control);
                return control;
            }

            // Looks up a theme resource from this view first; TryFindResource also walks up the
            // tree. If that fails it asks the running Application, and it yields null when there
            // is no application or no match. Callers cast the result with "as IBrush", so a
            // missing or non-brush resource leaves the property null rather than throwing.
            object? StaticResource(string key) =>
                this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

            // Applies the "label" style class, so margins and fonts come from the stylesheet.
            // Callers that set Margin locally override the class value.
            TextBlock FieldLabel(string text)
            {
                var label = new TextBlock { Text = text };
                label.Classes.Add("label");
                return label;
            }

            // Small grey caption that is vertically centred, for use beside pickers and combo
            // boxes in a row.
            TextBlock MutedCaption(string text) => new TextBlock
            {
                Text = text,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = mutedBrush,
            };

            // Text is left empty for company address and contact lines. Wrapping keeps long lines
            // inside the middle letterhead column instead of pushing the document box to the
            // right.
            TextBlock CompanyLine(double fontSize) => new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = fontSize,
                Foreground = mutedBrush,
            };

            // Bold, widely spaced 9-point caption used as the title of each shaded section on the
            // sheet.
            TextBlock SectionCaption(string text) => new TextBlock
            {
                Text = text,
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = mutedBrush,
                LetterSpacing = 2,
            };

            // Wraps a section's content in a light grey rounded panel with 16 units of padding on
            // every side.
            Border Section(Control child) => new Border
            {
                Background = panelBrush,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16),
                Child = child,
            };

            // Filter buttons are registered by name, unlike action buttons, so they can be found
            // later, for example to move the "primary" class between them.
            Button FilterButton(string name, string text, EventHandler<RoutedEventArgs> onClick)
            {
                var button = Named(new Button { Content = text, Padding = new Thickness(10, 6, 10, 6) }, name);
                button.Click += onClick;
                return button;
            }

            // The style class decides the look, for example "primary", "accent" or "ghost". The
            // button gets no name, so it can only be reached through the handler it raises.
            Button ActionButton(string text, EventHandler<RoutedEventArgs> onClick, string cssClass)
            {
                var button = new Button { Content = text };
                button.Classes.Add(cssClass);
                button.Click += onClick;
                return button;
            }

            // "Auto,*" puts the caption at its natural width on the left. The named DatePicker
            // fills the rest of the row and aligns right, so the pickers line up under the
            // right-aligned document title.
            Grid DateRow(string caption, string pickerName, Thickness margin)
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Margin = margin };
                var label = MutedCaption(caption);
                Grid.SetColumn(label, 0);
                row.Children.Add(label);
                var picker = Named(new DatePicker { HorizontalAlignment = HorizontalAlignment.Right }, pickerName);
                Grid.SetColumn(picker, 1);
                row.Children.Add(picker);
                return row;
            }

            // Places a label over an input in row 0 of the references grid at the given column.
            // Only the first row is handled here; the delivery field in row 1 is built by hand.
            StackPanel ReferenceField(int column, string label, Control input)
            {
                var field = new StackPanel();
                Grid.SetRow(field, 0);
                Grid.SetColumn(field, column);
                field.Children.Add(FieldLabel(label));
                field.Children.Add(input);
                return field;
            }

            // Pale grey label text for the dark totals box.
            TextBlock TotalsLabel(string text) => new TextBlock
            {
                Text = text,
                Foreground = totalsLabelBrush,
                FontSize = 12,
            };

            // Every amount starts as "0,00 $" in comma-decimal form. White, right-aligned text
            // stands out on the dark totals background.
            TextBlock AmountText() => new TextBlock
            {
                Text = "0,00 $",
                Foreground = whiteBrush,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right,
            };

            // "*,Auto" lets the label take the spare width and pushes the amount to the right
            // edge, so amounts line up in one column. Both TextBlocks are moved into the new grid,
            // so each instance can be used in only one row.
            Grid AmountRow(TextBlock label, TextBlock value)
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
                Grid.SetColumn(label, 0);
                row.Children.Add(label);
                Grid.SetColumn(value, 1);
                row.Children.Add(value);
                return row;
            }

            // Row 0 (Auto) holds the header at its own height; row 1 (*) gives all the remaining
            // height to the list and the sheet.
            var root = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(24, 18, 24, 18),
            };
            // Assigning Content here drops any previous content before the rest of the tree is
            // attached.
            Content = root;

            // Header: title, count and status filters
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 14),
            };
            // The header grid splits into a flexible title column and an Auto filter column, so
            // the filters stay right-aligned whatever the title width.
            Grid.SetRow(header, 0);
            root.Children.Add(header);

            var titlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 14,
                VerticalAlignment = VerticalAlignment.Center,
            };
            header.Children.Add(titlePanel);

            var title = new TextBlock { Text = "Soumissions" };
            title.Classes.Add("h1");
            titlePanel.Children.Add(title);

            // Starts with no text. The bottom alignment and 4-unit bottom margin set the count
            // near the baseline of the larger h1 title.
            var countText = Named(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 4),
            }, "CountText");
            // Uses the theme's secondary text brush when present. When it is absent the foreground
            // becomes null.
            countText.Foreground = StaticResource("TextSecondaryBrush") as IBrush;
            titlePanel.Children.Add(countText);

            var filters = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(filters, 1);
            header.Children.Add(filters);

            // "Toutes" starts with the "primary" class, so the "all" filter shows as selected when
            // the view opens.
            var filterAll = FilterButton("FilterAllBtn", "Toutes", OnFilterAll);
            filterAll.Classes.Add("primary");
            filters.Children.Add(filterAll);
            filters.Children.Add(FilterButton("FilterDraftBtn", "📝 Brouillons", OnFilterDraft));
            filters.Children.Add(FilterButton("FilterSentBtn", "📤 Envoyées", OnFilterSent));
            filters.Children.Add(FilterButton("FilterAcceptedBtn", "✓ Acceptées", OnFilterAccepted));
            filters.Children.Add(FilterButton("FilterExpiredBtn", "⏰ Expirées", OnFilterExpired));
            // The new-quote button sits in the same wrap panel as the filters, at its end.
            filters.Children.Add(ActionButton("+ Nouvelle soumission", OnNew, "primary"));

            // Body: quote list on the left, quote sheet on the right
            var body = new Grid { ColumnDefinitions = new ColumnDefinitions("340,*") };
            // "340,*" gives the list a fixed 340-unit column and the sheet everything to its
            // right.
            Grid.SetRow(body, 1);
            root.Children.Add(body);

            // The 14-unit right margin keeps a gap between the list card and the sheet area.
            var listBorder = new Border
            {
                Background = whiteBrush,
                CornerRadius = new CornerRadius(8),
                BorderBrush = StaticResource("BorderBrush") as IBrush,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 14, 0),
            };
            Grid.SetColumn(listBorder, 0);
            body.Children.Add(listBorder);

            // Rows are a fixed 36-unit column header, the search box at its natural height, then
            // the list taking the rest of the height.
            var listGrid = new Grid { RowDefinitions = new RowDefinitions("36,Auto,*") };
            listBorder.Child = listGrid;

            var listHeader = new Border
            {
                Background = panelBrush,
                BorderBrush = StaticResource("BorderBrush") as IBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
            };
            Grid.SetRow(listHeader, 0);
            listGrid.Children.Add(listHeader);

            var listHeaderGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(18, 0, 18, 0),
            };
            listHeader.Child = listHeaderGrid;

            // Column captions match the item layout, with number and client on the left and status
            // and total on the right.
            var numberHeader = FieldLabel("N° · CLIENT");
            Grid.SetColumn(numberHeader, 0);
            // A local value takes precedence over the "label" class style, so this clears the
            // class margin and the caption can centre in the 36-unit header.
            numberHeader.Margin = new Thickness(0);
            numberHeader.VerticalAlignment = VerticalAlignment.Center;
            listHeaderGrid.Children.Add(numberHeader);

            var statusHeader = FieldLabel("STATUT · TOTAL");
            Grid.SetColumn(statusHeader, 1);
            statusHeader.Margin = new Thickness(0);
            statusHeader.VerticalAlignment = VerticalAlignment.Center;
            statusHeader.HorizontalAlignment = HorizontalAlignment.Right;
            listHeaderGrid.Children.Add(statusHeader);

            // Every text change raises OnSearchChanged, including changes made from code.
            var searchBox = Named(new TextBox
            {
                Margin = new Thickness(10, 8, 10, 4),
                PlaceholderText = "Rechercher (numéro, client)…",
            }, "SearchBox");
            Grid.SetRow(searchBox, 1);
            searchBox.TextChanged += OnSearchChanged;
            listGrid.Children.Add(searchBox);

            var listScroll = new ScrollViewer();
            Grid.SetRow(listScroll, 2);
            listGrid.Children.Add(listScroll);

            // FuncDataTemplate<QuoteRow> matches only QuoteRow items and builds each visual
            // through CreateQuoteRowItem. Items of any other type are not shaped by this template.
            // The list has no background or border of its own, so the white card shows through.
            var quotesList = Named(new ListBox
            {
                Background = clearWhiteBrush,
                BorderThickness = new Thickness(0),
                ItemTemplate = new FuncDataTemplate<QuoteRow>((row, _) => CreateQuoteRowItem(row)),
            }, "QuotesList");
            // Selecting a quote raises OnSelectionChanged. The list sits inside the ScrollViewer,
            // which scrolls it as one piece.
            quotesList.SelectionChanged += OnSelectionChanged;
            listScroll.Content = quotesList;

            // The grey-blue fill around the white sheet gives a page-on-desk look, together with
            // the drop shadow below.
            var sheetScroll = new ScrollViewer { Background = new ImmutableSolidColorBrush(0xFFE8EDF2u) };
            Grid.SetColumn(sheetScroll, 1);
            body.Children.Add(sheetScroll);

            // The sheet stretches with the pane but never beyond 820 units. At full width the
            // inner content is 820 minus 2 for the border minus 88 for the sheet margins, which
            // gives 730 units.
            var sheetBorder = new Border
            {
                Background = whiteBrush,
                CornerRadius = new CornerRadius(4),
                Margin = new Thickness(14, 10, 14, 24),
                MaxWidth = 820,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                BorderBrush = new ImmutableSolidColorBrush(0xFFD7DEE6u),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromUInt32(0x33000000u),
                    BlurRadius = 24,
                    OffsetX = 0,
                    OffsetY = 6,
                },
            };
            sheetScroll.Content = sheetBorder;

            // The 22-unit spacing sets the vertical gap between each block added to the sheet
            // below, such as the letterhead, sections, totals and actions.
            var sheet = new StackPanel { Margin = new Thickness(44, 38, 44, 38), Spacing = 22 };
            sheetBorder.Child = sheet;

            // Letterhead: logo, company details, document number and dates
            var letterhead = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            sheet.Children.Add(letterhead);

            // The 78×78 logo starts hidden. Uniform stretch keeps the image's aspect ratio inside
            // that box.
            var sheetLogo = Named(new Image
            {
                Width = 78,
                Height = 78,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 18, 0),
                Stretch = Stretch.Uniform,
                IsVisible = false,
            }, "SheetLogo");
            Grid.SetColumn(sheetLogo, 0);
            letterhead.Children.Add(sheetLogo);

            var company = new StackPanel { VerticalAlignment = VerticalAlignment.Top, Spacing = 1 };
            Grid.SetColumn(company, 1);
            letterhead.Children.Add(company);

            // The company name starts with sample text. The address, city, contact and tax lines
            // below start empty.
            company.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "Entreprise Exemple inc.",
                FontSize = 20,
                FontWeight = FontWeight.Bold,
                Foreground = inkBrush,
            }, "CoName"));
            company.Children.Add(Named(CompanyLine(11), "CoAddr"));
            company.Children.Add(Named(CompanyLine(11), "CoCity"));
            company.Children.Add(Named(CompanyLine(11), "CoContact"));
            // The tax line is one point smaller and has a 2-unit gap above it, setting it apart
            // from the contact lines.
            var coTax = Named(CompanyLine(10), "CoTax");
            coTax.Margin = new Thickness(0, 2, 0, 0);
            company.Children.Add(coTax);

            // MinWidth 220 keeps the number and date column from shrinking when the number box is
            // empty.
            var docInfo = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 220,
            };
            Grid.SetColumn(docInfo, 2);
            letterhead.Children.Add(docInfo);

            docInfo.Children.Add(new TextBlock
            {
                Text = "SOUMISSION",
                FontSize = 30,
                FontWeight = FontWeight.Bold,
                Foreground = inkBrush,
                HorizontalAlignment = HorizontalAlignment.Right,
            });
            // Only a bottom border is drawn, and the fill is transparent, so the number reads as
            // an underlined field on the document. The placeholder shows while no number has been
            // typed.
            docInfo.Children.Add(Named(new TextBox
            {
                PlaceholderText = "N° auto",
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 160,
                TextAlignment = TextAlignment.Right,
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(2),
                Background = clearWhiteBrush,
            }, "NumberBox"));
            // The trailing spaces in the captions add a small gap before each picker.
            docInfo.Children.Add(DateRow("Date  ", "IssueDatePicker", new Thickness(0, 8, 0, 0)));
            docInfo.Children.Add(DateRow("Expiration  ", "ExpiryDatePicker", new Thickness(0, 4, 0, 0)));

            // The -6 top margin pulls this 2-unit rule up into the 22-unit gap that follows the
            // letterhead, so it sits closer to the heading.
            sheet.Children.Add(new Border
            {
                Height = 2,
                Background = inkBrush,
                Margin = new Thickness(0, -6, 0, 0),
            });

            // Currency and status
            var statusRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
            sheet.Children.Add(statusRow);

            var currencyPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
            };
            Grid.SetColumn(currencyPanel, 1);
            statusRow.Children.Add(currencyPanel);

            currencyPanel.Children.Add(MutedCaption("Devise"));
            // The three currencies are display items only. Index 0 preselects CAD.
            var currencyBox = Named(new ComboBox { Width = 90 }, "CurrencyBox");
            currencyBox.Items.Add(new ComboBoxItem { Content = "CAD" });
            currencyBox.Items.Add(new ComboBoxItem { Content = "USD" });
            currencyBox.Items.Add(new ComboBoxItem { Content = "EUR" });
            currencyBox.SelectedIndex = 0;
            currencyPanel.Children.Add(currencyBox);

            // Each item's Tag holds the status key and its Content the French label, so code can
            // match on the Tag whatever the label says.
            var statusCombo = Named(new ComboBox { Width = 170 }, "StatusCombo");
            Grid.SetColumn(statusCombo, 2);
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Draft", Content = "📝 Brouillon" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Sent", Content = "📤 Envoyée" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Accepted", Content = "✓ Acceptée" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Declined", Content = "⊘ Refusée" });
            statusCombo.Items.Add(new ComboBoxItem { Tag = "Expired", Content = "⏰ Expirée" });
            // Disabled, so the user can't pick "converted" by hand, but the combo can still show
            // it when a quote already has that status.
            statusCombo.Items.Add(new ComboBoxItem { Tag = "ConvertedToInvoice", IsEnabled = false, Content = "→ Convertie en facture" });
            statusRow.Children.Add(statusCombo);

            // With no column set, this hidden title lands in column 0 of the status row, the star
            // column.
            statusRow.Children.Add(Named(new TextBlock { IsVisible = false, Text = "Nouvelle soumission" }, "FormTitle"));

            // Customer
            var customerPanel = new StackPanel { Spacing = 8 };
            customerPanel.Children.Add(SectionCaption("SOUMIS À"));
            // PartyPicker with Kind set to Customer, stretched to the section width, is the only
            // input in the "SOUMIS À" section.
            customerPanel.Children.Add(Named(new PartyPicker
            {
                Kind = PartyKind.Customer,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                PlaceholderText = "Chercher un client (nom, numéro, ville, téléphone)…",
            }, "CustomerPicker"));
            sheet.Children.Add(Section(customerPanel));

            // References
            var referencesPanel = new StackPanel { Spacing = 10 };
            referencesPanel.Children.Add(SectionCaption("RÉFÉRENCES"));

            // Three equal columns and two rows. Reference, salesperson and shipping fill row 0,
            // and the delivery date takes the first two columns of row 1.
            var referencesGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                ColumnSpacing = 12,
                RowSpacing = 10,
            };
            referencesPanel.Children.Add(referencesGrid);

            // MaxLength caps typed input at 60 characters for the reference and 120 for the
            // salesperson and shipping method.
            referencesGrid.Children.Add(ReferenceField(0, "Référence du client", Named(new TextBox
            {
                MaxLength = 60,
                PlaceholderText = "nº de demande de prix, projet",
            }, "CustomerReferenceBox")));
            referencesGrid.Children.Add(ReferenceField(1, "Vendeur", Named(new TextBox
            {
                MaxLength = 120,
                PlaceholderText = "facultatif",
            }, "SalespersonBox")));
            referencesGrid.Children.Add(ReferenceField(2, "Mode d'expédition", Named(new TextBox
            {
                MaxLength = 120,
                PlaceholderText = "ex. camion, ramassage",
            }, "ShippingMethodBox")));

            // Built by hand rather than with ReferenceField, because it needs row 1, a two-column
            // span and a clear button beside the picker.
            var deliveryField = new StackPanel();
            Grid.SetRow(deliveryField, 1);
            Grid.SetColumn(deliveryField, 0);
            Grid.SetColumnSpan(deliveryField, 2);
            referencesGrid.Children.Add(deliveryField);

            deliveryField.Children.Add(FieldLabel("Livraison prévue"));
            var deliveryPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            deliveryField.Children.Add(deliveryPanel);
            deliveryPanel.Children.Add(Named(new DatePicker(), "DeliveryDatePicker"));

            // The "✕" button raises OnClearDeliveryDate. Its tooltip says it means no delivery
            // date.
            var clearDelivery = ActionButton("✕", OnClearDeliveryDate, "ghost");
            clearDelivery.Padding = new Thickness(8, 4, 8, 4);
            ToolTip.SetTip(clearDelivery, "Aucune date de livraison");
            deliveryPanel.Children.Add(clearDelivery);

            sheet.Children.Add(Section(referencesPanel));

            // Ship-to address
            var shipToPanel = new StackPanel { Spacing = 8 };

            var shipToHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            shipToPanel.Children.Add(shipToHeader);

            var shipToCaption = SectionCaption("LIVRER À (SI DIFFÉRENT DU CLIENT)");
            Grid.SetColumn(shipToCaption, 0);
            shipToCaption.VerticalAlignment = VerticalAlignment.Center;
            shipToHeader.Children.Add(shipToCaption);

            // Copies through OnCopyCustomerAddress. The smaller padding and 11-point font keep it
            // about the height of the section caption beside it.
            var copyAddress = ActionButton("Copier l'adresse du client", OnCopyCustomerAddress, "ghost");
            Grid.SetColumn(copyAddress, 1);
            copyAddress.Padding = new Thickness(8, 3, 8, 3);
            copyAddress.FontSize = 11;
            shipToHeader.Children.Add(copyAddress);

            shipToPanel.Children.Add(Named(new TextBox
            {
                MaxLength = 200,
                PlaceholderText = "Nom du lieu (chantier, entrepôt, succursale)",
            }, "ShipToNameBox"));
            // AcceptsReturn lets Enter insert line breaks, so the address can hold one line per
            // row. The height is fixed at 70 whatever the line count.
            shipToPanel.Children.Add(Named(new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 70,
                PlaceholderText = "Adresse de livraison, une ligne par rangée",
            }, "ShipToAddressBox"));

            sheet.Children.Add(Section(shipToPanel));

            // Lines
            sheet.Children.Add(Named(new DocumentLinesEditor(), "LinesEditor"));

            // Taxes
            var taxRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            sheet.Children.Add(taxRow);

            // Placed in the Auto column of the tax row, so both checkboxes sit at the right edge.
            // Neither box starts checked.
            var taxChoices = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 14,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(taxChoices, 1);
            taxRow.Children.Add(taxChoices);
            taxChoices.Children.Add(Named(new CheckBox { Content = "TPS 5%" }, "ApplyGstBox"));
            taxChoices.Children.Add(Named(new CheckBox { Content = "TVQ 9,975%" }, "ApplyQstBox"));

            // Totals
            var totalsBox = new Border
            {
                Background = inkBrush,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(20, 14, 20, 14),
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 320,
            };
            sheet.Children.Add(totalsBox);

            var totals = new StackPanel { Spacing = 6 };
            totalsBox.Child = totals;

            var subtotalText = Named(AmountText(), "SubtotalText");
            subtotalText.FontWeight = FontWeight.SemiBold;
            totals.Children.Add(AmountRow(TotalsLabel("Sous-total"), subtotalText));

            // The fees row is named as a whole as well as its amount, so the entire row can be
            // shown or hidden. It starts hidden.
            var feesRow = Named(AmountRow(TotalsLabel("Frais"), Named(AmountText(), "FeesText")), "FeesRow");
            feesRow.IsVisible = false;
            totals.Children.Add(feesRow);

            // The GST and QST labels are named as well as their amounts, so their label text can
            // be changed while the view is running.
            totals.Children.Add(AmountRow(Named(TotalsLabel("TPS (5%)"), "GstLabel"), Named(AmountText(), "GstText")));
            totals.Children.Add(AmountRow(Named(TotalsLabel("TVQ (9,975%)"), "QstLabel"), Named(AmountText(), "QstText")));

            // A 1-unit line at 0x33 alpha, a faint white, separates the tax rows from the grand
            // total.
            totals.Children.Add(new Border
            {
                Height = 1,
                Background = new ImmutableSolidColorBrush(0x33FFFFFFu),
                Margin = new Thickness(0, 4, 0, 4),
            });

            var totalLabel = new TextBlock
            {
                Text = "TOTAL",
                Foreground = totalsAccentBrush,
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The grand total uses the accent colour at 22 points and starts at "0,00 $" like the
            // other amounts.
            var totalText = Named(new TextBlock
            {
                Text = "0,00 $",
                Foreground = totalsAccentBrush,
                FontSize = 22,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right,
            }, "TotalText");
            totals.Children.Add(AmountRow(totalLabel, totalText));

            // Terms and internal notes
            var remarks = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            sheet.Children.Add(remarks);

            var termsPanel = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
            Grid.SetColumn(termsPanel, 0);
            remarks.Children.Add(termsPanel);
            termsPanel.Children.Add(FieldLabel("CONDITIONS"));
            // The terms box starts with a default 30-day validity text, which the user can edit.
            termsPanel.Children.Add(Named(new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 70,
                Text = "Soumission valide 30 jours. Net 30 à l'acceptation.",
            }, "TermsBox"));

            var notesPanel = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            Grid.SetColumn(notesPanel, 1);
            remarks.Children.Add(notesPanel);
            notesPanel.Children.Add(FieldLabel("NOTES INTERNES (non visibles sur le PDF)"));
            notesPanel.Children.Add(Named(new TextBox
            {
                AcceptsReturn = true,
                Height = 70,
                TextWrapping = TextWrapping.Wrap,
                PlaceholderText = "Notes internes",
            }, "NotesBox"));

            // Hidden error line with the "error" style class, placed just above the action
            // buttons.
            var statusText = Named(new TextBlock { IsVisible = false }, "StatusText");
            statusText.Classes.Add("error");
            sheet.Children.Add(statusText);

            // Actions
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            sheet.Children.Add(actions);

            // Action buttons run left to right in one horizontal panel: save, PDF, send, convert,
            // payment plan, online acceptance, delete.
            actions.Children.Add(ActionButton("💾 Enregistrer", OnSave, "primary"));
            actions.Children.Add(ActionButton("📄 PDF", OnGeneratePdf, "accent"));

            // Styled with local values, including a green fill, white text and padding, rather
            // than a style class like the other actions.
            var sendButton = new Button
            {
                Background = new ImmutableSolidColorBrush(0xFF27AE60u),
                Foreground = whiteBrush,
                Content = "✉ Envoyer",
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 10, 14, 10),
                FontWeight = FontWeight.SemiBold,
            };
            sendButton.Click += OnSendEmail;
            actions.Children.Add(sendButton);

            actions.Children.Add(ActionButton("→ Convertir en facture", OnConvert, "ghost"));
            actions.Children.Add(ActionButton("📅 Facturer par jalons", OnOpenPaymentPlan, "ghost"));
            actions.Children.Add(ActionButton("🔗 Acceptation en ligne", OnOpenAcceptationEnLigne, "ghost"));

            // Takes the theme's danger brush as its foreground, or null when the resource is
            // missing.
            var deleteButton = ActionButton("🗑 Supprimer", OnDelete, "ghost");
            deleteButton.Foreground = StaticResource("DangerBrush") as IBrush;
            actions.Children.Add(deleteButton);

            // The scope is attached first and only then completed. After Complete no further names
            // can be registered, so every Named call must already have run.
            NameScope.SetNameScope(this, names);
            names.Complete();
        }
    }
}
