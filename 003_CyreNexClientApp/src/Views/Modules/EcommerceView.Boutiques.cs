/*
 * Handles the store side of the e-commerce screen: tab switching, a connection dialog built in
 * code for each platform, store and order row actions, and the message banner. The connection
 * dialog keeps its fields, platform and result in instance fields. The confirm and cancel buttons
 * are wired to OnDialogConfirm and OnDialogCancel, and CloseDialog clears DialogResult unless it
 * is confirming. Store edits and deletions go through TenantApiClient and then call LoadAsync,
 * which refreshes the stores and then the current tab. Server UX texts are cached in _uxTexts, and
 * T copies each chosen text into _dialogLabels, which Label reads when a dialog is built.
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Ecommerce;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Partie « boutiques » de l'écran e-commerce : client HTTP des routes ecommerce/…, onglets, dialogue de connexion,
/// actions des lignes (tester, modifier, supprimer, facturer une commande) et bannière de message.
/// </summary>
public partial class EcommerceView
{
    /// <summary>
    /// Used for edits and deletions; UX texts use their own HttpClient.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Null until the first load; LoadModuleUxTextsAsync returns it unless a refresh is forced.
    /// </summary>
    private Dictionary<string, string>? _uxTexts;
    /// <summary>
    /// Filled by T and read by Label, so dialog labels use whichever text T chose last.
    /// </summary>
    private readonly Dictionary<string, string> _dialogLabels = new();

    // Dialogue de connexion : la plateforme choisie, ses champs, et la saisie retenue (null si incomplète ou annulée).
    private Window? _dialog;
    /// <summary>
    /// The button that opened the connection menu, kept so focus can be restored when the dialog
    /// closes.
    /// </summary>
    private Control? dialogReturnFocus;
    private string DialogChannel = "";
    /// <summary>
    /// Reset to null when each dialog opens and cleared again on cancel, so a null return means
    /// nothing to connect.
    /// </summary>
    private ShopifyStoreInput? DialogResult;
    private TextBox? DialogFieldDomain, DialogFieldClientId, DialogFieldClientSecret, DialogFieldGraphqlVersion, DialogFieldFallbackTax,
        DialogFieldStoreUrl, DialogFieldConsumerKey, DialogFieldConsumerSecret, DialogFieldWpUsername, DialogFieldWpAppPassword,
        DialogFieldPublishableKey, DialogFieldSecretKey, DialogFieldWebhookSigningSecret, DialogFieldAccessToken, DialogFieldMerchantLocationId;

    /// <summary>Les boutiques et les commandes se dessinent avec les lignes à boutons (BuildStoreRow, BuildOrderRow).</summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Rows are drawn by builders in code, so their buttons can carry the row in Tag.
        StoresList.ItemTemplate = new FuncDataTemplate<EcommerceStoreRow>((_, _) => BuildStoreRow());
        OrdersList.ItemTemplate = new FuncDataTemplate<EcommerceOrderRow>((_, _) => BuildOrderRow());
    }

    /// <summary>Client des routes {serveur}/api/tenant/ecommerce/… avec le jeton de la session ; null sans adresse valable.</summary>
    private static HttpClient? CreateTenantHttpClient()
    {
        // Returns null when the API address does not form an absolute URI, and callers treat null
        // as no data.
        if (!Uri.TryCreate(ModuleCommun.Api("ecommerce/"), UriKind.Absolute, out var adresse)) return null;
        var client = ModuleCommun.NewHttp();
        client.BaseAddress = adresse;
        return client;
    }

    private async Task LoadAsync()
    {
        // Stores load first, then whichever tab holds orders or the journal.
        await RefreshStoresAsync();
        await RefreshVolatileTabAsync();
    }

    /// <summary>
    /// Run through ShowActionFailuresAsync under "ECOM" so a failure is reported instead of lost.
    /// </summary>
    private void OnRefresh(object? sender, RoutedEventArgs e) => _ = ShowActionFailuresAsync("ECOM", LoadAsync);

    private void OnFilterToggled(object? sender, RoutedEventArgs e)
    {
        // The IsLoaded check skips refreshes while the view is still being set up.
        if (IsLoaded) RefreshOrdersSafe();
    }

    // ── Onglets ──

    private void OnTabSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Les listes déroulantes des onglets font remonter leur propre SelectionChanged jusqu'ici.
        if (!ReferenceEquals(e.Source, Onglets) || !IsLoaded) return;
        // Index 1 is orders and index 2 is the journal; any other index goes to stores.
        switch (Onglets.SelectedIndex)
        {
            case 1: OnTabOrdersClick(this, e); break;
            case 2: OnTabJournalClick(this, e); break;
            default: OnTabStoresClick(this, e); break;
        }
    }

    private void OnTabStoresClick(object? sender, RoutedEventArgs e) => ActivateTab("stores", 0);
    private void OnTabOrdersClick(object? sender, RoutedEventArgs e) => ActivateTab("orders", 1);
    private void OnTabJournalClick(object? sender, RoutedEventArgs e) => ActivateTab("journal", 2);

    private void ActivateTab(string tab, int index)
    {
        // Records the tab name before refreshing so RefreshOrdersSafe works on the new tab.
        activeTab = tab;
        Onglets.SelectedIndex = index;
        RefreshOrdersSafe();
    }

    // ── Connexion d'une boutique ──

    /// <summary>« + Connecter une boutique » : le menu des quatre plateformes.</summary>
    private void OnAddStore(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control bouton) return;
        // Remembered so focus can return to this button once the dialog closes.
        dialogReturnFocus = bouton;
        var menu = new ContextMenu();
        // Shopify has its own handler, while the other three share OnConnectChannel with their
        // channel key.
        foreach (var (canal, nom) in new[] { ("shopify", "Shopify"), ("woocommerce", "WooCommerce"), ("stripe", "Stripe"), ("square", "Square") })
        {
            var item = new MenuItem { Header = nom, Tag = canal };
            item.Click += (s, a) =>
            {
                if (canal == "shopify") OnConnectShopify(s, a);
                else OnConnectChannel(s, canal);
            };
            menu.Items.Add(item);
        }
        // The menu is attached to the button and opened at it.
        bouton.ContextMenu = menu;
        menu.Open(bouton);
    }

    /// <summary>
    /// An unknown channel is named Shopify, matching the default branch of the dialog.
    /// </summary>
    private static string GetChannelDisplayName(string channel) => channel switch
    {
        "woocommerce" => "WooCommerce",
        "stripe" => "Stripe",
        "square" => "Square",
        _ => "Shopify",
    };

    /// <summary>Textes d'écran réglés par le serveur (clé → texte) ; relus quand <paramref name="forceRefresh"/>.</summary>
    private async Task<Dictionary<string, string>> LoadModuleUxTextsAsync(bool forceRefresh)
    {
        if (_uxTexts is not null && !forceRefresh) return _uxTexts;
        // The using declaration also accepts a null client, and then no request is made.
        using var client = CreateTenantHttpClient();
        var textes = client is null ? null : await client.GetFromJsonAsync<List<UxText>>("ux-texts");
        // With duplicate keys, the last text wins. A failed or empty answer still caches an empty
        // dictionary.
        return _uxTexts = (textes ?? new()).GroupBy(t => t.Key).ToDictionary(g => g.Key, g => g.Last().Text);
    }

    private sealed record UxText(string Key, string Text);

    /// <summary>Le texte de la clé (celui du serveur, sinon <paramref name="fallback"/>), retenu comme libellé du champ du même nom.</summary>
    private string T(Dictionary<string, string> content, string key, string fallback)
    {
        // A missing or blank server text falls back to the given default.
        var texte = content.TryGetValue(key, out var t) && !string.IsNullOrWhiteSpace(t) ? t : fallback;
        _dialogLabels[key] = texte;
        return texte;
    }

    /// <summary>
    /// Returns a text T has already chosen, or the default if T never ran for that key.
    /// </summary>
    private string Label(string key, string fallback) => _dialogLabels.TryGetValue(key, out var t) ? t : fallback;

    /// <summary>
    /// Le dialogue de connexion de la plateforme, pré-rempli avec l'adresse et la clé données ; rend la saisie (null si
    /// annulée ou incomplète).
    /// </summary>
    private async Task<ShopifyStoreInput?> ShowAddStoreDialogAsync(string channel, string? url, string? key, string? fallbackTaxRate,
        string? title, string? confirmLabel)
    {
        // Without an owning window, no dialog is shown and null is returned.
        if (TopLevel.GetTopLevel(this) is not Window owner) return null;
        DialogChannel = channel;
        DialogResult = null;
        // Builds a named text box; secret fields are masked with a bullet.
        TextBox Champ(string nom, string? texte = null, bool secret = false) =>
            new() { Name = nom, Text = texte, PasswordChar = secret ? '•' : default };
        // Every platform's fields are created on each opening, prefilled with the given URL or
        // key, but only the chosen platform's fields are added below.
        DialogFieldDomain = Champ("Domaine", url);
        DialogFieldClientId = Champ("ClientId", key);
        DialogFieldClientSecret = Champ("ClientSecret", secret: true);
        DialogFieldGraphqlVersion = Champ("GraphqlVersion");
        DialogFieldFallbackTax = Champ("TauxTaxe", fallbackTaxRate);
        DialogFieldStoreUrl = Champ("AdresseBoutique", url);
        DialogFieldConsumerKey = Champ("ConsumerKey", key);
        DialogFieldConsumerSecret = Champ("ConsumerSecret", secret: true);
        DialogFieldWpUsername = Champ("WpUsername");
        DialogFieldWpAppPassword = Champ("WpAppPassword", secret: true);
        DialogFieldPublishableKey = Champ("PublishableKey", key);
        DialogFieldSecretKey = Champ("SecretKey", secret: true);
        DialogFieldWebhookSigningSecret = Champ("WebhookSecret", secret: true);
        DialogFieldAccessToken = Champ("AccessToken", secret: true);
        DialogFieldMerchantLocationId = Champ("LocationId", key);
        DialogFieldWpAppPassword.PlaceholderText = Texte("Cfg_WpAppPasswordPh", "");

        // Picks the labels and fields for the platform. Label gives texts chosen earlier through
        // T, otherwise the French default.
        var champs = channel switch
        {
            "woocommerce" => new (string, TextBox)[]
            {
                (Label("store_url", "Adresse de la boutique"), DialogFieldStoreUrl), (Label("consumer_key", "Consumer key"), DialogFieldConsumerKey),
                (Label("consumer_secret", "Consumer secret"), DialogFieldConsumerSecret),
                (Texte("Cfg_WpUsername", "Identifiant WordPress") + " — " + Texte("Cfg_WpUsernameHint", ""), DialogFieldWpUsername),
                (Texte("Cfg_WpAppPassword", "Mot de passe d'application") + " — " + Texte("Cfg_WpAppPasswordHint", ""), DialogFieldWpAppPassword),
            },
            "stripe" => new (string, TextBox)[]
            {
                (Label("publishable_key", "Clé publiable"), DialogFieldPublishableKey), (Label("secret_key", "Clé secrète"), DialogFieldSecretKey),
                (Label("webhook_signing_secret", "Secret du webhook"), DialogFieldWebhookSigningSecret),
            },
            "square" => new (string, TextBox)[]
            {
                ("Jeton d'accès (lecture seule)", DialogFieldAccessToken), (Label("merchant_location_id", "Emplacement"), DialogFieldMerchantLocationId),
            },
            _ => new (string, TextBox)[]
            {
                (Label("shop_domain", "Domaine"), DialogFieldDomain), ("Client ID de l'application", DialogFieldClientId),
                ("Secret de l'application (shpss_…)", DialogFieldClientSecret), ("Version de l'API GraphQL", DialogFieldGraphqlVersion),
            },
        };
        var pile = new StackPanel { Margin = new Thickness(24, 18), Spacing = 6 };
        // The fallback tax field is added for every platform. Its label says an empty value means
        // 20.
        foreach (var (libelle, champ) in champs.Append(("Taux de taxe de repli (%) quand la plateforme n'en donne pas (vide : 20)", DialogFieldFallbackTax)))
        {
            pile.Children.Add(new TextBlock { Text = libelle, Classes = { "label" }, TextWrapping = TextWrapping.Wrap });
            pile.Children.Add(champ);
        }
        var annuler = new Button { Content = "Annuler", Classes = { "ghost" } };
        annuler.Click += OnDialogCancel;
        var confirmer = new Button { Name = "DialogConfirm", Content = confirmLabel ?? "Connecter", Classes = { "primary" } };
        confirmer.Click += OnDialogConfirm;
        pile.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0),
            Children = { annuler, confirmer },
        });
        // The window title defaults to "Connecter" plus the platform's display name.
        _dialog = new Window
        {
            Title = title ?? $"Connecter {GetChannelDisplayName(channel)}", Width = 520, SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = pile,
        };
        // Returns only once the window closes. DialogResult is whatever the confirm or cancel path
        // left there.
        await _dialog.ShowDialog(owner);
        // Cleared so CloseDialog has no window left to close.
        _dialog = null;
        return DialogResult;

        // Local helper for texts from the app's localization table, with a French default.
        static string Texte(string cle, string parDefaut) => Localization.L.T(cle, parDefaut);
    }

    private void CloseDialog(bool confirmed)
    {
        // Cancelling discards any input already kept; a confirmed close keeps it.
        if (!confirmed) DialogResult = null;
        _dialog?.Close();
        RestoreDialogFocus();
    }

    /// <summary>
    /// A missing box reads as an empty string.
    /// </summary>
    private static string GetDialogInputText(TextBox? box) => box?.Text ?? "";

    // ── Actions des lignes ──

    private async void OnTestStore(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: EcommerceStoreRow row } b) await TestNowAsync(row.Dto, b);
    }

    /// <summary>Nom, synchronisation automatique et son intervalle, activation ; une clé saisie remplace la précédente.</summary>
    private async void OnEditStore(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: EcommerceStoreRow row } || TopLevel.GetTopLevel(this) is not Window owner) return;
        var s = row.Dto;
        var nom = new TextBox { Name = "EditName", Text = s.Name };
        var auto = new CheckBox { Name = "EditAuto", Content = "Synchroniser automatiquement", IsChecked = s.AutoSyncEnabled };
        // The interval is limited to between 1 and 24 hours.
        var heures = new NumericUpDown { Name = "EditHours", Minimum = 1, Maximum = 24, Value = s.SyncIntervalHours, FormatString = "0" };
        var actif = new CheckBox { Name = "EditActive", Content = "Boutique active", IsChecked = s.IsActive };
        // A blank key keeps the stored one, because it is sent as null below.
        var cle = new TextBox { Name = "EditKey", PasswordChar = '•', PlaceholderText = "Vide : la clé enregistrée est gardée" };
        var ok = new Button { Name = "EditSave", Content = "Enregistrer", Classes = { "primary" } };
        var dlg = new Window
        {
            Title = $"Modifier {s.Name}", Width = 440, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Margin = new Thickness(24, 18), Spacing = 6,
                Children =
                {
                    new TextBlock { Text = "NOM", Classes = { "label" } }, nom, auto,
                    new TextBlock { Text = "INTERVALLE (HEURES)", Classes = { "label" } }, heures, actif,
                    new TextBlock { Text = "NOUVELLE CLÉ SECRÈTE", Classes = { "label" } }, cle, ok,
                },
            },
        };
        // Only Enregistrer closes with true. Closing the window any other way gives false and
        // cancels the edit.
        ok.Click += (_, _) => dlg.Close(true);
        if (!await dlg.ShowDialog<bool>(owner)) return;
        try
        {
            // A blank name keeps the old name, a blank key is sent as null, and a cleared interval
            // keeps the current value. Provider and store URL are passed through unchanged.
            await _api.SendTenantAsync<object?>(HttpMethod.Put, $"ecommerce/stores/{s.Id}", new EcommerceStoreRequest(
                nom.Text?.Trim() is { Length: > 0 } n ? n : s.Name, s.Provider, s.StoreUrl,
                string.IsNullOrWhiteSpace(cle.Text) ? null : cle.Text.Trim(), null, null, false,
                auto.IsChecked == true, (int)(heures.Value ?? s.SyncIntervalHours), true, false, null, actif.IsChecked == true));
            Done($"✓ {s.Name} : réglages enregistrés.");
            await LoadAsync();
        }
        catch (Exception ex) { Fail("Modification refusée", ex); }
    }

    private async void OnDeleteStore(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: EcommerceStoreRow row } || TopLevel.GetTopLevel(this) is not Window owner) return;
        // The store is only deleted after the user confirms.
        var ok = await new ConfirmDialog("Supprimer la boutique",
            $"Déconnecter « {row.Host} » ? Les clients et les factures déjà créés sont conservés.", "Supprimer", "Annuler").ShowDialog<bool>(owner);
        if (!ok) return;
        try
        {
            await _api.SendTenantAsync<object?>(HttpMethod.Delete, $"ecommerce/stores/{row.Id}");
            Done($"✓ {row.Host} : boutique supprimée.");
            await LoadAsync();
        }
        catch (Exception ex) { Fail("Suppression refusée", ex); }
    }

    private async void OnCreateInvoice(object? sender, RoutedEventArgs e)
    {
        // The order's button carries its row in Tag and passes itself along with the order to
        // CreateInvoiceAsync.
        if (sender is Button { Tag: EcommerceOrderRow row } b) await CreateInvoiceAsync(row.Order, b);
    }

    // ── Messages ──

    /// <summary>Résultat d'une opération (opération et genre pour l'en-tête, message dans la bannière).</summary>
    private void ShowStatus(string operation, string kind, string message, bool success)
    {
        // The header shows the operation and its kind, while the banner carries the full message.
        StatusText.Text = $"{operation} : {kind}";
        ShowMessage(message, !success);
    }

    private void ShowMessage(string message, bool error)
    {
        MessageText.Text = message;
        // Errors are shown in firebrick and successes in sea green.
        MessageText.Foreground = error ? Brushes.Firebrick : Brushes.SeaGreen;
        MessageText.IsVisible = true;
    }

    private void Done(string message)
    {
        ShowMessage(message, false);
        // A success is shown in both the banner and a toast, while Fail only uses the banner.
        ToastService.Success(message);
    }

    /// <summary>
    /// The title is joined to the friendly error message.
    /// </summary>
    private void Fail(string title, Exception ex) => ShowMessage($"{title} : {ModuleFormParts.Friendly(ex)}", true);

    /// <summary>
    /// Uses the same currency rule as the order rows: a fr-CA currency format for CAD, and the
    /// number followed by the code otherwise.
    /// </summary>
    private static string FormatMoney(decimal amount, string currency) => currency == "CAD"
        ? amount.ToString("C2", CultureInfo.GetCultureInfo("fr-CA"))
        : $"{amount.ToString("N2", CultureInfo.GetCultureInfo("fr-CA"))} {currency}";
}
