namespace CyreNex.Shared.Contracts.DTOs.Finance;

/// <summary>Le fournisseur d'un document d'achat : identité et courriel d'envoi.</summary>
public sealed record VendorInfo(Guid Id, string Name, string? Email);
