/*
 * Edits one chart-of-accounts entry, either new or existing. The constructor copies the account
 * into text boxes, two enum combo boxes and a checkbox. OnSave validates the fields, copies them
 * back, and then creates the account on the server or updates it. The server's returned account is
 * stored in Saved before the window closes. Saved stays null when the window is closed any other
 * way or the save fails.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Nouveau compte ou modification d'un compte du plan comptable ; Saved reçoit le compte enregistré.</summary>
public sealed class AccountDialog : Window
{
    /// <summary>
    /// The enum values in declaration order. The combo items are built from these arrays in the
    /// same order, so a combo index maps straight back to an array element in both directions.
    /// </summary>
    private static readonly AccountType[] Types = Enum.GetValues<AccountType>();
    private static readonly AccountSubType[] SousTypes = Enum.GetValues<AccountSubType>();
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly Account _compte;
    private readonly TextBox _numero = ModuleUi.Champ("Numéro *", 120), _nom = ModuleUi.Champ("Nom du compte *", 320), _devise = ModuleUi.Champ("Devise", 80);
    private readonly ComboBox _type = new() { Width = 180, ItemsSource = Types.Select(t => ChartOfAccountsView.Fr(t)).ToList() };
    private readonly ComboBox _sousType = new() { Width = 260, ItemsSource = SousTypes.Select(t => ChartOfAccountsView.Fr(t)).ToList() };
    private readonly CheckBox _actif = new() { Content = "Actif" };
    private readonly TextBlock _erreur = new() { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap };

    public Account? Saved { get; private set; }

    public AccountDialog(Account? compte = null)
    {
        // Without an argument, a fresh Account is edited. The Id check in OnSave then decides
        // between creating and updating.
        _compte = compte ?? new Account();
        Title = compte is null ? "Nouveau compte" : $"Compte {compte.Number}";
        Width = 600;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        (_numero.Text, _nom.Text, _devise.Text, _actif.IsChecked) = (_compte.Number, _compte.Name, _compte.Currency, _compte.IsActive);
        // IndexOf returns -1 when the account's value is not in the array, and Math.Max turns that
        // into the first item rather than no selection.
        _type.SelectedIndex = Math.Max(0, Array.IndexOf(Types, _compte.Type));
        _sousType.SelectedIndex = Math.Max(0, Array.IndexOf(SousTypes, _compte.SubType));
        Content = new StackPanel
        {
            Margin = new Thickness(20), Spacing = 8,
            Children =
            {
                ModuleUi.Ligne(_numero, _nom), ModuleUi.Ligne(_type, _sousType, _devise), _actif, _erreur,
                ModuleUi.Ligne(ModuleUi.Bouton("Enregistrer", OnSave, true), ModuleUi.Bouton("Annuler", (_, _) => Close())),
            },
        };
    }

    private async void OnSave(object? sender, RoutedEventArgs e)
    {
        // Number and name are required. Currency, type and sub-type always have a value.
        if (string.IsNullOrWhiteSpace(_numero.Text) || string.IsNullOrWhiteSpace(_nom.Text))
        {
            _erreur.Text = "Le numéro et le nom du compte sont requis.";
            return;
        }
        (_compte.Number, _compte.Name, _compte.IsActive) = (_numero.Text.Trim(), _nom.Text.Trim(), _actif.IsChecked == true);
        (_compte.Type, _compte.SubType) = (Types[Math.Max(0, _type.SelectedIndex)], SousTypes[Math.Max(0, _sousType.SelectedIndex)]);
        // A blank currency becomes "CAD". Otherwise it is trimmed and upper-cased, so " usd " is
        // stored as "USD".
        _compte.Currency = string.IsNullOrWhiteSpace(_devise.Text) ? "CAD" : _devise.Text.Trim().ToUpperInvariant();
        try
        {
            // An empty Id sends a POST to accounts; any other Id sends a PUT to accounts/{Id}.
            // Both return the stored account.
            Saved = _compte.Id == Guid.Empty
                ? await _api.SendTenantAsync<Account>(HttpMethod.Post, "accounts", _compte)
                : await _api.SendTenantAsync<Account>(HttpMethod.Put, $"accounts/{_compte.Id}", _compte);
            Close();
        }
        catch (Exception ex) { _erreur.Text = AccesReserve.Texte(ex); }
    }
}
