namespace CyreNex.Tenant.Domain.Entities;

public enum EftBatchStatus
{
    /// <summary>
    /// The explicit values must stay fixed, because stored integers map to them.
    /// </summary>
    Generated = 0,
    Sent = 1,
    Cancelled = 2
}

/// <summary>One transmitted-or-draft CPA Standard 005 credit file.</summary>
public sealed class EftBatch
{
    public Guid Id { get; set; }
    public EftBatchKind Kind { get; set; }
    /// <summary>Originator File Creation Number.</summary>
    public int FileCreationNumber { get; set; }
    public DateTime CreationDate { get; set; }
    /// <summary>Funds-settlement date stamped on every item.</summary>
    public DateTime FundsDate { get; set; }
    /// <summary>
    /// ItemCount and TotalCents are stored alongside Items. Nothing here keeps them equal to the
    /// list's count and sum.
    /// </summary>
    public int ItemCount { get; set; }
    /// <summary>Item total in minor units (cents).</summary>
    public long TotalCents { get; set; }
    public EftBatchStatus Status { get; set; } = EftBatchStatus.Generated;
    /// <summary>
    /// Hash of the generated file. It lets a stored or resent file be compared with what was
    /// produced.
    /// </summary>
    public string FileSha256 { get; set; } = "";
    /// <summary>The generated .005 file, encrypted — it carries bank account detail.</summary>
    public string? FileContentEncrypted { get; set; }
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? SentAtUtc { get; set; }
    public string? SentByEmail { get; set; }
    public DateTime? CancelledAtUtc { get; set; }
    public string? CancelReason { get; set; }

    public List<EftItem> Items { get; set; } = new();
}
