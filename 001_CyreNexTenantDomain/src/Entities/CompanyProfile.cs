namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Profil de l'entreprise (dénomination, adresse, taxes) ; IsConfigured une fois l'assistant de configuration fait.</summary>
public sealed class CompanyProfile
{
    public string LegalName { get; set; } = "";
    public string? AddressLine1 { get; set; }
    public string? City { get; set; }
    public string? Province { get; set; }
    public string? PostalCode { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public bool ChargeGst { get; set; }
    public string? GstNumber { get; set; }
    public bool ChargeQst { get; set; }
    public string? QstNumber { get; set; }
    public bool IsConfigured { get; set; }
}
