/*
 * Shows the tenant's subscriptions as SubscriptionRow items sorted by name, loaded once from the
 * constructor and again after a successful cancellation. Both buttons act on the selected row:
 * Factures opens the invoice history dialog, and Annuler opens a confirmation dialog that sends
 * the cancellation with its end date and reason. Load and cancel failures are written to the
 * status line rather than thrown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Abonnements : la liste, l'historique des factures de l'abonnement choisi et son annulation.</summary>
public sealed class SubscriptionsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly ListBox _liste = new() { Name = "SubscriptionsList", Height = 420 };
    private readonly TextBlock _statut = ModuleUi.Note("");

    public SubscriptionsView()
    {
        Content = new StackPanel
        {
            Margin = new Thickness(24), Spacing = 8,
            Children =
            {
                ModuleUi.Titre("Abonnements"), _liste, _statut,
                ModuleUi.Ligne(ModuleUi.Bouton("🗂 Factures", OnFactures, primaire: true), ModuleUi.Bouton("Annuler l'abonnement", OnAnnuler)),
            },
        };
        // Started without awaiting; ChargerAsync catches its own exceptions, so none escape the
        // discarded task.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try { _liste.ItemsSource = (await _api.ListSubscriptionsAsync()).OrderBy(s => s.Name).Select(s => new SubscriptionRow(s)).ToList(); }
        catch (Exception ex) { _statut.Text = ModuleFormParts.Friendly(ex); }
    }

    /// <summary>
    /// Owner window for the modal dialogs, taken from the visual tree this view is attached to.
    /// </summary>
    private Window Proprietaire() => (Window)TopLevel.GetTopLevel(this)!;

    private async void OnFactures(object? s, RoutedEventArgs e)
    {
        if (_liste.SelectedItem is SubscriptionRow r) await new SubscriptionInvoicesDialog(_api, r.Subscription).ShowDialog(Proprietaire());
    }

    private async void OnAnnuler(object? s, RoutedEventArgs e)
    {
        // Without a selection the click does nothing and shows no message.
        if (_liste.SelectedItem is not SubscriptionRow r) return;
        var dlg = new CancelSubscriptionDialog(r.Subscription);
        await dlg.ShowDialog(Proprietaire());
        // Closing the dialog without confirming leaves everything unchanged.
        if (!dlg.Confirmed) return;
        // A confirmed dialog without an end date stops here with a prompt, and no API call is
        // made.
        if (dlg.EndDate is not { } fin) { _statut.Text = "Choisissez la date de fin du service."; return; }
        try
        {
            await _api.CancelSubscriptionAsync(r.Subscription.Id, fin, dlg.Reason);
            _statut.Text = $"« {r.Subscription.Name} » annulé : fin du service le {fin:yyyy-MM-dd}.";
            ToastService.Success("✓ Abonnement annulé");
            // Reloads so the list reflects the server's state after the cancellation.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = "Annulation refusée : " + ModuleFormParts.Friendly(ex); }
    }
}
