/*
 * Builds a medical clinic screen entirely in code, with four tabs for patients, billing act codes,
 * visits and revenue by payer, and registers every input under a name so the handlers can find it
 * later with FindControl. Once the control is loaded, the API client is created and Refresh loads
 * patients, visits, act codes, parties and staff, binds them to the three lists and fills the
 * visit and customer pickers. Each add button reads the named inputs, serializes an anonymous
 * object to JSON and posts it. On success it reruns Refresh so the lists, pickers and counts
 * include the new record. A refusal or an exception is written to the header status text instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class MedicalClinicView : UserControl
{
    /// <summary>
    /// The API client that every load and post goes through. It stays null until the Loaded handler
    /// runs, and the handlers dereference it with the null-forgiving operator on the assumption
    /// that loading has already happened.
    /// </summary>
    private TenantApiClient? _window;

    public MedicalClinicView()
    {
        // The whole tree and its name scope must exist before Loaded fires, because Refresh looks
        // up StatusText and the lists by name right away.
        InitializeComponent();
        // The API client is made once the control is loaded; every later call on _window relies on
        // this having run.
        AddHandler(Control.LoadedEvent, (_, _) =>
        {
            _window = new TenantApiClient(AppState.Current);
            // This runs every time Loaded is raised, so each raise builds a new client and reloads
            // all data.
            Refresh();
        }, Avalonia.Interactivity.RoutingStrategies.Direct);
    }

    /// <summary>
    /// The tree is built by hand rather than from markup. Named registers controls into the local
    /// NameScope while the tabs are built; the scope is attached to this view and completed only at
    /// the end, and every later FindControl call depends on that.
    /// </summary>
    private void InitializeComponent()
    {
        var names = new NameScope();

        Resources.Add("StatutVisiteFr", CreateVisitStatusResource());
        Resources.Add("PayeurFr", CreatePayerResource());

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), Margin = new Thickness(32, 24) };

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 16) };
        Grid.SetRow(header, 0);
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14, VerticalAlignment = VerticalAlignment.Center };
        var title = new TextBlock { Text = "🩺 Clinique médicale" };
        title.Classes.Add("h1");
        titleRow.Children.Add(title);
        titleRow.Children.Add(Named(names, "StatusText", new TextBlock
        {
            Foreground = AppBrush("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 4),
        }));
        header.Children.Add(titleRow);
        var refreshButton = new Button { Content = "↻ Actualiser" };
        refreshButton.Classes.Add("ghost");
        refreshButton.Click += OnRefresh;
        Grid.SetColumn(refreshButton, 1);
        header.Children.Add(refreshButton);
        root.Children.Add(header);

        var tabs = new TabControl();
        Grid.SetRow(tabs, 1);
        tabs.Items.Add(new TabItem { Header = "Patients", Content = BuildPatientsTab(names) });
        tabs.Items.Add(new TabItem { Header = "Codes d'actes", Content = BuildActCodesTab(names) });
        tabs.Items.Add(new TabItem { Header = "Visites", Content = BuildVisitsTab(names) });
        tabs.Items.Add(new TabItem { Header = "Revenus par payeur", Content = BuildRevenueTab(names) });
        root.Children.Add(tabs);

        Content = root;
        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// Lays out three rows: the entry form card, the confidentiality notice, and the patient list
    /// that fills the remaining height.
    /// </summary>
    private Grid BuildPatientsTab(NameScope names)
    {
        var tab = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*"), Margin = new Thickness(0, 12, 0, 0) };

        var identity = new WrapPanel { Orientation = Orientation.Horizontal };
        // Only a customer chosen here makes an add possible, because OnAddPatient stops when the
        // picker's SelectedId is null or empty.
        identity.Children.Add(Field("CLIENT LIÉ *", 260, Named(names, "PatientCustomerPicker", new PartyPicker
        {
            Kind = PartyKind.Customer,
            WithoutMedicalPatient = true,
            PlaceholderText = "Choisir un client…",
            HorizontalAlignment = HorizontalAlignment.Stretch,
        })));
        // MaxLength only limits the input to 12 characters, the same length as the placeholder.
        // The format is not checked here.
        identity.Children.Add(Field("N° RAMQ", 170, Named(names, "RamqNumberBox", new TextBox { PlaceholderText = "ABCD12345678", MaxLength = 12 })));
        identity.Children.Add(Field("EXPIRATION RAMQ", 270, Named(names, "RamqExpiryPicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Stretch })));
        identity.Children.Add(Field("DATE DE NAISSANCE", 270, Named(names, "BirthDatePicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Stretch })));
        var sexCombo = Named(names, "SexCombo", new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch });
        sexCombo.Items.Add(Choice("M", "M"));
        sexCombo.Items.Add(Choice("F", "F"));
        sexCombo.Items.Add(Choice("X", "X"));
        // Selecting index 0 gives a sex value from the start. OnAddPatient still falls back to "X"
        // if the selection is cleared.
        sexCombo.SelectedIndex = 0;
        identity.Children.Add(Field("SEXE", 140, sexCombo));
        identity.Children.Add(Field("MÉDECIN TRAITANT", 260, Named(names, "PrimaryDoctorBox", new TextBox { PlaceholderText = "Dre Hélène Dupuis" })));

        var medical = new WrapPanel { Orientation = Orientation.Horizontal };
        // These three confidential fields are posted with the patient. None of them has a column
        // in the list header below.
        medical.Children.Add(Field("ALLERGIES (CONFIDENTIEL)", 220, Named(names, "AllergiesBox", new TextBox { PlaceholderText = "Pénicilline, arachides…" })));
        medical.Children.Add(Field("CONDITIONS (CONFIDENTIEL)", 220, Named(names, "ConditionsBox", new TextBox { PlaceholderText = "Diabète type 2, hypertension…" })));
        medical.Children.Add(Field("MÉDICAMENTS (CONFIDENTIEL)", 220, Named(names, "MedicationsBox", new TextBox { PlaceholderText = "Metformine 500 mg…" })));
        medical.Children.Add(ActionButton("+ Ajouter patient", OnAddPatient));

        var form = new StackPanel { Spacing = 10 };
        form.Children.Add(identity);
        form.Children.Add(medical);
        tab.Children.Add(FormCard(form, 0));

        var notice = new TextBlock
        {
            Text = "🔒 Renseignements de santé confidentiels — allergies, conditions, médicaments, diagnostics et notes privées sont protégés par le secret professionnel et la Loi 25. Ils ne sont jamais affichés dans les listes : consultez-les uniquement dans la fiche du patient, et seulement si votre rôle le justifie.",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(2, 0, 2, 10),
        };
        Grid.SetRow(notice, 1);
        tab.Children.Add(notice);

        // Seven widths for seven headers. The widths shape only the header grid; each row comes
        // from BuildPatientRow, so changing a width here does not change the rows.
        tab.Children.Add(ListCard(2, "2*,160,120,120,70,1.5*,60",
            new[] { "PATIENT (CLIENT)", "N° RAMQ", "EXPIRATION", "NAISSANCE", "SEXE", "MÉDECIN TRAITANT", "ACTIONS" },
            Named(names, "PatientsList", new ItemsControl { ItemTemplate = new FuncDataTemplate<MedicalPatient>((_, _) => BuildPatientRow()) })));
        return tab;
    }

    /// <summary>
    /// Two rows: the form card, then the code list filling the remaining space.
    /// </summary>
    private Grid BuildActCodesTab(NameScope names)
    {
        var tab = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), Margin = new Thickness(0, 12, 0, 0) };

        var form = new WrapPanel { Orientation = Orientation.Horizontal };
        form.Children.Add(Field("CODE *", 140, Named(names, "ActCodeBox", new TextBox { PlaceholderText = "9162" })));
        form.Children.Add(Field("NOM DE L'ACTE *", 260, Named(names, "ActNameBox", new TextBox { PlaceholderText = "Examen complet" })));
        form.Children.Add(Field("SPÉCIALITÉ", 260, Named(names, "ActSpecialtyBox", new TextBox { PlaceholderText = "Médecine générale" })));
        // Both rates start at 0 with a minimum of 0. Value is a nullable decimal, so a cleared box
        // reaches OnAddActCode as null and is sent as null.
        form.Children.Add(Field("TARIF RAMQ", 140, Named(names, "ActRamqRateBox", new NumericUpDown { Minimum = 0, Value = 0, Increment = 1, FormatString = "0.00" })));
        form.Children.Add(Field("TARIF PRIVÉ", 140, Named(names, "ActPrivateRateBox", new NumericUpDown { Minimum = 0, Value = 0, Increment = 1, FormatString = "0.00" })));
        // Duration is bounded to 0–600 in steps of 5 and defaults to 15. OnAddActCode truncates it
        // to an int before sending.
        form.Children.Add(Field("DURÉE (MIN)", 140, Named(names, "ActDurationBox", new NumericUpDown { Minimum = 0, Maximum = 600, Value = 15, Increment = 5, FormatString = "0" })));
        form.Children.Add(ActionButton("+ Ajouter code", OnAddActCode));
        tab.Children.Add(FormCard(form, 0));

        // The indexes 3, 4 and 5 right-align the headers of the two rates and the duration.
        tab.Children.Add(ListCard(1, "120,2*,1.5*,130,130,110,60",
            new[] { "CODE", "ACTE", "SPÉCIALITÉ", "TARIF RAMQ", "TARIF PRIVÉ", "DURÉE", "ACTIONS" },
            Named(names, "ActCodesList", new ItemsControl { ItemTemplate = new FuncDataTemplate<MedicalActCode>((_, _) => BuildActCodeRow()) }),
            3, 4, 5));
        return tab;
    }

    /// <summary>
    /// Visit entry form plus visit list. The patient and professional combos stay empty until
    /// LoadAsync gives them items.
    /// </summary>
    private Grid BuildVisitsTab(NameScope names)
    {
        var tab = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), Margin = new Thickness(0, 12, 0, 0) };

        var form = new WrapPanel { Orientation = Orientation.Horizontal };
        // LoadAsync sets SelectedValueBinding to Id on this combo, so SelectedValue is the
        // patient's Guid, which OnAddVisit reads back.
        form.Children.Add(Field("PATIENT *", 260, Named(names, "VisitPatientCombo", new ComboBox { PlaceholderText = "Choisir un patient…", HorizontalAlignment = HorizontalAlignment.Stretch })));
        form.Children.Add(Field("PROFESSIONNEL *", 260, Named(names, "VisitProfessionalCombo", new ComboBox { PlaceholderText = "Choisir un professionnel…", HorizontalAlignment = HorizontalAlignment.Stretch })));
        form.Children.Add(Field("DATE DE LA VISITE", 270, Named(names, "VisitDatePicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Stretch })));
        var payerCombo = Named(names, "VisitPayerCombo", new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch });
        // The tag, not the French label, is the value posted as payerKind. For example, choosing
        // "CNESST" sends "WorkersComp".
        payerCombo.Items.Add(Choice("RAMQ", "Ramq"));
        payerCombo.Items.Add(Choice("Assurance privée", "PrivateInsurance"));
        payerCombo.Items.Add(Choice("Patient (direct)", "Patient"));
        payerCombo.Items.Add(Choice("CNESST", "WorkersComp"));
        payerCombo.Items.Add(Choice("SAAQ", "Saaq"));
        payerCombo.Items.Add(Choice("Autre", "Other"));
        payerCombo.SelectedIndex = 0;
        form.Children.Add(Field("TYPE DE PAYEUR", 190, payerCombo));
        form.Children.Add(Field("MOTIF DE CONSULTATION", 260, Named(names, "ChiefComplaintBox", new TextBox { PlaceholderText = "Douleur lombaire depuis 3 jours…" })));
        form.Children.Add(ActionButton("+ Créer visite", OnAddVisit));
        tab.Children.Add(FormCard(form, 0));

        // Nine columns. The indexes 6, 7 and 8 right-align the TOTAL, PAYÉ — PAYEUR and PAYÉ —
        // PATIENT headers.
        tab.Children.Add(ListCard(1, "140,100,2*,1.5*,120,120,100,120,120",
            new[] { "N°", "DATE", "PATIENT", "PROFESSIONNEL", "STATUT", "PAYEUR", "TOTAL", "PAYÉ — PAYEUR", "PAYÉ — PATIENT" },
            Named(names, "VisitsList", new ItemsControl { ItemTemplate = new FuncDataTemplate<MedicalVisit>((_, _) => BuildVisiteRow()) }),
            6, 7, 8));
        return tab;
    }

    /// <summary>
    /// Three rows: the period selector with its compute button, four summary cards, and a scrolling
    /// detail card.
    /// </summary>
    private Grid BuildRevenueTab(NameScope names)
    {
        var tab = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*"), Margin = new Thickness(0, 12, 0, 0) };

        // The Auto columns take the two labels and the button, and the two 200-pixel columns take
        // the start and end date pickers.
        var period = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,200,Auto,200,Auto"), ColumnSpacing = 10 };
        var fromLabel = FieldLabel("Du");
        fromLabel.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(fromLabel, 0);
        period.Children.Add(fromLabel);
        var fromPicker = Named(names, "RevenueFromPicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Stretch });
        Grid.SetColumn(fromPicker, 1);
        period.Children.Add(fromPicker);
        var toLabel = FieldLabel("au");
        toLabel.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(toLabel, 2);
        period.Children.Add(toLabel);
        var toPicker = Named(names, "RevenueToPicker", new DatePicker { HorizontalAlignment = HorizontalAlignment.Stretch });
        Grid.SetColumn(toPicker, 3);
        period.Children.Add(toPicker);
        var computeButton = new Button { Content = "📊 Calculer les revenus" };
        computeButton.Classes.Add("primary");
        // The compute button is the only control in this tab with a handler attached here.
        computeButton.Click += OnComputeRevenue;
        Grid.SetColumn(computeButton, 4);
        period.Children.Add(computeButton);
        tab.Children.Add(FormCard(period, 0));

        var stats = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*"), ColumnSpacing = 12, Margin = new Thickness(0, 0, 0, 12) };
        Grid.SetRow(stats, 1);
        // Each StatCard registers its value text under the given name, and every value starts as
        // "—".
        stats.Children.Add(StatCard(names, 0, "VISITES FACTURABLES", "RevenueVisitCount", null));
        stats.Children.Add(StatCard(names, 1, "TOTAL FACTURÉ", "RevenueTotalBilled", null));
        stats.Children.Add(StatCard(names, 2, "TOTAL PERÇU", "RevenueTotalCollected", new ImmutableSolidColorBrush(Color.Parse("#27AE60"))));
        stats.Children.Add(StatCard(names, 3, "RESTE À PERCEVOIR", "RevenueOutstanding", new ImmutableSolidColorBrush(Color.Parse("#E74C3C"))));
        tab.Children.Add(stats);

        // The detail panel and its placeholder text are both registered by name, so either one can
        // be looked up with FindControl.
        var detail = Named(names, "RevenueDetailPanel", new StackPanel { Margin = new Thickness(14) });
        detail.Children.Add(Named(names, "RevenueEmptyText", new TextBlock
        {
            Text = "Choisissez une période puis cliquez « Calculer les revenus » pour obtenir la répartition RAMQ / assurance privée / patient / CNESST / SAAQ.",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
            TextWrapping = TextWrapping.Wrap,
        }));
        var detailCard = Card();
        detailCard.Child = new ScrollViewer { Content = detail };
        Grid.SetRow(detailCard, 2);
        tab.Children.Add(detailCard);
        return tab;
    }

    /// <summary>
    /// Returns null when there is no current application, the key is not found, or the resource is
    /// not a brush.
    /// </summary>
    private static IBrush? AppBrush(string key) => Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// Sets the control's Name and registers it in the scope being built, then returns the same
    /// control so it can be used inline. Every lookup in this view goes by these strings, so each
    /// name has to be unique.
    /// </summary>
    private static T Named<T>(NameScope names, string name, T control) where T : Control
    {
        control.Name = name;
        names.Register(name, control);
        return control;
    }

    private static TextBlock FieldLabel(string text)
    {
        var label = new TextBlock { Text = text };
        label.Classes.Add("label");
        return label;
    }

    /// <summary>
    /// Puts a small label above the input in a fixed-width column. The right and bottom margins
    /// space the fields apart when a WrapPanel wraps them.
    /// </summary>
    private static StackPanel Field(string label, double width, Control input)
    {
        var panel = new StackPanel { Width = width, Margin = new Thickness(0, 0, 10, 8), Spacing = 4 };
        panel.Children.Add(FieldLabel(label));
        panel.Children.Add(input);
        return panel;
    }

    /// <summary>
    /// The content is what the user sees; the tag is the string the handlers read and post.
    /// </summary>
    private static ComboBoxItem Choice(string content, string tag) => new ComboBoxItem { Content = content, Tag = tag };

    /// <summary>
    /// Bottom alignment keeps the button level with the inputs, which sit below their labels.
    /// </summary>
    private static Button ActionButton(string text, EventHandler<RoutedEventArgs> onClick)
    {
        var button = new Button { Content = text, Margin = new Thickness(0, 0, 10, 8), VerticalAlignment = VerticalAlignment.Bottom };
        button.Classes.Add("primary");
        button.Click += onClick;
        return button;
    }

    /// <summary>
    /// A new Border on each call, because a control can have only one parent, and every card needs
    /// its own instance.
    /// </summary>
    private static Border Card() => new Border
    {
        Background = Brushes.White,
        CornerRadius = new CornerRadius(8),
        BorderBrush = AppBrush("BorderBrush"),
        BorderThickness = new Thickness(1),
    };

    /// <summary>
    /// Padded, with space below, and placed in the given row of the tab's grid.
    /// </summary>
    private static Border FormCard(Control child, int row)
    {
        var card = Card();
        card.Padding = new Thickness(14);
        card.Margin = new Thickness(0, 0, 0, 12);
        card.Child = child;
        Grid.SetRow(card, row);
        return card;
    }

    /// <summary>
    /// The header grid uses the same column string the caller passes. Any header index listed in
    /// rightAligned is pushed right. For example, passing 3, 4, 5 for the act codes right-aligns
    /// TARIF RAMQ, TARIF PRIVÉ and DURÉE. The header gets a 40-pixel row, and the list scrolls in
    /// the remaining space.
    /// </summary>
    private static Border ListCard(int row, string columns, string[] headers, ItemsControl list, params int[] rightAligned)
    {
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
        for (var i = 0; i < headers.Length; i++)
        {
            var headerText = FieldLabel(headers[i]);
            headerText.VerticalAlignment = VerticalAlignment.Center;
            if (rightAligned.Contains(i))
                headerText.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(headerText, i);
            headerGrid.Children.Add(headerText);
        }
        var headerBar = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.Parse("#F4F6F8")),
            BorderBrush = AppBrush("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 0),
            Child = headerGrid,
        };
        Grid.SetRow(headerBar, 0);
        var scroller = new ScrollViewer { Content = list };
        Grid.SetRow(scroller, 1);

        var body = new Grid { RowDefinitions = new RowDefinitions("40,*") };
        body.Children.Add(headerBar);
        body.Children.Add(scroller);

        var card = Card();
        card.Child = body;
        Grid.SetRow(card, row);
        return card;
    }

    /// <summary>
    /// Builds a label over a large bold value, placed in the given column of the stats grid. If
    /// valueBrush is null, the value keeps its default foreground.
    /// </summary>
    private static Border StatCard(NameScope names, int column, string label, string valueName, IBrush? valueBrush)
    {
        var value = Named(names, valueName, new TextBlock { Text = "—", FontSize = 22, FontWeight = FontWeight.Bold });
        if (valueBrush != null)
            value.Foreground = valueBrush;
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(FieldLabel(label));
        panel.Children.Add(value);

        var card = Card();
        card.Padding = new Thickness(16, 12);
        card.Child = panel;
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// Writes the loading text synchronously, then awaits the load; LoadAsync replaces the text
    /// when it finishes, and a failure shows the error message instead.
    /// </summary>
    private async void Refresh()
    {
        this.FindControl<TextBlock>("StatusText")!.Text = "Chargement…";
        // The catch is needed because this method is async void: an exception that escaped here
        // would not reach any caller.
        try { await LoadAsync(); }
        catch (Exception ex) { this.FindControl<TextBlock>("StatusText")!.Text = ex.Message; }
    }

    /// <summary>
    /// The seed call runs first and on its own, and any exception from it is swallowed, so a failed
    /// seed never stops the reads below.
    /// </summary>
    private async Task LoadAsync()
    {
        // Seed the built-in billing code list (9162, 9186, …)
        // the first time the tab loads, so the user sees rows instead of a
        // blank grid.
        try { await _window!.SendAsync(HttpMethod.Post, "/api/MedicalActCodes/seed-defaults"); } catch { }

        // All five GETs start before any await so they run concurrently; WhenAll then waits for
        // every one, and a fault in any of them surfaces from the await, leaves the lists as they
        // were, and is shown in the status text by Refresh.
        var patientsTask = _window!.GetJsonAsync<List<MedicalPatient>>("/api/MedicalPatients");
        var visitsTask = _window!.GetJsonAsync<List<MedicalVisit>>("/api/MedicalVisits");
        var codesTask = _window!.GetJsonAsync<List<MedicalActCode>>("/api/MedicalActCodes");
        var partiesTask = _window!.GetJsonAsync<List<PartyLite>>("/api/Parties");
        var staffTask = _window!.GetJsonAsync<List<StaffLite>>("/api/Staff");
        await Task.WhenAll(patientsTask, visitsTask, codesTask, partiesTask, staffTask);

        // Each task has already completed after WhenAll, so these awaits only unwrap the results.
        // A null body becomes an empty list, which makes the lists blank and the counts below zero
        // instead of throwing.
        var patients = await patientsTask ?? new();
        var visits = await visitsTask ?? new();
        var codes = await codesTask ?? new();
        var parties = await partiesTask ?? new();
        var staff = await staffTask ?? new();

        this.FindControl<ItemsControl>("PatientsList")!.ItemsSource = patients;
        this.FindControl<ItemsControl>("ActCodesList")!.ItemsSource = codes;
        this.FindControl<ItemsControl>("VisitsList")!.ItemsSource = visits;

        // Populate the pickers in code.
        var patientPicker = this.FindControl<ComboBox>("VisitPatientCombo")!;
        // The patient combo lists full name and RAMQ number in brackets. A patient without a
        // number shows "(—)".
        patientPicker.ItemsSource = patients
            .Select(p => new { p.Id, Display = p.FullName + " (" + (p.RamqNumber ?? "—") + ")" })
            .ToList();
        // Binding SelectedValue to Id is what lets OnAddVisit read the selection as a Guid.
        patientPicker.SelectedValueBinding = new Avalonia.Data.Binding("Id");
        patientPicker.DisplayMemberBinding = new Avalonia.Data.Binding("Display");

        var professionalPicker = this.FindControl<ComboBox>("VisitProfessionalCombo")!;
        // Only active staff are offered. A missing specialty title is shown as "Prof.".
        professionalPicker.ItemsSource = staff
            .Where(s => s.IsActive)
            .Select(s => new { s.Id, Display = $"{s.FirstName} {s.LastName} ({s.SpecialtyTitle ?? "Prof."})" })
            .ToList();
        professionalPicker.SelectedValueBinding = new Avalonia.Data.Binding("Id");
        professionalPicker.DisplayMemberBinding = new Avalonia.Data.Binding("Display");

        // PartyPicker: customers that have no medical patient record yet.
        var partyPicker = this.FindControl<PartyPicker>("PatientCustomerPicker")!;
        // Every returned party is mapped to a customer option, and Reload is then called so the
        // picker picks up the new list.
        partyPicker.Customers = parties.Select(p => new PartyOption
        {
            Id = p.Id,
            Display = p.FullName,
            Subtitle = p.Email,
            Kind = PartyKind.Customer,
        }).ToList();
        partyPicker.Reload();

        // Counts patients whose RAMQ number is null, empty or only whitespace.
        var ramqMissing = patients.Count(p => string.IsNullOrWhiteSpace(p.RamqNumber));
        // "Today" is the date part of the client's CurrentLocalNow, compared with each visit's
        // DateOnly.
        var todayCount = visits.Count(v => v.VisitDate == DateOnly.FromDateTime(_window!.CurrentLocalNow().Date));
        this.FindControl<TextBlock>("StatusText")!.Text =
            $"{patients.Count} patient(s) · {visits.Count} visite(s) totales · {todayCount} aujourd'hui · {codes.Count} code(s) · {ramqMissing} sans RAMQ";
    }

    /// <summary>
    /// Posts a new patient linked to the chosen customer. A success triggers a full Refresh.
    /// </summary>
    private async void OnAddPatient(object? sender, RoutedEventArgs e)
    {
        try
        {
            var partyPicker = this.FindControl<PartyPicker>("PatientCustomerPicker")!;
            // A null SelectedId becomes Guid.Empty, so one check covers both "nothing chosen" and
            // an empty id.
            var customerId = partyPicker.SelectedId ?? Guid.Empty;
            if (customerId == Guid.Empty) { this.FindControl<TextBlock>("StatusText")!.Text = "Choisissez un client."; return; }
            var sexTag = (this.FindControl<ComboBox>("SexCombo")!.SelectedItem as ComboBoxItem)?.Tag as string ?? "X";
            var ramqExpiry = this.FindControl<DatePicker>("RamqExpiryPicker")!.SelectedDate;
            var birthDate = this.FindControl<DatePicker>("BirthDatePicker")!.SelectedDate;
            // The property names of the anonymous object become the JSON keys as written. Dates
            // keep only their calendar day, and an unset picker sends null.
            var payloadJson = JsonSerializer.Serialize(new
            {
                customerPartyId = customerId,
                ramqNumber = this.FindControl<TextBox>("RamqNumberBox")!.Text,
                ramqExpiryDate = ramqExpiry.HasValue ? DateOnly.FromDateTime(ramqExpiry.Value.Date) : (DateOnly?)null,
                birthDate = birthDate.HasValue ? DateOnly.FromDateTime(birthDate.Value.Date) : (DateOnly?)null,
                sex = sexTag,
                primaryDoctorName = this.FindControl<TextBox>("PrimaryDoctorBox")!.Text,
                allergies = this.FindControl<TextBox>("AllergiesBox")!.Text,
                conditions = this.FindControl<TextBox>("ConditionsBox")!.Text,
                currentMedications = this.FindControl<TextBox>("MedicationsBox")!.Text
            });
            var res = await _window!.SendJsonAsync(HttpMethod.Post, "/api/MedicalPatients", payloadJson);
            // The property pattern treats a null response the same as a non-success status: both
            // show the refusal message.
            if (res is { IsSuccessStatusCode: true })
                Refresh();
            else
                this.FindControl<TextBlock>("StatusText")!.Text = "Ajout patient refusé.";
        }
        catch (Exception ex) { this.FindControl<TextBlock>("StatusText")!.Text = ex.Message; }
    }

    /// <summary>
    /// Creates a visit for the chosen patient and professional with the chosen payer kind, then
    /// refreshes on success.
    /// </summary>
    private async void OnAddVisit(object? sender, RoutedEventArgs e)
    {
        try
        {
            // SelectedValue is the bound Id. When nothing is selected, the "as" cast gives null
            // and the handler stops with a message.
            var patientId = this.FindControl<ComboBox>("VisitPatientCombo")!.SelectedValue as Guid?;
            var professionalId = this.FindControl<ComboBox>("VisitProfessionalCombo")!.SelectedValue as Guid?;
            if (patientId is null || professionalId is null)
            {
                this.FindControl<TextBlock>("StatusText")!.Text = "Patient et professionnel requis.";
                return;
            }
            // If the payer combo has no selected item, "Patient" is sent.
            var payer = (this.FindControl<ComboBox>("VisitPayerCombo")!.SelectedItem as ComboBoxItem)?.Tag as string ?? "Patient";
            var visitDate = this.FindControl<DatePicker>("VisitDatePicker")!.SelectedDate;
            // With no date picked, the visit is dated with the client's CurrentLocalNow day.
            var dateOnly = visitDate.HasValue ? DateOnly.FromDateTime(visitDate.Value.Date) : DateOnly.FromDateTime(_window!.CurrentLocalNow().Date);

            var payloadJson = JsonSerializer.Serialize(new
            {
                patientId = patientId.Value,
                professionalId = professionalId.Value,
                visitDate = dateOnly,
                chiefComplaint = this.FindControl<TextBox>("ChiefComplaintBox")!.Text,
                payerKind = payer
            });
            var res = await _window!.SendJsonAsync(HttpMethod.Post, "/api/MedicalVisits", payloadJson);
            if (res is { IsSuccessStatusCode: true })
                Refresh();
            else
                this.FindControl<TextBlock>("StatusText")!.Text = "Création visite refusée.";
        }
        catch (Exception ex) { this.FindControl<TextBlock>("StatusText")!.Text = ex.Message; }
    }

    /// <summary>
    /// Posts a new act code from the form, then refreshes on success.
    /// </summary>
    private async void OnAddActCode(object? sender, RoutedEventArgs e)
    {
        try
        {
            var ramqRate = this.FindControl<Avalonia.Controls.NumericUpDown>("ActRamqRateBox")!.Value;
            var privateRate = this.FindControl<Avalonia.Controls.NumericUpDown>("ActPrivateRateBox")!.Value;
            var duration = this.FindControl<Avalonia.Controls.NumericUpDown>("ActDurationBox")!.Value;
            // Code and name are sent exactly as typed. Whether empty values are accepted is
            // decided by the response, which sets either Refresh or the refusal text.
            var payloadJson = JsonSerializer.Serialize(new
            {
                code = this.FindControl<TextBox>("ActCodeBox")!.Text,
                name = this.FindControl<TextBox>("ActNameBox")!.Text,
                specialty = this.FindControl<TextBox>("ActSpecialtyBox")!.Text,
                ramqRate = ramqRate.HasValue ? (decimal?)ramqRate.Value : null,
                privateInsuranceRate = privateRate.HasValue ? (decimal?)privateRate.Value : null,
                defaultDurationMinutes = duration.HasValue ? (int?)(int)duration.Value : null
            });
            var res = await _window!.SendJsonAsync(HttpMethod.Post, "/api/MedicalActCodes", payloadJson);
            if (res is { IsSuccessStatusCode: true })
                Refresh();
            else
                this.FindControl<TextBlock>("StatusText")!.Text = "Ajout code refusé.";
        }
        catch (Exception ex) { this.FindControl<TextBlock>("StatusText")!.Text = ex.Message; }
    }
}
