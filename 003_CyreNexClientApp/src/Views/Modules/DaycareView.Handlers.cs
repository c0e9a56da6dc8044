/*
 * Loads the daycare's enrolled children and one day's attendance from the tenant API, and lets
 * staff enrol a child, set or clear a parent's SIN, record attendance and produce a yearly
 * summary. ChargerAsync fills the children list and the safety alert, then calls
 * ChargerPresencesAsync, which builds one entry row per child from _enfants, so children must be
 * loaded before those rows can be built. After a successful write, each handler reloads so the
 * lists show the server's data. Each handler catches its own exceptions and shows the message in a
 * status text.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Saisie de la présence d'un enfant pour la date chargée (onglet Présences).</summary>
public sealed class DaycareAttendanceRow
{
    /// <summary>
    /// Sent back as the attendance's child when the row's button posts it.
    /// </summary>
    public Guid ChildId { get; init; }
    public string Title { get; init; } = "";
    /// <summary>Ce qui est déjà saisi pour cette date, sinon null.</summary>
    public string? CloseSummary { get; init; }
    /// <summary>
    /// Lets the row template tell a child already recorded for the date from one still to enter.
    /// </summary>
    public bool HasClose => CloseSummary is not null;
    /// <summary>
    /// Filled by the row's numeric inputs. A null hour means no time is sent for that side, and a
    /// null minute counts as zero.
    /// </summary>
    public decimal? PendingEntryHour { get; set; }
    public decimal? PendingEntryMinute { get; set; }
    public decimal? PendingExitHour { get; set; }
    public decimal? PendingExitMinute { get; set; }
    public bool PendingHasMeal { get; set; }
    public string? PendingAbsenceReason { get; set; }
}

public partial class DaycareView : UserControl
{
    /// <summary>
    /// Every call in this view goes through this client, built on the current session.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Kept between loads because ChargerPresencesAsync builds its entry rows from this list rather
    /// than refetching children.
    /// </summary>
    private List<DaycareChild> _enfants = new();

    public DaycareView()
    {
        InitializeComponent();
        // The entry template is built in code, so each row's controls come from
        // BuildAttendanceRow.
        AttendanceEntryList.ItemTemplate = new FuncDataTemplate<DaycareAttendanceRow>((_, _) => BuildAttendanceRow());
        AttendanceDatePicker.SelectedDate = DateTime.Today;
        YearBox.Value = DateTime.Today.Year;
        // Started without awaiting. ChargerAsync catches its own errors into StatusText, so
        // nothing escapes the constructor.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Drops the time part, and falls back to today when the picker is cleared.
    /// </summary>
    private DateTime DateChoisie => AttendanceDatePicker.SelectedDate?.Date ?? DateTime.Today;

    /// <summary>Enfants inscrits, alerte allergies et conditions médicales, puis les présences de la date choisie.</summary>
    private async Task ChargerAsync()
    {
        try
        {
            // A null answer becomes an empty list, so the count reads 0 instead of failing.
            _enfants = await _api.GetTenantAsync<List<DaycareChild>>("daycare/children") ?? new();
            ChildrenList.ItemsSource = _enfants;
            StatusText.Text = $"{_enfants.Count} enfant(s) inscrit(s)";
            // One alert line per child with allergies or conditions. For example, allergies
            // "arachides" plus a medical note give "Name : arachides · note", and a child with
            // only one gets no separator.
            var alertes = _enfants.Where(c => !string.IsNullOrWhiteSpace(c.Allergies) || !string.IsNullOrWhiteSpace(c.MedicalConditions))
                .Select(c => $"{c.DisplayName} : {string.Join(" · ", new[] { c.Allergies, c.MedicalConditions }.Where(t => !string.IsNullOrWhiteSpace(t)))}")
                .ToList();
            SafetyAlertText.Text = string.Join("\n", alertes);
            SafetyAlertPanel.IsVisible = alertes.Count > 0;
            // Awaited inside the try, so an attendance failure also lands in StatusText.
            await ChargerPresencesAsync();
        }
        catch (Exception ex) { StatusText.Text = "Garderie non chargée : " + ModuleFormParts.Friendly(ex); }
    }

    private async Task ChargerPresencesAsync()
    {
        // The date goes into the query as yyyy-MM-dd.
        var presences = await _api.GetTenantAsync<List<DaycareAttendance>>($"daycare/attendance?date={DateChoisie:yyyy-MM-dd}") ?? new();
        AttendanceList.ItemsSource = presences;
        AttendanceEntryList.ItemsSource = _enfants.Select(c =>
        {
            // If several records come back for one child, only the first is used for the summary.
            var p = presences.FirstOrDefault(a => a.ChildId == c.Id);
            // An absence reason takes precedence over times in the summary, and times are shown as
            // hh:mm.
            return new DaycareAttendanceRow
            {
                ChildId = c.Id, Title = c.DisplayName,
                CloseSummary = p is null ? null
                    : p.AbsenceReason is { } motif ? $"Déjà saisi : absent ({motif})" : $"Déjà saisi : {p.TimeIn:hh\\:mm} → {p.TimeOut:hh\\:mm}"
            };
        }).ToList();
        // Present and absent are split only on whether AbsenceReason is null.
        AttendanceCountText.Text = $"{presences.Count(p => p.AbsenceReason is null)} présent(s) · {presences.Count(p => p.AbsenceReason is not null)} absent(s) le {DateChoisie:yyyy-MM-dd}";
    }

    /// <summary>
    /// Discarded on purpose, because ChargerAsync handles its own exceptions.
    /// </summary>
    private void OnRefresh(object? sender, RoutedEventArgs e) => _ = ChargerAsync();

    private async void OnAddChild(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Blank names become "", a missing birth date becomes default(DateTime), an empty rate
            // becomes 0, and a blank SIN is sent as null.
            await _api.SendTenantAsync<DaycareChild>(HttpMethod.Post, "daycare/children", new DaycareChild
            {
                FirstName = FirstNameBox.Text?.Trim() ?? "", LastName = LastNameBox.Text?.Trim() ?? "",
                BirthDate = BirthPicker.SelectedDate?.Date ?? default, ParentCustomerId = ParentPicker.SelectedId,
                DailyRate = DailyRateBox.Value ?? 0m, Subsidized = SubsidizedBox.IsChecked == true,
                ParentSin = string.IsNullOrWhiteSpace(ParentSinBox.Text) ? null : ParentSinBox.Text.Trim(),
                Allergies = AllergiesBox.Text, MedicalConditions = MedicalBox.Text
            });
            // Only these text boxes are cleared, and only after success. The parent, rate, birth
            // date and subsidy choices keep their values for the next entry.
            foreach (var t in new[] { FirstNameBox, LastNameBox, ParentSinBox, AllergiesBox, MedicalBox }) t.Text = "";
            await ChargerAsync();
        }
        catch (Exception ex) { StatusText.Text = "Inscription refusée : " + ModuleFormParts.Friendly(ex); }
    }

    /// <summary>Inscrit le NAS saisi dans le formulaire comme NAS du parent payeur de cet enfant.</summary>
    private async void OnSaveParentSin(object? sender, RoutedEventArgs e)
    {
        // The clicked control's DataContext is the child of that list row.
        if (sender is not Control { DataContext: DaycareChild c }) return;
        try
        {
            // The SIN is read from the shared form box, not from the row.
            await _api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"daycare/children/{c.Id}/parent-sin", new { sin = ParentSinBox.Text?.Trim() });
            ParentSinBox.Text = "";
            // The message is set after the reload because ChargerAsync rewrites StatusText with
            // the child count.
            await ChargerAsync();
            StatusText.Text = $"NAS du parent enregistré pour {c.DisplayName}.";
        }
        catch (Exception ex) { StatusText.Text = "NAS non enregistré : " + ModuleFormParts.Friendly(ex); }
    }

    private async void OnClearParentSin(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { DataContext: DaycareChild c }) return;
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"daycare/children/{c.Id}/parent-sin");
            await ChargerAsync();
            StatusText.Text = $"NAS du parent effacé pour {c.DisplayName}.";
        }
        catch (Exception ex) { StatusText.Text = "NAS non effacé : " + ModuleFormParts.Friendly(ex); }
    }

    /// <summary>
    /// Failures here are shown in the attendance count text rather than StatusText.
    /// </summary>
    private async void OnLoadAttendanceDate(object? sender, RoutedEventArgs e)
    {
        try { await ChargerPresencesAsync(); }
        catch (Exception ex) { AttendanceCountText.Text = ModuleFormParts.Friendly(ex); }
    }

    private async void OnRecordAttendance(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: DaycareAttendanceRow r }) return;
        // Turns the two inputs into a time. For example, 8 and null give 08:00, a null hour gives
        // null, and decimals are truncated by the int cast, so 8.5 gives 8.
        static TimeSpan? Heure(decimal? h, decimal? m) => h is { } hh ? new TimeSpan((int)hh, (int)(m ?? 0m), 0) : null;
        try
        {
            await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "daycare/attendance", new DaycareAttendance
            {
                ChildId = r.ChildId, Date = DateChoisie, HasMeal = r.PendingHasMeal,
                TimeIn = Heure(r.PendingEntryHour, r.PendingEntryMinute), TimeOut = Heure(r.PendingExitHour, r.PendingExitMinute),
                AbsenceReason = string.IsNullOrWhiteSpace(r.PendingAbsenceReason) ? null : r.PendingAbsenceReason.Trim()
            });
            // Reloading turns the row into its "Déjà saisi" summary.
            await ChargerPresencesAsync();
        }
        catch (Exception ex) { AttendanceCountText.Text = "Présence non enregistrée : " + ModuleFormParts.Friendly(ex); }
    }

    /// <summary>Relevé annuel (base du Relevé 24) : jours de présence × tarif des places non subventionnées.</summary>
    private async void OnGenerateSummary(object? sender, RoutedEventArgs e)
    {
        // Falls back to the current year, and the cast truncates any fraction.
        var annee = (int)(YearBox.Value ?? DateTime.Today.Year);
        try
        {
            var r = await _api.GetTenantAsync<JsonElement>($"daycare/summary/{annee}");
            // Deserialized with the client's shared JSON options; a null result becomes an empty
            // list.
            var enfants = r.GetProperty("children").Deserialize<List<DaycareChildSummaryDto>>(TenantApiClient.Json) ?? new();
            var subventionnes = ModuleCommun.Textes(r, "subsidized").ToList();
            SummaryList.ItemsSource = enfants;
            SummaryChildCountText.Text = enfants.Count.ToString();
            SummaryDaysText.Text = ModuleCommun.Dec(r, "totalDays").ToString("0");
            SummaryRevenueText.Text = $"{ModuleCommun.Dec(r, "totalRevenue"):0.00} $";
            var sansNas = enfants.Where(c => c.MissingSin).Select(c => c.DisplayName).ToList();
            // Lists children whose parent SIN is missing and clears the text when there are none.
            MissingSinText.Text = sansNas.Count == 0 ? "" : $"NAS du parent manquant pour : {string.Join(", ", sansNas)}. Sans NAS, leur Relevé 24 ne peut pas être produit.";
            SubsidizedPanel.IsVisible = subventionnes.Count > 0;
            SubsidizedText.Text = string.Join(", ", subventionnes);
            SummaryStatusText.Text = $"Relevé {annee} généré : {enfants.Count} enfant(s).";
        }
        catch (Exception ex) { SummaryStatusText.Text = "Relevé non généré : " + ModuleFormParts.Friendly(ex); }
    }
}
