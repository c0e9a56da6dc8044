namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Prospect du CRM, du premier contact à sa conversion en client.</summary>
public sealed class Lead
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? CompanyName { get; set; }
    public string? Email { get; set; }
    public decimal EstimatedValue { get; set; }
    public LeadStatus Status { get; set; }
    public DateTime? NextActionDate { get; set; }
    /// <summary>Client créé à partir du prospect ; null tant qu'il n'est pas converti.</summary>
    public Guid? ConvertedCustomerId { get; set; }
}
