/*
 * Wraps employee and paystub endpoints of the tenant API: lists fall back to empty lists on a null
 * reply, saves POST a new employee (empty Id) or PUT an existing one, and deletes discard the
 * reply.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Module Paie : employés et bulletins de paie.</summary>
public partial class TenantApiClient
{
    public async Task<List<Employee>> ListEmployeesAsync() => await GetTenantAsync<List<Employee>>("employees") ?? new();

    public async Task<List<Paystub>> ListPaystubsAsync() => await GetTenantAsync<List<Paystub>>("paystubs") ?? new();

    /// <summary>
    /// A Guid.Empty Id means not yet created; the server's copy comes back.
    /// </summary>
    public Task<Employee> SaveEmployeeAsync(Employee e) => e.Id == Guid.Empty
        ? SendTenantAsync<Employee>(HttpMethod.Post, "employees", e)
        : SendTenantAsync<Employee>(HttpMethod.Put, $"employees/{e.Id}", e);

    public Task DeleteEmployeeAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"employees/{id}");

    public Task DeletePaystubAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"paystubs/{id}");
}
