using System.Net.Http;
using System.Text.Json;
using CyreNex.Shared.Contracts.DTOs.Finance;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Bons de commande au serveur : liste, fiche, enregistrement, suppression, PDF, envoi au fournisseur et conversion en facture.</summary>
public sealed class PurchaseOrdersService
{
    private readonly TenantApiClient _api = new(AppState.Current);

    public async Task<List<PurchaseOrder>> ListAsync() => await _api.GetTenantAsync<List<PurchaseOrder>>("purchase-orders") ?? new();

    public Task<PurchaseOrder?> GetAsync(Guid id) => _api.GetTenantAsync<PurchaseOrder>($"purchase-orders/{id}");

    /// <summary>Crée (numéro donné par le serveur) ou remplace le bon ; rend le bon tel que le serveur l'a calculé.</summary>
    public Task<PurchaseOrder> SaveAsync(PurchaseOrder po) => po.Id == Guid.Empty
        ? _api.SendTenantAsync<PurchaseOrder>(HttpMethod.Post, "purchase-orders", po)
        : _api.SendTenantAsync<PurchaseOrder>(HttpMethod.Put, $"purchase-orders/{po.Id}", po);

    public Task DeleteAsync(Guid id) => _api.SendTenantAsync<object?>(HttpMethod.Delete, $"purchase-orders/{id}");

    public Task<byte[]> DownloadPdfAsync(Guid id) => _api.DownloadTenantAsync($"purchase-orders/{id}/pdf");

    /// <summary>Envoie le bon au courriel du fournisseur ; rend l'adresse.</summary>
    public async Task<string?> SendAsync(Guid id)
        => (await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"purchase-orders/{id}/send")).GetProperty("sentTo").GetString();

    /// <summary>Crée la facture fournisseur du bon (marqué reçu) ; rend son identifiant.</summary>
    public async Task<Guid> ConvertToBillAsync(Guid id)
        => (await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"purchase-orders/{id}/convert")).GetProperty("id").GetGuid();

    public Task<CompanyProfile?> GetCompanyAsync() => _api.GetCompanyAsync();

    public async Task<VendorInfo?> GetVendorAsync(Guid id)
        => await _api.GetVendorAsync(id) is { } v ? new VendorInfo(v.Id, v.Name, v.Email) : null;
}
