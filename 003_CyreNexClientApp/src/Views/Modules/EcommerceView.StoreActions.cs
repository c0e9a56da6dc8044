/*
 * Handlers for per-store and per-order actions in the e-commerce view: syncing a store, testing
 * its connection and creating an invoice from an order. Each one disables the clicked button while
 * it works and calls the API client. It reports the outcome through Done, ShowMessage and
 * ToastService, or through Fail on an exception. The button is re-enabled in a finally block so it
 * never stays locked.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Ecommerce;

namespace CyreNex.Client.App.Views.Modules;

public partial class EcommerceView : UserControl
{
    private async Task SyncNowAsync(EcommerceStoreDto store, Button button)
    {
        // A null button is tolerated here and in the finally block, so the sync can run without a
        // button. The label swap shows progress during a sync that may be long.
        if (button != null) { button.IsEnabled = false; button.Content = "Synchronisation…"; }
        try
        {
            ShowMessage($"{store.Name} : synchronisation en cours (peut prendre quelques minutes)…", false);
            var r = await _api.SyncStoreAsync(store.Id);
            if (r.Success)
            {
                // Each French plural suffix is added only when the count exceeds 1, so 0 and 1
                // stay singular: OrdersCreated=2 gives "2 nouvelles commandes", while 0 gives "0
                // nouvelle commande".
                Done($"✓ {store.Name} : {r.OrdersCreated} nouvelle{(r.OrdersCreated>1?"s":"")} commande{(r.OrdersCreated>1?"s":"")}, {r.OrdersUpdated} mise{(r.OrdersUpdated>1?"s":"")} à jour, {r.CustomersCreated} client{(r.CustomersCreated>1?"s":"")}, {r.InvoicesCreated} facture{(r.InvoicesCreated>1?"s":"")}, {r.Warnings} avertissement{(r.Warnings>1?"s":"")}.");
            }
            else
            {
                ShowMessage($"{store.Name} : échec — {r.ErrorMessage}", true);
                ToastService.Error($"{store.Name} : {r.ErrorMessage}");
            }
            // The list reloads after success and after a reported failure, and the catch block
            // reloads too, unlike the test and invoice handlers.
            await LoadAsync();
        }
        catch (Exception ex) { Fail("Synchronisation impossible", ex); await LoadAsync(); }
        finally { if (button != null) { button.IsEnabled = true; button.Content = "↻ Synchroniser"; } }
    }

    private async Task TestNowAsync(EcommerceStoreDto store, Button button)
    {
        if (button != null) button.IsEnabled = false;
        try
        {
            ShowMessage($"{store.Name} : test de la connexion…", false);
            var r = await _api.TestStoreAsync(store.Id);
            // The currency is appended in parentheses only when it is not blank.
            if (r.Success) Done($"✓ {store.Name} : connecté — {r.AccountLabel}{(string.IsNullOrWhiteSpace(r.Currency) ? "" : $" ({r.Currency})")}.");
            else { ShowMessage($"{store.Name} : échec — {r.Error}", true); ToastService.Error($"{store.Name} : {r.Error}"); }
            await LoadAsync();
        }
        catch (Exception ex) { Fail("Test impossible", ex); }
        finally { if (button != null) button.IsEnabled = true; }
    }

    private async Task CreateInvoiceAsync(EcommerceOrderDto order, Button button)
    {
        if (button != null) button.IsEnabled = false;
        try
        {
            var facture = await _api.CreateInvoiceFromOrderAsync(order.Id);
            // A null result leaves the invoice number empty in the message. The order is labelled
            // by ExternalOrderNumber, falling back to ExternalOrderId when that is null.
            Done($"✓ Facture {facture?.InvoiceNumber} créée pour la commande {order.ExternalOrderNumber ?? order.ExternalOrderId}.");
            await LoadAsync();
        }
        catch (Exception ex) { Fail("Facture non créée", ex); }
        finally { if (button != null) button.IsEnabled = true; }
    }
}
