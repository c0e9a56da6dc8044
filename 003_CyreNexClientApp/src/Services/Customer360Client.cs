using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Le dossier complet d'un client : sa fiche à jour, ses factures, ses paiements et ses notes de crédit.</summary>
public sealed record Customer360Bundle(
    Customer Customer, List<Invoice> Invoices, List<PaymentReceived> Payments, List<CreditRefund> CreditNotes);

public sealed class Customer360Client(AppState state)
{
    private readonly TenantApiClient _api = new(state);

    public Task<Customer360Bundle?> GetAsync(Guid customerId) => _api.GetTenantAsync<Customer360Bundle>($"customers/{customerId}/360");
}
