/*
 * Loads a tenant's real-estate data and drives the screen's lists, indicators and create/edit
 * dialogs. ChargerAsync fetches properties, customers, leases and overdue rents in turn, builds
 * display rows and computes the four indicators. It keeps the property and customer lists in
 * fields because client-name lookup and the lease dialog's pickers read them later. Every action
 * posts to the tenant API and then calls ChargerAsync again, so the screen is rebuilt from the
 * server after each change. The creation dialogs share BoiteAsync, which sends on Save, closes and
 * reloads on success, and shows the error inside the dialog on failure.
 */
using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class RealEstateView : UserControl
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");
    /// <summary>
    /// Built from the shared application state once per view, so all requests of this screen go
    /// through the same client.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Kept between loads because NomClient and the new-lease dialog read them; they reflect the
    /// last successful fetch.
    /// </summary>
    private List<RealEstateProperty> _proprietes = new();
    private List<JsonElement> _clients = new();

    public RealEstateView()
    {
        InitializeComponent();
        // Started without awaiting; ChargerAsync catches its own exceptions and reports them as a
        // toast, so the constructor never sees them.
        _ = ChargerAsync();
    }

    /// <summary>Propriétés, baux, loyers en retard et les quatre indicateurs.</summary>
    private async Task ChargerAsync()
    {
        // The four requests run one after another; if one throws, the lists already assigned keep
        // their new values and the rest of the screen keeps its previous content.
        try
        {
            // A null reply becomes an empty list, so the lists and indicators below always have
            // something to enumerate.
            _proprietes = await _api.GetTenantAsync<List<RealEstateProperty>>("real-estate/properties") ?? new();
            _clients = await _api.GetTenantAsync<List<JsonElement>>("customers") ?? new();
            var baux = await _api.GetTenantAsync<List<RealEstateLease>>("real-estate/leases") ?? new();
            var retards = await _api.GetTenantAsync<List<OverdueRow>>("real-estate/rent-payments/overdue") ?? new();
            PropertiesList.ItemsSource = _proprietes.Select(p => new PropertyRow(p)).ToList();
            // The property name comes from the list loaded just above; a lease whose PropertyId
            // matches none shows "—".
            LeasesList.ItemsSource = baux.Select(b => new LeaseRow(b,
                _proprietes.FirstOrDefault(p => p.Id == b.PropertyId)?.Name ?? "—", NomClient(b.TenantCustomerId))).ToList();
            DelinquentList.ItemsSource = retards;
            // Only Active leases count toward the active-lease indicator and the monthly revenue;
            // drafts, expired and terminated leases are left out.
            var actifs = baux.Where(b => b.Status == LeaseStatus.Active).ToList();
            // Counts only properties flagged active, not every property listed above.
            KpiPropertiesText.Text = _proprietes.Count(p => p.IsActive).ToString(Fr);
            KpiActiveLeasesText.Text = actifs.Count.ToString(Fr);
            // Sums monthly rent of active leases in fr-CA currency format; for example rents of
            // 1200 and 950 give "2 150,00 $".
            KpiMonthlyRevenueText.Text = actifs.Sum(b => b.MonthlyRent).ToString("C2", Fr);
            // Counts overdue rows as the server returns them, so one lease can add more than one.
            KpiDelinquentText.Text = retards.Count.ToString(Fr);
        }
        catch (Exception ex) { ToastService.Error("Immobilier non chargé : " + ModuleFormParts.Friendly(ex)); }
    }

    /// <summary>
    /// Matches the customer id as text against each customer's "id"; when nothing matches,
    /// FirstOrDefault yields the default tuple whose Nom is null, so the result is "—".
    /// </summary>
    private string NomClient(Guid id) =>
        _clients.Select(c => (Id: ModuleCommun.Str(c, "id"), Nom: ModuleCommun.Str(c, "name")))
            .FirstOrDefault(c => c.Id == id.ToString()).Nom ?? "—";

    private void OnRefresh(object? sender, RoutedEventArgs e) => _ = ChargerAsync();

    private async void OnRl31(object? sender, RoutedEventArgs e)
    {
        // The RL-31 dialog opens only when this view sits in a Window; otherwise the click does
        // nothing.
        if (TopLevel.GetTopLevel(this) is Window owner) await new Rl31Dialog().ShowDialog(owner);
    }

    /// <summary>Crée les loyers du mois courant des baux actifs ; ceux qui existent déjà ne sont pas refaits.</summary>
    private async void OnGeneratePayments(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Sends the year and month of the local clock, so generation always targets the
            // current month.
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "real-estate/rent-payments/generate",
                new { year = DateTime.Today.Year, month = DateTime.Today.Month });
            // The server's "created" count is shown with no decimals, followed by the month as
            // MM/yyyy.
            ToastService.Success($"{ModuleCommun.Dec(r, "created"):0} paiement(s) de loyer généré(s) pour {DateTime.Today:MM/yyyy}.");
            await ChargerAsync();
        }
        catch (Exception ex) { ToastService.Error("Paiements non générés : " + ModuleFormParts.Friendly(ex)); }
    }

    private async void OnDeleteProperty(object? sender, RoutedEventArgs e)
    {
        // The button's Tag must hold a boxed Guid; any other sender or tag ends the handler
        // silently.
        if (sender is not Button { Tag: Guid id }) return;
        try
        {
            // The reply is not used; the list is rebuilt from the server afterwards.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"real-estate/properties/{id}");
            await ChargerAsync();
        }
        catch (Exception ex) { ToastService.Error("Propriété non supprimée : " + ModuleFormParts.Friendly(ex)); }
    }

    private async void OnTerminateLease(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: Guid id }) return;
        try
        {
            // Every termination from this screen sends the same fixed reason text.
            await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"real-estate/leases/{id}/terminate", new { reason = "Résilié depuis le module Immobilier" });
            await ChargerAsync();
        }
        catch (Exception ex) { ToastService.Error("Bail non résilié : " + ModuleFormParts.Friendly(ex)); }
    }

    /// <summary>Sommaire T776 de l'année : loyers bruts, taxes et assurances, revenu net, par propriété.</summary>
    private async void OnLoadAnnualSummary(object? sender, RoutedEventArgs e)
    {
        // Cleared before the request, so a failed request leaves the panel empty, with only the
        // toast.
        AnnualSummaryPanel.Children.Clear();
        try
        {
            // The year box value is truncated to an int; when the box is empty, the current year
            // is used.
            var s = await _api.GetTenantAsync<JsonElement>($"real-estate/t776/{(int)(YearNum.Value ?? DateTime.Today.Year)}");
            // One wrapped line per property in the "properties" array, in server order, followed
            // by a bold total line.
            foreach (var p in ModuleCommun.Prop(s, "properties").EnumerateArray())
                AnnualSummaryPanel.Children.Add(new TextBlock
                {
                    Text = $"{ModuleCommun.Str(p, "code")} — {ModuleCommun.Str(p, "name")} : loyers bruts {ModuleCommun.Dec(p, "grossRents").ToString("C2", Fr)} · " +
                           $"taxes {ModuleCommun.Dec(p, "propertyTax").ToString("C2", Fr)} · assurances {ModuleCommun.Dec(p, "insurance").ToString("C2", Fr)} · " +
                           $"revenu net {ModuleCommun.Dec(p, "netIncome").ToString("C2", Fr)}",
                    TextWrapping = TextWrapping.Wrap
                });
            // Totals are read from the server's fields, not added up from the per-property lines.
            AnnualSummaryPanel.Children.Add(new TextBlock
            {
                Text = $"Total : loyers bruts {ModuleCommun.Dec(s, "totalGrossRents").ToString("C2", Fr)} · dépenses {ModuleCommun.Dec(s, "totalExpenses").ToString("C2", Fr)} · " +
                       $"revenu net {ModuleCommun.Dec(s, "totalNetIncome").ToString("C2", Fr)}",
                FontWeight = FontWeight.Bold
            });
        }
        catch (Exception ex) { ToastService.Error("Sommaire non calculé : " + ModuleFormParts.Friendly(ex)); }
    }

    /// <summary>Boîte de création Propriété : 5 types, adresse, unités, prix d'achat, taxes municipales, assurance.</summary>
    private async void OnNewProperty(object? sender, RoutedEventArgs e)
    {
        var dlg = ModuleFormParts.RootDialog("Nouvelle propriété");
        var pile = ModuleFormParts.ModalHost(dlg, "Nouvelle propriété", ModuleFormParts.ModalInfo("Laissé vide, le code est attribué automatiquement (PROP-001, PROP-002…)."));
        var code = ModuleFormParts.LabeledTextBox(pile, "CODE", "PROP-001");
        var nom = ModuleFormParts.LabeledTextBox(pile, "NOM *", "Duplex rue Principale");
        // Offers every PropertyType with its French label from TypeFr and preselects Residential.
        var type = ModuleFormParts.LabeledCombo(pile, "TYPE", PropertyType.Residential,
            Enum.GetValues<PropertyType>().Select(t => new KeyValuePair<string, PropertyType>(TypeFr(t), t)).ToArray());
        var adresse = ModuleFormParts.LabeledTextBox(pile, "ADRESSE *", "123 rue Principale");
        var ville = ModuleFormParts.LabeledTextBox(pile, "VILLE *");
        var postal = ModuleFormParts.LabeledTextBox(pile, "CODE POSTAL", "G1A 1A1");
        var unites = ModuleFormParts.LabeledTextBox(pile, "UNITÉS", "1");
        var prix = ModuleFormParts.LabeledTextBox(pile, "PRIX D'ACHAT");
        var taxes = ModuleFormParts.LabeledTextBox(pile, "TAXES MUNICIPALES / AN");
        var assurance = ModuleFormParts.LabeledTextBox(pile, "ASSURANCE / AN");
        // The lambda is run only when Save is clicked, so the field values are read at that
        // moment; anything it throws is shown in the dialog by BoiteAsync.
        await BoiteAsync(dlg, pile, () => _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "real-estate/properties", new RealEstateProperty
        {
            Code = code.Text?.Trim() ?? "", Name = nom.Text?.Trim() ?? "", Type = (PropertyType)((ComboBoxItem)type.SelectedItem!).Tag!,
            AddressLine1 = adresse.Text?.Trim() ?? "", City = ville.Text?.Trim() ?? "", PostalCode = postal.Text?.Trim() ?? "",
            UnitCount = int.TryParse(unites.Text, out var u) ? u : 1,
            PurchasePrice = Montant(prix), AnnualPropertyTax = Montant(taxes), AnnualInsurance = Montant(assurance)
        }));
    }

    /// <summary>Boîte de création Bail : propriété, locataire (client), unité, dates, loyer, dépôt et 5 services inclus.</summary>
    private async void OnNewLease(object? sender, RoutedEventArgs e)
    {
        var dlg = ModuleFormParts.RootDialog("Nouveau bail");
        var pile = ModuleFormParts.ModalHost(dlg, "Nouveau bail", ModuleFormParts.ModalInfo("Le locataire est un client : créez-le d'abord dans Clients."));
        // Both pickers are filled from the lists of the last successful load; a property or
        // customer created since then appears only after a reload.
        var propriete = ModuleFormParts.LabeledCombo(pile, "PROPRIÉTÉ *", Guid.Empty,
            _proprietes.Select(p => new KeyValuePair<string, Guid>($"{p.Code} — {p.Name}", p.Id)).ToArray());
        var locataire = ModuleFormParts.LabeledCombo(pile, "LOCATAIRE (CLIENT) *", Guid.Empty,
            _clients.Select(c => new KeyValuePair<string, Guid>(ModuleCommun.Str(c, "name"), Guid.TryParse(ModuleCommun.Str(c, "id"), out var g) ? g : Guid.Empty)).ToArray());
        var unite = ModuleFormParts.LabeledTextBox(pile, "UNITÉ", "101");
        var debut = ModuleFormParts.LabeledDatePicker(pile, "DÉBUT *");
        var fin = ModuleFormParts.LabeledDatePicker(pile, "FIN *");
        var loyer = ModuleFormParts.LabeledTextBox(pile, "LOYER MENSUEL *");
        var depot = ModuleFormParts.LabeledTextBox(pile, "DÉPÔT DE GARANTIE");
        // The order of these five boxes matches the indexes read into the Includes flags below.
        var services = new[] { "Chauffage", "Électricité", "Eau chaude", "Internet", "Stationnement" }
            .Select(s => new CheckBox { Content = s }).ToArray();
        pile.Children.Add(new WrapPanel { Children = { services[0], services[1], services[2], services[3], services[4] } });
        await BoiteAsync(dlg, pile, () =>
        {
            // Throwing here instead of sending keeps the dialog open: BoiteAsync catches the
            // exception and shows its message.
            if (propriete.SelectedItem is not ComboBoxItem { Tag: Guid pid } || locataire.SelectedItem is not ComboBoxItem { Tag: Guid cid })
                throw new InvalidOperationException("Choisissez la propriété et le locataire.");
            if (debut.SelectedDate is null || fin.SelectedDate is null) throw new InvalidOperationException("Les dates de début et de fin sont requises.");
            return _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "real-estate/leases", new RealEstateLease
            {
                PropertyId = pid, TenantCustomerId = cid, UnitLabel = unite.Text?.Trim() ?? "",
                StartDate = debut.SelectedDate.Value.Date, EndDate = fin.SelectedDate.Value.Date,
                MonthlyRent = Montant(loyer) ?? 0m, SecurityDeposit = Montant(depot) ?? 0m,
                IncludesHeating = services[0].IsChecked == true, IncludesElectricity = services[1].IsChecked == true,
                IncludesHotWater = services[2].IsChecked == true, IncludesInternet = services[3].IsChecked == true,
                IncludesParking = services[4].IsChecked == true
            });
        });
    }

    /// <summary>
    /// Returns null when ModuleFormParts.TryParseDecimal rejects the text, which lets callers
    /// choose between sending null and zero.
    /// </summary>
    private static decimal? Montant(TextBox t) => ModuleFormParts.TryParseDecimal(t.Text, out var m) ? m : null;

    /// <summary>Ajoute Annuler / Enregistrer : l'envoi réussi ferme la boîte et recharge, un refus s'affiche dans la boîte.</summary>
    private async Task BoiteAsync(Window dlg, StackPanel pile, Func<Task> envoyer)
    {
        // Starts empty and stays empty until a send fails.
        var erreur = new TextBlock { Name = "ErreurBoite", TextWrapping = TextWrapping.Wrap, Classes = { "error" } };
        var annuler = ModuleFormParts.CancelButton();
        var ok = ModuleFormParts.OkButton("Enregistrer");
        annuler.Click += (_, _) => dlg.Close();
        ok.Click += async (_, _) =>
        {
            // The dialog closes only after the send succeeds; ChargerAsync then reloads the
            // screen. A failed send leaves the dialog open with the message.
            try { await envoyer(); dlg.Close(); await ChargerAsync(); }
            catch (Exception ex) { erreur.Text = ModuleFormParts.Friendly(ex); }
        };
        pile.Children.Add(erreur);
        pile.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { annuler, ok } });
        // If the view is not in a Window, the dialog is never shown and the method returns at
        // once.
        if (TopLevel.GetTopLevel(this) is Window owner) await dlg.ShowDialog(owner);
    }

    /// <summary>
    /// Any value other than the four named ones is labelled "Terrain".
    /// </summary>
    private static string TypeFr(PropertyType t) => t switch
    {
        PropertyType.Residential => "Résidentiel",
        PropertyType.Commercial => "Commercial",
        PropertyType.Industrial => "Industriel",
        PropertyType.MixedUse => "Mixte",
        _ => "Terrain"
    };

    /// <summary>
    /// Read-only wrapper that turns a property into display texts for the property list.
    /// </summary>
    public sealed class PropertyRow(RealEstateProperty p)
    {
        public Guid Id => p.Id;
        public string Code => p.Code;
        public string Name => p.Name;
        public string TypeText => TypeFr(p.Type);
        public string AddressText => $"{p.AddressLine1}, {p.City}";
        public int UnitCount => p.UnitCount;
        /// <summary>
        /// A missing tax shows "—" instead of an amount.
        /// </summary>
        public string AnnualPropertyTaxText => p.AnnualPropertyTax?.ToString("C2", Fr) ?? "—";
    }

    /// <summary>
    /// The property and tenant names are looked up by ChargerAsync and passed in, so the row does
    /// no lookups of its own.
    /// </summary>
    public sealed class LeaseRow(RealEstateLease b, string propertyName, string tenantName)
    {
        public Guid Id => b.Id;
        public string Number => b.Number;
        public string PropertyName => propertyName;
        public string UnitLabel => b.UnitLabel;
        public string TenantName => tenantName;
        public string MonthlyRentText => b.MonthlyRent.ToString("C2", Fr);
        public string StartDateText => b.StartDate.ToString("yyyy-MM-dd");
        public string EndDateText => b.EndDate.ToString("yyyy-MM-dd");
        /// <summary>
        /// Any status other than the four named ones is labelled "Renouvelé".
        /// </summary>
        public string StatusText => b.Status switch
        {
            LeaseStatus.Draft => "Brouillon",
            LeaseStatus.Active => "Actif",
            LeaseStatus.Expired => "Échu",
            LeaseStatus.Terminated => "Résilié",
            _ => "Renouvelé"
        };
        /// <summary>
        /// Green only for Active leases; all other statuses are grey.
        /// </summary>
        public IBrush StatusBrush => b.Status == LeaseStatus.Active ? Brushes.SeaGreen : Brushes.Gray;
    }

    /// <summary>Loyer échu et impayé, tel que le serveur le calcule.</summary>
    public sealed class OverdueRow
    {
        public string LeaseNumber { get; set; } = "";
        public string PropertyCode { get; set; } = "";
        public string UnitLabel { get; set; } = "";
        public string TenantName { get; set; } = "";
        public string? TenantEmail { get; set; }
        public DateTime DueDate { get; set; }
        public int DaysLate { get; set; }
        public decimal Outstanding { get; set; }
        public string DueDateText => DueDate.ToString("yyyy-MM-dd");
        public string OutstandingText => Outstanding.ToString("C2", Fr);
    }
}
