/*
 * Row models for the e-commerce screen: the input record for the connection dialog, and display
 * wrappers around store, order and sync-run DTOs. Each wrapper keeps its DTO and works out French
 * labels, local times, amounts and brushes in getters. A row only changes when it is rebuilt
 * through From. The order row decides which invoice action applies from the invoice id and the
 * order status.
 */
using System.Globalization;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Ecommerce;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Saisie du dialogue de connexion. Les quatre premières valeurs changent de sens selon la plateforme (Store) :
/// domaine, identifiant et secret pour Shopify ; adresse, clé et secret pour WooCommerce ; clé publiable, clé secrète
/// et secret du webhook pour Stripe ; jeton et emplacement pour Square. Les propriétés nommées les relisent.
/// </summary>
public sealed record ShopifyStoreInput(
    string Domain, string ClientId, string? ClientSecret, string FallbackTaxRate, string? GraphqlApiVersion = null,
    string Store = "shopify", bool IsReconnect = false,
    string? WordPressUsername = null, string? WordPressAppPassword = null, bool UsesWordPressLogin = false)
{
    /// <summary>
    /// WooCommerce names for the first three positional values.
    /// </summary>
    public string StoreUrl => Domain;
    public string ConsumerKey => ClientId;
    public string? ConsumerSecret => ClientSecret;
    /// <summary>
    /// Stripe reads the same three positions as its publishable key, secret key and webhook secret.
    /// </summary>
    public string PublishableKey => Domain;
    public string SecretKey => ClientId;
    public string? WebhookSigningSecret => ClientSecret;
    /// <summary>
    /// Square uses the first two positions for its token and location.
    /// </summary>
    public string AccessToken => Domain;
    public string MerchantLocationId => ClientId;
}

/// <summary>Une boutique connectée, telle que la liste (et le filtre des commandes) l'affiche.</summary>
public sealed class EcommerceStoreRow
{
    /// <summary>
    /// Dates and amounts in these rows use fr-CA.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>
    /// Every other property reads from this DTO.
    /// </summary>
    public required EcommerceStoreDto Dto { get; init; }
    public string Id => Dto.Id.ToString();
    public string Host => Dto.Name;
    public string Url => Dto.StoreUrl;
    public string Account => Dto.AccountLabel ?? "—";
    public string CredentialKind => Dto.CredentialHint ?? "";
    /// <summary>
    /// Shows the sync schedule. For example, auto sync every 6 hours reads "Auto, toutes les 6 h".
    /// </summary>
    public string Location => Dto.AutoSyncEnabled ? $"Auto, toutes les {Dto.SyncIntervalHours} h" : "Sur demande";
    public string HttpStatus => Dto.IsActive ? "" : "Désactivée";
    /// <summary>
    /// The stored UTC time is converted through Fuseau.Local before formatting.
    /// </summary>
    public string LastSync => Dto.LastSyncedAtUtc is { } d ? Fuseau.Local(d).ToString("yyyy-MM-dd HH:mm", Fr) : "Jamais";
    public string? LastError => Dto.LastSyncError;
    /// <summary>
    /// Any status other than the three known ones reads as never synced.
    /// </summary>
    public string StatusLabel => Dto.LastSyncStatus switch
    {
        "Success" => "Synchronisée",
        "Failed" => "En échec",
        "Running" => "Synchronisation en cours",
        _ => "Jamais synchronisée",
    };
    /// <summary>
    /// Each known status has its own colour, and any other status shares one fallback colour.
    /// </summary>
    public Color StatusDotColor => Color.Parse(Dto.LastSyncStatus switch { "Success" => "#27AE60", "Failed" => "#C0392B", "Running" => "#E67E22", _ => "#95A5A6" });
    /// <summary>
    /// The pill uses the status colour at 0.15 opacity behind text in the full colour.
    /// </summary>
    public IBrush AccessPillBrush => new SolidColorBrush(StatusDotColor, 0.15);
    public IBrush AccessPillForegroundBrush => new SolidColorBrush(StatusDotColor);
    public string AccessLine => Dto.LastSyncError ?? "";
    public bool HasAccessNote => !string.IsNullOrWhiteSpace(Dto.LastSyncError);
    /// <summary>
    /// Despite the name, this shows the DTO's month count and month total.
    /// </summary>
    public string OrdersThirtyDays => $"{Dto.OrdersMonthCount} ce mois · {Dto.OrdersMonthTotal.ToString("C2", Fr)}";
    /// <summary>Une boutique désactivée ou déjà en synchronisation n'en lance pas d'autre.</summary>
    public bool CanEdit => Dto.IsActive && Dto.LastSyncStatus != "Running";
    /// <summary>
    /// Inactive stores are dimmed.
    /// </summary>
    public double RowOpacity => Dto.IsActive ? 1 : 0.55;

    public static EcommerceStoreRow From(EcommerceStoreDto dto) => new() { Dto = dto };

    /// <summary>
    /// Returns Host so a list or combo bound to rows shows the store name.
    /// </summary>
    public override string ToString() => Host;
}

/// <summary>Une commande importée ; « Créer la facture » n'apparaît que sur une commande sans facture ni annulation.</summary>
public sealed class EcommerceOrderRow
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public required EcommerceOrderDto Order { get; init; }
    /// <summary>
    /// Falls back to the platform's order id when there is no order number.
    /// </summary>
    public string ExternalOrderRef => Order.ExternalOrderNumber ?? Order.ExternalOrderId;
    public string OccurredAt => Order.OrderDate.ToString("yyyy-MM-dd", Fr);
    public string ClientLabel => Order.CustomerName ?? Order.CustomerEmail ?? "—";
    public string? CustomerEmail => Order.CustomerEmail;
    /// <summary>
    /// True only when there is both a name and an email, because without a name ClientLabel already
    /// shows the email.
    /// </summary>
    public bool HasCustomerEmail => !string.IsNullOrWhiteSpace(Order.CustomerEmail) && Order.CustomerName is not null;
    public string Store => Order.StoreName;
    public string OrderStatus => Order.Status switch
    {
        "Processing" => "En traitement",
        "Shipped" => "Expédiée",
        "Delivered" => "Livrée",
        "Cancelled" => "Annulée",
        "Refunded" => "Remboursée",
        _ => "En attente",
    };
    /// <summary>
    /// Cancelled and refunded orders count as closed.
    /// </summary>
    private bool Closed => Order.Status is "Cancelled" or "Refunded";
    public IBrush StatusBackground => new SolidColorBrush(Color.Parse(Closed ? "#F4F6F8" : "#E8F5E9"));
    public IBrush StatusForeground => new SolidColorBrush(Color.Parse(Closed ? "#5A6675" : "#1E7B34"));
    /// <summary>
    /// Payment status is compared against lowercase values, unlike Status; anything else reads as
    /// unpaid.
    /// </summary>
    public string PaymentStatus => Order.FinancialStatus == "paid" ? "Payée" : Order.FinancialStatus == "refunded" ? "Remboursée" : "À payer";
    public string InvoiceLabel => Order.InvoiceNumber ?? "—";
    public string InvoiceState => Order.InvoiceId is null ? "Non facturée" : "Facturée";
    public bool HasInvoice => Order.InvoiceId is not null;
    /// <summary>
    /// Exactly one of HasInvoice, CanCreateInvoice and ShowNoInvoice is true for any order.
    /// </summary>
    public bool CanCreateInvoice => Order.InvoiceId is null && !Closed;
    public bool ShowNoInvoice => Order.InvoiceId is null && Closed;
    /// <summary>
    /// CAD gets the currency format. Other currencies show the code after the number, so 12.5 USD
    /// reads "12,50 USD".
    /// </summary>
    public string TotalLabel => Order.Currency == "CAD" ? Order.Total.ToString("C2", Fr) : $"{Order.Total.ToString("N2", Fr)} {Order.Currency}";
    public bool HasWarning => !string.IsNullOrWhiteSpace(Order.Warnings);
    public string? WarningMessage => Order.Warnings;

    public static EcommerceOrderRow From(EcommerceOrderDto order) => new() { Order = order };
}

/// <summary>Une passe de synchronisation du journal.</summary>
public sealed class EcommerceRunRow
{
    public required EcommerceSyncRunDto Run { get; init; }
    /// <summary>
    /// No culture is passed here, unlike the other rows, so the current culture applies.
    /// </summary>
    public string StartedAt => Fuseau.Local(Run.StartedAtUtc).ToString("yyyy-MM-dd HH:mm");
    public string Store => Run.StoreName;
    public string RunType => Run.Trigger == "Scheduled" ? "Planifiée" : "Manuelle";
    public string StatusLabel => Run.Success ? "Réussie" : "En échec";
    public IBrush StatusColor => new SolidColorBrush(Color.Parse(Run.Success ? "#1E7B34" : "#C0392B"));
    public string LastError => Run.ErrorMessage ?? "";
    public int ImportedCount => Run.OrdersFetched;
    public int CreatedCount => Run.OrdersCreated;
    public int UpdatedCount => Run.OrdersUpdated;
    public int CustomersCreatedCount => Run.CustomersCreated;
    public int InvoicesCreatedCount => Run.InvoicesCreated;
    public int NameClashWarnings => Run.Warnings;
    /// <summary>
    /// Milliseconds shown as seconds with one decimal, so 1530 becomes 1.5 in the current culture's
    /// separator.
    /// </summary>
    public string Duration => $"{Run.DurationMs / 1000.0:0.0} s";

    public static EcommerceRunRow From(EcommerceSyncRunDto run) => new() { Run = run };
}
