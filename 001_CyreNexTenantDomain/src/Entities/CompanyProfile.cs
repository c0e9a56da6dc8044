namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Profil de l'entreprise : en-tête des documents (coordonnées, numéros de taxes, logo) et taxes perçues par défaut.</summary>
public sealed class CompanyProfile
{
    public string? LegalName { get; set; }
    public string? AddressLine1 { get; set; }
    public string? City { get; set; }
    public string? Province { get; set; }
    public string? PostalCode { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? GstNumber { get; set; }
    public string? QstNumber { get; set; }
    public string? LogoPath { get; set; }
    public bool ChargeGst { get; set; } = true;
    public bool ChargeQst { get; set; } = true;
    public decimal GstRate { get; set; } = 0.05m;
    public decimal QstRate { get; set; } = 0.09975m;
    public bool IsConfigured { get; set; }
}
