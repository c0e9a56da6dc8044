using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Ce qui relie l'écran construit par PopulateLayout (sans SalonView.axaml) aux données : le contexte
/// XAML des modèles de lignes, les contrôles nommés, les chargements et les gestionnaires.
/// </summary>
public partial class SalonView
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private SalonCommissionPreviewDto? _preview;

    /// <summary>
    /// PopulateLayout must run first: it builds the controls and registers the names that the
    /// properties below look up. Both employee combos share one display binding. Everything reloads
    /// on each attach.
    /// </summary>
    private void InitializeComponent()
    {
        PopulateLayout(new ContexteXaml(this), this);
        ApptEmployeeCombo.DisplayMemberBinding = ComEmployeeCombo.DisplayMemberBinding = new Binding(nameof(Employee.FullName));
        ApptServiceCombo.DisplayMemberBinding = new Binding(nameof(SalonService.Name));
        OngletRappels.Content = new RdvRappelsPanel();
        OngletAttente.Content = new ListeAttentePanel();
        AttachedToVisualTree += async (_, _) => await ChargerToutAsync();
    }

    /// <summary>
    /// Le contexte que le XAML compilé donne aux modèles différés : la vue comme objet racine et
    /// comme premier parent (ressources), puis l'application.
    /// </summary>
    private sealed class ContexteXaml(SalonView vue) : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlParentStackProvider
    {
        /// <summary>
        /// The view serves as both root and intermediate root, so row builders can reach it through
        /// IRootObjectProvider.
        /// </summary>
        public object RootObject => vue;
        public object IntermediateRootObject => vue;
        /// <summary>
        /// The view comes before the application, so resource lookups try the view's resources
        /// first.
        /// </summary>
        public IEnumerable<object> Parents => Application.Current is { } app ? new object[] { vue, app } : new object[] { vue };
        /// <summary>
        /// Answers for any interface this class implements and returns null for anything else.
        /// </summary>
        public object? GetService(Type type) => type.IsInstanceOfType(this) ? this : null;
    }

    /// <summary>
    /// The name is looked up on every access. PopulateLayout must have registered each name with
    /// the matching control type; otherwise the caller gets null.
    /// </summary>
    private T Nomme<T>(string nom) where T : class => NameScope.GetNameScope(this)!.Find<T>(nom)!;

    private TextBlock StatusText => Nomme<TextBlock>(nameof(StatusText));
    private TextBox SvcCodeBox => Nomme<TextBox>(nameof(SvcCodeBox));
    private TextBox SvcNameBox => Nomme<TextBox>(nameof(SvcNameBox));
    private TextBox SvcCategoryBox => Nomme<TextBox>(nameof(SvcCategoryBox));
    private NumericUpDown SvcDurationBox => Nomme<NumericUpDown>(nameof(SvcDurationBox));
    private NumericUpDown SvcPriceBox => Nomme<NumericUpDown>(nameof(SvcPriceBox));
    private NumericUpDown SvcCommissionBox => Nomme<NumericUpDown>(nameof(SvcCommissionBox));
    private ItemsControl ServicesList => Nomme<ItemsControl>(nameof(ServicesList));
    private PartyPicker ApptCustomerPicker => Nomme<PartyPicker>(nameof(ApptCustomerPicker));
    private ComboBox ApptEmployeeCombo => Nomme<ComboBox>(nameof(ApptEmployeeCombo));
    private ComboBox ApptServiceCombo => Nomme<ComboBox>(nameof(ApptServiceCombo));
    private DatePicker ApptDatePicker => Nomme<DatePicker>(nameof(ApptDatePicker));
    private NumericUpDown ApptHourBox => Nomme<NumericUpDown>(nameof(ApptHourBox));
    private NumericUpDown ApptMinuteBox => Nomme<NumericUpDown>(nameof(ApptMinuteBox));
    private NumericUpDown ApptTipBox => Nomme<NumericUpDown>(nameof(ApptTipBox));
    private TextBox ApptNotesBox => Nomme<TextBox>(nameof(ApptNotesBox));
    private TextBlock ApptHintText => Nomme<TextBlock>(nameof(ApptHintText));
    private ItemsControl AppointmentsList => Nomme<ItemsControl>(nameof(AppointmentsList));
    private DatePicker DayDatePicker => Nomme<DatePicker>(nameof(DayDatePicker));
    private TextBlock DaySummaryText => Nomme<TextBlock>(nameof(DaySummaryText));
    private ItemsControl DayScheduleList => Nomme<ItemsControl>(nameof(DayScheduleList));
    private ComboBox ComEmployeeCombo => Nomme<ComboBox>(nameof(ComEmployeeCombo));
    private DatePicker ComFromPicker => Nomme<DatePicker>(nameof(ComFromPicker));
    private DatePicker ComToPicker => Nomme<DatePicker>(nameof(ComToPicker));
    private Button ComSaveButton => Nomme<Button>(nameof(ComSaveButton));
    private TextBlock ComCountText => Nomme<TextBlock>(nameof(ComCountText));
    private TextBlock ComRevenueText => Nomme<TextBlock>(nameof(ComRevenueText));
    private TextBlock ComAmountText => Nomme<TextBlock>(nameof(ComAmountText));
    private TextBlock ComTipsText => Nomme<TextBlock>(nameof(ComTipsText));
    private TextBlock ComPayoutText => Nomme<TextBlock>(nameof(ComPayoutText));
    private ItemsControl CommissionsList => Nomme<ItemsControl>(nameof(CommissionsList));
    private TabItem OngletRappels => Nomme<TabItem>(nameof(OngletRappels));
    private TabItem OngletAttente => Nomme<TabItem>(nameof(OngletAttente));

    // ───────────── Chargements ─────────────

    private async Task ChargerToutAsync()
    {
        try
        {
            // Only active employees, sorted by name; the same list feeds both combos.
            var employes = (await _api.GetTenantAsync<List<Employee>>("employees") ?? new()).Where(e => e.IsActive).OrderBy(e => e.FullName).ToList();
            ApptEmployeeCombo.ItemsSource = employes;
            ComEmployeeCombo.ItemsSource = employes;
            // Sequential: a failure stops the later loads, and the message shows in StatusText.
            await LoadServicesAsync();
            await LoadAppointmentsAsync();
            await LoadCommissionsAsync();
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    private async Task LoadServicesAsync()
    {
        // The catalog lists every service by code, while the appointment combo only offers active
        // ones.
        var services = (await _api.GetTenantAsync<List<SalonService>>("salon/services") ?? new()).OrderBy(s => s.Code).ToList();
        ServicesList.ItemsSource = services;
        ApptServiceCombo.ItemsSource = services.Where(s => s.IsActive).ToList();
    }

    /// <summary>
    /// Newest appointments first.
    /// </summary>
    private async Task LoadAppointmentsAsync() =>
        AppointmentsList.ItemsSource = (await _api.GetTenantAsync<List<SalonAppointment>>("salon/appointments") ?? new())
            .OrderByDescending(a => a.ScheduledStartUtc).ToList();

    private async Task LoadCommissionsAsync() =>
        CommissionsList.ItemsSource = (await _api.GetTenantAsync<List<SalonCommission>>("salon/commissions") ?? new())
            .OrderByDescending(c => c.PeriodEnd).ToList();

    /// <summary>
    /// Null unless the selected item is an Employee.
    /// </summary>
    private static Guid? SelectedId(ComboBox combo) => (combo.SelectedItem as Employee)?.Id;

    private Task<bool> ConfirmerAsync(string titre, string message) => ConfirmerSuppression.DemanderAsync(this, titre, message, "Supprimer");

    private void ClearPreview()
    {
        // Dashes mark "no preview". Saving stays disabled until a preview is computed.
        foreach (var t in new[] { ComCountText, ComRevenueText, ComAmountText, ComTipsText, ComPayoutText }) t.Text = "—";
        ComSaveButton.IsEnabled = false;
    }

    // ───────────── Gestionnaires ─────────────

    private async void OnRefresh(object? sender, RoutedEventArgs e)
    {
        await ChargerToutAsync();
        StatusText.Text = "Données actualisées.";
    }

    private async void OnAddService(object? sender, RoutedEventArgs e)
    {
        // Code and name are required. The category is optional and stays null when the box holds
        // null.
        if (string.IsNullOrWhiteSpace(SvcCodeBox.Text) || string.IsNullOrWhiteSpace(SvcNameBox.Text))
        { StatusText.Text = "Le code et le nom du service sont obligatoires."; return; }
        // Empty boxes default to 60 minutes, price 0 and rate 0.
        var s = new SalonService
        {
            Code = SvcCodeBox.Text.Trim(), Name = SvcNameBox.Text.Trim(), Category = SvcCategoryBox.Text?.Trim(),
            DurationMinutes = (int)(SvcDurationBox.Value ?? 60), Price = SvcPriceBox.Value ?? 0, CommissionRate = SvcCommissionBox.Value ?? 0
        };
        try
        {
            await _api.SendTenantAsync<SalonService>(HttpMethod.Post, "salon/services", s);
            // Only cleared after the POST succeeds. Duration, price and commission keep their
            // values for the next service.
            SvcCodeBox.Text = SvcNameBox.Text = SvcCategoryBox.Text = "";
            await LoadServicesAsync();
            StatusText.Text = $"Service « {s.Name} » ajouté.";
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    private void OnApptServiceChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection leaves the previous hint in place.
        if (ApptServiceCombo.SelectedItem is SalonService s)
            ApptHintText.Text = $"{s.Name} : {s.DurationMinutes} min · {s.Price:C2}. Heure · Minutes · Pourboire ($).";
    }

    private async void OnAddAppointment(object? sender, RoutedEventArgs e)
    {
        if (ApptCustomerPicker.SelectedId is not { } client) { StatusText.Text = "Choisissez le client."; return; }
        if (SelectedId(ApptEmployeeCombo) is not { } employe) { StatusText.Text = "Choisissez l'employé(e)."; return; }
        if (ApptServiceCombo.SelectedItem is not SalonService service) { StatusText.Text = "Choisissez le service."; return; }
        if (ApptDatePicker.SelectedDate is not { } jour) { StatusText.Text = "Choisissez la date du rendez-vous."; return; }
        // Local start time from the picked day plus hour (default 9) and minute (default 0); hour
        // 14 and minute 30 give 14:30. jour.Date has Kind Unspecified, which ToUniversalTime
        // treats as local.
        var debut = jour.Date.AddHours((double)(ApptHourBox.Value ?? 9)).AddMinutes((double)(ApptMinuteBox.Value ?? 0));
        var rdv = new SalonAppointment
        {
            CustomerId = client, EmployeeId = employe, ServiceId = service.Id, ScheduledStartUtc = debut.ToUniversalTime(),
            Tip = ApptTipBox.Value ?? 0, Notes = ApptNotesBox.Text
        };
        try
        {
            await _api.SendTenantAsync<SalonAppointment>(HttpMethod.Post, "salon/appointments", rdv);
            ApptNotesBox.Text = "";
            await LoadAppointmentsAsync();
            // The confirmation echoes the local time that was entered, not the UTC value sent.
            StatusText.Text = $"✓ RDV pris le {debut:yyyy-MM-dd HH:mm} — {service.Name}";
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    private async void OnLoadDay(object? sender, RoutedEventArgs e)
    {
        // With no date picked, today is loaded.
        var jour = DayDatePicker.SelectedDate?.Date ?? DateTime.Today;
        try
        {
            // The day is sent as invariant yyyy-MM-dd.
            var journee = await _api.GetTenantAsync<List<SalonEmployeeScheduleDto>>($"salon/schedule?day={jour.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}") ?? new();
            DayScheduleList.ItemsSource = journee;
            // Counts, minutes and revenue are summed over every employee of the day.
            DaySummaryText.Text = $"{jour:yyyy-MM-dd} : {journee.Sum(j => j.AppointmentCount)} RDV · {journee.Sum(j => j.TotalMinutes)} min · {journee.Sum(j => j.TotalRevenue):C2}";
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    private void OnComputeCommission(object? sender, RoutedEventArgs e) => ComputeCommissionAsync();

    private void OnSaveCommission(object? sender, RoutedEventArgs e) => RecordCommissionAsync();

    // ───────────── Modèles de lignes (XAML compilé : les builders absents) ─────────────

    private partial class RowTemplates
    {
        /// <summary>
        /// The provider must supply an IRootObjectProvider whose root is a SalonView, as
        /// ContexteXaml does. Otherwise the cast throws.
        /// </summary>
        private static SalonView Vue(IServiceProvider sp) => (SalonView)((IRootObjectProvider)sp.GetService(typeof(IRootObjectProvider))!).RootObject;

        private static TextBlock Cellule(Grid grille, int colonne, string chemin, string? format = null, bool droite = false, IValueConverter? conv = null)
        {
            var t = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
                HorizontalAlignment = droite ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                Margin = droite ? new Thickness(0, 0, 12, 0) : default
            };
            t.Bind(TextBlock.TextProperty, new Binding(chemin) { StringFormat = format, Converter = conv });
            Grid.SetColumn(t, colonne);
            grille.Children.Add(t);
            return t;
        }

        private static Border Rangee(Grid grille)
        {
            var rangee = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(14, 0, 14, 0), Child = grille };
            // Bound to the resource rather than read once: the row is built before it joins the
            // tree, and the brush follows theme changes.
            rangee.Bind(Border.BorderBrushProperty, rangee.GetResourceObservable("BorderBrush"));
            return rangee;
        }

        /// <summary>
        /// The Tag carries the row item, and the click passes the button so the handler can read
        /// that Tag.
        /// </summary>
        private static Button Action(string texte, string classe, Action<object?> clic)
        {
            var b = new Button { Content = texte, Padding = new Thickness(8, 4, 8, 4), FontSize = 11, Classes = { classe } };
            b.Bind(Control.TagProperty, new Binding());
            b.Click += (s, _) => clic(s);
            return b;
        }

        /// <summary>Ligne d'un service du catalogue, sous l'en-tête CODE · SERVICE · CATÉGORIE · DURÉE · PRIX · COMMISSION.</summary>
        public static object ServiceRow(IServiceProvider sp)
        {
            var vue = Vue(sp);
            // Seven columns, matching the catalog header, with the delete button in the last.
            var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("130,2*,1.2*,100,110,120,Auto"), Height = 42 };
            Cellule(grille, 0, "Code").FontFamily = new FontFamily("Consolas, monospace");
            Cellule(grille, 1, "Name").FontWeight = FontWeight.SemiBold;
            Cellule(grille, 2, "Category");
            Cellule(grille, 3, "DurationMinutes", "{0} min");
            Cellule(grille, 4, "Price", "{0:C2}", true);
            Cellule(grille, 5, "CommissionRate", "{0:0.##} %", true);
            var supprimer = Action("🗑", "ghost", vue.DeleteServiceAsync);
            Grid.SetColumn(supprimer, 6);
            grille.Children.Add(supprimer);
            return Rangee(grille);
        }

        /// <summary>Ligne d'un rendez-vous, sous l'en-tête DATE / HEURE · CLIENT · EMPLOYÉ(E) · SERVICE · DURÉE · STATUT · PRIX · POURBOIRE.</summary>
        public static object AppointmentRow(IServiceProvider sp)
        {
            var vue = Vue(sp);
            var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("150,1.6*,1.3*,1.8*,80,110,110,110,Auto"), Height = 42 };
            // Appointments are stored in UTC and shown in local time through HeureLocale.
            Cellule(grille, 0, "ScheduledStartUtc", conv: HeureLocale).FontFamily = new FontFamily("Consolas, monospace");
            Cellule(grille, 1, "Customer.Name").FontWeight = FontWeight.SemiBold;
            Cellule(grille, 2, "EmployeeName");
            Cellule(grille, 3, "ServiceName");
            Cellule(grille, 4, "DurationMinutes", "{0} min");
            // If the EnumFr resource is missing, the converter is null and the raw enum name
            // shows.
            Cellule(grille, 5, "Status", conv: vue.FindResource("EnumFr") as IValueConverter);
            Cellule(grille, 6, "Price", "{0:C2}", true);
            Cellule(grille, 7, "Tip", "{0:C2}", true);
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
            var terminer = Action("✓ Terminé", "primary", vue.CompleteAppointmentAsync);
            terminer.Bind(Visual.IsVisibleProperty, new Binding("Status") { Converter = PeutTerminer });
            actions.Children.Add(terminer);
            actions.Children.Add(Action("🗑", "ghost", vue.DeleteAppointmentAsync));
            Grid.SetColumn(actions, 8);
            grille.Children.Add(actions);
            return Rangee(grille);
        }

        /// <summary>
        /// The finish button is hidden once an appointment is Completed, Cancelled or NoShow.
        /// </summary>
        private static readonly IValueConverter PeutTerminer = new FuncValueConverter<SalonAppointmentStatus, bool>(s =>
            s is not (SalonAppointmentStatus.Completed or SalonAppointmentStatus.Cancelled or SalonAppointmentStatus.NoShow));

        /// <summary>
        /// ToLocalTime takes a value with Kind Unspecified as UTC.
        /// </summary>
        private static readonly IValueConverter HeureLocale = new FuncValueConverter<DateTime, string>(d =>
            d.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));

        /// <summary>Un rendez-vous de la journée d'un(e) employé(e) : la ligne de BuildAppointmentRow.</summary>
        public static object CalendarSlotRow(IServiceProvider sp) => Vue(sp).BuildAppointmentRow();
    }
}
