// Domain/Entities/PosCancelRequest.cs
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Holds only the free-text reason given for cancelling a point-of-sale transaction.
/// </summary>
public sealed record PosCancelRequest(string Reason);
