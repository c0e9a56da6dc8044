/*
 * Collects a new vendor bill's number, dates, amounts and notes, checks them, and saves a Pending
 * bill through TenantApiClient. The dialog closes only after the server returns the stored bill,
 * which is kept in Saved. The due date starts from the vendor's payment terms, and both the total
 * and the opening balance equal subtotal plus taxes. FactureFournisseurUi.Monter lays out the
 * title, fields, error text and buttons, and the payments and credits dialogs use it too, so its
 * fixed width and button order apply to all three.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Nouvelle facture d'un fournisseur, saisie à la main ou à partir d'un document importé (gardé en PdfPath).
/// Saved reste nul si on annule.
/// </summary>
public sealed class VendorBillDialog : Window
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly Vendor _vendor;
    /// <summary>
    /// Null for manual entry; otherwise it is stored on the bill as PdfPath, and its file name is
    /// shown in the note under the title.
    /// </summary>
    private readonly string? _importedPdfPath;
    private readonly TextBox _numero = new() { Name = "NumberBox" };
    private readonly DatePicker _date = new() { Name = "IssueDatePicker", SelectedDate = DateTime.Today };
    private readonly DatePicker _echeance = new() { Name = "DueDatePicker" };
    private readonly TextBox _sousTotal = new() { Name = "SubtotalBox", PlaceholderText = "0,00" };
    private readonly TextBox _taxes = new() { Name = "TaxBox", PlaceholderText = "0,00" };
    private readonly TextBox _notes = new() { Name = "NotesBox" };
    private readonly TextBlock _erreur = AccesUi.Erreur();

    public VendorBill? Saved { get; private set; }

    public VendorBillDialog(Vendor vendor, string? importedPdfPath)
    {
        _vendor = vendor;
        _importedPdfPath = importedPdfPath;
        // With PaymentTermsDays = 30, the picker opens on the date 30 days after today.
        _echeance.SelectedDate = DateTime.Today.AddDays(vendor.PaymentTermsDays);
        var enregistrer = new Button { Name = "SaveBtn", Content = "Enregistrer" };
        enregistrer.Click += async (_, _) => await SaveAsync();
        FactureFournisseurUi.Monter(this, "Nouvelle facture fournisseur", 600, vendor.Name, "Annuler", enregistrer, _erreur,
            AccesUi.Note(importedPdfPath is null ? "Saisie manuelle" : $"📎 {Path.GetFileName(importedPdfPath)}"),
            AccesUi.Etiquette("N° DE FACTURE *"), _numero,
            AccesUi.Etiquette("DATE"), _date,
            AccesUi.Etiquette("ÉCHÉANCE"), _echeance,
            AccesUi.Etiquette("SOUS-TOTAL *"), _sousTotal,
            AccesUi.Etiquette("TAXES (TPS + TVQ)"), _taxes,
            AccesUi.Etiquette("NOTES"), _notes);
    }

    /// <summary>
    /// Turns a null text box into empty input before LectureUi.Saisie decides whether the amount
    /// parses.
    /// </summary>
    private static bool Montant(string? t, out decimal d) => LectureUi.Saisie(t ?? "", out d);

    private async Task SaveAsync()
    {
        var numero = _numero.Text?.Trim() ?? "";
        if (numero.Length == 0) { AccesUi.MontrerErreur(_erreur, "Le numéro de facture est requis."); return; }
        if (!Montant(_sousTotal.Text, out var sousTotal)) { AccesUi.MontrerErreur(_erreur, "Sous-total invalide."); return; }
        var taxes = 0m;
        // Taxes are optional: blank text leaves 0, and only non-blank text that fails to parse
        // stops the save. A subtotal of 100 with blank taxes gives a total of 100; with taxes
        // 14.98 it gives 114.98.
        if (!string.IsNullOrWhiteSpace(_taxes.Text) && !Montant(_taxes.Text, out taxes)) { AccesUi.MontrerErreur(_erreur, "Taxes invalides."); return; }
        var bill = new VendorBill
        {
            VendorId = _vendor.Id,
            Number = numero,
            IssueDate = _date.SelectedDate?.DateTime ?? DateTime.Today,
            DueDate = _echeance.SelectedDate?.DateTime ?? DateTime.Today.AddDays(_vendor.PaymentTermsDays),
            Currency = _vendor.Currency,
            Status = VendorBillStatus.Pending,
            Subtotal = sousTotal,
            TaxTotal = taxes,
            Total = sousTotal + taxes,
            Balance = sousTotal + taxes,
            Notes = string.IsNullOrWhiteSpace(_notes.Text) ? null : _notes.Text,
            PdfPath = _importedPdfPath,
        };
        try
        {
            // If the call throws, the dialog stays open with the message and Saved remains null.
            Saved = await _api.SaveVendorBillAsync(bill);
            Close();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, "Erreur : " + ex.Message); }
    }
}

/// <summary>Mise en page commune des boîtes de facture fournisseur (saisie, paiements, crédits).</summary>
internal static class FactureFournisseurUi
{
    /// <summary>Sous le titre : les champs, le message d'erreur, puis à droite le bouton de sortie et celui d'action.</summary>
    public static void Monter(Window w, string titreFenetre, double hauteur, string titre, string sortie, Button action,
        TextBlock erreur, params Control[] champs)
    {
        w.Title = titreFenetre;
        // The width is fixed for every caller; only the height comes from the caller.
        w.Width = 520;
        w.Height = hauteur;
        w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var fermer = new Button { Content = sortie };
        fermer.Classes.Add("ghost");
        // The exit button closes the window without a result value.
        fermer.Click += (_, _) => w.Close();
        action.Classes.Add("primary");
        var corps = new StackPanel { Spacing = 2, Margin = new Thickness(28, 24) };
        corps.Children.Add(AccesUi.Titre(titre));
        // Fields appear in the order the caller passes them, so each label must come just before
        // its control.
        corps.Children.AddRange(champs);
        corps.Children.Add(erreur);
        corps.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10, Margin = new Thickness(0, 14, 0, 0), Children = { fermer, action } });
        AccesUi.Preparer(w, corps);
    }
}
