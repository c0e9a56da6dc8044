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

    public async Task<List<SmsLog>> ListSmsAsync(string? status, string? search)
    {
        var rel = $"sms?status={Uri.EscapeDataString(status ?? "")}&search={Uri.EscapeDataString(search ?? "")}";
        if (_smsJournal is { } page && page.Rel == rel) return page.Logs;
        var logs = await A2GetAsync<List<SmsLog>>(rel) ?? new();
        _smsJournal = (rel, logs);
        return logs;
    }

    public void InvalidateSmsJournal() => _smsJournal = null;

    public Task<SmsLog> SendSmsAsync(SmsSendRequest request) => A2SendAsync<SmsLog>(HttpMethod.Post, "sms/send", request);

    public Task<SmsLog> RetrySmsAsync(Guid id) => A2SendAsync<SmsLog>(HttpMethod.Post, $"sms/{id}/retry");

    public Task<SmsBulkResult> SendSmsBulkAsync(SmsBulkRequest request) => A2SendAsync<SmsBulkResult>(HttpMethod.Post, "sms/bulk", request);

    public async Task<List<SmsCarrierInfo>> ListSmsCarriersAsync() => await A2GetAsync<List<SmsCarrierInfo>>("sms/carriers") ?? new();

    public async Task<List<SmsTemplate>> ListSmsTemplatesAsync() => await A2GetAsync<List<SmsTemplate>>("sms/templates") ?? new();

    public Task<SmsTemplate> CreateSmsTemplateAsync(SmsTemplate t) => A2SendAsync<SmsTemplate>(HttpMethod.Post, "sms/templates", t);

    public Task<SmsTemplate> SaveSmsTemplateAsync(SmsTemplate t) => A2SendAsync<SmsTemplate>(HttpMethod.Put, $"sms/templates/{t.Id}", t);

    public Task DeleteSmsTemplateAsync(Guid id) => A2SendAsync<object?>(HttpMethod.Delete, $"sms/templates/{id}");

    public async Task<SmsConfig> GetSmsConfigAsync() => await A2GetAsync<SmsConfig>("sms/config") ?? new();

    public Task<SmsConfig> SaveSmsConfigAsync(SmsConfig c) => A2SendAsync<SmsConfig>(HttpMethod.Put, "sms/config", c);

    public async Task<SmsStatusInfo> GetSmsStatusAsync() => (await A2GetAsync<SmsStatusInfo>("sms/status"))!;

    // ── Campagnes, prospects, billets de service ──

    public async Task<List<Campaign>> ListCampaignsAsync() => await A2GetAsync<List<Campaign>>("campaigns") ?? new();

    /// <summary>Crée la campagne (Id vide) ou la remplace.</summary>
    public Task<Campaign> SaveCampaignAsync(Campaign c) => c.Id == Guid.Empty
        ? A2SendAsync<Campaign>(HttpMethod.Post, "campaigns", c)
        : A2SendAsync<Campaign>(HttpMethod.Put, $"campaigns/{c.Id}", c);

    public async Task<List<Lead>> ListLeadsAsync() => await A2GetAsync<List<Lead>>("leads") ?? new();

    public async Task<List<ServiceTicket>> ListServiceTicketsAsync() => await A2GetAsync<List<ServiceTicket>>("service-tickets") ?? new();

    // ── Charte courriel ──

    public async Task<EmailBranding> GetEmailBrandingAsync() => await A2GetAsync<EmailBranding>("email-branding") ?? new();

    public Task<EmailBranding> SaveEmailBrandingAsync(EmailBranding b) => A2SendAsync<EmailBranding>(HttpMethod.Put, "email-branding", b);

    // ── Boutiques en ligne ──

    public Task<EcommerceSyncRunDto> SyncStoreAsync(Guid storeId) => A2SendAsync<EcommerceSyncRunDto>(HttpMethod.Post, $"ecommerce/stores/{storeId}/sync");

    public Task<EcommerceStoreTestResult> TestStoreAsync(Guid storeId) => A2SendAsync<EcommerceStoreTestResult>(HttpMethod.Post, $"ecommerce/stores/{storeId}/test");

    public Task<EcommerceOrderInvoiceResult> CreateInvoiceFromOrderAsync(Guid orderId) =>
        A2SendAsync<EcommerceOrderInvoiceResult>(HttpMethod.Post, $"ecommerce/orders/{orderId}/invoice");
}
