namespace CyreNex.Tenant.Domain.Entities;


/// <summary>
/// A Québec Law 25 privacy rights request — access, correction, erasure or portability —
/// received in any channel (email, letter, in person), logged here, and worked to a response
/// within the statutory 30 days.
/// </summary>
public sealed class PrivacyRequest
{
    public Guid Id { get; set; }
    /// <summary>
    /// A new request defaults to an Access request from a Customer, in Received status.
    /// </summary>
    public PrivacyRequestKind Kind { get; set; } = PrivacyRequestKind.Access;
    public PrivacyRequestStatus Status { get; set; } = PrivacyRequestStatus.Received;
    public PrivacySubjectType SubjectType { get; set; } = PrivacySubjectType.Customer;
    /// <summary>The Customer / PayrollEmployee / Vendor the request is about.</summary>
    public Guid? SubjectId { get; set; }
    /// <summary>Typed name — required even when the subject row can't be linked by id.</summary>
    public string SubjectName { get; set; } = "";
    public string? RequesterEmail { get; set; }
    public DateTime ReceivedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>30 days from receipt (Law 25 deadline).</summary>
    public DateTime DueAtUtc { get; set; }
    public DateTime? RespondedAtUtc { get; set; }
    public DateTime? ExportedAtUtc { get; set; }
    public string? Notes { get; set; }
    public string? HandledByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
