namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Invoice OCR job and the AI-extracted proposal, kept for manual review before
/// creating a vendor bill.
/// </summary>
public sealed class OcrInvoiceJob
{
    public Guid Id { get; set; }
    public string OriginalFileName { get; set; } = "";
    /// <summary>Relative path under the file root.</summary>
    public string FileStoragePath { get; set; } = "";
    /// <summary>
    /// Size in bytes of the uploaded invoice file.
    /// </summary>
    public long FileSizeBytes { get; set; }
    public OcrJobStatus Status { get; set; }
    public string CreatedByEmail { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    // --- AI-extracted proposal (editable) ---
    /// <summary>Raw supplier name extracted by AI (not yet matched to a vendor).</summary>
    public string? VendorName { get; set; }
    public string? VendorEmail { get; set; }
    public string? InvoiceNumber { get; set; }
    public DateTime? InvoiceDate { get; set; }
    public DateTime? DueDate { get; set; }
    /// <summary>
    /// The amounts are nullable because the extraction may miss any of them; none is derived from
    /// the others.
    /// </summary>
    public decimal? Subtotal { get; set; }
    /// <summary>GST — kept distinct from <see cref="Tvq"/> (QST).</summary>
    public decimal? Tps { get; set; }
    public decimal? Tvq { get; set; }
    /// <summary>Total as extracted.</summary>
    public decimal? Total { get; set; }
    /// <summary>
    /// Currency as read from the invoice; null when none was found.
    /// </summary>
    public string? Currency { get; set; }
    /// <summary>JSON list of extracted lines (description/qty/unit/total), for review.</summary>
    public string? LineItemsJson { get; set; }
    /// <summary>
    /// Full text read from the document, kept to support review.
    /// </summary>
    public string? RawText { get; set; }
    /// <summary>0..1 confidence of the extraction, for UI review.</summary>
    public double? ConfidenceScore { get; set; }

    /// <summary>Vendor's bill (draft) created from this proposal, if any.</summary>
    public Guid? CreatedVendorBillId { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Null until processing finishes.
    /// </summary>
    public DateTime? ProcessedAtUtc { get; set; }
}
