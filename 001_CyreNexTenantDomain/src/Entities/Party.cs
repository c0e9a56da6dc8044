namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Tiers commun aux clients et aux fournisseurs : numéro, nom et coordonnées.</summary>
public class Party
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public string Name { get; set; } = "";
    public string? LegalName { get; set; }
    public string? City { get; set; }
    public string? Province { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public bool IsActive { get; set; } = true;
}
