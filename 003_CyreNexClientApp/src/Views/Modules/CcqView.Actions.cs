/*
 * Event handlers for the CCQ module view that send form input to the tenant API: recording an
 * employee's hours against a trade, adding a trade, and deleting an hours entry or a trade. Each
 * handler validates its inputs first, builds a client with NewClient, then posts or deletes. The
 * response goes to TenantApiClient.EnsureOkOrFrenchErrorAsync, so a failing status ends in the
 * catch block and appears as an error in StatusText. On success each handler calls LoadAsync to
 * refresh the lists before writing its status message.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyreNex.Client.App.Services;

using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class CcqView : UserControl
{
    private async void Saisir_Click(object? sender, RoutedEventArgs e)
    {
        // Both combos must hold a ComboBoxItem whose Tag is a Guid; a miss on either one shows the
        // same message.
        if (EntryEmployeeCombo.SelectedItem is not ComboBoxItem ei || ei.Tag is not Guid emp)
        {
            StatusText.Text = "Sélectionnez un employé et un métier.";
            return;
        }
        if (EntryTradeCombo.SelectedItem is not ComboBoxItem ti || ti.Tag is not Guid trade)
        {
            StatusText.Text = "Sélectionnez un employé et un métier.";
            return;
        }
        // The button stays disabled while the request runs so a second click cannot post the same
        // entry twice; finally re-enables it even when the request fails.
        if (sender is Button b) b.IsEnabled = false;
        try
        {
            using var http = NewClient();
            // An unset date falls back to today and is sent as yyyy-MM-dd; empty hour boxes send
            // 0.
            var input = new
            {
                EmployeeProfileId = emp,
                TradeClassificationId = trade,
                Date = (EntryDateBox.SelectedDate?.Date ?? DateTime.Today).ToString("yyyy-MM-dd"),
                RegularHours = EntryRegHoursBox.Value ?? 0m,
                OvertimeHours = EntryOTHoursBox.Value ?? 0m
            };
            var resp = await http.PostAsJsonAsync("/api/tenant/ccq/entries", input);
            await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp);
            // Resets the hours to 8 regular and 0 overtime for the next entry; the employee, trade
            // and date stay selected.
            EntryRegHoursBox.Value = 8; EntryOTHoursBox.Value = 0;
            await LoadAsync();
            var d = EntryDateBox.SelectedDate?.Date ?? DateTime.Today;
            // inView is the first day of the current month. If today is the 15th, a date in an
            // earlier month or any future date gets the longer message, because the refreshed list
            // only covers this month up to today.
            var inView = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            StatusText.Text = (d < inView || d > DateTime.Today)
                ? $"✅ Heures saisies pour le {d:yyyy-MM-dd} : hors du mois en cours affiché ici, elles figurent dans le rapport de remise de cette période."
                : "✅ Heures saisies.";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex); }
        finally { if (sender is Button b2) b2.IsEnabled = true; }
    }

    private async void AjouterMetier_Click(object? sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TradeCodeBox.Text) || string.IsNullOrWhiteSpace(TradeNameBox.Text))
        {
            StatusText.Text = "Code et nom du métier requis.";
            return;
        }
        if (sender is Button b) b.IsEnabled = false;
        try
        {
            using var http = NewClient();
            var sectorTag = (TradeSectorCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            // TryParse also accepts numeric strings, so IsDefined rejects numbers that match no
            // member. A null tag (nothing selected) fails TryParse. This return still runs
            // finally, which re-enables the button.
            if (!Enum.TryParse<CcqSector>(sectorTag, out var sector) || !Enum.IsDefined(sector))
            {
                StatusText.Text = "Choisissez le secteur du métier.";
                return;
            }
            // The code is trimmed and upper-cased, and the trade takes effect from today.
            var input = new
            {
                Code = TradeCodeBox.Text.Trim().ToUpperInvariant(),
                Name = TradeNameBox.Text.Trim(),
                Sector = sector.ToString(),
                BaseRate = TradeRateBox.Value ?? 0m,
                Contribution = TradeContribBox.Value ?? 0m,
                IsActive = true,
                EffectiveFrom = DateTime.Today.ToString("yyyy-MM-dd")
            };
            var resp = await http.PostAsJsonAsync("/api/tenant/ccq/trades", input);
            await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp);
            TradeCodeBox.Text = ""; TradeNameBox.Text = "";
            await LoadAsync();
            StatusText.Text = "✅ Métier ajouté.";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex); }
        finally { if (sender is Button b2) b2.IsEnabled = true; }
    }

    private async void SupprimerEntree_Click(object? sender, RoutedEventArgs e)
    {
        // Delete buttons carry the row's Guid in Tag; any other sender is ignored without a
        // message.
        if (sender is not Button b || b.Tag is not Guid id) return;
        // If the user declines, nothing is sent.
        if (!await ConfirmerSuppression.DemanderAsync(this, "Supprimer cette entrée d'heures ?",
            "L'entrée sera retirée du rapport de remise CCQ.", "Supprimer")) return;
        try
        {
            using var http = NewClient();
            using var resp = await http.DeleteAsync($"/api/tenant/ccq/entries/{id}");
            await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp);
            await LoadAsync();
            StatusText.Text = "Entrée supprimée.";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex); }
    }

    private async void SupprimerMetier_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button b || b.Tag is not Guid id) return;
        if (!await ConfirmerSuppression.DemanderAsync(this, "Supprimer ce métier ?",
            "Le métier sera retiré de la liste. Les heures déjà saisies avec ce métier peuvent l'empêcher.", "Supprimer")) return;
        try
        {
            using var http = NewClient();
            // The server may refuse when saved hours still reference the trade; that refusal
            // reaches the catch block and is shown in StatusText.
            using var resp = await http.DeleteAsync($"/api/tenant/ccq/trades/{id}");
            await TenantApiClient.EnsureOkOrFrenchErrorAsync(resp);
            await LoadAsync();
            StatusText.Text = "Métier supprimé.";
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex); }
    }
}
