/*
 * Shows a vendor bill's total, balance and past payments, and records a new payment through
 * TenantApiClient. Afficher refreshes from the in-memory _bill, and ChargerAsync rebuilds the list
 * from the server's payments. After a payment succeeds, the bill is fetched again so that both the
 * balance and the prefilled amount reflect the server's figures, and then the list is reloaded.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Paiements d'une facture fournisseur : ceux déjà faits et la saisie d'un nouveau (montant, mode, date, référence).
/// La facture passe à « Payée » quand le solde est atteint ; le serveur refuse un paiement que le rapprochement bloque.
/// </summary>
public sealed class VendorBillPaymentsDialog : Window
{
    /// <summary>
    /// The combo box lists these texts in the same order, so its selected index picks the matching
    /// PaymentMethod here.
    /// </summary>
    private static readonly (string Texte, PaymentMethod Mode)[] Modes =
        { ("Chèque", PaymentMethod.Cheque), ("Virement / Interac", PaymentMethod.Etransfer), ("Virement bancaire", PaymentMethod.BankTransfer),
          ("Carte de crédit", PaymentMethod.CreditCard), ("Comptant", PaymentMethod.Cash) };
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Not readonly, because a successful payment replaces it with the copy fetched from the
    /// server.
    /// </summary>
    private VendorBill _bill;
    private readonly TextBlock _solde = AccesUi.Note("");
    private readonly StackPanel _liste = new() { Spacing = 2 };
    private readonly TextBox _montant = new() { Name = "AmountBox" };
    private readonly ComboBox _mode = new() { ItemsSource = Modes.Select(m => m.Texte).ToList(), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly DatePicker _date = new() { SelectedDate = DateTime.Today };
    private readonly TextBox _reference = new() { PlaceholderText = "Nº de chèque, confirmation…" };
    private readonly TextBlock _erreur = AccesUi.Erreur();

    public VendorBillPaymentsDialog(VendorBill bill)
    {
        _bill = bill;
        _erreur.Name = "ErrorText";
        var payer = new Button { Name = "SaveBtn", Content = "💰 Enregistrer le paiement" };
        payer.Click += async (_, _) => await PayerAsync();
        FactureFournisseurUi.Monter(this, $"Paiements — facture {bill.Number}", 560, $"{bill.Vendor?.Name} — {bill.Number}", "Fermer", payer, _erreur,
            _solde,
            AccesUi.Etiquette("PAIEMENTS"), _liste,
            AccesUi.Etiquette("MONTANT *"), _montant,
            AccesUi.Etiquette("MODE"), _mode,
            AccesUi.Etiquette("DATE"), _date,
            AccesUi.Etiquette("RÉFÉRENCE"), _reference);
        Afficher();
        // The list loads without being awaited; ChargerAsync catches its own errors and shows them
        // in the error text.
        _ = ChargerAsync();
    }

    private void Afficher()
    {
        _solde.Text = $"Total {_bill.Total:C2} — solde {_bill.Balance:C2}";
        // Prefills the full balance in invariant format, so a balance of 114.98 shows as "114.98"
        // whatever the UI culture.
        _montant.Text = _bill.Balance.ToString("0.00", CultureInfo.InvariantCulture);
    }

    private async Task ChargerAsync()
    {
        try
        {
            var paiements = await _api.ListVendorBillPaymentsAsync(_bill.Id);
            // The list is cleared before refilling, so reloading after a payment does not
            // duplicate rows.
            _liste.Children.Clear();
            if (paiements.Count == 0) _liste.Children.Add(AccesUi.Note("Aucun paiement."));
            foreach (var p in paiements.OrderBy(p => p.PaymentDate))
                _liste.Children.Add(new TextBlock { Text = $"{p.PaymentDate:yyyy-MM-dd}  {p.Amount:C2}  {p.Method}  {p.Reference}" });
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, "Erreur : " + ex.Message); }
    }

    private async Task PayerAsync()
    {
        // Zero and negative amounts are rejected here along with text that does not parse.
        if (!LectureUi.Saisie(_montant.Text ?? "", out var montant) || montant <= 0m)
        { AccesUi.MontrerErreur(_erreur, "Montant invalide."); return; }
        try
        {
            // Math.Max turns an unselected combo box (index -1) into the first mode. A blank
            // reference is sent as null, and other text is trimmed.
            await _api.RecordVendorBillPaymentAsync(_bill.Id, montant, Modes[Math.Max(0, _mode.SelectedIndex)].Mode,
                _date.SelectedDate?.DateTime ?? DateTime.Today, string.IsNullOrWhiteSpace(_reference.Text) ? null : _reference.Text.Trim());
            _erreur.IsVisible = false;
            ToastService.Success($"✓ Paiement de {montant:C2} enregistré");
            // The fetched copy may come without Vendor, so the current one is kept for display; a
            // null result keeps the current bill unchanged.
            if (await _api.GetVendorBillAsync(_bill.Id) is { } frais) { frais.Vendor ??= _bill.Vendor; _bill = frais; }
            Afficher();
            await ChargerAsync();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
    }
}
