namespace CyreNex.Mobile.Services;

/// <summary>Summary customer shape of the customer list and pickers.</summary>
public sealed record MobileCustomer(Guid Id, string Name, string? Email, string? Phone, string? City);
