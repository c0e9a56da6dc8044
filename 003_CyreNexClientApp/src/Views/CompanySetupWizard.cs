/*
 * A modal window for editing the company profile. When the window opens, ChargerAsync fetches the
 * current profile and fills the fields. Enregistrer validates the form with
 * ProfilEntrepriseRegles, and nothing is sent while an error message is returned. On success it
 * saves the profile, keeps the server's reply in SavedProfile and closes the window. Load and save
 * errors appear in the _erreur block, and a failed save leaves the window open.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Assistant de configuration de l'entreprise : dénomination, adresse, coordonnées et taxes (TPS/TVQ).
/// Enregistré, le profil est marqué configuré et rendu dans <see cref="SavedProfile"/> ; fermé sans enregistrer, il reste null.
/// </summary>
public sealed class CompanySetupWizard : Window
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBox _nom = Champ("NomLegal"), _adresse = Champ("Adresse"), _ville = Champ("Ville"),
        _province = Champ("Province"), _codePostal = Champ("CodePostal"), _tel = Champ("Telephone"), _courriel = Champ("CourrielEntreprise"),
        _tps = Champ("NumeroTps"), _tvq = Champ("NumeroTvq");
    private readonly CheckBox _percevoirTps = new() { Content = "Je perçois la TPS", Name = "PercevoirTps" };
    private readonly CheckBox _percevoirTvq = new() { Content = "Je perçois la TVQ", Name = "PercevoirTvq" };
    private readonly TextBlock _erreur = AccesUi.Erreur();

    public CompanyProfile? SavedProfile { get; private set; }

    public CompanySetupWizard()
    {
        Title = "Configuration de l'entreprise";
        Width = 620;
        Height = 720;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = AccesUi.Br(AccesUi.P.SurfaceMuted);

        var enregistrer = new Button { Content = "Enregistrer", Name = "EnregistrerEntreprise", Padding = new Thickness(18, 8) };
        enregistrer.Classes.Add("ft-primary");
        enregistrer.Click += async (_, _) => await EnregistrerAsync();
        var annuler = new Button { Content = "Annuler", Padding = new Thickness(16, 8) };
        annuler.Classes.Add("ghost");
        // Closes without touching SavedProfile, so the caller sees null.
        annuler.Click += (_, _) => Close();

        var corps = new StackPanel { Margin = new Thickness(24, 18), Spacing = 4 };
        corps.Children.Add(AccesUi.Titre("🏢 Configuration de l'entreprise"));
        corps.Children.Add(AccesUi.Note("Ces renseignements figurent en tête de vos factures et déterminent les taxes perçues."));
        // Label and field pairs, added in display order. The tax check boxes and tax numbers
        // follow without labels and rely on the placeholders set below.
        foreach (var (etiquette, champ) in new (string, Control)[]
                 {
                     ("Dénomination sociale", _nom), ("Adresse", _adresse), ("Ville", _ville), ("Province", _province),
                     ("Code postal", _codePostal), ("Téléphone", _tel), ("Courriel (facultatif : il figure sur vos factures)", _courriel),
                 })
        {
            corps.Children.Add(AccesUi.Etiquette(etiquette));
            corps.Children.Add(champ);
        }
        corps.Children.Add(_percevoirTps);
        corps.Children.Add(_tps);
        corps.Children.Add(_percevoirTvq);
        corps.Children.Add(_tvq);
        corps.Children.Add(_erreur);
        corps.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, HorizontalAlignment = HorizontalAlignment.Right, Children = { annuler, enregistrer } });
        AccesUi.Preparer(this, corps);
        _tps.PlaceholderText = "Numéro de TPS";
        _tvq.PlaceholderText = "Numéro de TVQ";
        // The load runs when the window opens rather than in the constructor.
        Opened += async (_, _) => await ChargerAsync();
    }

    private static TextBox Champ(string nom) => new() { Name = nom, FontSize = 14 };

    private async Task ChargerAsync()
    {
        try
        {
            // If no profile comes back, the fields stay empty and the form starts blank.
            if (await _api.GetCompanyAsync() is not { } p) return;
            (_nom.Text, _adresse.Text, _ville.Text, _province.Text, _codePostal.Text) = (p.LegalName, p.AddressLine1, p.City, p.Province, p.PostalCode);
            (_tel.Text, _courriel.Text, _tps.Text, _tvq.Text) = (p.Phone, p.Email, p.GstNumber, p.QstNumber);
            (_percevoirTps.IsChecked, _percevoirTvq.IsChecked) = (p.ChargeGst, p.ChargeQst);
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
    }

    private async Task EnregistrerAsync()
    {
        // IsChecked is a nullable bool, so an indeterminate or unset box counts as not collecting
        // the tax.
        var tps = _percevoirTps.IsChecked == true;
        var tvq = _percevoirTvq.IsChecked == true;
        // The general check runs first; the postal code check runs only when it returns null. The
        // first non-null message is the one shown.
        var erreur = ProfilEntrepriseRegles.Valider(_nom.Text, _adresse.Text, _ville.Text, _province.Text, _codePostal.Text,
                         tps, _tps.Text, tvq, _tvq.Text, _courriel.Text)
                     ?? ProfilEntrepriseRegles.ValiderCodePostal(null, _codePostal.Text);
        if (erreur != null) { AccesUi.MontrerErreur(_erreur, erreur); return; }
        try
        {
            // Only the name and postal code are normalised: for example, " h2x 1y4 " becomes "H2X
            // 1Y4". The other fields are sent as typed. IsConfigured is always set to true, and
            // SavedProfile holds the profile the server returns.
            SavedProfile = await _api.SaveCompanyAsync(new CompanyProfile
            {
                LegalName = _nom.Text!.Trim(), AddressLine1 = _adresse.Text, City = _ville.Text, Province = _province.Text,
                PostalCode = _codePostal.Text!.Trim().ToUpperInvariant(), Phone = _tel.Text, Email = _courriel.Text,
                ChargeGst = tps, GstNumber = _tps.Text, ChargeQst = tvq, QstNumber = _tvq.Text, IsConfigured = true,
            });
            // Reached only after a successful save; on an exception the window stays open and
            // shows the message.
            Close();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, AccesReserve.Texte(ex)); }
    }
}
