using System.Net.Http;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Factures clients, acomptes, plans de paiement et échéances.</summary>
public partial class TenantApiClient
{
    private sealed record PageFactures(List<Invoice> Items, int Total, bool Truncated);

    /// <summary>Une page de factures (plus récentes d'abord) : total côté serveur et s'il en reste après celle-ci.</summary>
    public async Task<(List<Invoice> Items, int Total, bool Tronque)> ListInvoicesPageAsync(
        int skip, int take, string? search = null, string? status = null)
    {
        var rel = $"invoices/page?skip={skip}&take={take}";
        if (!string.IsNullOrWhiteSpace(search)) rel += "&search=" + Uri.EscapeDataString(search.Trim());
        if (!string.IsNullOrWhiteSpace(status)) rel += "&status=" + status;
        var page = await A2GetAsync<PageFactures>(rel);
        return (page?.Items ?? new(), page?.Total ?? 0, page?.Truncated ?? false);
    }

    public async Task<List<Invoice>> ListInvoicesAsync() => await A2GetAsync<List<Invoice>>("invoices") ?? new();

    public Task<Invoice?> GetInvoiceAsync(Guid id) => A2GetAsync<Invoice>($"invoices/{id}");

    /// <summary>Crée ou met à jour la facture ; le serveur rend la facture calculée (numéro, taxes, totaux, solde).</summary>
    public Task<Invoice> SaveInvoiceAsync(Invoice facture) => facture.Id == Guid.Empty
        ? A2SendAsync<Invoice>(HttpMethod.Post, "invoices", facture)
        : A2SendAsync<Invoice>(HttpMethod.Put, $"invoices/{facture.Id}", facture);

    /// <summary>Télécharge le PDF de la facture dans un fichier temporaire et rend son chemin.</summary>
    public Task<string> DownloadInvoicePdfAsync(Guid id, string numero) => PdfTemporaireAsync($"invoices/{id}/pdf", "facture", id, numero);

    /// <summary>Envoie la facture (PDF joint) au courriel du client ; rend l'adresse utilisée.</summary>
    public async Task<string> SendInvoiceAsync(Guid id)
        => (await A2SendAsync<JsonElement>(HttpMethod.Post, $"invoices/{id}/send")).GetProperty("sentTo").GetString() ?? "";

    public Task RecordInvoicePaymentAsync(Guid id, decimal montant, PaymentMethod mode, DateTime date, string? reference)
        => A2SendAsync<JsonElement>(HttpMethod.Post, $"invoices/{id}/payments",
            new { paymentDate = date.Date, amount = montant, method = mode, reference });

    public Task<Customer?> GetCustomerAsync(Guid id) => A2GetAsync<Customer>($"customers/{id}");

    // ── Acomptes ─────────────────────────────────────────────
    public async Task<List<DepositDto>> ListDepositsAsync(Guid customerId)
        => await A2GetAsync<List<DepositDto>>($"deposits?customerId={customerId}") ?? new();

    public async Task<List<DepositApplicationDto>> ListInvoiceDepositsAsync(Guid invoiceId)
        => await A2GetAsync<List<DepositApplicationDto>>($"invoices/{invoiceId}/deposits") ?? new();

    public Task<DepositDto?> CreateDepositAsync(DepositInputDto depot) => A2SendAsync<DepositDto?>(HttpMethod.Post, "deposits", depot);

    public Task ApplyDepositAsync(Guid depositId, Guid invoiceId)
        => A2SendAsync<JsonElement>(HttpMethod.Post, $"deposits/{depositId}/apply", new { invoiceId });

    /// <summary>Impute les acomptes disponibles du client sur la facture ; rend leur nombre et le montant déduit.</summary>
    public async Task<(int Nombre, decimal Total)> AutoApplyDepositsAsync(Guid invoiceId)
    {
        var r = await A2SendAsync<JsonElement>(HttpMethod.Post, $"invoices/{invoiceId}/deposits/auto-apply");
        return (r.GetProperty("count").GetInt32(), r.GetProperty("total").GetDecimal());
    }

    public Task UndoDepositApplicationAsync(Guid depositId, Guid applicationId)
        => A2SendAsync<JsonElement>(HttpMethod.Post, $"deposits/{depositId}/applications/{applicationId}/undo");

    public Task RefundDepositAsync(Guid depositId) => A2SendAsync<JsonElement>(HttpMethod.Post, $"deposits/{depositId}/refund");

    // ── Plans de paiement ────────────────────────────────────
    public async Task<List<EcheanceDto>> ListPaymentPlanDueDatesAsync(int jours)
        => await A2GetAsync<List<EcheanceDto>>($"payment-plans/due-dates?days={jours}") ?? new();

    public Task<PlanDto?> GetPaymentPlanAsync(Guid id) => A2GetAsync<PlanDto>($"payment-plans/{id}");

    public async Task<List<PlanDto>> ListPaymentPlansAsync(Guid? quoteId, Guid? invoiceId, PaymentPlanStatus status)
        => await A2GetAsync<List<PlanDto>>($"payment-plans?quoteId={quoteId}&invoiceId={invoiceId}&status={status}") ?? new();

    public Task<PlanDto?> CreatePaymentPlanAsync(PlanInputDto plan) => A2SendAsync<PlanDto?>(HttpMethod.Post, "payment-plans", plan);

    /// <summary>Crée la facture (brouillon) d'un jalon ; rend son numéro.</summary>
    public async Task<string> InvoicePaymentPlanInstallmentAsync(Guid planId, Guid jalonId)
        => (await A2SendAsync<JsonElement>(HttpMethod.Post, $"payment-plans/{planId}/installments/{jalonId}/invoice"))
            .GetProperty("number").GetString() ?? "";

    public Task<PlanDto?> UpdatePaymentPlanInstallmentAsync(Guid planId, Guid jalonId, string label, DateTime date)
        => A2SendAsync<PlanDto?>(HttpMethod.Put, $"payment-plans/{planId}/installments/{jalonId}", new { label, dueDate = date.Date });

    public Task SendPaymentPlanAsync(Guid id) => A2SendAsync<JsonElement>(HttpMethod.Post, $"payment-plans/{id}/send");

    public Task RemindPaymentPlanAsync(Guid id) => A2SendAsync<JsonElement>(HttpMethod.Post, $"payment-plans/{id}/remind");

    public Task<PlanDto?> CancelPaymentPlanAsync(Guid id) => A2SendAsync<PlanDto?>(HttpMethod.Post, $"payment-plans/{id}/cancel");
}
