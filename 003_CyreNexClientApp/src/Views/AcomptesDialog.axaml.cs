/*
 * Records deposits for an invoice's customer, applies them to that invoice one at a time or
 * automatically, undoes an application and refunds a deposit. Every button handler runs through
 * Garde, which drops overlapping clicks with a busy flag and reports failures both in a toast and
 * in the status line. Actions that change what is applied re-read the invoice's paid amount and
 * status before redrawing the lists and totals. Issuing and refunding only redraw.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Converters;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>Encaissement des acomptes d'un client et imputation sur une facture.</summary>
public partial class AcomptesDialog : Window
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly Invoice _invoice;
    /// <summary>
    /// Busy flag owned by Garde. A click that arrives while an action is still awaiting is ignored
    /// without any message.
    /// </summary>
    private bool _occupe;

    /// <summary>Pour le chargeur XAML (concepteur) : aucune facture, rien n'est lu.</summary>
    public AcomptesDialog()
    {
        InitializeComponent();
        _invoice = new Invoice();
    }

    public AcomptesDialog(Invoice invoice)
    {
        InitializeComponent();
        _invoice = invoice;
        TitleText.Text = $"Acomptes — Facture {invoice.Number}";
        DatePicker.SelectedDate = DateTime.Today;
        // Only admins see the entry form and the auto-apply button.
        var admin = Modules.ExpenseUi.EstAdmin();
        FormBorder.IsVisible = admin;
        AutoButton.IsVisible = admin;
        // Fire-and-forget: LoadAsync catches its own exceptions and writes them to StatusText.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var depots = await _api.ListDepositsAsync(_invoice.CustomerId);
            var imputes = await _api.ListInvoiceDepositsAsync(_invoice.Id);
            DepositsList.ItemsSource = depots;
            AppliedList.ItemsSource = imputes;
            EmptyText.IsVisible = depots.Count == 0;
            AppliedEmptyText.IsVisible = imputes.Count == 0;

            // The available total counts only deposits flagged Disponible. The balance is clamped
            // at zero, e.g. Total 100 and AmountPaid 120 show 0.00 rather than -20.00.
            AppliedText.Text = imputes.Sum(a => a.Amount).ToString("C2");
            AvailableText.Text = depots.Where(d => d.Disponible).Sum(d => d.Remaining).ToString("C2");
            BalanceText.Text = Math.Max(0m, _invoice.Total - _invoice.AmountPaid).ToString("C2");
        }
        catch (Exception ex) { StatusText.Text = $"Erreur : {ex.Message}"; }
    }

    private async Task RafraichirFactureAsync()
    {
        try
        {
            // Finds this invoice by Id in the full list and copies only AmountPaid and Status into
            // the local instance, so the balance line reflects the change. Errors here are
            // swallowed so the lists still reload.
            var i = (await _api.ListInvoicesAsync()).FirstOrDefault(x => x.Id == _invoice.Id);
            if (i is not null)
            {
                _invoice.AmountPaid = i.AmountPaid;
                _invoice.Status = i.Status;
            }
        }
        catch { }
        await LoadAsync();
    }

    /// <summary>
    /// Runs one user action at a time. The flag is cleared in finally, so a failed action does not
    /// lock the dialog.
    /// </summary>
    private async Task Garde(Func<Task> geste)
    {
        if (_occupe) return;
        _occupe = true;
        try { await geste(); }
        catch (Exception ex) { ToastService.Error($"Erreur : {ex.Message}"); StatusText.Text = $"Erreur : {ex.Message}"; }
        finally { _occupe = false; }
    }

    /// <summary>
    /// Shows the client's latest write notice, if any, as a warning and in the status line.
    /// </summary>
    private void AfficherAvis()
    {
        var avis = _api.DernierAvisEcriture;
        if (avis is not null) { ToastService.Warning(avis); StatusText.Text = avis; }
    }

    private async void OnIssue(object? s, RoutedEventArgs e)
    {
        await Garde(async () =>
        {
            // The amount must parse with FrDecimalConverter and be strictly positive. Otherwise
            // nothing is sent to the API.
            if (!FrDecimalConverter.TryParse(AmountBox.Text, out var montant) || montant <= 0m)
            { StatusText.Text = "Montant invalide."; return; }
            // Combo items carry enum names in Tag. With no selection, the defaults are
            // AdvancePayment and Etransfer. An unknown name makes Enum.Parse throw, and Garde
            // reports it.
            var genre = (KindCombo.SelectedItem as ComboBoxItem)?.Tag is string g ? Enum.Parse<DepositKind>(g) : DepositKind.AdvancePayment;
            var mode = (MethodCombo.SelectedItem as ComboBoxItem)?.Tag is string p ? Enum.Parse<PaymentMethod>(p) : PaymentMethod.Etransfer;

            StatusText.Text = "Encaissement…";
            // A blank reference is sent as null, and a missing date falls back to today.
            var d = await _api.CreateDepositAsync(new DepositInputDto(
                _invoice.CustomerId, null, montant, null, genre,
                DatePicker.SelectedDate?.DateTime ?? DateTime.Today, mode,
                string.IsNullOrWhiteSpace(ReferenceBox.Text) ? null : ReferenceBox.Text.Trim(), null));
            if (d is not null) ToastService.Success($"✓ Acompte encaissé : {d.Number} ({d.Amount:C2})");
            AmountBox.Text = ""; ReferenceBox.Text = "";
            await LoadAsync();
            StatusText.Text = $"Mis à jour : {DateTime.Now:HH:mm:ss}";
            // Called last so that a write notice replaces the timestamp in the status line.
            AfficherAvis();
        });
    }

    private async void OnApply(object? s, RoutedEventArgs e)
    {
        await Garde(async () =>
        {
            // The apply button's Tag holds the deposit Id. Any other sender does nothing.
            if (s is not Button { Tag: Guid depositId }) return;
            await _api.ApplyDepositAsync(depositId, _invoice.Id);
            ToastService.Success("✓ Acompte déduit de la facture");
            await RafraichirFactureAsync();
        });
    }

    private async void OnAutoApply(object? s, RoutedEventArgs e)
    {
        await Garde(async () =>
        {
            var (n, total) = await _api.AutoApplyDepositsAsync(_invoice.Id);
            // A count of zero means nothing was applied, so the invoice is not re-read.
            if (n == 0) { StatusText.Text = "Aucun acompte disponible à appliquer."; return; }
            ToastService.Success($"✓ {n} acompte(s) déduit(s) : {total:C2}");
            await RafraichirFactureAsync();
        });
    }

    private async void OnUndo(object? s, RoutedEventArgs e)
    {
        await Garde(async () =>
        {
            // The undo button's Tag holds the whole application record, because the call needs
            // both the deposit Id and the application Id.
            if (s is not Button { Tag: DepositApplicationDto a }) return;
            // Declining the confirmation aborts before any API call. The busy flag stays set while
            // the dialog is open.
            if (!await new ConfirmDialog("Annuler l'imputation",
                    $"Retirer l'acompte {a.DepositNumber} ({a.Amount:C2}) de cette facture ? Le solde de la facture sera rétabli.",
                    "Annuler l'imputation", "Garder").ShowDialog<bool>(this)) return;
            await _api.UndoDepositApplicationAsync(a.DepositId, a.Id);
            ToastService.Success("✓ Imputation annulée");
            await RafraichirFactureAsync();
        });
    }

    private async void OnRefund(object? s, RoutedEventArgs e)
    {
        await Garde(async () =>
        {
            if (s is not Button { Tag: Guid depositId }) return;
            if (!await new ConfirmDialog("Rembourser l'acompte", "Rembourser cet acompte au client ? L'écriture sera contrepassée (rien n'est effacé).",
                    "Rembourser", "Garder").ShowDialog<bool>(this)) return;
            await _api.RefundDepositAsync(depositId);
            ToastService.Success("✓ Acompte remboursé");
            // Reloads the lists without re-reading the invoice, so the balance uses the amounts
            // already held.
            await LoadAsync();
        });
    }

    private void OnClose(object? s, RoutedEventArgs e) => Close();
}
