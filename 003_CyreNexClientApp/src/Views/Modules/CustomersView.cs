/*
 * Lists customers by name and opens the selected customer's full record. The list items are built
 * from _clients in the same order, so the selected index picks the customer. Opening fetches the
 * customer's 360 record, quotes and the company profile, then fills CustomerDetailWindow and shows
 * it modally. When the window closes, the code acts on the flags it set: call, email, go to
 * invoicing or quotes, or edit the contact. A contact dialog that saves triggers a reload.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Dtos;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Clients : la liste, la fiche du client choisi (CustomerDetailWindow) et un nouveau contact (NewContactDialog).</summary>
public sealed class CustomersView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly ListBox _liste = new() { Name = "CustomersList", Height = 480 };
    private readonly TextBlock _erreur = AccesUi.Erreur();
    /// <summary>
    /// Kept in the same order as the list items, so _liste.SelectedIndex indexes into it.
    /// </summary>
    private List<Customer> _clients = new();

    public CustomersView()
    {
        var ouvrir = new Button { Name = "OpenBtn", Content = "📇 Ouvrir la fiche" };
        ouvrir.Classes.Add("primary");
        ouvrir.Click += async (_, _) => await OuvrirFicheAsync();
        var nouveau = new Button { Name = "NewContactBtn", Content = "+ Nouveau contact" };
        nouveau.Classes.Add("ghost");
        nouveau.Click += async (_, _) =>
        {
            var dlg = new NewContactDialog();
            await dlg.ShowDialog((Window)TopLevel.GetTopLevel(this)!);
            // Reloads only when the dialog reports a saved contact.
            if (dlg.Saved is not null) await ChargerAsync();
        };
        Content = new StackPanel
        {
            Spacing = 10, Margin = new Thickness(24),
            Children =
            {
                AccesUi.Titre("Clients"), _liste, _erreur,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, Children = { ouvrir, nouveau } },
            },
        };
        // Fire-and-forget load at construction; ChargerAsync shows its errors in _erreur.
        _ = ChargerAsync();
    }

    public async Task ChargerAsync()
    {
        try
        {
            // Fetches only page 1 with 500 entries; customers beyond that are not listed, and the
            // total is discarded.
            var (clients, _) = await new CustomersClient(AppState.Current).ListAsync(1, 500);
            _clients = clients.OrderBy(c => c.Name).ToList();
            _liste.ItemsSource = _clients.Select(PartyItem.From).ToList();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
    }

    /// <summary>Ouvre la fiche à jour du client choisi, puis donne suite à ce qu'elle demande en se fermant.</summary>
    private async Task OuvrirFicheAsync()
    {
        // With nothing selected, the button does nothing.
        if (_liste.SelectedIndex < 0) return;
        try
        {
            // A null record ends the call silently, without showing the window.
            var dossier = await new Customer360Client(AppState.Current).GetAsync(_clients[_liste.SelectedIndex].Id);
            if (dossier is null) return;
            var c = dossier.Customer;
            var soumissions = await _api.GetTenantAsync<List<Quote>>($"customers/{c.Id}/quotes") ?? new();
            var entreprise = await _api.GetCompanyAsync();
            // The provider captures the profile already fetched and builds the statement header
            // each time it is called; it gives null when no profile came back.
            var fiche = new CustomerDetailWindow { DataContext = c, TenantProfileProvider = () => EnTete(entreprise) };
            fiche.LoadCustomer(c, dossier.Invoices, dossier.Payments);
            fiche.LoadQuotes(soumissions.Select(q => new QuoteRow(q)).ToList());
            fiche.LoadNotes(c.Notes);
            var coquille = TopLevel.GetTopLevel(this) as Window;
            await fiche.ShowDialog(coquille!);
            // Each flag is checked separately, so more than one follow-up can run after a single
            // close; call and email also need a phone number or email on file.
            if (fiche.CallRequested && c.Phone is { } tel) TextNowLauncher.LaunchCall(tel);
            if (fiche.EmailRequested && c.Email is { } courriel) EmailComposeLauncher.Open(coquille, courriel);
            // Navigation happens only when the owner window is a ShellWindow.
            if (fiche.NewInvoiceRequested) (coquille as ShellWindow)?.NavigateToModuleByKey("Invoicing");
            if (fiche.NewQuoteRequested) (coquille as ShellWindow)?.NavigateToModuleByKey("Quotes");
            // Editing opens the contact dialog on the customer already loaded here, not on the id
            // stored in the flag.
            if (fiche.EditCustomerId is not null)
            {
                var dlg = new NewContactDialog(c);
                await dlg.ShowDialog(coquille!);
                if (dlg.Saved is not null) await ChargerAsync();
            }
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
    }

    /// <summary>The company profile as the statement prints it in its header.</summary>
    private static CompanyProfileDto? EnTete(CompanyProfile? p) => p is null ? null : new CompanyProfileDto
    {
        Name = p.LegalName ?? "",
        Address = string.Join(", ", new[] { p.AddressLine1, p.City, p.Province, p.PostalCode }.Where(x => !string.IsNullOrWhiteSpace(x))),
        Phone = p.Phone, Email = p.Email,
        TaxNumbers = string.Join("   ", new[] { p.GstNumber is { Length: > 0 } g ? "TPS " + g : null, p.QstNumber is { Length: > 0 } q ? "TVQ " + q : null }.Where(x => x != null)),
    };
}
