/*
 * Lists the credits already recorded against a vendor bill and records a new one, with amount,
 * reason, date and description, through TenantApiClient. After saving, it fetches the bill again
 * to update the remaining balance, clears the amount and reloads the credit list. Unlike the
 * payments dialog, the amount box starts empty rather than holding the balance.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Crédits reçus du fournisseur sur une facture (retour, escompte, erreur de prix…) : ceux déjà reçus et la saisie d'un
/// nouveau, qui réduit le reste à payer.
/// </summary>
public sealed class VendorCreditsDialog : Window
{
    /// <summary>
    /// The reason combo box is built from these texts in this order, so its selected index picks
    /// the matching VendorCreditReason.
    /// </summary>
    private static readonly (string Texte, VendorCreditReason Raison)[] Raisons =
        { ("Marchandise retournée", VendorCreditReason.GoodsReturned), ("Escompte", VendorCreditReason.Discount), ("Erreur de prix", VendorCreditReason.PricingError),
          ("Remboursement", VendorCreditReason.Refund), ("Ajustement de taxes", VendorCreditReason.TaxAdjustment), ("Autre", VendorCreditReason.Other) };
    private readonly TenantApiClient _api = new(AppState.Current);
    private VendorBill _bill;
    private readonly TextBlock _solde = AccesUi.Note("");
    private readonly StackPanel _liste = new() { Spacing = 2 };
    private readonly TextBox _montant = new() { Name = "AmountBox", PlaceholderText = "0,00" };
    private readonly ComboBox _raison = new() { ItemsSource = Raisons.Select(r => r.Texte).ToList(), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly DatePicker _date = new() { SelectedDate = DateTime.Today };
    private readonly TextBox _description = new() { PlaceholderText = "Détail du crédit" };
    private readonly TextBlock _erreur = AccesUi.Erreur();

    public VendorCreditsDialog(VendorBill bill)
    {
        _bill = bill;
        _erreur.Name = "ErrorText";
        var crediter = new Button { Name = "SaveBtn", Content = "✅ Enregistrer le crédit" };
        crediter.Click += async (_, _) => await CrediterAsync();
        FactureFournisseurUi.Monter(this, $"Crédits — facture {bill.Number}", 560, $"{bill.Vendor?.Name} — {bill.Number}", "Fermer", crediter, _erreur,
            _solde,
            AccesUi.Etiquette("CRÉDITS REÇUS"), _liste,
            AccesUi.Etiquette("MONTANT *"), _montant,
            AccesUi.Etiquette("RAISON"), _raison,
            AccesUi.Etiquette("DATE"), _date,
            AccesUi.Etiquette("DESCRIPTION"), _description);
        // The first summary comes from the bill passed in, before any server call.
        _solde.Text = $"Total {_bill.Total:C2} — reste à payer {_bill.Balance:C2}";
        // Loads without being awaited; any error is shown in the error text by ChargerAsync
        // itself.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var credits = await _api.ListVendorBillCreditsAsync(_bill.Id);
            _liste.Children.Clear();
            // An empty result shows a single note instead of rows; otherwise credits are listed by
            // issue date, oldest first.
            if (credits.Count == 0) _liste.Children.Add(AccesUi.Note("Aucun crédit."));
            foreach (var c in credits.OrderBy(c => c.IssueDate))
                _liste.Children.Add(new TextBlock { Text = $"{c.Number}  {c.IssueDate:yyyy-MM-dd}  {c.Amount:C2}  {c.Description}" });
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, "Erreur : " + ex.Message); }
    }

    private async Task CrediterAsync()
    {
        // Zero, negative and unparsable amounts are all rejected before any call.
        if (!LectureUi.Saisie(_montant.Text ?? "", out var montant) || montant <= 0m)
        { AccesUi.MontrerErreur(_erreur, "Montant invalide."); return; }
        try
        {
            // Index -1 falls back to the first reason; a blank description is sent as null and
            // other text is trimmed.
            await _api.RecordVendorCreditAsync(_bill.Id, montant, Raisons[Math.Max(0, _raison.SelectedIndex)].Raison,
                _date.SelectedDate?.DateTime ?? DateTime.Today, string.IsNullOrWhiteSpace(_description.Text) ? null : _description.Text.Trim());
            _erreur.IsVisible = false;
            ToastService.Success($"✓ Crédit de {montant:C2} enregistré");
            // A null result from the refetch keeps the current bill and its balance.
            if (await _api.GetVendorBillAsync(_bill.Id) is { } frais) _bill = frais;
            _solde.Text = $"Total {_bill.Total:C2} — reste à payer {_bill.Balance:C2}";
            // Clearing the amount means the next click needs a new figure before another credit
            // can be recorded.
            _montant.Text = "";
            await ChargerAsync();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
    }
}
