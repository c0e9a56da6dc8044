namespace CyreNex.Mobile.Services;

/// <summary>
/// Lightweight Vendor shape used by the mobile Vendor Directory and Bill picker.
/// </summary>
public sealed record MobileVendor(
    Guid   Id,
    string Number,
    string Name,
    string Email,
    string Phone,
    string City);

/// <summary>
/// Full vendor record for the Vendor Master page: Number (system-issued), Name,
/// LegalName, Email, Phone, Mobile, AddressLine1, City, Province, PostalCode,
/// TaxNumber, Notes, ContactName, BankAccount, PaymentTermsDays, IsActive.
/// </summary>
public sealed record MobileVendorFull(
    Guid    Id,
    string  Number,
    string  Name,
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
    string? BankAccount,
    int     PaymentTermsDays,
    bool    IsActive);

/// <summary>
/// One Purchase-Bill line item — a single billed row from a vendor's bill.
/// <c>Id</c> is the line id; LineNumber is the sequence within its header.
/// </summary>
public sealed record MobileVendorBillLineDto(
    Guid    Id,
    int     LineNumber,
    string  Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal LineTotal);
