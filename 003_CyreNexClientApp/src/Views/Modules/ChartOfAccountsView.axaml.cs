/*
 * Shows the tenant's chart of accounts in a list, loaded from the tenant API when the view is
 * built, and lets the user add, edit and export accounts. A new account from the dialog is
 * appended locally, while viewing or editing an existing one reloads the whole list afterwards.
 * The list, the count label and the CSV export all read the same observable collection, and the
 * label also shows load and export errors.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;
using System.Collections.ObjectModel;

namespace CyreNex.Client.App.Views.Modules;

public partial class ChartOfAccountsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly ObservableCollection<Account> _items = new();

    public ChartOfAccountsView()
    {
        InitializeComponent();
        AccountsList.ItemsSource = _items;
        // Not awaited, so the constructor returns before data arrives; errors are caught inside
        // and shown in the count label.
        LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var data = await _api.ListAccountsAsync();
            // Clearing first makes a reload replace the rows instead of duplicating them.
            _items.Clear();
            foreach (var a in data) _items.Add(a);
            CountText.Text = $"({data.Count} comptes)";
        }
        catch (Exception ex)
        {
            CountText.Text = "Erreur : " + ex.Message;
        }
    }

    private async void OnNew(object? s, RoutedEventArgs e)
    {
        var dlg = new AccountDialog();
        if (TopLevel.GetTopLevel(this) is Window w) await dlg.ShowDialog(w);
        // Only a non-null Saved account is appended, without a reload from the API.
        if (dlg.Saved != null)
        {
            _items.Add(dlg.Saved);
            CountText.Text = $"({_items.Count} comptes)";
        }
    }

    private async void OnSelectionChanged(object? s, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is Account acc)
        {
            var dlg = new AccountDialog(acc);
            if (TopLevel.GetTopLevel(this) is Window w) await dlg.ShowDialog(w);
            // Clearing the selection lets the same account be clicked again, since the handler
            // only runs when the selection changes.
            AccountsList.SelectedItem = null;
            // Reloads whether or not the dialog saved anything.
            await LoadAsync();
        }
    }

    // Utilise le même mapper EnumFrConverter que les converters XAML
    internal static string Fr(object? v)
    {
        var s = CyreNex.Client.App.Converters.EnumFrConverter.Instance.Convert(v, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)?.ToString();
        // Falls back to the value's own text, and to an empty string for null.
        return s ?? (v?.ToString() ?? "");
    }
    /// <summary>
    /// Wraps in quotes and doubles inner quotes, so Caisse "A" becomes "Caisse ""A""".
    /// </summary>
    internal static string Csv(string? s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";

    private async void OnExport(object? s, RoutedEventArgs e)
    {
        try
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Numéro,Nom,Type,Sous-catégorie,Devise,Actif");
            // Number and Currency go out unquoted; only the name and translated type fields pass
            // through Csv.
            foreach (var a in _items)
                sb.AppendLine($"{a.Number},{Csv(a.Name)},{Csv(Fr(a.Type))},{Csv(Fr(a.SubType))},{a.Currency},{(a.IsActive ? "Oui" : "Non")}");
            var path = CyreNex.Client.App.Services.TelechargementsLocaux.Chemin(
                $"plan_comptable_{System.DateTime.Now:yyyyMMdd_HHmmss}.csv");
            await System.IO.File.WriteAllTextAsync(path, sb.ToString(), System.Text.Encoding.UTF8);
            CountText.Text = "Exporté : " + path;
        }
        catch (Exception ex) { CountText.Text = "Erreur export : " + ex.Message; }
    }
}
