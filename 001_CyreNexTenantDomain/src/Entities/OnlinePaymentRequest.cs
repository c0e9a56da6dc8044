namespace CyreNex.Tenant.Domain.Entities;


/// <summary>Generic hosted-payment request for an invoice. Provider-neutral so
/// different gateways can create and reconcile requests without leaking provider SDK
/// types into the accounting domain.</summary>
public sealed class OnlinePaymentRequest
{
    public Guid Id { get; set; }
    public Guid InvoiceId { get; set; }

    public string Provider { get; set; } = "";
    public string? ExternalReference { get; set; }
    /// <summary>
    /// The amount is a decimal in currency units, unlike the cent-based longs in the EFT types.
    /// </summary>
    public decimal Amount { get; set; }
    public string Currency { get; set; } = "CAD";
    public string? PayUrl { get; set; }
    public OnlinePaymentStatus Status { get; set; } = OnlinePaymentStatus.Requested;
    /// <summary>
    /// Defaults to test mode, so a request is live only if this is set to false.
    /// </summary>
    public bool TestMode { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? PaidAtUtc { get; set; }
    /// <summary>
    /// Links to the payment recorded once the request is paid. It is null while the status is
    /// Requested or Failed.
    /// </summary>
    public Guid? InvoicePaymentId { get; set; }
    public string? ReceiptJson { get; set; }
    public string? CreatedByEmail { get; set; }
}
