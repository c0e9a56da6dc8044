using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Module Paie : employés et bulletins de paie.</summary>
public partial class TenantApiClient
{
    public async Task<List<Employee>> ListEmployeesAsync() => await A2GetAsync<List<Employee>>("employees") ?? new();

    public async Task<List<Paystub>> ListPaystubsAsync() => await A2GetAsync<List<Paystub>>("paystubs") ?? new();

    public Task<Employee> SaveEmployeeAsync(Employee e) => e.Id == Guid.Empty
        ? A2SendAsync<Employee>(HttpMethod.Post, "employees", e)
        : A2SendAsync<Employee>(HttpMethod.Put, $"employees/{e.Id}", e);

    public Task DeleteEmployeeAsync(Guid id) => A2SendAsync<object?>(HttpMethod.Delete, $"employees/{id}");

    public Task DeletePaystubAsync(Guid id) => A2SendAsync<object?>(HttpMethod.Delete, $"paystubs/{id}");
}
