namespace CyreNex.Tenant.Domain.Entities;

/// <summary>One item inside an <see cref="EftBatch"/>.</summary>
public sealed class EftItem
{
    public Guid Id { get; set; }
    public Guid EftBatchId { get; set; }
    public EftBatch? Batch { get; set; }

    public EftBatchKind SourceKind { get; set; }
    /// <summary>The source record the item was generated from.</summary>
    public Guid SourceId { get; set; }

    /// <summary>Amount in minor units (cents).</summary>
    public long AmountCents { get; set; }
    public string PayeeName { get; set; } = "";
    /// <summary>Last 4 digits of the payee’s account.</summary>
    public string AccountLast4 { get; set; } = "";
    /// <summary>
    /// The trace number is a stored string. It is not derived here.
    /// </summary>
    public string TraceNumber { get; set; } = "";
    /// <summary>
    /// Sequence is a long. Its ordering rules live outside this type.
    /// </summary>
    public long Sequence { get; set; }
    public string? Reference { get; set; }

    /// <summary>
    /// Defaults to true. An inactive item stays in the batch instead of being removed.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
