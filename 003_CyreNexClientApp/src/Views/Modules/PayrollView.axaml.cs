/*
 * Lists employees and paystubs fetched from the tenant API, and lets the user add employees or
 * delete either kind of record. Every change goes through the API and then calls LoadAsync, which
 * reloads both lists and writes the counts to StatusText. Handlers catch exceptions and show their
 * message in StatusText instead of letting them propagate.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class PayrollView : UserControl
{
    /// <summary>
    /// The client is created once per view, from AppState.Current as it is when the view is
    /// constructed.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);

    public PayrollView()
    {
        InitializeComponent();
        // Loading is started without awaiting it; errors are handled by LoadAsync's own catch.
        _ = LoadAsync();
    }

    private async System.Threading.Tasks.Task LoadAsync()
    {
        try
        {
            // The two requests run one after the other, and neither list is updated unless both
            // succeed, because ItemsSource is set only after both awaits.
            var employees = await _api.ListEmployeesAsync();
            var paystubs = await _api.ListPaystubsAsync();
            EmployeesList.ItemsSource = employees;
            PaystubsList.ItemsSource = paystubs;
            StatusText.Text = $"({employees.Count} employés · {paystubs.Count} bulletins)";
        }
        catch (System.Exception ex) { StatusText.Text = "Erreur : " + ex.Message; }
    }

    private void OnRefresh(object? s, RoutedEventArgs e) => _ = LoadAsync();

    private async void OnAddEmployee(object? s, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(FirstNameBox.Text) || string.IsNullOrWhiteSpace(LastNameBox.Text))
        { StatusText.Text = "Le prénom et le nom de l'employé sont requis."; return; }

        // A blank rate becomes 0 and a missing frequency tag falls back to "Bimensuel".
        var emp = new Employee
        {
            FirstName = FirstNameBox.Text!.Trim(),
            LastName = LastNameBox.Text!.Trim(),
            Email = EmpEmailBox.Text?.Trim(),
            HourlyRate = HourlyRateBox.Value ?? 0,
            PaymentFrequency = ((FreqCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString()) ?? "Bimensuel",
            HireDate = System.DateTime.Today,
            Country = "CA",
            IsActive = true
        };
        // The clicked button is disabled during the save to block double submission, and finally
        // re-enables it even when the save fails.
        if (s is Button b) b.IsEnabled = false;
        try
        {
            await _api.SaveEmployeeAsync(emp);
            // Inputs are cleared only after a successful save, so they stay filled for a retry on
            // error.
            FirstNameBox.Text = ""; LastNameBox.Text = ""; EmpEmailBox.Text = "";
            await LoadAsync();
        }
        catch (System.Exception ex) { StatusText.Text = "Erreur : " + ex.Message; }
        finally { if (s is Button b2) b2.IsEnabled = true; }
    }

    private async void OnDeleteEmployee(object? s, RoutedEventArgs e)
    {
        // Nothing happens unless the button's Tag holds an Employee and the user confirms.
        if (s is Button { Tag: Employee emp } &&
            await ConfirmerSuppression.DemanderAsync(this, $"Supprimer cet employé ?",
                $"{emp.FirstName} {emp.LastName} sera retiré de la liste. Cette action est définitive.", "Supprimer"))
        {
            try { await _api.DeleteEmployeeAsync(emp.Id); await LoadAsync(); }
            catch (System.Exception ex) { StatusText.Text = "Erreur : " + ex.Message; }
        }
    }

    private void OnNewPaystub(object? s, RoutedEventArgs e)
    {
        // No paystub is created here; the handler only shows a message.
        StatusText.Text = "Pour calculer la paie (retenues officielles 2026, talons, feuillets), utilisez le module « Paie complète 2026 » (section Paie & RH).";
    }

    private async void OnDeletePaystub(object? s, RoutedEventArgs e)
    {
        if (s is Button { Tag: Paystub ps } &&
            await ConfirmerSuppression.DemanderAsync(this, "Supprimer ce bulletin de paie ?",
                "Le bulletin sera retiré. Cette action est définitive.", "Supprimer"))
        {
            try { await _api.DeletePaystubAsync(ps.Id); await LoadAsync(); }
            catch (System.Exception ex) { StatusText.Text = "Erreur : " + ex.Message; }
        }
    }
}
