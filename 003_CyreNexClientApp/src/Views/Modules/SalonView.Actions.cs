/*
 * Implements the salon screen's actions: finishing and deleting appointments, removing catalogue
 * services, and computing then recording an employee's commission. Row buttons carry their entity
 * in Tag; each handler checks it, calls _api, reloads the affected list and reports in StatusText.
 * Errors are caught inside each handler, so none escapes these async void methods. Commission work
 * is two steps sharing _preview: ComputeCommissionAsync fills it and enables saving, and
 * RecordCommissionAsync turns it into a stored commission and then clears it.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module salon de beauté / coiffure.
/// </summary>
public partial class SalonView : UserControl
{
    // ───────────── Agenda ─────────────
    private async void CompleteAppointmentAsync(object? sender)
    {
        // A click from any control whose Tag is not a SalonAppointment is silently ignored.
        if (sender is not Button b || b.Tag is not SalonAppointment a) return;
        if (a.Status == SalonAppointmentStatus.Completed)
        {
            StatusText.Text = "Ce rendez-vous est déjà terminé.";
            return;
        }
        // The old values are kept because the appointment is changed in place before the server
        // call, so a failure must restore what the list still shows.
        var previousStatus = a.Status;
        var previousTotal = a.TotalCharged;
        a.Status = SalonAppointmentStatus.Completed;
        // The charged total is price plus tip, e.g. 40 + 5 gives 45; it is set before the update
        // so the server receives it.
        a.TotalCharged = a.Price + a.Tip;
        try
        {
            await _api.UpdateSalonAppointmentAsync(a);
            await LoadAppointmentsAsync();
            StatusText.Text = $"✓ RDV terminé — {a.TotalCharged:C2}";
            ToastService.Success($"Rendez-vous terminé — {a.Customer?.Name} · {a.TotalCharged:C2}");
        }
        catch (Exception ex)
        {
            a.Status = previousStatus;
            a.TotalCharged = previousTotal;
            StatusText.Text = $"Erreur : {ex.Message}";
        }
    }

    private async void DeleteAppointmentAsync(object? sender)
    {
        if (sender is not Button b || b.Tag is not SalonAppointment a) return;
        // If the dialog returns false, nothing is deleted and the status is left unchanged.
        if (!await ConfirmerAsync("Supprimer le rendez-vous",
            $"Supprimer le rendez-vous du {a.ScheduledStartUtc:yyyy-MM-dd HH:mm} ?")) return;
        try
        {
            await _api.DeleteSalonAppointmentAsync(a.Id);
            await LoadAppointmentsAsync();
            StatusText.Text = "Rendez-vous supprimé.";
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    // ───────────── Catalogue ─────────────
    private async void DeleteServiceAsync(object? sender)
    {
        if (sender is not Button b || b.Tag is not SalonService s) return;
        if (!await ConfirmerAsync("Supprimer le service",
            $"Supprimer le service « {s.Name} » du catalogue ?")) return;
        try
        {
            await _api.DeleteSalonServiceAsync(s.Id);
            await LoadServicesAsync();
            StatusText.Text = $"Service « {s.Name} » supprimé.";
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    // ───────────── Commissions ─────────────
    private async void ComputeCommissionAsync()
    {
        var employeeId = SelectedId(ComEmployeeCombo);
        if (!employeeId.HasValue) { StatusText.Text = "Choisissez un employé(e)."; return; }
        // With no dates picked, the range runs from the first day of the current month to today.
        var from = ComFromPicker.SelectedDate?.Date ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        var to = ComToPicker.SelectedDate?.Date ?? DateTime.Today;
        if (from > to) { StatusText.Text = "La date « de » doit précéder la date « à »."; return; }

        try
        {
            // The end bound is the last second of the chosen day, e.g. a 'to' day D is sent as D
            // 23:59:59, so appointments on that day are included.
            _preview = await _api.ComputeSalonCommissionAsync(employeeId.Value, from, to.AddDays(1).AddSeconds(-1));
            // A null result leaves _preview null, so RecordCommissionAsync will refuse to save.
            if (_preview is null) { ClearPreview(); StatusText.Text = "Aucun résultat retourné par le calcul."; return; }
            ComCountText.Text   = _preview.AppointmentCount.ToString();
            ComRevenueText.Text = $"{_preview.ServicesRevenue:C2}";
            ComAmountText.Text  = $"{_preview.CommissionAmount:C2}";
            ComTipsText.Text    = $"{_preview.TipsTotal:C2}";
            ComPayoutText.Text  = $"{_preview.TotalPayout:C2}";
            // Saving is enabled only after a result has been shown.
            ComSaveButton.IsEnabled = true;
            StatusText.Text = $"Calcul du {from:yyyy-MM-dd} au {to:yyyy-MM-dd} — {_preview.AppointmentCount} RDV terminés.";
        }
        catch (Exception ex) { ClearPreview(); StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    private async void RecordCommissionAsync()
    {
        if (_preview is null) { StatusText.Text = "Calculez la commission avant de l'enregistrer."; return; }
        // The commission is built only from the preview, so changing the pickers afterwards has no
        // effect until the next computation; it is always stored as unpaid.
        var c = new SalonCommission
        {
            EmployeeId = _preview.EmployeeId,
            PeriodStart = _preview.PeriodStart,
            PeriodEnd = _preview.PeriodEnd,
            AppointmentCount = _preview.AppointmentCount,
            ServicesRevenue = _preview.ServicesRevenue,
            CommissionAmount = _preview.CommissionAmount,
            TipsTotal = _preview.TipsTotal,
            IsPaid = false,
        };
        try
        {
            await _api.RecordSalonCommissionAsync(c);
            // Disabling the button and clearing _preview stop the same preview from being recorded
            // twice.
            ComSaveButton.IsEnabled = false;
            _preview = null;
            ClearPreview();
            await LoadCommissionsAsync();
            StatusText.Text = $"✓ Commission enregistrée — {c.CommissionAmount:C2}";
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }
}
