/*
 * Drives an Avalonia view that lists connected online stores, their imported orders and a log of
 * sync runs, all fetched as JSON from a tenant HTTP API. It also posts form data to connect a new
 * store or to start a sync. Loading fetches the stores first, and the store list fills a filter
 * combo whose selection then scopes the orders or runs request; whichever of the two the activeTab
 * field picks is the one reloaded. Connecting runs a loop that opens a dialog, posts the fields
 * for the chosen channel and reopens the dialog on a 400 reply. UI handlers route their async work
 * through ShowActionFailuresAsync so that exceptions become status banners, and after a connect or
 * sync the stores are reloaded before orders or runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Localization;
using CyreNex.Shared.Ecommerce;
using CyreNex.Tenant.Domain.Marketing;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Tableau de bord de l'intégration e-commerce : boutiques connectées,
/// commandes importées et journal des synchronisations, avec la connexion
/// d'une boutique Shopify, WooCommerce, Stripe ou Square.
/// </summary>
public partial class EcommerceView : UserControl
{
    /// <summary>
    /// Decides which list RefreshVolatileTabAsync reloads: only the value "orders" loads orders,
    /// while "stores" and any other value load the run log.
    /// </summary>
    private string activeTab = "stores";

    public EcommerceView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Only the store list is requested here; orders and runs are loaded later, by filter
        // changes and after a connect or sync.
        RefreshStoresSafe();
    }

    // Toute erreur est signalée par une bannière de statut, jamais avalée.
    private void RefreshStoresSafe()
    {
        // The task is discarded, so OnLoaded returns before the request completes and does not
        // wait on the network.
        _ = ShowActionFailuresAsync("ECOM", () => RefreshStoresAsync());
    }

    private void OnFilterChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised before the control is loaded are ignored, so no orders or runs
        // request is sent while the view is still being set up.
        if (!IsLoaded)
        {
            return;
        }

        // Each call reloads whichever list activeTab picks, scoped to the store now selected in
        // the filter.
        RefreshOrdersSafe();
        RefreshRunsSafe();
    }

    private async Task RefreshStoresAsync()
    {
        // Without a tenant token no request is made. Each failure path in this method shows one
        // banner titled with the sync label and returns, leaving the current rows untouched.
        if (string.IsNullOrWhiteSpace(ClientApiClient.TenantAccessToken))
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingJetonAbsent", L.T("eCommerceSync")), success: false);
            return;
        }

        // The client is disposed when the method ends; a null client means no API address was
        // found, and it is reported rather than thrown.
        using var client = CreateTenantHttpClient();
        if (client is null)
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingUrlApiNonTrouvee", L.T("eCommerceSync")), success: false);
            return;
        }

        using var response = await client.GetAsync("stores");
        if (!response.IsSuccessStatusCode)
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingReponseServeur", L.T("eCommerceSync"), (int)response.StatusCode),
                success: false);
            return;
        }

        // A null body or null Items list renders as an empty store list rather than failing.
        var payload = await response.Content.ReadFromJsonAsync<EcommerceStoresResponse>();
        RenderStores(payload?.Items);
    }

    /// <summary>
    /// Rebuilds the store list, the header totals, the filter combo and the accent label, all from
    /// one store response.
    /// </summary>
    private void RenderStores(IReadOnlyList<EcommerceStoreDto>? items)
    {
        // Null items are treated as an empty array, so the totals below start from zero and the
        // empty placeholder is shown.
        var storeItems = items ?? Array.Empty<EcommerceStoreDto>();
        var rows = new List<EcommerceStoreRow>();
        decimal monthRevenue = 0m;
        var monthCount = 0;
        // Totals add each store's month figures. With store A (4 orders, 120) and store B (8
        // orders, 80), the header reads "2 · 12 " plus the month suffix, and the revenue shows 200
        // in the primary currency.
        foreach (var item in storeItems)
        {
            rows.Add(EcommerceStoreRow.From(item));
            monthRevenue += item.OrdersMonthTotal;
            monthCount += item.OrdersMonthCount;
        }

        StoresList.ItemsSource = rows;
        StoresEmpty.IsVisible = rows.Count == 0;

        // With no stores the count is a bare "0", with no month figure appended.
        CountText.Text = rows.Count == 0
            ? "0"
            : rows.Count.ToString(CultureInfo.CurrentCulture) + " · "
              + monthCount.ToString(CultureInfo.CurrentCulture) + " " + L.T("eCommerceMois");
        MonthRevenueText.Text = FormatMoney(monthRevenue, CurrencyHelper.PrimaryCode());

        // The selection is read before the new rows replace the old ones, which clears it.
        var selectedBefore = StoreFilter.SelectedItem;
        StoreFilter.ItemsSource = rows;
        if (selectedBefore is not EcommerceStoreRow selectedStore)
        {
            // With no previous selection the first store is selected, or nothing (index -1) when
            // the list is empty.
            StoreFilter.SelectedIndex = rows.Count == 0 ? -1 : 0;
        }
        else
        {
            // La rangée sélectionnée est reconstruite à chaque actualisation : on
            // resynchronise la sélection sur le même store.
            var refreshedSelection = rows.Find(r => r.Id == selectedStore.Id);
            // If the previously selected store is no longer returned, no match is found and the
            // filter is left without a selection (all stores).
            if (refreshedSelection is not null)
            {
                StoreFilter.SelectedItem = refreshedSelection;
            }
        }

        // The label takes the error brush when the filtered store has a non-blank LastError,
        // falling back to TextPrimaryBrush; otherwise it takes TextSecondaryBrush. If a resource
        // is missing or is not a brush, the label keeps its current foreground.
        var activeFilterStore = StoreFilter.SelectedItem as EcommerceStoreRow;
        var halted = activeFilterStore is not null && !string.IsNullOrWhiteSpace(activeFilterStore.LastError);
        SyncAccentLabel.Foreground = halted
            ? Application.Current?.TryGetResource("CyreNexErrorBrush", null, out var err) == true && err is IBrush eb
                ? eb
                : Application.Current?.TryGetResource("TextPrimaryBrush", null, out var fb) == true && fb is IBrush fbB ? fbB : SyncAccentLabel.Foreground
            : Application.Current?.TryGetResource("TextSecondaryBrush", null, out var nb) == true && nb is IBrush nbB ? nbB : SyncAccentLabel.Foreground;
    }

    /// <summary>
    /// Reloads the list named by activeTab, not necessarily the orders list.
    /// </summary>
    private void RefreshOrdersSafe()
    {
        _ = ShowActionFailuresAsync("ECOM", () => RefreshVolatileTabAsync());
    }

    /// <summary>
    /// Goes through the same RefreshVolatileTabAsync path as RefreshOrdersSafe, so the list
    /// reloaded depends on activeTab.
    /// </summary>
    private void RefreshRunsSafe()
    {
        _ = ShowActionFailuresAsync("ECOM", () => RefreshVolatileTabAsync());
    }

    /// <summary>
    /// Reloads only the active list; the other list keeps its rows until it is next reloaded.
    /// </summary>
    private async Task RefreshVolatileTabAsync()
    {
        // Unlike the store load, a missing token ends here silently, with no banner.
        if (string.IsNullOrWhiteSpace(ClientApiClient.TenantAccessToken))
        {
            return;
        }

        if (activeTab == "orders")
        {
            await RefreshOrdersAsync();
        }
        else
        {
            await RefreshRunsAsync();
        }
    }

    private async Task RefreshOrdersAsync()
    {
        // A null client or a non-success reply returns without a banner and leaves the previous
        // rows in place.
        using var client = CreateTenantHttpClient();
        if (client is null)
        {
            return;
        }

        var filterStore = StoreFilter.SelectedItem as EcommerceStoreRow;
        // With store s1 selected the request is orders?storeId=s1; with no selection, orders for
        // every store are requested.
        var relative = filterStore is null ? "orders" : $"orders?storeId={filterStore.Id}";
        using var response = await client.GetAsync(relative);
        if (!response.IsSuccessStatusCode)
        {
            return;
        }

        var payload = await response.Content.ReadFromJsonAsync<EcommerceOrdersResponse>();
        var rows = new List<EcommerceOrderRow>();
        foreach (var order in payload?.Items ?? Array.Empty<EcommerceOrderDto>())
        {
            // The uninvoiced filter is applied on the client: when the box is checked, any order
            // with an InvoiceId is skipped. For example, 5 returned orders of which 2 are invoiced
            // give 3 rows.
            if (UninvoicedCheck.IsChecked == true && order.InvoiceId is not null) continue;
            rows.Add(EcommerceOrderRow.From(order));
        }

        OrdersList.ItemsSource = rows;
        OrdersEmpty.IsVisible = rows.Count == 0;
    }

    private async Task RefreshRunsAsync()
    {
        using var client = CreateTenantHttpClient();
        if (client is null)
        {
            return;
        }

        var filterStore = StoreFilter.SelectedItem as EcommerceStoreRow;
        // The query caps the run log at 50 entries; with store s1 selected the path is
        // runs?limit=50&storeId=s1.
        var relative = filterStore is null ? "runs?limit=50" : $"runs?limit=50&storeId={filterStore.Id}";
        using var response = await client.GetAsync(relative);
        if (!response.IsSuccessStatusCode)
        {
            return;
        }

        // Forme stable : { total, items }. La vue ne lit que items.
        var payload = await response.Content.ReadFromJsonAsync<EcommerceRunsResponse>();
        var rows = new List<EcommerceRunRow>();
        foreach (var run in payload?.Items ?? Array.Empty<EcommerceSyncRunDto>())
        {
            rows.Add(EcommerceRunRow.From(run));
        }

        RunsList.ItemsSource = rows;
        RunsEmpty.IsVisible = rows.Count == 0;
    }

    /// <summary>
    /// The exception filters take the first space-separated token of the message. A message
    /// starting "403 Forbidden" parses to 403, which gets the session banner; network and
    /// cancellation errors get the network banner, and anything else the save-failed banner.
    /// </summary>
    private async void OnConnectShopify(object? sender, RoutedEventArgs e)
    {
        try
        {
            await ShowActionFailuresAsync("ECOM", ConnectShopifyAsync);
        }
        catch (Exception ex) when (int.TryParse((ex.Message ?? "").Split(' ')[0], out var status)
            && (status == 401 || status == 403))
        {
            ShowStatus(L.T("eCommerceConnecterShopify"), "erreur",
                L.Tf("MarketingHttpSession", L.T("eCommerceConnecterShopify"), status), success: false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            ShowStatus(L.T("eCommerceConnecterShopify"), "erreur",
                L.Tf("MarketingErreurReseau", L.T("eCommerceSync")), success: false);
        }
        catch
        {
            ShowStatus(L.T("eCommerceConnecterShopify"), "erreur",
                L.Tf("MarketingSauvegardeImpossible", L.T("eCommerceConnecterShopify")), success: false);
        }
    }

    private async Task ConnectShopifyAsync()
    {
        var content = await LoadModuleUxTextsAsync(forceRefresh: true);
        T(content, "shop_domain", L.T("EcomChampDomaine"));
        // One client is created before the loop and reused for every dialog retry.
        using var client = CreateTenantHttpClient();
        if (client is null)
        {
            ShowStatus(L.T("eCommerceConnecterShopify"), "erreur",
                L.Tf("MarketingUrlApiNonTrouvee", L.T("eCommerceConnecterShopify")), success: false);
            return;
        }

        // Loops until the dialog returns null, the store is created, or a reply other than 400
        // arrives. A 400 shows the invalid-domain banner and reopens an empty dialog.
        while (true)
        {
            var result = await ShowAddStoreDialogAsync("shopify", null, null, null, null, null);
            if (result is null)
            {
                return;
            }

            // The Shopify fields are posted as URL-encoded form pairs to stores, with the channel
            // fixed to shopify.
            using var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("channel", "shopify"),
                new KeyValuePair<string, string>("shopDomain", result.Domain),
                new KeyValuePair<string, string>("clientId", result.ClientId),
                new KeyValuePair<string, string>("clientSecret", result.ClientSecret),
                new KeyValuePair<string, string>("graphqlApiVersion", result.GraphqlApiVersion),
                new KeyValuePair<string, string>("fallbackTaxRate", result.FallbackTaxRate)
            });
            using var response = await client.PostAsync("stores", formContent);
            if (response.IsSuccessStatusCode)
            {
                // The stores are awaited first, so the rebuilt filter selection is in place before
                // the order and run reloads read it.
                await RefreshStoresAsync();
                RefreshOrdersSafe();
                RefreshRunsSafe();
                ShowStatus(L.T("eCommerceConnecterShopify"), "ok",
                    result.IsReconnect ? L.T("MrkEcomReconnecteOk") : L.T("MrkEcomBoutiqueConnecteeOk"), success: true);
                return;
            }
            // A 409 is reported as a duplicate only for a reconnect; for a new connection it falls
            // through to the generic status-code banner.
            if (result.IsReconnect && response.StatusCode == HttpStatusCode.Conflict)
            {
                ShowStatus(L.T("eCommerceConnecterShopify"), "erreur", L.T("MrkEcomReconnecteDoublon"), success: false);
                return;
            }
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                ShowStatus(L.T("eCommerceConnecterShopify"), "erreur", L.T("MrkEcomDomainInvalide"), success: false);
                continue;
            }

            ShowStatus(L.T("eCommerceConnecterShopify"), "erreur",
                L.Tf("MarketingReponseServeur", L.T("eCommerceConnecterShopify"), (int)response.StatusCode), success: false);
            return;
        }
    }

    /// <summary>
    /// Uses the same error mapping as the Shopify handler, but titles every banner with the
    /// channel's display name.
    /// </summary>
    private async void OnConnectChannel(object? sender, string channel)
    {
        try
        {
            await ShowActionFailuresAsync("ECOM", () => ConnectChannelAsync(channel));
        }
        catch (Exception ex) when (int.TryParse((ex.Message ?? "").Split(' ')[0], out var status)
            && (status == 401 || status == 403))
        {
            ShowStatus(GetChannelDisplayName(channel), "erreur",
                L.Tf("MarketingHttpSession", L.T("eCommerceSync"), status), success: false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            ShowStatus(GetChannelDisplayName(channel), "erreur",
                L.Tf("MarketingErreurReseau", L.T("eCommerceSync")), success: false);
        }
        catch
        {
            ShowStatus(GetChannelDisplayName(channel), "erreur",
                L.Tf("MarketingSauvegardeImpossible", L.T("eCommerceConnecterShopify")), success: false);
        }
    }

    private async Task ConnectChannelAsync(string channel)
    {
        // Only woocommerce, stripe and square are accepted, compared case-sensitively. Any other
        // value returns before the dialog opens or a request is sent.
        if (!string.Equals(channel, "woocommerce", StringComparison.Ordinal)
            && !string.Equals(channel, "stripe", StringComparison.Ordinal)
            && !string.Equals(channel, "square", StringComparison.Ordinal))
        {
            return;
        }

        var content = await LoadModuleUxTextsAsync(forceRefresh: true);
        // Libellés du login WordPress (mot de passe d'application au lieu
        // d'un consumer key/secret WooCommerce).
        L.T("Cfg_WpUsername", "Identifiant WordPress");
        L.T("Cfg_WpUsernameHint", "Votre identifiant WordPress (login par mot de passe d'application).");
        L.T("Cfg_WpAppPassword", "Mot de passe d'application WordPress");
        L.T("Cfg_WpAppPasswordHint", "Laissez vide pour conserver le mot de passe enregistré.");
        L.T("Cfg_WpAppPasswordPh", "Xxxx xxxx xxxx xxxx xxxx xxxx");

        T(content, "store_url", L.T("EcomChampUrlBoutique"));
        T(content, "consumer_key", "Consumer key");
        T(content, "consumer_secret", "Consumer secret");
        T(content, "publishable_key", L.T("EcomChampCledistributeur"));
        T(content, "secret_key", L.T("EcomChampCleSecrete"));
        T(content, "webhook_signing_secret", L.T("EcomChampSecretWebhook"));
        T(content, "merchant_location_id", L.T("EcomChampEmplacement"));
        using var client = CreateTenantHttpClient();
        if (client is null)
        {
            ShowStatus(GetChannelDisplayName(channel), "erreur",
                L.Tf("MarketingUrlApiNonTrouvee", L.T("eCommerceSync")), success: false);
            return;
        }

        // Same retry loop as the Shopify connect: a null input ends it, and a 400 shows the
        // invalid-fields banner and reopens the dialog.
        while (true)
        {
            var input = await ShowAddStoreDialogAsync(channel, null, null, null, null, null);
            if (input is null)
            {
                return;
            }

            // The channel and the fallback tax rate are sent for every channel; the remaining
            // pairs depend on the channel.
            var formPairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("channel", channel),
                new KeyValuePair<string, string>("fallbackTaxRate", input.FallbackTaxRate)
            };

            if (string.Equals(channel, "woocommerce", StringComparison.Ordinal))
            {
                formPairs.Add(new KeyValuePair<string, string>("apiBaseUrl", input.StoreUrl));
                // A non-blank WordPress username switches WooCommerce to the username and
                // application-password pair; otherwise the consumer key and secret are sent.
                if (!string.IsNullOrWhiteSpace(input.WordPressUsername))
                {
                    formPairs.Add(new KeyValuePair<string, string>("wpUsername", input.WordPressUsername));
                    formPairs.Add(new KeyValuePair<string, string>("wpAppPassword", input.WordPressAppPassword));
                }
                else
                {
                    formPairs.Add(new KeyValuePair<string, string>("consumerKey", input.ConsumerKey));
                    formPairs.Add(new KeyValuePair<string, string>("consumerSecret", input.ConsumerSecret));
                }
            }
            else if (string.Equals(channel, "stripe", StringComparison.Ordinal))
            {
                formPairs.Add(new KeyValuePair<string, string>("publishableKey", input.PublishableKey));
                formPairs.Add(new KeyValuePair<string, string>("secretKey", input.SecretKey));
                formPairs.Add(new KeyValuePair<string, string>("webhookSigningSecret", input.WebhookSigningSecret));
            }
            else
            {
                // This branch is reached only for square, since the guard at the top admits just
                // three channels.
                formPairs.Add(new KeyValuePair<string, string>("accessToken", input.AccessToken));
                formPairs.Add(new KeyValuePair<string, string>("merchantLocationId", input.MerchantLocationId));
            }

            // The form content and the reply are disposed at the end of each loop pass, before a
            // retry builds new ones.
            using var formContent = new FormUrlEncodedContent(formPairs);
            using var response = await client.PostAsync("stores", formContent);
            if (response.IsSuccessStatusCode)
            {
                await RefreshStoresAsync();
                RefreshOrdersSafe();
                RefreshRunsSafe();
                ShowStatus(GetChannelDisplayName(channel), "ok",
                    input.IsReconnect ? L.T("MrkEcomReconnecteOk") : L.T("MrkEcomBoutiqueConnecteeOk"), success: true);
                return;
            }
            if (input.IsReconnect && response.StatusCode == HttpStatusCode.Conflict)
            {
                ShowStatus(GetChannelDisplayName(channel), "erreur", L.T("MrkEcomReconnecteDoublon"), success: false);
                return;
            }
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                ShowStatus(GetChannelDisplayName(channel), "erreur", L.T("MrkEcomChampsInvalides"), success: false);
                continue;
            }

            ShowStatus(GetChannelDisplayName(channel), "erreur",
                L.Tf("MarketingReponseServeur", L.T("eCommerceSync"), (int)response.StatusCode), success: false);
            return;
        }
    }

    private async void OnSyncStore(object? sender, RoutedEventArgs e)
    {
        // A sender that is not a Button throws before the try block. The store id comes from the
        // button's Tag, and a blank or non-string Tag does nothing.
        var runBtn = sender as Button ?? throw new InvalidOperationException();
        var storeId = runBtn.Tag as string;
        if (string.IsNullOrWhiteSpace(storeId))
        {
            return;
        }

        try
        {
            await ShowActionFailuresAsync("ECOM", () => RunStoreSyncAsync(storeId));
        }
        catch (Exception ex) when (int.TryParse((ex.Message ?? "").Split(' ')[0], out var status)
            && (status == 401 || status == 403))
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingHttpSession", L.T("eCommerceSync"), status), success: false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingErreurReseau", L.T("eCommerceSync")), success: false);
        }
        catch
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingSauvegardeImpossible", L.T("eCommerceSync")), success: false);
        }
    }

    private async Task RunStoreSyncAsync(string storeId)
    {
        using var client = CreateTenantHttpClient();
        if (client is null)
        {
            return;
        }

        // The id is escaped as one path segment, so an id "a/b" gives stores/a%2Fb/sync.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"stores/{Uri.EscapeDataString(storeId)}/sync");
        using var response = await client.SendAsync(request);
        // The 409 check comes before the general success test so that a sync already in progress
        // gets its own message.
        if (response.StatusCode == HttpStatusCode.Conflict)
        {
            ShowStatus(L.T("eCommerceSync"), "erreur", L.T("MrkEcomSyncDejaCours"), success: false);
            return;
        }

        if (!response.IsSuccessStatusCode)
        {
            ShowStatus(L.T("eCommerceSync"), "erreur",
                L.Tf("MarketingReponseServeur", L.T("eCommerceSync"), (int)response.StatusCode), success: false);
            return;
        }

        var summary = await response.Content.ReadFromJsonAsync<EcommerceRunDetailDto?>();
        // The status is trimmed and lowercased, so " Failed " counts as failed. Any other value,
        // or a missing body, is shown as completed, with counts defaulting to 0.
        var status = (summary?.Status ?? string.Empty).Trim().ToLowerInvariant();
        if (string.Equals(status, "failed", StringComparison.Ordinal))
        {
            ShowStatus(L.T("eCommerceSyncLancer"), "erreur",
                L.Tf("MarketingSyncEchouee", L.T("eCommerceSync"), summary?.ErrorCount ?? 0), success: false);
        }
        else
        {
            ShowStatus(L.T("eCommerceSyncLancer"), "ok",
                L.Tf("MarketingSyncTerminee", L.T("eCommerceSync"),
                    summary?.ImportedCount ?? 0, summary?.UpdatedCount ?? 0, summary?.ErrorCount ?? 0),
                success: true);
        }

        // After the banner, the stores are reloaded so their error state and month totals reflect
        // the run, and then the active list is reloaded.
        await RefreshStoresAsync();
        RefreshOrdersSafe();
        RefreshRunsSafe();
    }

    /// <summary>
    /// Ferme le dialogue de connexion.
    /// </summary>
    private void OnDialogCancel(object? sender, RoutedEventArgs e)
    {
        // Closing with false marks the dialog as cancelled.
        CloseDialog(false);
        // Marking the event handled stops the click from bubbling further up the control tree.
        e.Handled = true;
    }

    private void OnDialogDemoClick(object? sender, RoutedEventArgs e)
    {
        // Runs under the MARKETING label. When the text returned for limits_reached is non-blank
        // it is shown; otherwise the fixed notice is shown, as a neutral banner with success
        // false.
        _ = ShowActionFailuresAsync("MARKETING", async () =>
        {
            var content = await LoadModuleUxTextsAsync(forceRefresh: true);
            var extraalert = T(content, "limits_reached", string.Empty);
            var text = "Le pilotage de vos boutiques en ligne arrive dans une prochaine version.";
            ShowStatus("Marketing", "neutre", string.IsNullOrWhiteSpace(extraalert) ? text : extraalert, success: false);
        });
    }

    private void OnDialogConfirm(object? sender, RoutedEventArgs e)
    {
        // The dialog's channel decides which of the fields read below are validated and packed
        // into the result.
        var selectedStore = DialogChannel;
        var domain = GetDialogInputText(DialogFieldDomain).Trim();
        var clientId = GetDialogInputText(DialogFieldClientId).Trim();
        // The Shopify client secret is the only field read without trimming.
        var clientSecret = GetDialogInputText(DialogFieldClientSecret);
        var graphqlVersion = GetDialogInputText(DialogFieldGraphqlVersion).Trim();
        var fallbackTaxRate = GetDialogInputText(DialogFieldFallbackTax).Trim();
        // A blank tax rate defaults to "20.0", so every result carries a rate.
        if (string.IsNullOrWhiteSpace(fallbackTaxRate))
        {
            fallbackTaxRate = "20.0";
        }

        var apiBaseUrl = GetDialogInputText(DialogFieldStoreUrl).Trim();
        var consumerKey = GetDialogInputText(DialogFieldConsumerKey).Trim();
        var consumerSecret = GetDialogInputText(DialogFieldConsumerSecret).Trim();
        var wpUsername = GetDialogInputText(DialogFieldWpUsername).Trim();
        var wpAppPassword = GetDialogInputText(DialogFieldWpAppPassword).Trim();
        // A non-blank WordPress username selects the application-password login for WooCommerce.
        var isWordPressLogin = wpUsername.Length > 0;

        var publishableKey = GetDialogInputText(DialogFieldPublishableKey).Trim();
        var secretKey = GetDialogInputText(DialogFieldSecretKey).Trim();
        var webhookSigningSecret = GetDialogInputText(DialogFieldWebhookSigningSecret).Trim();

        var accessToken = GetDialogInputText(DialogFieldAccessToken).Trim();
        var merchantLocationId = GetDialogInputText(DialogFieldMerchantLocationId).Trim();

        // DialogResult is null when a required field is blank or the channel is unknown. Shopify
        // needs the domain, client id and secret, and lowercases the domain. WooCommerce needs the
        // URL plus either the app password or both consumer fields. Stripe needs the publishable
        // and secret keys, and Square needs the token and the location id.
        DialogResult = selectedStore switch
        {
            "shopify" => string.IsNullOrWhiteSpace(domain)
                || string.IsNullOrWhiteSpace(clientId)
                || string.IsNullOrWhiteSpace(clientSecret)
                    ? null
                    : (ShopifyStoreInput?)new ShopifyStoreInput(
                        domain.ToLowerInvariant(), clientId, clientSecret, fallbackTaxRate, graphqlVersion, IsReconnect: false),
            "woocommerce" => string.IsNullOrWhiteSpace(apiBaseUrl)
                || (isWordPressLogin
                    ? string.IsNullOrWhiteSpace(wpAppPassword)
                    : string.IsNullOrWhiteSpace(consumerKey) || string.IsNullOrWhiteSpace(consumerSecret))
                    ? null
                    : new ShopifyStoreInput(
                        apiBaseUrl, isWordPressLogin ? wpUsername : consumerKey,
                        isWordPressLogin ? wpAppPassword : consumerSecret,
                        fallbackTaxRate, Store: "woocommerce", IsReconnect: false,
                        WordPressUsername: isWordPressLogin ? wpUsername : null,
                        WordPressAppPassword: isWordPressLogin ? wpAppPassword : null,
                        UsesWordPressLogin: isWordPressLogin),
            "stripe" => string.IsNullOrWhiteSpace(publishableKey) || string.IsNullOrWhiteSpace(secretKey)
                ? null
                : new ShopifyStoreInput(
                    publishableKey, secretKey, webhookSigningSecret,
                    fallbackTaxRate, Store: "stripe", IsReconnect: false),
            "square" => string.IsNullOrWhiteSpace(accessToken) || string.IsNullOrWhiteSpace(merchantLocationId)
                ? null
                : new ShopifyStoreInput(
                    accessToken, merchantLocationId, null,
                    fallbackTaxRate, Store: "square", IsReconnect: false),
            _ => null
        };

        // The dialog is closed with true whether or not DialogResult was filled.
        CloseDialog(true);
        e.Handled = true;
    }

    // Exécute une action async depuis un handler d'événement UI : toute erreur est
    // remontée à l'utilisateur (bannière de statut), jamais avalée.
    private async Task ShowActionFailuresAsync(string operation, Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // A status code on the HttpRequestException is appended to the operation name, so 404
            // gives "ECOM (404)". A TaskCanceledException, or an error without a code, gives the
            // bare operation name.
            var httpCodeText = ex is HttpRequestException httpRequestException && httpRequestException.StatusCode is not null
                ? " (" + ((int)httpRequestException.StatusCode.Value).ToString(CultureInfo.InvariantCulture) + ")"
                : string.Empty;
            ShowStatus(operation, "erreur", L.Tf("MarketingErreurReseau", operation + httpCodeText), success: false);
        }
        catch
        {
            // Every other exception becomes the save-failed banner for the operation, so nothing
            // escapes to the event handler.
            ShowStatus(operation, "erreur", L.Tf("MarketingSauvegardeImpossible", operation), success: false);
        }
    }

    // Route l'onglet demandé ("stores"|"orders"|"journal") vers son handler de clic.
    public void ActivateTabFromOutlet(string tab)
    {
        // Any value other than orders or journal, including stores and unknown names, goes to the
        // stores tab. Each handler receives this view as sender and a fresh RoutedEventArgs.
        switch (tab)
        {
            case "orders":
                OnTabOrdersClick(this, new RoutedEventArgs());
                break;
            case "journal":
                OnTabJournalClick(this, new RoutedEventArgs());
                break;
            default:
                OnTabStoresClick(this, new RoutedEventArgs());
                break;
        }
    }

    // Rend le focus clavier à l'élément qui a déclenché le dialogue.
    private void RestoreDialogFocus() => dialogReturnFocus?.Focus();
}
