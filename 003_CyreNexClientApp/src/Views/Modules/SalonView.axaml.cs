/*
 * Builds the whole Salon/Spa screen in code: a header with a title, a status line and a refresh
 * button, above a tab control with four filled tabs (services, appointments, day schedule,
 * commissions) and two tabs that have only a header. PopulateLayout creates one NameScope and
 * passes it to each Build*Tab method. Those methods give inputs, lists and result fields a name
 * through Register, so the view's handlers can find them by name. Buttons and the service combo
 * are wired to the view's handler methods. Each list is an ItemsControl whose row template comes
 * from CreateTemplate with a function pointer into RowTemplates. Small static helpers build cards,
 * header strips, labels, number boxes and stat tiles with shared margins and brushes bound to
 * resources.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class SalonView : UserControl
{
    /// <summary>
    /// Shared by every form field and form button: a 10 px gap on the right and 8 px below, so
    /// items in a WrapPanel keep their spacing when they wrap to a new line.
    /// </summary>
    private static readonly Thickness FieldMargin = new Thickness(0, 0, 10, 8);
    /// <summary>
    /// One fixed, immutable brush shared by every header strip; unlike the border and
    /// secondary-text brushes, it is not looked up as a resource.
    /// </summary>
    private static readonly IBrush HeaderStripBackground = new ImmutableSolidColorBrush(0xFFF4F6F8);
    /// <summary>
    /// Used only for the COMMISSION stat value; the other stat values keep the foreground they
    /// inherit.
    /// </summary>
    private static readonly IBrush CommissionAmountBrush = new ImmutableSolidColorBrush(0xFF27AE60);

    /// <summary>
    /// Builds the view's visual tree and its name scope. It is static and works on the view it is
    /// given, so it must run before any handler looks up a named control. The same serviceProvider
    /// is passed on to every row template.
    /// </summary>
    private static unsafe void PopulateLayout(IServiceProvider serviceProvider, SalonView view)
    {
        var nameScope = new NameScope();

        // Row 0 (Auto) takes the header's height and row 1 (*) gives the tab control all remaining
        // height.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(32, 24, 32, 24)
        };
        view.Content = root;

        // Column 0 (*) lets the title panel stretch, and column 1 (Auto) sizes the refresh button
        // to its content; the title panel stays in the default column 0.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 16)
        };
        Grid.SetRow(header, 0);
        root.Children.Add(header);

        var titlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        header.Children.Add(titlePanel);
        titlePanel.Children.Add(new TextBlock { Text = "Salon / Spa", Classes = { "h1" } });

        // The status line sits beside the title and trims with an ellipsis, so long text cannot
        // push the header wider.
        var statusText = Register(nameScope, "StatusText", new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 4),
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        UseResource(statusText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        titlePanel.Children.Add(statusText);

        var refreshButton = new Button { Content = "↻ Actualiser", Classes = { "ghost" } };
        Grid.SetColumn(refreshButton, 1);
        refreshButton.Click += view.OnRefresh;
        header.Children.Add(refreshButton);

        // Registered by name, so code holding the scope can reach the tab control, for example to
        // switch tabs.
        var tabs = Register(nameScope, "OngletsSalon", new TabControl());
        Grid.SetRow(tabs, 1);
        root.Children.Add(tabs);

        // The order of these calls sets the tab order: Services is index 0, then Rendez-vous,
        // Journée, Commissions, Rappels and Liste d'attente.
        tabs.Items.Add(BuildServicesTab(view, nameScope, serviceProvider));
        tabs.Items.Add(BuildAppointmentsTab(view, nameScope, serviceProvider));
        tabs.Items.Add(BuildDayTab(view, nameScope, serviceProvider));
        tabs.Items.Add(BuildCommissionsTab(view, nameScope, serviceProvider));
        // These two tabs are registered with only a header. No content is set here, so the scope
        // is the only way to reach them and fill them.
        tabs.Items.Add(Register(nameScope, "OngletRappels", new TabItem { Header = "Rappels" }));
        tabs.Items.Add(Register(nameScope, "OngletAttente", new TabItem { Header = "Liste d'attente" }));

        // The scope is attached to the view and then completed only after every Register call in
        // the Build methods and the lines above has run, so all names are in it before it is
        // marked complete.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds the Services tab. A padded form card in row 0 holds the new-service inputs, and an
    /// unpadded card in row 1 holds a header strip over a scrolling list of services.
    /// </summary>
    private static unsafe TabItem BuildServicesTab(SalonView view, INameScope scope, IServiceProvider serviceProvider)
    {
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };

        var form = new StackPanel { Spacing = 10 };
        form.Children.Add(SectionTitle("NOUVEAU SERVICE"));

        var fields = new WrapPanel { Orientation = Orientation.Horizontal };
        fields.Children.Add(Register(scope, "SvcCodeBox", new TextBox { Width = 140, Margin = FieldMargin, PlaceholderText = "Code *" }));
        fields.Children.Add(Register(scope, "SvcNameBox", new TextBox { Width = 260, Margin = FieldMargin, PlaceholderText = "Nom du service *" }));
        fields.Children.Add(Register(scope, "SvcCategoryBox", new TextBox { Width = 220, Margin = FieldMargin, PlaceholderText = "Catégorie" }));
        // Duration in minutes: 5 to 600 in steps of 5, starting at 60. Format "0" shows whole
        // numbers, for example 60 rather than 60.00.
        fields.Children.Add(CreateNumberBox(scope, "SvcDurationBox", 5m, 600m, 5m, 60m, "0"));
        // Price from 0 to 100000, starting at 45. With format "0.00" it shows two decimals, so 45
        // appears as 45.00.
        fields.Children.Add(CreateNumberBox(scope, "SvcPriceBox", 0m, 100000m, 5m, 45m, "0.00"));
        // Commission percent from 0 to 100. With "0.##" a whole value like 40 shows as 40 and 12.5
        // shows as 12.5, without trailing zeros.
        fields.Children.Add(CreateNumberBox(scope, "SvcCommissionBox", 0m, 100m, 5m, 40m, "0.##"));

        var addButton = new Button
        {
            Margin = FieldMargin,
            VerticalAlignment = VerticalAlignment.Bottom,
            Content = "+ Ajouter",
            Classes = { "primary" }
        };
        addButton.Click += view.OnAddService;
        fields.Children.Add(addButton);
        form.Children.Add(fields);

        form.Children.Add(HintText("Durée (minutes) · Prix ($) · Commission (%)", false));
        content.Children.Add(CreateCard(0, true, form));

        var table = new Grid { RowDefinitions = new RowDefinitions("40,*") };
        // Seven columns and seven labels. After the fixed widths and the Auto column, the rest of
        // the width is split 2 : 1.2 between SERVICE and CATÉGORIE. The right-aligned PRIX and
        // COMMISSION labels get a 12 px trailing gap so their text does not touch the next column.
        table.Children.Add(CreateHeaderStrip("130,2*,1.2*,100,110,120,Auto",
            HeaderLabel("CODE", 0),
            HeaderLabel("SERVICE", 1),
            HeaderLabel("CATÉGORIE", 2),
            HeaderLabel("DURÉE", 3),
            HeaderLabel("PRIX", 4, true, true),
            HeaderLabel("COMMISSION", 5, true, true),
            HeaderLabel("ACTIONS", 6, false, true)));

        // Each SalonService in ServicesList is drawn by the deferred template ServiceRow. Changing
        // the DataType here without changing that builder would break the bindings.
        var list = Register(scope, "ServicesList", new ItemsControl
        {
            ItemTemplate = CreateTemplate(typeof(SalonService), &RowTemplates.ServiceRow, serviceProvider)
        });
        // Only the list scrolls; the header strip in row 0 stays in place above it.
        var scroll = new ScrollViewer { Content = list };
        Grid.SetRow(scroll, 1);
        table.Children.Add(scroll);
        content.Children.Add(CreateCard(1, false, table));

        return new TabItem { Header = "Services", Content = content };
    }

    /// <summary>
    /// Builds the Appointments tab with the same two-card layout as Services. The form has a who
    /// row (customer, employee, service) and a when row (date, hour, minute, tip, notes, book
    /// button).
    /// </summary>
    private static unsafe TabItem BuildAppointmentsTab(SalonView view, INameScope scope, IServiceProvider serviceProvider)
    {
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };

        var form = new StackPanel { Spacing = 10 };
        form.Children.Add(SectionTitle("PRENDRE UN RENDEZ-VOUS"));

        var whoRow = new WrapPanel { Orientation = Orientation.Horizontal };
        // The customer input is a PartyPicker with Kind set to Customer. Like the employee and
        // service combos, it gets no items here.
        whoRow.Children.Add(Register(scope, "ApptCustomerPicker", new PartyPicker
        {
            Width = 220,
            Margin = FieldMargin,
            Kind = PartyKind.Customer,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = "Client *"
        }));
        whoRow.Children.Add(Register(scope, "ApptEmployeeCombo", new ComboBox
        {
            Width = 220,
            Margin = FieldMargin,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = "Employé(e) *"
        }));
        var serviceCombo = Register(scope, "ApptServiceCombo", new ComboBox
        {
            Width = 220,
            Margin = FieldMargin,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = "Service *"
        });
        // Only the service combo reports selection changes to the view. The hint below says that
        // duration and price come from the chosen service.
        serviceCombo.SelectionChanged += view.OnApptServiceChanged;
        whoRow.Children.Add(serviceCombo);
        form.Children.Add(whoRow);

        var whenRow = new WrapPanel { Orientation = Orientation.Horizontal };
        whenRow.Children.Add(Register(scope, "ApptDatePicker", new DatePicker { Width = 270, Margin = FieldMargin }));
        // Hour 0 to 23 in steps of 1, starting at 9, and minutes 0 to 59 in steps of 5, starting
        // at 0, so a new appointment defaults to 9:00 on the picked date.
        whenRow.Children.Add(CreateNumberBox(scope, "ApptHourBox", 0m, 23m, 1m, 9m, "0"));
        whenRow.Children.Add(CreateNumberBox(scope, "ApptMinuteBox", 0m, 59m, 5m, 0m, "0"));
        whenRow.Children.Add(CreateNumberBox(scope, "ApptTipBox", 0m, 100000m, 1m, 0m, "0.00"));
        whenRow.Children.Add(Register(scope, "ApptNotesBox", new TextBox { Width = 220, Margin = FieldMargin, PlaceholderText = "Notes (optionnel)" }));

        var bookButton = new Button
        {
            Margin = FieldMargin,
            VerticalAlignment = VerticalAlignment.Bottom,
            Content = "+ Prendre le RDV",
            Classes = { "primary" }
        };
        bookButton.Click += view.OnAddAppointment;
        whenRow.Children.Add(bookButton);
        form.Children.Add(whenRow);

        // Registered as ApptHintText so the view can change this hint later. It trims with an
        // ellipsis because it is long.
        form.Children.Add(Register(scope, "ApptHintText",
            HintText("Heure · Minutes · Pourboire ($). La durée et le prix proviennent du service choisi.", true)));
        content.Children.Add(CreateCard(0, true, form));

        var table = new Grid { RowDefinitions = new RowDefinitions("40,*") };
        // The column string holds nine columns, one for each header label. The SalonAppointment
        // template AppointmentRow needs the same layout.
        table.Children.Add(CreateHeaderStrip("150,1.6*,1.3*,1.8*,80,110,110,110,Auto",
            HeaderLabel("DATE / HEURE", 0),
            HeaderLabel("CLIENT", 1),
            HeaderLabel("EMPLOYÉ(E)", 2),
            HeaderLabel("SERVICE", 3),
            HeaderLabel("DURÉE", 4),
            HeaderLabel("STATUT", 5),
            HeaderLabel("PRIX", 6, true, true),
            HeaderLabel("POURBOIRE", 7, true, true),
            HeaderLabel("ACTIONS", 8, false, true)));

        var list = Register(scope, "AppointmentsList", new ItemsControl
        {
            ItemTemplate = CreateTemplate(typeof(SalonAppointment), &RowTemplates.AppointmentRow, serviceProvider)
        });
        var scroll = new ScrollViewer { Content = list };
        Grid.SetRow(scroll, 1);
        table.Children.Add(scroll);
        content.Children.Add(CreateCard(1, false, table));

        return new TabItem { Header = "Rendez-vous", Content = content };
    }

    /// <summary>
    /// Builds the Day tab: a toolbar card with a date picker, a show button and a summary, over a
    /// card with a scrolling list of schedules.
    /// </summary>
    private static unsafe TabItem BuildDayTab(SalonView view, INameScope scope, IServiceProvider serviceProvider)
    {
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };

        // Columns 180, Auto and *: the date picker gets a fixed 180 px, the button sizes to its
        // content, and the summary text takes what is left and trims with an ellipsis.
        var toolbar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("180,Auto,*"),
            ColumnSpacing = 12
        };

        var datePicker = Register(scope, "DayDatePicker", new DatePicker());
        Grid.SetColumn(datePicker, 0);
        toolbar.Children.Add(datePicker);

        var showButton = new Button { Content = "Afficher la journée", Classes = { "primary" } };
        Grid.SetColumn(showButton, 1);
        showButton.Click += view.OnLoadDay;
        toolbar.Children.Add(showButton);

        var summary = Register(scope, "DaySummaryText", new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        UseResource(summary, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        Grid.SetColumn(summary, 2);
        toolbar.Children.Add(summary);

        content.Children.Add(CreateCard(0, true, toolbar));

        // Each schedule entry is a SalonEmployeeScheduleDto, shown one card per employee by
        // ScheduleRow.
        var list = Register(scope, "DayScheduleList", new ItemsControl
        {
            Margin = new Thickness(0, 4, 0, 10),
            ItemTemplate = CreateTemplate(typeof(SalonEmployeeScheduleDto), &RowTemplates.ScheduleRow, serviceProvider)
        });
        // Unlike the other tabs, this list has no header strip; the unpadded card wraps the
        // ScrollViewer directly.
        content.Children.Add(CreateCard(1, false, new ScrollViewer { Content = list }));

        return new TabItem { Header = "Journée", Content = content };
    }

    /// <summary>
    /// Builds the Commissions tab in three rows: the input form card, the padded detail card with
    /// five stat tiles, and the table card that takes the remaining height.
    /// </summary>
    private static unsafe TabItem BuildCommissionsTab(SalonView view, INameScope scope, IServiceProvider serviceProvider)
    {
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };

        var form = new StackPanel { Spacing = 10 };
        form.Children.Add(SectionTitle("CALCUL DE COMMISSION"));

        var fields = new WrapPanel { Orientation = Orientation.Horizontal };
        fields.Children.Add(Register(scope, "ComEmployeeCombo", new ComboBox
        {
            Width = 270,
            Margin = FieldMargin,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = "Employé(e) *"
        }));
        fields.Children.Add(Register(scope, "ComFromPicker", new DatePicker { Width = 270, Margin = FieldMargin }));
        fields.Children.Add(Register(scope, "ComToPicker", new DatePicker { Width = 270, Margin = FieldMargin }));

        var computeButton = new Button
        {
            Margin = FieldMargin,
            VerticalAlignment = VerticalAlignment.Bottom,
            Content = "Calculer",
            Classes = { "primary" }
        };
        computeButton.Click += view.OnComputeCommission;
        fields.Children.Add(computeButton);

        // The save button starts disabled, and nothing in this method enables it. It is registered
        // by name so the view can turn it on.
        var saveButton = Register(scope, "ComSaveButton", new Button
        {
            Margin = FieldMargin,
            VerticalAlignment = VerticalAlignment.Bottom,
            Content = "Enregistrer la commission",
            Classes = { "ghost" },
            IsEnabled = false
        });
        saveButton.Click += view.OnSaveCommission;
        fields.Children.Add(saveButton);
        form.Children.Add(fields);

        form.Children.Add(HintText("Période : date « de » et date « à ». Seuls les RDV terminés sont comptés.", true));
        content.Children.Add(CreateCard(0, true, form));

        var detail = new StackPanel { Spacing = 10 };
        detail.Children.Add(SectionTitle("DÉTAIL DU CALCUL"));

        // Five equal star columns, one stat tile in each; the column index passed to CreateStat
        // places each tile.
        var stats = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
            ColumnSpacing = 14
        };
        stats.Children.Add(CreateStat(scope, 0, "RENDEZ-VOUS", "ComCountText", null));
        stats.Children.Add(CreateStat(scope, 1, "REVENUS SERVICES", "ComRevenueText", null));
        stats.Children.Add(CreateStat(scope, 2, "COMMISSION", "ComAmountText", CommissionAmountBrush));
        stats.Children.Add(CreateStat(scope, 3, "POURBOIRES", "ComTipsText", null));
        stats.Children.Add(CreateStat(scope, 4, "TOTAL À VERSER", "ComPayoutText", null));
        detail.Children.Add(stats);
        content.Children.Add(CreateCard(1, true, detail));

        var table = new Grid { RowDefinitions = new RowDefinitions("40,*") };
        // This strip has eight columns and the SalonCommission template CommissionRow has to match them.
        // The last column, PAYÉE, has no trailing gap.
        table.Children.Add(CreateHeaderStrip("2*,120,120,80,120,120,120,90",
            HeaderLabel("EMPLOYÉ(E)", 0),
            HeaderLabel("DU", 1),
            HeaderLabel("AU", 2),
            HeaderLabel("RDV", 3),
            HeaderLabel("REVENUS", 4, true, true),
            HeaderLabel("COMMISSION", 5, true, true),
            HeaderLabel("POURBOIRES", 6, true, true),
            HeaderLabel("PAYÉE", 7)));

        var list = Register(scope, "CommissionsList", new ItemsControl
        {
            ItemTemplate = CreateTemplate(typeof(SalonCommission), &RowTemplates.CommissionRow, serviceProvider)
        });
        var scroll = new ScrollViewer { Content = list };
        Grid.SetRow(scroll, 1);
        table.Children.Add(scroll);
        content.Children.Add(CreateCard(2, false, table));

        return new TabItem { Header = "Commissions", Content = content };
    }

    /// <summary>
    /// Sets the element's Name and registers it under the same name in the scope, then returns the
    /// element so it can be built and registered in one expression. Each name is used once in this
    /// class, because the view looks controls up by these names.
    /// </summary>
    private static T Register<T>(INameScope scope, string name, T element) where T : StyledElement
    {
        element.Name = name;
        scope.Register(name, element);
        return element;
    }

    /// <summary>
    /// Binds the property to the resource observable instead of reading the brush once. The value
    /// can then update when the resource changes or resolves once the control is in a tree that
    /// holds the key.
    /// </summary>
    private static void UseResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }

    /// <summary>
    /// Wraps an unmanaged function pointer to a row builder, cast to nint, in a deferred factory
    /// together with the service provider. The builder therefore runs when the template is applied
    /// to an item rather than now. DataType limits the template to items of that type.
    /// </summary>
    private static unsafe DataTemplate CreateTemplate(Type dataType, delegate*<IServiceProvider, object> build, IServiceProvider serviceProvider)
    {
        return new DataTemplate
        {
            DataType = dataType,
            Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)build, serviceProvider)
        };
    }

    /// <summary>
    /// Makes a white, rounded, bordered card and places it in the given grid row. Form cards pass
    /// padded=true to get 14 px inner padding and a 12 px gap below. Table cards pass false, so
    /// their header strip and list sit flush with the border.
    /// </summary>
    private static Border CreateCard(int row, bool padded, Control child)
    {
        var card = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Child = child
        };
        if (padded)
        {
            card.Padding = new Thickness(14);
            card.Margin = new Thickness(0, 0, 0, 12);
        }
        UseResource(card, Border.BorderBrushProperty, "BorderBrush");
        Grid.SetRow(card, row);
        return card;
    }

    /// <summary>
    /// Lays the given labels into a grid built from the column string, which should have one column
    /// for each label index used. It wraps them in a border with only a bottom line, and puts the
    /// strip in row 0 of the table grid, whose fixed 40 px row sets its height.
    /// </summary>
    private static Border CreateHeaderStrip(string columns, params Control[] labels)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
        grid.Children.AddRange(labels);

        var strip = new Border
        {
            Background = HeaderStripBackground,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 0, 14, 0),
            Child = grid
        };
        UseResource(strip, Border.BorderBrushProperty, "BorderBrush");
        Grid.SetRow(strip, 0);
        return strip;
    }

    /// <summary>
    /// Header text is vertically centered. alignRight lines it up with right-aligned numeric cells,
    /// and trailingGap adds a 12 px right margin so the text does not touch the next column.
    /// </summary>
    private static TextBlock HeaderLabel(string text, int column, bool alignRight = false, bool trailingGap = false)
    {
        var label = new TextBlock
        {
            Text = text,
            Classes = { "label" },
            VerticalAlignment = VerticalAlignment.Center
        };
        if (alignRight)
            label.HorizontalAlignment = HorizontalAlignment.Right;
        if (trailingGap)
            label.Margin = new Thickness(0, 0, 12, 0);
        Grid.SetColumn(label, column);
        return label;
    }

    /// <summary>
    /// Section titles and stat titles reuse the "label" style class used by column headers.
    /// </summary>
    private static TextBlock SectionTitle(string text)
    {
        return new TextBlock { Text = text, Classes = { "label" } };
    }

    /// <summary>
    /// Small 11 pt secondary-colored text. trim is passed as true for the long appointment and
    /// commission hints, which then end with an ellipsis instead of overflowing.
    /// </summary>
    private static TextBlock HintText(string text, bool trim)
    {
        var hint = new TextBlock { Text = text, FontSize = 11 };
        if (trim)
            hint.TextTrimming = TextTrimming.CharacterEllipsis;
        UseResource(hint, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return hint;
    }

    /// <summary>
    /// All number boxes share a 140 px width and FieldMargin. minimum and maximum bound Value, and
    /// increment is the step for each up or down change.
    /// </summary>
    private static NumericUpDown CreateNumberBox(INameScope scope, string name, decimal minimum, decimal maximum, decimal increment, decimal value, string format)
    {
        return Register(scope, name, new NumericUpDown
        {
            Width = 140,
            Margin = FieldMargin,
            Minimum = minimum,
            Maximum = maximum,
            Increment = increment,
            Value = value,
            FormatString = format
        });
    }

    /// <summary>
    /// A titled stat tile for the given grid column. The value text is registered under valueName
    /// and shows "—" until the view sets it; the text is 18 pt bold and trims with an ellipsis so
    /// large numbers cannot widen the equal columns.
    /// </summary>
    private static StackPanel CreateStat(INameScope scope, int column, string title, string valueName, IBrush? valueForeground)
    {
        var panel = new StackPanel { Spacing = 2 };
        Grid.SetColumn(panel, column);
        panel.Children.Add(SectionTitle(title));

        var value = Register(scope, valueName, new TextBlock
        {
            Text = "—",
            FontSize = 18,
            FontWeight = FontWeight.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        // A null brush leaves the inherited foreground in place. Only the commission tile passes a
        // brush.
        if (valueForeground != null)
            value.Foreground = valueForeground;
        panel.Children.Add(value);
        return panel;
    }
}
