/*
 * Wraps SMS, campaigns, leads, service tickets, email branding and online stores on the tenant
 * API. The one piece of state is _smsJournal, a single-entry cache of the last SMS journal query:
 * ListSmsAsync serves it when the query string matches, and InvalidateSmsJournal clears it.
 * Sending, retrying and bulk-sending SMS leave the cache untouched, so callers clear it
 * themselves. The two records defined here are the reply shapes for a store test and for invoicing
 * an imported order.
 */
using CyreNex.Shared.Ecommerce;
using CyreNex.Shared.Sms;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Réponse du test d'une boutique : le compte que la plateforme reconnaît, ou la raison du refus.</summary>
public sealed record EcommerceStoreTestResult(bool Success, string? AccountLabel, string? Currency, string? Error);

/// <summary>Facture créée à partir d'une commande importée.</summary>
public sealed record EcommerceOrderInvoiceResult(Guid InvoiceId, string InvoiceNumber);

/// <summary>Communications et marketing : textos, campagnes, boutiques en ligne, charte courriel.</summary>
public partial class TenantApiClient
{
    // ── Textos ──

    /// <summary>Dernière page du journal lue, par filtre ; InvalidateSmsJournal la jette après un envoi.</summary>
    private (string Rel, List<SmsLog> Logs)? _smsJournal;

    /// <summary>
    /// The cache key is the full relative path, filters included, so any change of filter triggers
    /// a fresh request.
    /// </summary>
    public async Task<List<SmsLog>> ListSmsAsync(string? status, string? search)
    {
        // Null filters become empty strings, so null and "" share one cache entry; status null
        // with search "ab" gives sms?status=&search=ab.
        var rel = $"sms?status={Uri.EscapeDataString(status ?? "")}&search={Uri.EscapeDataString(search ?? "")}";
        // The cached list object itself is returned, so a caller that changes it changes what
        // later calls receive.
        if (_smsJournal is { } page && page.Rel == rel) return page.Logs;
        // An empty result is cached too, so a null reply is not requested again until the filter
        // changes or the cache is cleared.
        var logs = await GetTenantAsync<List<SmsLog>>(rel) ?? new();
        // Replaces any earlier entry: only the latest filter combination is kept.
        _smsJournal = (rel, logs);
        return logs;
    }

    public void InvalidateSmsJournal() => _smsJournal = null;

    /// <summary>
    /// This does not clear _smsJournal; a journal listed right after would still show the cached
    /// page.
    /// </summary>
    public Task<SmsLog> SendSmsAsync(SmsSendRequest request) => SendTenantAsync<SmsLog>(HttpMethod.Post, "sms/send", request);

    public Task<SmsLog> RetrySmsAsync(Guid id) => SendTenantAsync<SmsLog>(HttpMethod.Post, $"sms/{id}/retry");

    public Task<SmsBulkResult> SendSmsBulkAsync(SmsBulkRequest request) => SendTenantAsync<SmsBulkResult>(HttpMethod.Post, "sms/bulk", request);

    public async Task<List<SmsCarrierInfo>> ListSmsCarriersAsync() => await GetTenantAsync<List<SmsCarrierInfo>>("sms/carriers") ?? new();

    public async Task<List<SmsTemplate>> ListSmsTemplatesAsync() => await GetTenantAsync<List<SmsTemplate>>("sms/templates") ?? new();

    public Task<SmsTemplate> CreateSmsTemplateAsync(SmsTemplate t) => SendTenantAsync<SmsTemplate>(HttpMethod.Post, "sms/templates", t);

    public Task<SmsTemplate> SaveSmsTemplateAsync(SmsTemplate t) => SendTenantAsync<SmsTemplate>(HttpMethod.Put, $"sms/templates/{t.Id}", t);

    /// <summary>
    /// The reply is typed object? and discarded; only a failure reaches the caller.
    /// </summary>
    public Task DeleteSmsTemplateAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"sms/templates/{id}");

    /// <summary>
    /// A null reply becomes a default SmsConfig, so the settings screen always has an object to
    /// bind.
    /// </summary>
    public async Task<SmsConfig> GetSmsConfigAsync() => await GetTenantAsync<SmsConfig>("sms/config") ?? new();

    public Task<SmsConfig> SaveSmsConfigAsync(SmsConfig c) => SendTenantAsync<SmsConfig>(HttpMethod.Put, "sms/config", c);

    /// <summary>
    /// The null-forgiving operator only silences the compiler; a null reply reaches the caller as
    /// null.
    /// </summary>
    public async Task<SmsStatusInfo> GetSmsStatusAsync() => (await GetTenantAsync<SmsStatusInfo>("sms/status"))!;

    // ── Campagnes, prospects, billets de service ──

    public async Task<List<Campaign>> ListCampaignsAsync() => await GetTenantAsync<List<Campaign>>("campaigns") ?? new();

    /// <summary>Crée la campagne (Id vide) ou la remplace.</summary>
    public Task<Campaign> SaveCampaignAsync(Campaign c) => c.Id == Guid.Empty
        ? SendTenantAsync<Campaign>(HttpMethod.Post, "campaigns", c)
        : SendTenantAsync<Campaign>(HttpMethod.Put, $"campaigns/{c.Id}", c);

    public async Task<List<Lead>> ListLeadsAsync() => await GetTenantAsync<List<Lead>>("leads") ?? new();

    public async Task<List<ServiceTicket>> ListServiceTicketsAsync() => await GetTenantAsync<List<ServiceTicket>>("service-tickets") ?? new();

    // ── Charte courriel ──

    public async Task<EmailBranding> GetEmailBrandingAsync() => await GetTenantAsync<EmailBranding>("email-branding") ?? new();

    public Task<EmailBranding> SaveEmailBrandingAsync(EmailBranding b) => SendTenantAsync<EmailBranding>(HttpMethod.Put, "email-branding", b);

    // ── Boutiques en ligne ──

    public Task<EcommerceSyncRunDto> SyncStoreAsync(Guid storeId) => SendTenantAsync<EcommerceSyncRunDto>(HttpMethod.Post, $"ecommerce/stores/{storeId}/sync");

    public Task<EcommerceStoreTestResult> TestStoreAsync(Guid storeId) => SendTenantAsync<EcommerceStoreTestResult>(HttpMethod.Post, $"ecommerce/stores/{storeId}/test");

    public Task<EcommerceOrderInvoiceResult> CreateInvoiceFromOrderAsync(Guid orderId) =>
        SendTenantAsync<EcommerceOrderInvoiceResult>(HttpMethod.Post, $"ecommerce/orders/{orderId}/invoice");
}
