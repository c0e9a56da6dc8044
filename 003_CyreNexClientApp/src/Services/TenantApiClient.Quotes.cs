using System.Net.Http;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Une facture émise au compte d'un abonnement : période facturée, montants, statut, envoi et origine.</summary>
public sealed record SubscriptionInvoiceRow(
    Guid? InvoiceId, string InvoiceNumber, DateTime PeriodStart, DateTime PeriodEnd, decimal Total,
    InvoiceStatus? InvoiceStatus, decimal? AmountPaid, DateTime? EmailSentAtUtc, SubscriptionInvoiceKind Kind);

/// <summary>Soumissions (et leur conversion en facture), factures récurrentes et abonnements.</summary>
public partial class TenantApiClient
{
    public async Task<List<Quote>> ListQuotesAsync() => await GetTenantAsync<List<Quote>>("quotes") ?? new();

    public Task<Quote?> GetQuoteAsync(Guid id) => GetTenantAsync<Quote>($"quotes/{id}");

    /// <summary>Crée ou met à jour la soumission ; le serveur rend la soumission calculée (numéro, taxes, totaux).</summary>
    public Task<Quote> SaveQuoteAsync(Quote soumission) => soumission.Id == Guid.Empty
        ? SendTenantAsync<Quote>(HttpMethod.Post, "quotes", soumission)
        : SendTenantAsync<Quote>(HttpMethod.Put, $"quotes/{soumission.Id}", soumission);

    public Task DeleteQuoteAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"quotes/{id}");

    public Task<string> DownloadQuotePdfAsync(Guid id, string numero) => PdfTemporaireAsync($"quotes/{id}/pdf", "soumission", id, numero);

    /// <summary>Envoie la soumission (PDF joint) au courriel du client ; rend l'adresse utilisée.</summary>
    public async Task<string> SendQuoteAsync(Guid id)
        => (await SendTenantAsync<JsonElement>(HttpMethod.Post, $"quotes/{id}/send")).GetProperty("sentTo").GetString() ?? "";

    /// <summary>Crée la facture de la soumission (lignes et références reprises) ; rend le numéro de la facture.</summary>
    public async Task<string> ConvertQuoteAsync(Guid id)
        => (await SendTenantAsync<JsonElement>(HttpMethod.Post, $"quotes/{id}/convert")).GetProperty("number").GetString() ?? "";

    // ── Facturation récurrente ───────────────────────────────
    public async Task<List<RecurringInvoiceTemplate>> ListRecurringAsync()
        => await GetTenantAsync<List<RecurringInvoiceTemplate>>("invoices/recurring") ?? new();

    public Task SaveRecurringAsync(RecurringInvoiceTemplate modele) => modele.Id == Guid.Empty
        ? SendTenantAsync<JsonElement>(HttpMethod.Post, "invoices/recurring", modele)
        : SendTenantAsync<JsonElement>(HttpMethod.Put, $"invoices/recurring/{modele.Id}", modele);

    // ── Abonnements ──────────────────────────────────────────
    public async Task<List<Subscription>> ListSubscriptionsAsync() => await GetTenantAsync<List<Subscription>>("subscriptions") ?? new();

    public async Task<List<SubscriptionInvoiceRow>> ListSubscriptionInvoicesAsync(Guid id)
        => await GetTenantAsync<List<SubscriptionInvoiceRow>>($"subscriptions/{id}/invoices") ?? new();

    /// <summary>Annulation définitive : fin du service à cette date, motif facultatif.</summary>
    public Task<Subscription> CancelSubscriptionAsync(Guid id, DateTime fin, string? motif)
        => SendTenantAsync<Subscription>(HttpMethod.Post, $"subscriptions/{id}/cancel", new { endDate = fin.Date, reason = motif });
}
