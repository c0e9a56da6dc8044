namespace CyreNex.Mobile.Services;

/// <summary>Rich customer record for detail lookup.</summary>
public sealed record MobileCustomerFull(
    Guid Id,
    string Number,
    string Name,
    string? LegalName,
    string? Email,
    string? Phone,
    string? Mobile,
    string? AddressLine1,
    string? City,
    string? Province,
    string? PostalCode,
    string? TaxNumber,
    string? Notes,
    string? ContactName,
    decimal CreditLimit,
    int PaymentTermsDays,
    bool IsActive);
