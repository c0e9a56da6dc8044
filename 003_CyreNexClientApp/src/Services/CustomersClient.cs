using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

public sealed class CustomersClient(AppState state)
{
    private readonly TenantApiClient _api = new(state);

    /// <summary>Une page de clients (la première est 1) et le nombre rendu.</summary>
    public async Task<(IReadOnlyList<Customer> Items, int Total)> ListAsync(int page, int pageSize)
    {
        var items = await _api.GetTenantAsync<List<Customer>>($"customers?page={page}&pageSize={pageSize}") ?? new();
        return (items, items.Count);
    }
}
