namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Webhook/return event received from a payment provider, with its signature
/// check and reconciliation outcome.</summary>
public sealed class PaymentProviderEvent
{
    public Guid Id { get; set; }
    public string Provider { get; set; } = "";
    /// <summary>
    /// EventId is the provider's event identifier. Nothing here declares it unique.
    /// </summary>
    public string EventId { get; set; } = "";
    public DateTime ReceivedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Events are stored even when the signature is invalid, so they can be inspected later.
    /// </summary>
    public bool SignatureValid { get; set; }
    public bool Reconciled { get; set; }
    public string? Message { get; set; }
}
