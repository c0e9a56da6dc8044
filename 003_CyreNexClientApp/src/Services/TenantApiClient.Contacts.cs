using System.Net.Http;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

public partial class TenantApiClient
{
    /// <summary>Crée le client (sans id) ou le remplace ; rend le client tel que le serveur l'a gardé.</summary>
    public Task<Customer?> SaveCustomerAsync(Customer c)
        => c.Id == Guid.Empty
            ? SendTenantAsync<Customer?>(HttpMethod.Post, "customers", c)
            : SendTenantAsync<Customer?>(HttpMethod.Put, $"customers/{c.Id}", c);

    /// <summary>Crée ou remplace le fournisseur, puis l'annonce aux écrans qui listent les fournisseurs (MasterDataBus).</summary>
    public async Task<Vendor?> SaveVendorAsync(Vendor v)
    {
        var saved = v.Id == Guid.Empty
            ? await SendTenantAsync<Vendor?>(HttpMethod.Post, "vendors", v)
            : await SendTenantAsync<Vendor?>(HttpMethod.Put, $"vendors/{v.Id}", v);
        MasterDataBus.RaiseVendorsChanged();
        return saved;
    }

    /// <summary>Factures fournisseurs : toutes, ou celles d'un fournisseur.</summary>
    public async Task<List<VendorBill>> ListVendorBillsAsync(Guid? vendorId = null)
        => await GetTenantAsync<List<VendorBill>>(vendorId is { } id ? $"vendors/{id}/bills" : "vendor-bills") ?? new();

    /// <summary>Crée ou remplace une facture fournisseur ; acceptDuplicate confirme un doublon probable signalé par le serveur.</summary>
    public Task<VendorBill?> SaveVendorBillAsync(VendorBill bill, CancellationToken ct = default, bool acceptDuplicate = false)
    {
        var suffixe = acceptDuplicate ? "?acceptDuplicate=true" : "";
        return bill.Id == Guid.Empty
            ? SendTenantAsync<VendorBill?>(HttpMethod.Post, "vendor-bills" + suffixe, bill)
            : SendTenantAsync<VendorBill?>(HttpMethod.Put, $"vendor-bills/{bill.Id}{suffixe}", bill);
    }

    /// <summary>Vue 360° d'un fournisseur : totaux, factures, paiements et crédits reçus.</summary>
    public Task<Vendor360Result?> GetVendor360Async(Guid vendorId) => GetTenantAsync<Vendor360Result>($"vendors/{vendorId}/360");

    public async Task<List<PurchaseOrder>> ListPOsByVendorAsync(Guid vendorId)
        => await GetTenantAsync<List<PurchaseOrder>>($"vendors/{vendorId}/purchase-orders") ?? new();
}
