/*
 * Wraps vendor bill reading, approval, payments, credits and payables aging on the tenant API.
 * Approval alone catches ApiRefusException and turns a refusal into null; the other calls let
 * exceptions through. Payment and credit bodies send enums by name through ToString and dates cut
 * to their day.
 */
using System.Net.Http;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Achats : factures fournisseurs (approbation, paiements, crédits) et vieillissement.</summary>
public partial class TenantApiClient
{
    public Task<Vendor?> GetVendorAsync(Guid id) => GetTenantAsync<Vendor>($"vendors/{id}");

    public Task<VendorBill?> GetVendorBillAsync(Guid id) => GetTenantAsync<VendorBill>($"vendor-bills/{id}");

    /// <summary>Approuve (et comptabilise) la facture ; null si le serveur refuse.</summary>
    public async Task<VendorBill?> ApproveVendorBillAsync(Guid id)
    {
        // Only ApiRefusException is caught; any other failure still propagates to the caller.
        try { return await SendTenantAsync<VendorBill?>(HttpMethod.Post, $"vendor-bills/{id}/approve"); }
        catch (ApiRefusException) { return null; }
    }

    public Task DeleteVendorBillAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"vendor-bills/{id}");

    public async Task<List<Vendor360PaymentDto>> ListVendorBillPaymentsAsync(Guid billId)
        => await GetTenantAsync<List<Vendor360PaymentDto>>($"vendor-bills/{billId}/payments") ?? new();

    /// <summary>Paiement d'une facture fournisseur ; le serveur le refuse si le rapprochement trois voies est en écart.</summary>
    public Task RecordVendorBillPaymentAsync(Guid billId, decimal amount, PaymentMethod method, DateTime date, string? reference)
        => SendTenantAsync<object?>(HttpMethod.Post, $"vendor-bills/{billId}/payments",
            new { paymentDate = date.Date, amount, method = method.ToString(), reference });

    public async Task<List<Vendor360CreditDto>> ListVendorBillCreditsAsync(Guid billId)
        => await GetTenantAsync<List<Vendor360CreditDto>>($"vendor-bills/{billId}/credits") ?? new();

    /// <summary>
    /// The reason goes as its enum name and only the day of the date is sent; the reply is
    /// discarded.
    /// </summary>
    public Task RecordVendorCreditAsync(Guid billId, decimal amount, VendorCreditReason reason, DateTime date, string? description)
        => SendTenantAsync<object?>(HttpMethod.Post, $"vendor-bills/{billId}/credits",
            new { issueDate = date.Date, amount, reason = reason.ToString(), description });

    public Task<AgingPayableReport?> GetAgingPayableAsync() => GetTenantAsync<AgingPayableReport>("vendor-bills/aging");
}
