namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A job or project whose costs and revenue are followed against its budget.</summary>
public sealed class Project
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Budget in dollars.</summary>
    public decimal Budget { get; set; }
    public decimal BudgetHours { get; set; }
}
