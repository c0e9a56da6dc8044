/*
 * Manages recurring vendor bills: it lists the templates, adds one from the inline form, and asks
 * the server to generate the bills that are due. Adding and generating both go through AppelAsync,
 * which reports the outcome in the status line and reloads the list. Frequencies travel as enum
 * names and are mapped back to French labels through the Frequences table.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Factures fournisseurs récurrentes (loyer, internet…) : un modèle par dépense fixe, et la génération des factures
/// dont la date est venue ; chacune avance alors le modèle à sa prochaine date.
/// </summary>
public sealed class RecurringVendorBillsView : UserControl
{
    /// <summary>
    /// The order sets the combo's indexes: index 0 is monthly. The table maps labels to values for
    /// sending and is searched by enum name for display.
    /// </summary>
    private static readonly (string Texte, RecurringFrequency Frequence)[] Frequences =
        { ("Mensuelle", RecurringFrequency.Monthly), ("Hebdomadaire", RecurringFrequency.Weekly), ("Aux deux semaines", RecurringFrequency.Biweekly),
          ("Trimestrielle", RecurringFrequency.Quarterly), ("Annuelle", RecurringFrequency.Yearly) };
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
    private readonly PartyPicker _fournisseur = new() { Kind = PartyKind.Vendor, Width = 260, PlaceholderText = "Fournisseur…" };
    private readonly TextBox _desc = ModuleUi.Champ("Description *", 240), _montant = ModuleUi.Champ("Montant avant taxes *", 150);
    private readonly ComboBox _frequence = new() { ItemsSource = Frequences.Select(f => f.Texte).ToList(), SelectedIndex = 0, Width = 160 };
    private readonly DatePicker _prochaine = new() { SelectedDate = DateTime.Today };
    private readonly StackPanel _modeles = new() { Spacing = 4 };

    public RecurringVendorBillsView()
    {
        var page = LectureUi.Racine("Factures fournisseurs récurrentes", "Un modèle par dépense qui revient ; « Générer » crée les factures dont la date est arrivée.");
        page.Children.Add(_statut);
        page.Children.Add(ModuleUi.Ligne(_fournisseur, _desc, _montant, _frequence, _prochaine, ModuleUi.Bouton("Ajouter le modèle", OnAjouter, true)));
        // Posts with no body; the reply's "created" count becomes the status text.
        page.Children.Add(ModuleUi.Ligne(ModuleUi.Bouton("Générer les factures dues", async (_, _) => await AppelAsync(HttpMethod.Post, "recurring-vendor-bills/generate", null), true)));
        page.Children.Add(_modeles);
        Content = new ScrollViewer { Content = page };
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var modeles = await _api.GetTenantAsync<List<JsonElement>>("recurring-vendor-bills") ?? new();
            _modeles.Children.Clear();
            // The "Aucun modèle." note appears only when the server returns no templates.
            if (modeles.Count == 0) _modeles.Children.Add(ModuleUi.Note("Aucun modèle."));
            foreach (var m in modeles)
                _modeles.Children.Add(LectureUi.Texte($"{LectureUi.Txt(m, "vendorName")} — {LectureUi.Txt(m, "description")} — {PaiementsFmt.Argent(LectureUi.Nb(m, "amount"))} — "
                    + $"{Frequences.FirstOrDefault(f => f.Frequence.ToString() == LectureUi.Txt(m, "frequency")).Texte} — prochaine : {ModuleUi.Jour(LectureUi.Txt(m, "nextDate"))}"));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnAjouter(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // A vendor must be selected; otherwise the status asks for one and nothing is sent.
        if (_fournisseur.SelectedId is not { } fournisseur) { _statut.Text = "Choisissez le fournisseur."; return; }
        // The amount must parse and be above zero, so "0", "-5" or an empty field are refused with
        // one shared message.
        if (string.IsNullOrWhiteSpace(_desc.Text) || !LectureUi.Saisie(_montant.Text ?? "", out var montant) || montant <= 0)
        { _statut.Text = "Indiquez la description et un montant plus grand que zéro."; return; }
        await AppelAsync(HttpMethod.Post, "recurring-vendor-bills", new
        {
            vendorId = fournisseur, description = _desc.Text.Trim(), amount = montant,
            frequency = Frequences[Math.Max(0, _frequence.SelectedIndex)].Frequence.ToString(), nextDate = (_prochaine.SelectedDate?.Date ?? DateTime.Today),
        });
    }

    private async Task AppelAsync(HttpMethod m, string route, object? corps)
    {
        try
        {
            var r = await _api.SendTenantAsync<JsonElement?>(m, route, corps);
            // A reply with "created" gives a count, for example {"created":3} becomes "3
            // facture(s) générée(s)."; any other reply, including none, shows "Enregistré."
            _statut.Text = r is { } j && j.TryGetProperty("created", out var n) ? $"{n.GetInt32()} facture(s) générée(s)." : "Enregistré.";
            // Reloads after both adding and generating, so generated bills appear with their new
            // next dates.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
