/*
 * Wraps invoices, customer deposits and payment plans on the tenant API. Saves choose POST when
 * the Id is Guid.Empty and PUT to the entity's own path otherwise. Several actions read a single
 * property (sentTo, number, count, total) out of a raw JsonElement reply, and dates are cut to
 * their .Date part before sending. The paged listing reads the server's page shape through the
 * private PageFactures record and reshapes it into a tuple.
 */
using System.Net.Http;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Factures clients, acomptes, plans de paiement et échéances.</summary>
public partial class TenantApiClient
{
    /// <summary>
    /// Its property names match the server's page object; Truncated is renamed Tronque in the
    /// returned tuple.
    /// </summary>
    private sealed record PageFactures(List<Invoice> Items, int Total, bool Truncated);

    /// <summary>Une page de factures (plus récentes d'abord) : total côté serveur et s'il en reste après celle-ci.</summary>
    public async Task<(List<Invoice> Items, int Total, bool Tronque)> ListInvoicesPageAsync(
        int skip, int take, string? search = null, string? status = null)
    {
        // skip and take are passed unchecked; skip=50, take=25 asks for
        // invoices/page?skip=50&take=25, the third page of 25.
        var rel = $"invoices/page?skip={skip}&take={take}";
        // A null, empty or whitespace-only search adds no filter; otherwise it is trimmed and
        // URL-escaped, so "  a b " becomes search=a%20b.
        if (!string.IsNullOrWhiteSpace(search)) rel += "&search=" + Uri.EscapeDataString(search.Trim());
        // A blank status adds no filter; any other value is appended as given.
        if (!string.IsNullOrWhiteSpace(status)) rel += "&status=" + status;
        var page = await GetTenantAsync<PageFactures>(rel);
        // A null page comes back as an empty list, a total of 0 and not truncated, so callers
        // never test for null.
        return (page?.Items ?? new(), page?.Total ?? 0, page?.Truncated ?? false);
    }

    /// <summary>
    /// Fetches every invoice in one call, without paging or filters.
    /// </summary>
    public async Task<List<Invoice>> ListInvoicesAsync() => await GetTenantAsync<List<Invoice>>("invoices") ?? new();

    public Task<Invoice?> GetInvoiceAsync(Guid id) => GetTenantAsync<Invoice>($"invoices/{id}");

    /// <summary>Crée ou met à jour la facture ; le serveur rend la facture calculée (numéro, taxes, totaux, solde).</summary>
    public Task<Invoice> SaveInvoiceAsync(Invoice facture) => facture.Id == Guid.Empty
        ? SendTenantAsync<Invoice>(HttpMethod.Post, "invoices", facture)
        : SendTenantAsync<Invoice>(HttpMethod.Put, $"invoices/{facture.Id}", facture);

    /// <summary>Télécharge le PDF de la facture dans un fichier temporaire et rend son chemin.</summary>
    public Task<string> DownloadInvoicePdfAsync(Guid id, string numero) => PdfTemporaireAsync($"invoices/{id}/pdf", "facture", id, numero);

    /// <summary>Envoie la facture (PDF joint) au courriel du client ; rend l'adresse utilisée.</summary>
    public async Task<string> SendInvoiceAsync(Guid id)
        => (await SendTenantAsync<JsonElement>(HttpMethod.Post, $"invoices/{id}/send")).GetProperty("sentTo").GetString() ?? "";

    /// <summary>
    /// Only the date part is sent, so a payment entered at 15:30 is recorded for midnight that day;
    /// the method is sent as the enum value itself, its JSON form set by the serializer options.
    /// </summary>
    public Task RecordInvoicePaymentAsync(Guid id, decimal montant, PaymentMethod mode, DateTime date, string? reference)
        => SendTenantAsync<JsonElement>(HttpMethod.Post, $"invoices/{id}/payments",
            new { paymentDate = date.Date, amount = montant, method = mode, reference });

    public Task<Customer?> GetCustomerAsync(Guid id) => GetTenantAsync<Customer>($"customers/{id}");

    // ── Acomptes ─────────────────────────────────────────────
    public async Task<List<DepositDto>> ListDepositsAsync(Guid customerId)
        => await GetTenantAsync<List<DepositDto>>($"deposits?customerId={customerId}") ?? new();

    /// <summary>
    /// Lists the deposit applications already made on this invoice, not the customer's available
    /// deposits.
    /// </summary>
    public async Task<List<DepositApplicationDto>> ListInvoiceDepositsAsync(Guid invoiceId)
        => await GetTenantAsync<List<DepositApplicationDto>>($"invoices/{invoiceId}/deposits") ?? new();

    public Task<DepositDto?> CreateDepositAsync(DepositInputDto depot) => SendTenantAsync<DepositDto?>(HttpMethod.Post, "deposits", depot);

    /// <summary>
    /// The target invoice travels in the body, the deposit in the path.
    /// </summary>
    public Task ApplyDepositAsync(Guid depositId, Guid invoiceId)
        => SendTenantAsync<JsonElement>(HttpMethod.Post, $"deposits/{depositId}/apply", new { invoiceId });

    /// <summary>Impute les acomptes disponibles du client sur la facture ; rend leur nombre et le montant déduit.</summary>
    public async Task<(int Nombre, decimal Total)> AutoApplyDepositsAsync(Guid invoiceId)
    {
        // No body is sent; the server picks the deposits itself.
        var r = await SendTenantAsync<JsonElement>(HttpMethod.Post, $"invoices/{invoiceId}/deposits/auto-apply");
        // GetProperty throws if count or total is missing from the reply.
        return (r.GetProperty("count").GetInt32(), r.GetProperty("total").GetDecimal());
    }

    /// <summary>
    /// Both ids are needed because an application belongs to one deposit.
    /// </summary>
    public Task UndoDepositApplicationAsync(Guid depositId, Guid applicationId)
        => SendTenantAsync<JsonElement>(HttpMethod.Post, $"deposits/{depositId}/applications/{applicationId}/undo");

    public Task RefundDepositAsync(Guid depositId) => SendTenantAsync<JsonElement>(HttpMethod.Post, $"deposits/{depositId}/refund");

    // ── Plans de paiement ────────────────────────────────────
    public async Task<List<EcheanceDto>> ListPaymentPlanDueDatesAsync(int jours)
        => await GetTenantAsync<List<EcheanceDto>>($"payment-plans/due-dates?days={jours}") ?? new();

    public Task<PlanDto?> GetPaymentPlanAsync(Guid id) => GetTenantAsync<PlanDto>($"payment-plans/{id}");

    /// <summary>
    /// A null id interpolates as an empty string, so ListPaymentPlansAsync(null, id, status) sends
    /// quoteId= empty, the invoice id, and the status by its enum name.
    /// </summary>
    public async Task<List<PlanDto>> ListPaymentPlansAsync(Guid? quoteId, Guid? invoiceId, PaymentPlanStatus status)
        => await GetTenantAsync<List<PlanDto>>($"payment-plans?quoteId={quoteId}&invoiceId={invoiceId}&status={status}") ?? new();

    public Task<PlanDto?> CreatePaymentPlanAsync(PlanInputDto plan) => SendTenantAsync<PlanDto?>(HttpMethod.Post, "payment-plans", plan);

    /// <summary>Crée la facture (brouillon) d'un jalon ; rend son numéro.</summary>
    public async Task<string> InvoicePaymentPlanInstallmentAsync(Guid planId, Guid jalonId)
        => (await SendTenantAsync<JsonElement>(HttpMethod.Post, $"payment-plans/{planId}/installments/{jalonId}/invoice"))
            .GetProperty("number").GetString() ?? "";

    /// <summary>
    /// Only the label and due date are sent, the date cut to its day; the updated plan comes back.
    /// </summary>
    public Task<PlanDto?> UpdatePaymentPlanInstallmentAsync(Guid planId, Guid jalonId, string label, DateTime date)
        => SendTenantAsync<PlanDto?>(HttpMethod.Put, $"payment-plans/{planId}/installments/{jalonId}", new { label, dueDate = date.Date });

    public Task SendPaymentPlanAsync(Guid id) => SendTenantAsync<JsonElement>(HttpMethod.Post, $"payment-plans/{id}/send");

    public Task RemindPaymentPlanAsync(Guid id) => SendTenantAsync<JsonElement>(HttpMethod.Post, $"payment-plans/{id}/remind");

    /// <summary>
    /// Unlike send and remind, cancel returns the plan as the server left it.
    /// </summary>
    public Task<PlanDto?> CancelPaymentPlanAsync(Guid id) => SendTenantAsync<PlanDto?>(HttpMethod.Post, $"payment-plans/{id}/cancel");
}
