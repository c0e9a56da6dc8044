/*
 * Edits an existing vendor's name, contact and address fields and saves the vendor through
 * TenantApiClient. The local Champ helper registers each text box in _champs under its control
 * name, and SaveAsync reads the boxes back by those same names, so the two lists must match. The
 * Vendor passed in is changed in place before the save call, so it holds the edits even when that
 * call throws.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>Modifier un fournisseur : nom, coordonnées et notes. Saved reste nul si on annule.</summary>
public sealed class VendorDialog : Window
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly Vendor _vendor;
    private readonly TextBlock _erreur = AccesUi.Erreur();
    /// <summary>
    /// Maps each control name to its text box; Lu reads values through this map.
    /// </summary>
    private readonly Dictionary<string, TextBox> _champs = new();

    public Vendor? Saved { get; private set; }

    public VendorDialog(Vendor v)
    {
        _vendor = v;
        Title = "Modifier le fournisseur";
        Width = 540;
        Height = 640;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var corps = new StackPanel { Spacing = 2, Margin = new Thickness(28, 24) };
        corps.Children.Add(AccesUi.Titre(v.Name));
        // Each call adds a label and then its box, so the order of calls sets the order on screen.
        void Champ(string nom, string libelle, string? valeur)
        {
            var tb = new TextBox { Name = nom, Text = valeur };
            _champs[nom] = tb;
            corps.Children.Add(AccesUi.Etiquette(libelle));
            corps.Children.Add(tb);
        }
        Champ("NameBox", "NOM *", v.Name);
        Champ("LegalNameBox", "DÉNOMINATION SOCIALE", v.LegalName);
        Champ("EmailBox", "COURRIEL", v.Email);
        Champ("PhoneBox", "TÉLÉPHONE", v.Phone);
        Champ("ContactNameBox", "CONTACT PRINCIPAL", v.ContactName);
        Champ("AddressBox", "ADRESSE", v.AddressLine1);
        Champ("CityBox", "VILLE", v.City);
        Champ("ProvinceBox", "PROV/ÉTAT", v.Province);
        Champ("PostalBox", "C. POSTAL", v.PostalCode);
        Champ("NotesBox", "NOTES", v.Notes);
        corps.Children.Add(_erreur);
        var annuler = new Button { Content = "Annuler" };
        annuler.Classes.Add("ghost");
        // Cancel closes with Saved still null.
        annuler.Click += (_, _) => Close();
        var enregistrer = new Button { Name = "SaveBtn", Content = "Enregistrer" };
        enregistrer.Classes.Add("primary");
        enregistrer.Click += async (_, _) => await SaveAsync();
        corps.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10, Margin = new Thickness(0, 14, 0, 0), Children = { annuler, enregistrer } });
        AccesUi.Preparer(this, corps);
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null, and other text is trimmed, so "  abc " becomes
    /// "abc".
    /// </summary>
    private string? Lu(string nom) => string.IsNullOrWhiteSpace(_champs[nom].Text) ? null : _champs[nom].Text!.Trim();

    private async Task SaveAsync()
    {
        var nom = Lu("NameBox");
        // The name is the only required field; every other field may be cleared to null.
        if (nom is null) { AccesUi.MontrerErreur(_erreur, "Le nom est requis."); return; }
        _vendor.Name = nom;
        _vendor.LegalName = Lu("LegalNameBox");
        _vendor.Email = Lu("EmailBox");
        _vendor.Phone = Lu("PhoneBox");
        _vendor.ContactName = Lu("ContactNameBox");
        _vendor.AddressLine1 = Lu("AddressBox");
        _vendor.City = Lu("CityBox");
        _vendor.Province = Lu("ProvinceBox");
        _vendor.PostalCode = Lu("PostalBox");
        _vendor.Notes = Lu("NotesBox");
        try
        {
            // If the call throws, the dialog stays open with the message and Saved stays null.
            Saved = await _api.SaveVendorAsync(_vendor);
            Close();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, "Erreur : " + ex.Message); }
    }
}
