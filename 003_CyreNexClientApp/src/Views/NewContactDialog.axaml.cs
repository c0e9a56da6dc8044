/*
 * Collects a contact's details in an Avalonia window and saves them through the tenant API, as a
 * customer when the client radio is checked and as a vendor otherwise. Opened with a customer, the
 * form is prefilled and saving writes back into that same object. The saved record becomes a
 * ContactRow in Saved before the window closes. If the save fails, an error is shown and the
 * button is restored so the user can retry.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

public partial class NewContactDialog : Window
{
    /// <summary>
    /// Set only when the API returns a non-null record, so it stays null after cancel or an empty
    /// response.
    /// </summary>
    public ContactRow? Saved { get; private set; }
    /// <summary>
    /// Built from AppState.Current when the dialog is created, not when Save is clicked.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);

    /// <summary>The customer edited from the customer sheet's "Modifier"; null for a new contact.</summary>
    private readonly Customer? _client;

    public NewContactDialog()
    {
        InitializeComponent();
    }

    /// <summary>The same form, filled from the customer, to edit and save that customer.</summary>
    public NewContactDialog(Customer client) : this()
    {
        _client = client;
        (NameBox.Text, LegalNameBox.Text, EmailBox.Text, PhoneBox.Text, ContactNameBox.Text) = (client.Name, client.LegalName, client.Email, client.Phone, client.ContactName);
        (AddressBox.Text, CityBox.Text, ProvinceBox.Text, PostalBox.Text, NotesBox.Text) = (client.AddressLine1, client.City, client.Province, client.PostalCode, client.Notes);
    }

    private void OnCancel(object? s, RoutedEventArgs e) => Close();

    /// <summary>
    /// The handler is async void, so the catch below is what keeps API failures from escaping the
    /// UI event.
    /// </summary>
    private async void OnSave(object? s, RoutedEventArgs e)
    {
        var name = NameBox.Text?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(name)) { ShowError("Le nom est requis."); return; }

        // Disabling the button while awaiting stops a second click from sending a duplicate save.
        SaveBtn.IsEnabled = false;
        SaveBtn.Content = "Enregistrement…";
        try
        {
            // IsChecked is a nullable bool, so both unchecked and indeterminate fall to the vendor
            // branch.
            if (ClientRadio.IsChecked == true)
            {
                // An edited customer keeps its other members; a new one starts from these defaults.
                var c = _client ?? new Customer {
                    Country = "CA",
                    Currency = "CAD",
                    PaymentTermsDays = 30,
                    IsActive = true,
                };
                (c.Name, c.LegalName, c.Email, c.Phone, c.ContactName) = (name, LegalNameBox.Text, EmailBox.Text, PhoneBox.Text, ContactNameBox.Text);
                (c.AddressLine1, c.City, c.Province, c.PostalCode, c.Notes) = (AddressBox.Text, CityBox.Text, ProvinceBox.Text, PostalBox.Text, NotesBox.Text);
                var saved = await _api.SaveCustomerAsync(c);
                if (saved is not null)
                    Saved = new() { Id=saved.Id, Kind="Client", Name=saved.Name, Phone=saved.Phone, Email=saved.Email, Subtitle=saved.Phone??saved.Email };
            }
            else
            {
                // A vendor is always built new here, with the same fixed defaults a new customer
                // gets.
                var v = new Vendor {
                    Name = name,
                    LegalName = LegalNameBox.Text,
                    Email = EmailBox.Text,
                    Phone = PhoneBox.Text,
                    ContactName = ContactNameBox.Text,
                    AddressLine1 = AddressBox.Text,
                    City = CityBox.Text,
                    Province = ProvinceBox.Text,
                    PostalCode = PostalBox.Text,
                    Country = "CA",
                    Currency = "CAD",
                    PaymentTermsDays = 30,
                    IsActive = true,
                    Notes = NotesBox.Text
                };
                var saved = await _api.SaveVendorAsync(v);
                if (saved is not null)
                    Saved = new() { Id=saved.Id, Kind="Fournisseur", Name=saved.Name, Phone=saved.Phone, Email=saved.Email, Subtitle=saved.Phone??saved.Email };
            }
            // Reached even when saved is null, which closes the dialog with Saved still null.
            Close();
        }
        catch (Exception ex)
        {
            ShowError("Erreur : " + ex.Message);
            // The button is restored only on this path, since a successful save closes the window.
            SaveBtn.IsEnabled = true;
            SaveBtn.Content = "Enregistrer";
        }
    }

    private void ShowError(string msg)
    {
        StatusText.Text = msg;
        StatusText.IsVisible = true;
    }
}
