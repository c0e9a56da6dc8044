/*
 * Edits one vendor bill: it loads a bill into the form, keeps the line rows and tax totals in
 * step, and saves, deletes, pays or credits the bill through the API. LoadBill fills the controls
 * and rebuilds the rows, and each row is wired to LigneModifiee so that any change recomputes the
 * totals. _taxesFacture is the state shared between loading and totals. While it holds the bill's
 * own tax total, TaxesCourantes splits that amount instead of applying the rates. Saving stores
 * the bill first, and approval (which posts it) is a separate call made only after a successful
 * save.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class VendorBillsView : UserControl
    {

        /// <summary>
        /// Replaces the form content with the given bill. Line rows are rebuilt in LineNumber
        /// order, and each is given LigneModifiee as its change callback.
        /// </summary>
        private void LoadBill(VendorBill bill)
        {
            _current = bill;
            NumberBox.Text = bill.Number;
            IssueDatePicker.SelectedDate = bill.IssueDate;
            DueDatePicker.SelectedDate = bill.DueDate;
            NotesBox.Text = bill.Notes;
            CurrencyChoice.Show(CurrencyBox, bill.Currency);
            // Any status not listed falls back to the Pending entry.
            StatusCombo.SelectedIndex = bill.Status switch
            {
                VendorBillStatus.Draft => 0,
                VendorBillStatus.Pending => 1,
                VendorBillStatus.Approved => 2,
                VendorBillStatus.Paid => 3,
                VendorBillStatus.Disputed => 4,
                _ => 1,
            };
            // Both vendor calls run without being awaited. The card uses bill.Vendor directly when
            // its Id matches VendorId, and otherwise fetches the vendor.
            _ = VendorPicker.SelectByIdAsync(bill.VendorId, false);
            _ = ShowVendorCardAsync(bill.VendorId, bill.Vendor);

            // _lines is cleared first so rows from the previously loaded bill do not remain. A
            // null Lines collection leaves the list empty and falls through to the fallbacks
            // below.
            _lines.Clear();
            if (bill.Lines != null)
                foreach (var line in bill.Lines.OrderBy(l => l.LineNumber))
                    _lines.Add(new VendorBillLineRow(line, LigneModifiee));

            // Facture sans détail de lignes : un total seul — on fixe une ligne avec le total
            if (_lines.Count == 0 && bill.Subtotal != 0)
                _lines.Add(new VendorBillLineRow(new VendorBillLine
                {
                    LineNumber = 1,
                    Description = string.IsNullOrWhiteSpace(bill.Number) ? "Montant de la facture" : $"Facture {bill.Number}",
                    Quantity = 1,
                    UnitPrice = bill.Subtotal,
                    LineTotal = bill.Subtotal,
                }, LigneModifiee));
            // When there are no lines and the subtotal is zero, one blank row (quantity 1, price
            // 0) is added, so the grid is not left empty after loading.
            if (_lines.Count == 0) AddEmptyLine();

            // TPS/TVQ coché seulement si la facture en a réellement (calculé depuis les taxes du document)
            var (tps, tvq) = CasesTaxes(bill.Subtotal, bill.TaxTotal,
                _company?.GstRate ?? 0.05m, _company?.QstRate ?? 0.09975m);
            // The flag is raised around the checkbox writes so that a LigneModifiee call made
            // while the boxes change does not clear _taxesFacture. The bill's tax total is stored
            // only after the boxes are set.
            _chargementFacture = true;
            ApplyGstBox.IsChecked = tps;
            ApplyQstBox.IsChecked = tvq;
            _chargementFacture = false;
            // From here the displayed taxes follow the bill's stored TaxTotal rather than the
            // rates, until a line edit clears it.
            _taxesFacture = bill.TaxTotal;

            RecomputeTotals();
            ClearStatus();
        }

        /// <summary>Une ligne a changé : les taxes ne suivent plus les montants importés.</summary>
        private void LigneModifiee()
        {
            // Outside loading, any line edit or removal discards the imported tax total, so totals
            // go back to rate-based taxes. During loading the imported total is kept.
            if (!_chargementFacture) _taxesFacture = null;
            RecomputeTotals();
        }

        /// <summary>
        /// No known vendor is passed, so a picker change either hides the card (empty id) or goes
        /// through the fetch path.
        /// </summary>
        private void OnVendorChanged(object? s, PartySelectionChangedEventArgs e) =>
            _ = ShowVendorCardAsync(e.NewId, known: null);

        private async Task ShowVendorCardAsync(Guid? vendorId, Vendor? known)
        {
            // The counter lets only the latest call fill the card. If the vendor changes while
            // GetVendorAsync is awaited, the older call sees a newer version and returns without
            // touching the card. The hide and known-vendor paths also bump the counter, which
            // cancels pending fetches.
            int version = ++_vendorCardVersion;
            if (vendorId is not { } id || id == Guid.Empty) { VendorCard.IsVisible = false; return; }
            if (known != null && known.Id == id) { ShowVendorCard(known); return; }
            // The card stays hidden during the fetch, and a null result or a thrown error leaves
            // it hidden.
            VendorCard.IsVisible = false;
            try
            {
                var v = await _api.GetVendorAsync(id);
                if (version != _vendorCardVersion || v == null) return;
                ShowVendorCard(v);
            }
            catch { /* infobulle secondaire : un échec n'empêche pas la saisie */ }
        }

        private void ShowVendorCard(Vendor v)
        {
            VendorCardName.Text = v.Name;
            VendorCardAddress.Text = v.AddressLine1 ?? "";
            // City and Province are joined with a space and blank parts are skipped. For example,
            // City "Laval" with no province gives "Laval", and both blank gives an empty string.
            VendorCardCity.Text = string.Join(" ", new[] { v.City, v.Province }.Where(x => !string.IsNullOrWhiteSpace(x)));
            VendorCardEmail.Text = v.Email ?? "";
            VendorCardPhone.Text = v.Phone ?? "";
            VendorCardTax.Text = v.TaxNumber ?? "";
            VendorCard.IsVisible = true;
        }

        private void AddEmptyLine()
        {
            // The new row starts with quantity 1 and price 0. Its LineTotal is not set here, so it
            // adds nothing to the subtotal until the row updates it.
            _lines.Add(new VendorBillLineRow(new VendorBillLine { Quantity = 1, UnitPrice = 0, Description = "" }, LigneModifiee));
        }

        private void OnAddLine(object? s, RoutedEventArgs e) => AddEmptyLine();

        private void OnRemoveLine(object? s, RoutedEventArgs e)
        {
            // The row comes from the clicked button's DataContext. Totals are recomputed through
            // LigneModifiee even when no row matched, which also drops the imported tax total.
            if (s is Button btn && btn.DataContext is VendorBillLineRow row) _lines.Remove(row);
            LigneModifiee();
        }

        /// <summary>Taxes du moment : celles de la facture si elle en a, sinon celles des cases cochées.</summary>
        private (decimal Gst, decimal Qst) TaxesCourantes(decimal sub)
        {
            var gstRate = _company?.GstRate ?? 0.05m;
            var qstRate = _company?.QstRate ?? 0.09975m;
            // While the bill's own tax total is held, it is split between GST and QST according to
            // the checked boxes and the GST rate, instead of being recomputed.
            if (_taxesFacture is { } ht)
                return RepartirTaxes(sub, ht, ApplyGstBox.IsChecked == true, ApplyQstBox.IsChecked == true, gstRate);
            // Otherwise each checked tax is the subtotal times its rate, rounded to cents with
            // halves away from zero. With the default rates, a 100.10 subtotal gives GST 5.005,
            // rounded to 5.01, and QST 9.984975, rounded to 9.98.
            var g = ApplyGstBox.IsChecked == true ? Math.Round(sub * gstRate, 2, MidpointRounding.AwayFromZero) : 0m;
            var q = ApplyQstBox.IsChecked == true ? Math.Round(sub * qstRate, 2, MidpointRounding.AwayFromZero) : 0m;
            return (g, q);
        }

        private void RecomputeTotals()
        {
            // The subtotal sums each row's stored LineTotal, not quantity times price. Amounts are
            // shown in the current culture's currency format.
            var subtotal = _lines.Sum(r => r.Line.LineTotal);
            var (gst, qst) = TaxesCourantes(subtotal);
            SubtotalText.Text = subtotal.ToString("C2");
            GstText.Text = gst.ToString("C2");
            QstText.Text = qst.ToString("C2");
            TotalText.Text = (subtotal + gst + qst).ToString("C2");
        }

        private async void OnSave(object? s, RoutedEventArgs e)
        {
            // A vendor must be selected before anything is written. With no current bill, a new
            // one is created and filled from the form.
            if (VendorPicker.SelectedId is not { } vendorId) { ShowStatus("Sélectionnez un fournisseur.", true); return; }
            _current ??= new VendorBill();
            var previousStatus = _current.Status;
            _current.Number = NumberBox.Text?.Trim() ?? "";
            _current.VendorId = vendorId;
            // A missing issue date defaults to today, and a missing due date defaults to today
            // plus 30 days.
            _current.IssueDate = IssueDatePicker.SelectedDate?.DateTime ?? DateTime.Today;
            _current.DueDate = DueDatePicker.SelectedDate?.DateTime ?? DateTime.Today.AddDays(30);
            _current.Currency = CurrencyChoice.Read(CurrencyBox);
            _current.Notes = NotesBox.Text;

            // The combo item's Tag must be an exact VendorBillStatus name, or Enum.Parse throws.
            // With no item selected, Pending is used.
            VendorBillStatus requested = StatusCombo.SelectedItem is ComboBoxItem item && item.Tag is string tag
                ? Enum.Parse<VendorBillStatus>(tag) : VendorBillStatus.Pending;
            // « Approuvée » / « Payée » = la facture doit devenir une écriture comptable ; toute autre valeur ne fait que
            // changer un statut sans écriture. Le statut vient uniquement de l'action nommée.
            bool veutComptabiliser = requested is VendorBillStatus.Approved or VendorBillStatus.Paid;
            // A bill whose previous status is Approved or Paid counts as already posted, and for
            // such a bill the requested status is stored as is.
            bool dejaComptabilisee = previousStatus is VendorBillStatus.Approved or VendorBillStatus.Paid;
            // Approved or Paid on a bill not yet posted is saved as Pending first. Only the approve
            // call below may post it, so Paid is never stored directly from the combo.
            _current.Status = veutComptabiliser && !dejaComptabilisee ? VendorBillStatus.Pending : requested;

            // A zero or negative subtotal stops the save. The fields set above stay on _current in
            // memory.
            var subtotal = _lines.Sum(r => r.Line.LineTotal);
            if (subtotal <= 0) { ShowStatus("Ajoutez au moins une ligne avec un montant.", true); return; }
            // Stored taxes use the same rule as the display, so the saved TaxTotal keeps the
            // imported amount unless a line was edited.
            var (gst, qst) = TaxesCourantes(subtotal);
            _current.Subtotal = subtotal;
            _current.TaxTotal = gst + qst;
            _current.Total = subtotal + gst + qst;
            _current.Lines = _lines.Select(r => r.Line).ToList();

            try
            {
                ShowStatus("Enregistrement…");
                VendorBill? saved;
                try
                {
                    saved = await _api.SaveVendorBillAsync(_current);
                }
                catch (ApiRefusException ex) when (ex.Status == 409 && ex.Code == "DOUBLON_PROBABLE")
                {
                    // Risque de double saisie : on montre pourquoi et on demande confirmation.
                    if (!await DemanderAsync("Doublon probable", ex.Message, "Enregistrer quand même"))
                    { ShowStatus("Enregistrement annulé (doublon probable).", true); return; }
                    // The retry passes true as the third argument after the user confirmed. Any
                    // other API refusal falls to the outer catch.
                    saved = await _api.SaveVendorBillAsync(_current, default, true);
                }
                // A null response ends the handler with the "saving" status still shown.
                if (saved == null) return;

                // La réponse du serveur sert de base.
                _current = saved;
                // A failed approval leaves the bill saved as Pending. The list is reloaded and the
                // user is asked to approve again.
                if (veutComptabiliser && !dejaComptabilisee)
                {
                    // Pas déjà approuvée/payée : l'approbation génère l'écriture.
                    ShowStatus("Approbation et comptabilisation…");
                    // Approval uses the saved Id. A null result leaves the bill Pending on the
                    // server, then reloads the list but not the form.
                    var approved = await _api.ApproveVendorBillAsync(saved.Id);
                    if (approved == null)
                    {
                        ShowStatus("Enregistrée, mais l'approbation/comptabilisation a échoué. Réessaie avec « Approuver ».", true);
                        ToastService.Error("Comptabilisation échouée — facture laissée à approuver.");
                        await LoadAsync();
                        return;
                    }
                    ToastService.Success($"✓ Facture {saved.Number} approuvée et comptabilisée");
                    // The status is set to Approved by hand because _current came from the save,
                    // not from the approval call. A Paid request still stops at Approved, and the
                    // message points to the pay action.
                    _current.Status = VendorBillStatus.Approved;
                    ShowStatus(requested == VendorBillStatus.Paid
                        ? "Facture approuvée et comptabilisée. Pour la marquer payée, utilise « Payer » afin d'enregistrer le paiement."
                        : $"Approuvée et comptabilisée : {saved.Number}");
                }
                else
                {
                    ToastService.Success($"✓ Facture {saved.Number} enregistrée");
                    // The extra note appears when the server kept a status different from the one
                    // picked, and tells the user how status changes happen.
                    ShowStatus(saved.Status != requested && !veutComptabiliser
                        ? $"Enregistré : {saved.Number} — statut « {StatutFr(saved.Status)} » (le statut ne change que par « Approuvée », un paiement ou une annulation)."
                        : $"Enregistré : {saved.Number}");
                }
                // The form is refreshed from the server copy only when no approval ran. After an
                // approval it keeps its current content while the list reloads.
                if (!veutComptabiliser || dejaComptabilisee) LoadBill(saved);
                await LoadAsync();
            }
            catch (Exception ex) { ShowStatus("Erreur : " + ex.Message, true); ToastService.Error("Erreur : " + ex.Message); }
        }

        private async void OnDelete(object? s, RoutedEventArgs e)
        {
            // A bill with an empty Id has not been saved, so there is nothing to delete on the
            // server.
            if (_current is null || _current.Id == Guid.Empty)
            {
                ShowStatus("Aucune facture sélectionnée.", true);
                return;
            }
            if (!await DemanderAsync("Supprimer la facture fournisseur",
                    $"Supprimer la facture {_current.Number} ({_current.Total:C2}) ? Une facture comptabilisée ou payée ne se supprime pas : annulez-la d'abord.",
                    "Supprimer"))
                return;
            try
            {
                // Local state is cleared only after the delete call returns. On error the form
                // keeps the bill. Controls other than the lines and the vendor card are not reset
                // here.
                await _api.DeleteVendorBillAsync(_current.Id);
                _current = null;
                _lines.Clear();
                VendorCard.IsVisible = false;
                ToastService.Success("✓ Facture supprimée");
                await LoadAsync();
            }
            catch (Exception ex) { ShowStatus("Erreur : " + ex.Message, true); ToastService.Error("Erreur : " + ex.Message); }
        }

        private async void OnPay(object? s, RoutedEventArgs e)
        {
            if (_current is null || _current.Id == Guid.Empty)
            {
                ShowStatus("Enregistre la facture d'abord.", true);
                return;
            }
            // Charger le fournisseur complet s'il manque
            if (_current.Vendor is null)
            {
                try
                {
                    var full = await _api.GetVendorAsync(_current.VendorId);
                    if (full is not null) _current.Vendor = full;
                }
                catch { }
            }
            // With no owning Window the dialog opens modeless, and the list reloads right away
            // instead of after the dialog closes.
            var owner = TopLevel.GetTopLevel(this) as Window;
            var dlg = new VendorBillPaymentsDialog(_current);
            if (owner is not null)
                await dlg.ShowDialog(owner);
            else
                dlg.Show();
            await LoadAsync();
        }

        private async void OnCredits(object? s, RoutedEventArgs e)
        {
            if (_current is null || _current.Id == Guid.Empty)
            {
                ShowStatus("Enregistre la facture d'abord.", true);
                return;
            }
            // Charger le fournisseur complet s'il manque
            if (_current.Vendor is null)
            {
                try
                {
                    var full = await _api.GetVendorAsync(_current.VendorId);
                    if (full is not null) _current.Vendor = full;
                }
                catch { }
            }
            var dlg = new VendorCreditsDialog(_current);
            var owner = TopLevel.GetTopLevel(this) as Window;
            // Without an owning Window the reload below runs immediately, before any credit is
            // entered.
            if (owner is not null)
                await dlg.ShowDialog(owner);
            else
                dlg.Show();
            // Recharge la liste + reste à payer à jour
            await LoadAsync();
        }

        /// <summary>
        /// Each report opens in its own window with the given width and height. Unlike the
        /// recurring view, no reload follows.
        /// </summary>
        private async void OnOpenAging(object? s, RoutedEventArgs e)
            => await OuvrirFenetreAsync("Vieillissement des comptes à payer", new AgingPayableView(), 1280, 760);

        private async void OnOpenSpending(object? s, RoutedEventArgs e)
            => await OuvrirFenetreAsync("Dépenses par catégorie", new VendorSpendingView(), 1280, 760);

        private async void OnOpenRecurring(object? s, RoutedEventArgs e)
        {
            await OuvrirFenetreAsync("Factures fournisseurs récurrentes", new RecurringVendorBillsView(), 1100, 700);
            await LoadAsync(); // les factures générées doivent apparaître dans la liste
        }

        /// <summary>
        /// Shows the content in a new window centred on the owner and waits for it to close.
        /// Without an owning Window it opens modeless and returns at once.
        /// </summary>
        private async Task OuvrirFenetreAsync(string titre, Control contenu, double largeur, double hauteur)
        {
            var dlg = new Window
            {
                Title = titre,
                Width = largeur,
                Height = hauteur,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = Brush.Parse("#F4F6F8"),
                Content = contenu,
            };
            var owner = TopLevel.GetTopLevel(this) as Window;
            if (owner is not null)
                await dlg.ShowDialog(owner);
            else
                dlg.Show();
        }

        /// <summary>
        /// When a Confirm delegate is set, it replaces the dialog. Without an owning Window the
        /// answer is false, so callers treat it as a refusal.
        /// </summary>
        private Task<bool> DemanderAsync(string titre, string message, string bouton)
        {
            if (Confirm != null) return Confirm(titre, message, bouton);
            if (TopLevel.GetTopLevel(this) is not Window owner) return Task.FromResult(false);
            return new ConfirmDialog(titre, message, bouton, "Annuler").ShowDialog<bool>(owner);
        }

        private void ShowStatus(string msg, bool isError = false)
        {
            // Posted to the UI thread so it can be called off the UI thread. An empty message
            // hides the text, errors show in red and other messages in green.
            Dispatcher.UIThread.Post(() =>
            {
                StatusText.Text = msg;
                StatusText.IsVisible = !string.IsNullOrEmpty(msg);
                StatusText.Foreground = isError ? Brush.Parse("#C0392B") : Brush.Parse("#27AE60");
            });
        }
        /// <summary>
        /// Unlike ShowStatus, this runs immediately, so a ShowStatus posted just before it still
        /// shows its message once processed.
        /// </summary>
        private void ClearStatus() => StatusText.IsVisible = false;
    }
}
