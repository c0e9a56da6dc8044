/*
 * Builds the full payroll screen in code: a button bar, a status line, the employee and pay period
 * lists, and the remittance payments panel. LoadAsync fetches employees, then periods. Only when
 * both succeed does it replace _employees and _periods and rebuild the two lists; a failure leaves
 * the previous lists on screen and shows a red status. The dialog, JSON and label helpers serve
 * the dialogs the buttons open. HoursRow and DayCell hold each employee's daily hour boxes, built
 * once so that typed hours survive redraws.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Écran de la paie complète : les employés et les périodes de paie lus sur l'API du locataire, un bouton
/// par boîte (employé, période, calcul, réglages, relevé d'emploi) et les paiements de remises.
/// </summary>
public sealed partial class PayrollCompleteView
{
    /// <summary>
    /// fr-CA culture for amounts and dates, for example 1234.5 shown as "1234,5".
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");
    private static readonly PayFrequency[] PayFrequencies = Enum.GetValues<PayFrequency>();

    private readonly HttpClient _client = ModuleCommun.NewHttp();
    /// <summary>
    /// The API root with its trailing slash removed, so callers add "/…" themselves.
    /// </summary>
    private static string DirectorBase => ModuleCommun.Api("").TrimEnd('/');

    private List<EmployeeInfo> _employees = new();
    private List<PeriodInfo> _periods = new();
    /// <summary>
    /// Hidden until ShowStatus first writes to it.
    /// </summary>
    private readonly TextBlock StatusText = new() { TextWrapping = TextWrapping.Wrap, IsVisible = false };
    private readonly StackPanel _employeeList = new() { Spacing = 4 };
    private readonly StackPanel _periodList = new() { Spacing = 4 };

    public PayrollCompleteView()
    {
        var bar = new WrapPanel();
        // Each caption is paired with its action. Calculation opens with null, meaning no period
        // is chosen in advance.
        foreach (var (text, action) in new (string, Func<Task>)[]
        {
            ("➕ Nouvel employé", OpenCreateEmployeeAsync),
            ("➕ Nouvelle période", OpenCreatePeriodAsync),
            ("💰 Calculer la paie", () => ShowCalculateDialog(null)),
            ("⚙ Réglages de paie", OpenSettingsAsync),
            ("Relevé d'emploi (ROE)", () => new RoeDialog().ShowDialog(this.TopLevel())),
            ("↻ Actualiser", LoadAsync),
        })
        {
            var b = new Button { Content = text, Margin = new Thickness(0, 0, 8, 8) };
            b.Click += async (_, _) => await action();
            bar.Children.Add(b);
        }
        var root = new StackPanel { Margin = new Thickness(24, 20), Spacing = 8 };
        root.Children.Add(ModuleViewHelper.H2("Paie complète"));
        root.Children.Add(bar);
        root.Children.Add(StatusText);
        root.Children.Add(ModuleViewHelper.H2("Employés"));
        root.Children.Add(_employeeList);
        root.Children.Add(ModuleViewHelper.H2("Périodes de paie"));
        root.Children.Add(_periodList);
        root.Children.Add(new RemittancePaymentsPanel());
        Content = new ScrollViewer { Content = root };
        // Loading starts without being awaited; LoadAsync catches its own errors and reports them
        // in StatusText.
        _ = LoadAsync();
    }

    // ---------- Données ----------

    private async Task LoadAsync()
    {
        try
        {
            // A new client is created and disposed for each load.
            using var http = NewHttp();
            var emp = await http.GetAsync(ModuleCommun.Api("payroll/employees"));
            // Employees are checked first; on failure, periods are never requested.
            if (!emp.IsSuccessStatusCode) { ShowStatus(await PaieCommun.DecrireAsync(emp), true); return; }
            var per = await http.GetAsync(ModuleCommun.Api("payroll/periods"));
            if (!per.IsSuccessStatusCode) { ShowStatus(await PaieCommun.DecrireAsync(per), true); return; }
            _employees = await emp.Content.ReadFromJsonAsync<List<EmployeeInfo>>(TenantApiClient.Json) ?? new();
            // Sorted by end date, newest first; LoadPayrollAsync relies on this order to find the
            // newest draft.
            _periods = (await per.Content.ReadFromJsonAsync<List<PeriodInfo>>(TenantApiClient.Json) ?? new())
                .OrderByDescending(p => p.End).ToList();
        }
        catch (Exception ex) { ShowStatus(PaieCommun.Decrire(ex), true); return; }

        // Reached only when both requests succeeded, since every failure path returns earlier.
        _employeeList.Children.Clear();
        foreach (var e in _employees)
        {
            var edit = new Button { Content = "Modifier", Classes = { "ghost" } };
            // Each loop pass captures its own employee, so every row's buttons open that row's
            // employee.
            edit.Click += async (_, _) => await ShowEmployeeDialog(e);
            var sin = new Button { Content = "NAS", Classes = { "ghost" } };
            sin.Click += async (_, _) => await ShowSinDialogAsync(e);
            // An employee counts as salaried when AnnualSalary > 0; otherwise the hourly rate is
            // shown.
            var pay = e.IsSalaried ? $"{Num(e.AnnualSalary)} $/an" : $"{Num(e.HourlyRate)} $/h";
            _employeeList.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal, Spacing = 8,
                Children =
                {
                    new TextBlock { Text = $"{e.Number} — {e.FullName} — {FrequencyLabel(e.Frequency)} — {pay} — {EmployeeStatusLabel(e.Status)}", VerticalAlignment = VerticalAlignment.Center },
                    edit, sin
                }
            });
        }
        if (_employees.Count == 0) _employeeList.Children.Add(ModuleViewHelper.Hint("Aucun employé : « Nouvel employé » pour commencer."));

        _periodList.Children.Clear();
        foreach (var p in _periods)
            _periodList.Children.Add(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = $"{p.Number} — du {DateText(p.Start)} au {DateText(p.End)} (paie le {DateText(p.PayDate)}) — {FrequencyLabel(p.Frequency)} — {p.Status}"
                       + (p.GrossTotal is { } g ? $" — brut {Num(g)} $" : "") + (string.IsNullOrEmpty(p.Note) ? "" : $" — {p.Note}")
            });
        if (_periods.Count == 0) _periodList.Children.Add(ModuleViewHelper.Hint("Aucune période de paie."));
    }

    private Task Refresh() => LoadAsync();

    /// <summary>Recharge ; avec <paramref name="openNewPeriod"/>, ouvre le calcul sur la période en brouillon la plus récente.</summary>
    private async Task LoadPayrollAsync(bool openNewPeriod)
    {
        await LoadAsync();
        // Since _periods is sorted by end date descending, FirstOrDefault finds the draft that
        // ends last. With no draft, nothing opens.
        if (openNewPeriod && _periods.FirstOrDefault(p => p.Status == PayPeriodStatus.Draft) is { } p)
            await ShowCalculateDialog(p.Id);
    }

    // ---------- Statut et boîtes ----------

    private void ShowStatus(string text, bool isError = false)
    {
        StatusText.Text = text;
        StatusText.Foreground = isError ? ModuleCommun.Rouge : ModuleCommun.Encre;
        StatusText.IsVisible = true;
    }

    private void ClearStatus() { StatusText.Text = ""; StatusText.IsVisible = false; }

    private static Window NewDialog(string title, double width, double height) => new()
    {
        Title = title, Width = width, Height = height, ShowInTaskbar = false,
        WindowStartupLocation = WindowStartupLocation.CenterOwner
    };

    private static TextBlock NewErrorText() =>
        new() { Foreground = ModuleCommun.Rouge, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(24, 4) };

    /// <summary>
    /// The body row takes the free height; the error and the buttons keep their natural size.
    /// </summary>
    private static Control DialogLayout(Control body, TextBlock error, Button cancel, Button ok) =>
        Rows("*,Auto,Auto", new ScrollViewer { Content = body }, error, Buttons(cancel, ok));

    /// <summary>
    /// Only the list row stretches, so the form and notes stay on top and the buttons stay at the
    /// bottom.
    /// </summary>
    private static Control DialogLayoutFill(Control form, Control notes, Control list, TextBlock error, Button cancel, Button ok) =>
        Rows("Auto,Auto,*,Auto,Auto", form, notes, list, error, Buttons(cancel, ok));

    private static Grid Rows(string rows, params Control[] parts)
    {
        var g = new Grid { RowDefinitions = new RowDefinitions(rows) };
        // Part i goes in row i, so the number of parts follows the number of row definitions.
        for (int i = 0; i < parts.Length; i++) { Grid.SetRow(parts[i], i); g.Children.Add(parts[i]); }
        return g;
    }

    private static StackPanel Buttons(Button cancel, Button ok) => new()
    {
        Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right,
        Margin = new Thickness(24, 8, 24, 16), Children = { cancel, ok }
    };

    private Task ShowDialogAsync(Window dlg) => dlg.ShowDialog(this.TopLevel());

    private static void avertir(TextBlock error, string message) { error.Text = message; error.IsVisible = true; }

    // ---------- HTTP et lecture JSON (ModuleCommun) ----------

    private static HttpClient NewHttp() => ModuleCommun.NewHttp();
    private static string ApiBase() => AppState.Current.ApiBaseUrl.TrimEnd('/');
    private static string Str(JsonElement e, string p) => ModuleCommun.Str(e, p);
    private static decimal Dec(JsonElement e, string p) => ModuleCommun.Dec(e, p);
    /// <summary>
    /// The cast truncates, so 2.9 becomes 2.
    /// </summary>
    private static int Int(JsonElement e, string p) => (int)ModuleCommun.Dec(e, p);
    private static bool Bool(JsonElement e, string p) => LectureUi.Bool(e, p);

    /// <summary>
    /// A JSON number is taken as the enum's integer value; otherwise the string is parsed as a
    /// name; failing both, the fallback is returned.
    /// </summary>
    private static T EnumOf<T>(JsonElement e, string p, T fallback) where T : struct, Enum =>
        ModuleCommun.Prop(e, p) is { ValueKind: JsonValueKind.Number } n ? (T)Enum.ToObject(typeof(T), n.GetInt32())
        : Enum.TryParse<T>(Str(e, p), out var v) ? v : fallback;

    /// <summary>Montant saisi ; vide ou illisible → null.</summary>
    private static decimal? Dec(TextBox t) => ModuleFormParts.TryParseDecimal(t.Text, out var d) ? d : null;

    // ---------- Libellés ----------

    private static string Num(decimal d) => d.ToString("0.##", Fr);
    private static string DateText(DateTime d) => d.ToString("d MMM yyyy", Fr);
    private static string FrequencyLabel(PayFrequency f) => ModuleCommun.FrequenceFr(f.ToString());

    /// <summary>
    /// Used only when no earlier period of that frequency exists; every frequency not listed gets
    /// 30 days.
    /// </summary>
    private static int FrequencyToDays(PayFrequency f) => f switch
    {
        PayFrequency.Weekly => 7,
        PayFrequency.BiWeekly => 14,
        PayFrequency.SemiMonthly => 15,
        _ => 30
    };

    private static string EmployeeStatusLabel(PayrollEmployeeStatus s) => s switch
    {
        PayrollEmployeeStatus.Active => "Actif",
        PayrollEmployeeStatus.OnLeave => "En congé",
        _ => "Fin d'emploi"
    };

    /// <summary>Période suivant la dernière de même fréquence, avec la même durée et le même délai de paie.</summary>
    private static (DateTime Start, DateTime End, DateTime Pay) SuggestDates(List<PeriodInfo> periods, PayFrequency f)
    {
        // Cancelled periods are skipped, so they never set the next start.
        var last = periods.Where(p => p.Frequency == f && p.Status != PayPeriodStatus.Cancelled).MaxBy(p => p.End);
        var start = last?.End.Date.AddDays(1) ?? DateTime.Today;
        // Length copies the last period inclusively: for a last period running from day S to day
        // E, the new end is start + (E − S). With no prior period, weekly gives today to today +
        // 6.
        var end = start.AddDays((last is null ? FrequencyToDays(f) : (last.End.Date - last.Start.Date).Days + 1) - 1);
        // The pay date keeps the last period's gap after its end; with no prior period, pay falls
        // on the end date.
        return (start, end, end.AddDays(last is null ? 0 : (last.PayDate.Date - last.End.Date).Days));
    }

    /// <summary>
    /// Returns the fallback when nothing is selected or the Tag has another type.
    /// </summary>
    private static T SelectedTag<T>(ComboBox c, T fallback) => (c.SelectedItem as ComboBoxItem)?.Tag is T t ? t : fallback;

    /// <summary>Liste des valeurs d'une énumération ; chaque élément porte sa valeur (Value) et s'affiche par son libellé.</summary>
    private static ComboBox EnumCombo<T>(T[] values, Func<T, string> label, T selected) where T : struct, Enum => new()
    {
        // Only PayrollEmployeeStatus, TaxJurisdiction and PayFrequency are mapped to items; each
        // item shows its label through ToString. A selected value that is not in values gives
        // index −1, meaning no selection.
        HorizontalAlignment = HorizontalAlignment.Stretch,
        ItemsSource = values.Select(v => (object)v switch
        {
            PayrollEmployeeStatus s => new PayrollEmployeeStatusItem(s, label(v)),
            TaxJurisdiction j => new JurisdictionItem(j, label(v)),
            _ => (object)new FrequencyItem((PayFrequency)(object)v, label(v))
        }).ToList(),
        SelectedIndex = Array.IndexOf(values, selected)
    };

    /// <summary>
    /// Value carries the enum, and ToString supplies the text the combo displays.
    /// </summary>
    private sealed record PayrollEmployeeStatusItem(PayrollEmployeeStatus Value, string Label) { public override string ToString() => Label; }
    private sealed record JurisdictionItem(TaxJurisdiction Value, string Label) { public override string ToString() => Label; }
    private sealed record FrequencyItem(PayFrequency Value, string Label) { public override string ToString() => Label; }

    // ---------- Saisie des heures ----------

    /// <summary>Une ligne par employé actif de la fréquence de la période, une case par jour ; aucun horaire
    /// enregistré ne préremplit les heures.</summary>
    private Task FillScheduleSuggestions(List<HoursRow> rows, Func<PeriodInfo?> period, Action render, StackPanel notes)
    {
        // Rows and notes are rebuilt from scratch on each call, so hours typed for an earlier
        // period are dropped.
        rows.Clear();
        notes.Children.Clear();
        if (period() is { } p)
        {
            // Only active employees paid at the period's frequency get a row.
            rows.AddRange(_employees.Where(x => x.IsActive && x.Frequency == p.Frequency).Select(x => new HoursRow(x, p)));
            notes.Children.Add(ModuleViewHelper.Hint(rows.Count == 0
                ? "Aucun employé actif n'est payé à la fréquence de cette période."
                : "Saisis les heures de chaque jour des employés payés à l'heure ; les salariés sont payés selon leur salaire annuel."));
        }
        // Called even when there is no period, so the view then redraws empty.
        render();
        return Task.CompletedTask;
    }

    private static Control BuildHoursCard(HoursRow r) => r.Card();

    private Task ImportUbcGuidedAsync(PeriodInfo period)
    {
        // Always reports that there is nothing to import; no request is made.
        ShowStatus($"Aucun brouillon d'heures à importer pour {period.Number}.", true);
        return Task.CompletedTask;
    }

    // ---------- Données lues de l'API ----------

    private sealed class EmployeeInfo
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Read from the JSON key employeeNumber.
        /// </summary>
        [JsonPropertyName("employeeNumber")] public string Number { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        /// <summary>
        /// Trim removes the stray space when one name part is empty.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}".Trim();
        public string? Email { get; set; }
        public PayrollEmployeeStatus Status { get; set; }
        public bool IsActive => Status == PayrollEmployeeStatus.Active;
        public TaxJurisdiction Jurisdiction { get; set; }
        public PayFrequency Frequency { get; set; }
        public decimal HourlyRate { get; set; }
        public decimal AnnualSalary { get; set; }
        public bool IsSalaried => AnnualSalary > 0;
        public decimal VacationRate { get; set; }
        public decimal FederalClaim { get; set; }
        public decimal QuebecClaim { get; set; }
        public decimal AdditionalFederalTax { get; set; }
        public decimal AdditionalQuebecTax { get; set; }
        public bool DirectDeposit { get; set; }
        public DateTime? TerminationDate { get; set; }
    }

    private sealed class PeriodInfo
    {
        public Guid Id { get; set; }
        public string Number { get; set; } = "";
        public PayFrequency Frequency { get; set; }
        /// <summary>
        /// Start and End map to periodStart and periodEnd; PeriodEnd is an alias excluded from
        /// JSON.
        /// </summary>
        [JsonPropertyName("periodStart")] public DateTime Start { get; set; }
        [JsonPropertyName("periodEnd")] public DateTime End { get; set; }
        [JsonIgnore] public DateTime PeriodEnd => End;
        public DateTime PayDate { get; set; }
        public PayPeriodStatus Status { get; set; }
        public decimal? GrossTotal { get; set; }
        public string? Note { get; set; }
    }

    private sealed class HoursRow
    {
        private Control? _card;

        public HoursRow(EmployeeInfo employee, PeriodInfo? period = null)
        {
            Employee = employee;
            if (period is null) return;
            // One cell per calendar day, both ends included, so a 14-day period gives 14 boxes;
            // without a period there are none.
            for (var d = period.Start.Date; d <= period.End.Date; d = d.AddDays(1)) DayCells.Add(new DayCell(d));
        }

        public EmployeeInfo Employee { get; }
        public Guid EmployeeId => Employee.Id;
        public List<DayCell> DayCells { get; } = new();

        /// <summary>Carte de l'employé, construite une fois : ses cases gardent les heures saisies.</summary>
        public Control Card() => _card ??= BuildCard();

        /// <summary>
        /// Cached through Card's ??=, so the same day boxes are reused on every render.
        /// </summary>
        private Border BuildCard()
        {
            var days = new WrapPanel();
            foreach (var c in DayCells)
                days.Children.Add(new StackPanel { Margin = new Thickness(0, 0, 6, 6), Children = { new TextBlock { Text = c.Day.ToString("ddd d", Fr), FontSize = 11 }, c.Box } });
            return new Border
            {
                BorderBrush = Brush.Parse("#DDE3EA"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10), Margin = new Thickness(0, 0, 0, 6),
                Child = new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        new TextBlock { Text = $"{Employee.Number} — {Employee.FullName}" + (Employee.IsSalaried ? " (salarié)" : ""), FontWeight = FontWeight.SemiBold },
                        days
                    }
                }
            };
        }
    }

    private sealed class DayCell(DateTime day)
    {
        public DateTime Day => day;
        public string DateKey => day.ToString("yyyy-MM-dd");
        public TextBox Box { get; } = new() { Width = 56, PlaceholderText = "0" };
        /// <summary>
        /// An empty or unreadable box counts as 0 hours.
        /// </summary>
        public decimal Hours() => ModuleFormParts.TryParseDecimal(Box.Text, out var h) ? h : 0m;
    }
}
