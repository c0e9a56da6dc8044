namespace CyreNex.Tenant.Domain.Entities;

/// <summary>C3 / D6 — Webhooks: a subscription to an event, called when it is
/// published.</summary>
public sealed class WebhookSubscription
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Url { get; set; } = "";
    /// <summary>
    /// A new subscription listens to InvoiceCreated unless another event is set.
    /// </summary>
    public WebhookEvent Event { get; set; } = WebhookEvent.InvoiceCreated;
    public bool IsActive { get; set; } = true;
    /// <summary>Secret shared with the receiver to check the signature of each call.</summary>
    public string? Secret { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Number of failed calls kept on the subscription; it starts at zero.
    /// </summary>
    public int FailureCount { get; set; }
    public DateTime? LastTriggeredAtUtc { get; set; }
}

/// <summary>Traceability of each webhook call performed.</summary>
public sealed class WebhookDelivery
{
    public Guid Id { get; set; }
    public Guid SubscriptionId { get; set; }
    public WebhookSubscription? Subscription { get; set; }
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Null when no HTTP status was received for the call.
    /// </summary>
    public int? StatusCode { get; set; }
    public string? Payload { get; set; }
    public string? Response { get; set; }
    public bool Success { get; set; }
}
