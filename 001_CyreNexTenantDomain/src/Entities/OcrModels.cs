/*
 * Receipt statuses run 1-6 with no member at 0. Job statuses run 0-4, with Pending as the default.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum ReceiptOcrStatus { Pending = 1, Processing = 2, Extracted = 3, Validated = 4, Failed = 5, Rejected = 6 }

public enum OcrJobStatus
{
    Pending = 0,
    Processing = 1,
    ReadyForReview = 2,
    Created = 3,
    Failed = 4,
}
