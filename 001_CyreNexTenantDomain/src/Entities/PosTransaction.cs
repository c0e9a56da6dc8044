/*
 * Holds a point-of-sale transaction with its lines, payment method, status and total, plus who
 * cancelled it, when and why.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class PosTransaction
{
    public Guid Id { get; set; }
    public string TxNumber { get; set; } = "";
    public DateTime TxDate { get; set; }
    public Customer? Customer { get; set; }
    public List<PosTransactionLine> Lines { get; set; } = new();
    public PosPaymentMethod PaymentMethod { get; set; }
    public PosStatus Status { get; set; }
    public decimal Total { get; set; }
    /// <summary>Facture réglée qui sert de reçu.</summary>
    public Guid? InvoiceId { get; set; }
    /// <summary>
    /// Nullable cancellation details: the reason, the UTC time and the email of whoever cancelled.
    /// </summary>
    public string? CancelReason { get; set; }
    public DateTime? CancelledAtUtc { get; set; }
    public string? CancelledByEmail { get; set; }
}

/// <summary>Article vendu sur une transaction de caisse.</summary>
public sealed class PosTransactionLine
{
    /// <summary>
    /// Carries only a description; the line has no price or quantity of its own.
    /// </summary>
    public string Description { get; set; } = "";
}
