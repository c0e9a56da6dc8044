namespace CyreNex.Shared.Dtos;

/// <summary>Coordonnées de l'entreprise imprimées en tête des documents (relevés de compte).</summary>
public sealed class CompanyProfileDto
{
    public string Name { get; set; } = "";
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    /// <summary>Numéros de taxes (TPS, TVQ) tels qu'imprimés.</summary>
    public string? TaxNumbers { get; set; }
}
