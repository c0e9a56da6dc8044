/*
 * Holds one Peppol address, a scheme id plus an endpoint value, optionally tied to a customer,
 * with its last update time.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Adresse Peppol d'un correspondant (B).</summary>
public sealed class PeppolEndpoint
{
    public Guid Id { get; set; }
    public Guid? CustomerId { get; set; }
    public string SchemeId { get; set; } = "";
    public string EndpointValue { get; set; } = "";
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
