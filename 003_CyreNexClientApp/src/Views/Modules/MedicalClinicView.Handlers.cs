/*
 * Event handlers for the clinic view: French labels for visit status and payer type, deletion of
 * patients and act codes, and a revenue report for a date range. Both deletions go through
 * SupprimerAsync, which refreshes the view on success and writes the exception message to
 * StatusText on failure. HTTP calls and local time come from the host _window.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class MedicalClinicView : UserControl
{
    /// <summary>
    /// Maps each visit status to its French label for bindings; an unlisted value shows its enum
    /// name.
    /// </summary>
    private static IValueConverter CreateVisitStatusResource() => new FuncValueConverter<MedicalVisitStatus, string>(s => s switch
    {
        MedicalVisitStatus.Scheduled => "Planifiée",
        MedicalVisitStatus.InProgress => "En cours",
        MedicalVisitStatus.Completed => "Terminée",
        MedicalVisitStatus.Billed => "Facturée",
        MedicalVisitStatus.Paid => "Payée",
        MedicalVisitStatus.Refused => "Refusée",
        MedicalVisitStatus.NoShow => "Absence",
        MedicalVisitStatus.Cancelled => "Annulée",
        _ => s.ToString()
    });

    /// <summary>
    /// Shares PayeurFr with the revenue detail so payers read the same everywhere.
    /// </summary>
    private static IValueConverter CreatePayerResource() => new FuncValueConverter<MedicalPayerType, string>(PayeurFr);

    /// <summary>
    /// Any payer type not listed reads as "Autre".
    /// </summary>
    private static string PayeurFr(MedicalPayerType p) => p switch
    {
        MedicalPayerType.Ramq => "RAMQ",
        MedicalPayerType.PrivateInsurance => "Assurance privée",
        MedicalPayerType.Patient => "Patient (direct)",
        MedicalPayerType.WorkersComp => "CNESST",
        MedicalPayerType.Saaq => "SAAQ",
        _ => "Autre"
    };

    private void OnRefresh(object? sender, RoutedEventArgs e) => Refresh();

    private async void OnDeletePatient(object? sender, RoutedEventArgs e)
    {
        // Acts only when the button's Tag holds the patient; the same pattern applies to act codes
        // below.
        if (sender is Button { Tag: MedicalPatient p }) await SupprimerAsync($"/api/MedicalPatients/{p.Id}");
    }

    private async void OnDeleteActCode(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: MedicalActCode c }) await SupprimerAsync($"/api/MedicalActCodes/{c.Id}");
    }

    private async Task SupprimerAsync(string route)
    {
        try
        {
            await _window!.SendAsync(HttpMethod.Delete, route);
            // Refresh runs only after the DELETE returned without throwing.
            Refresh();
        }
        catch (Exception ex) { this.FindControl<TextBlock>("StatusText")!.Text = ex.Message; }
    }

    /// <summary>Revenus de la période : visites facturables, facturé, perçu et reste, puis le détail par payeur.</summary>
    private async void OnComputeRevenue(object? sender, RoutedEventArgs e)
    {
        // Defaults cover the current month so far: from the 1st to today when neither picker has a
        // date. On the 14th, for example, the range is the 1st to the 14th.
        var today = _window!.CurrentLocalNow().Date;
        var du = this.FindControl<DatePicker>("RevenueFromPicker")!.SelectedDate?.Date ?? new DateTime(today.Year, today.Month, 1);
        var au = this.FindControl<DatePicker>("RevenueToPicker")!.SelectedDate?.Date ?? today;
        try
        {
            // Both bounds are sent as yyyy-MM-dd query values.
            var r = await _window.GetJsonAsync<JsonElement>($"/api/MedicalVisits/revenue?from={du:yyyy-MM-dd}&to={au:yyyy-MM-dd}");
            this.FindControl<TextBlock>("RevenueVisitCount")!.Text = ModuleCommun.Dec(r, "visitCount").ToString("0");
            this.FindControl<TextBlock>("RevenueTotalBilled")!.Text = $"{ModuleCommun.Dec(r, "totalBilled"):C2}";
            this.FindControl<TextBlock>("RevenueTotalCollected")!.Text = $"{ModuleCommun.Dec(r, "totalCollected"):C2}";
            this.FindControl<TextBlock>("RevenueOutstanding")!.Text = $"{ModuleCommun.Dec(r, "outstanding"):C2}";
            var detail = this.FindControl<StackPanel>("RevenueDetailPanel")!;
            detail.Children.Clear();
            // One line per element of byPayer. A payerKind that is not a MedicalPayerType name
            // makes Enum.Parse throw, and the catch shows its message.
            foreach (var p in ModuleCommun.Prop(r, "byPayer").EnumerateArray())
                detail.Children.Add(new TextBlock
                {
                    Text = $"{PayeurFr(Enum.Parse<MedicalPayerType>(ModuleCommun.Str(p, "payerKind")))} : {ModuleCommun.Dec(p, "visitCount"):0} visite(s) · " +
                           $"facturé {ModuleCommun.Dec(p, "billed"):C2} · perçu {ModuleCommun.Dec(p, "collected"):C2}"
                });
            // An empty byPayer array leaves the panel empty, so a line naming the searched range
            // takes its place.
            if (detail.Children.Count == 0)
                detail.Children.Add(new TextBlock { Text = $"Aucune visite facturable du {du:yyyy-MM-dd} au {au:yyyy-MM-dd}." });
        }
        catch (Exception ex) { this.FindControl<TextBlock>("StatusText")!.Text = ex.Message; }
    }
}
