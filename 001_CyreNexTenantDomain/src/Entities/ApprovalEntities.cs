namespace CyreNex.Tenant.Domain.Entities;


/// <summary>A tiered approval policy: any document of the matching type whose amount falls
/// inside [MinAmount, MaxAmount] must be signed off through the rule's steps.</summary>
public sealed class ApprovalRule
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public ApprovalDocType DocType { get; set; }
    /// <summary>
    /// The range is inclusive at both ends. For example, a 1000..5000 rule and a 5000..10000 rule
    /// both match an amount of exactly 5000.
    /// </summary>
    public decimal MinAmount { get; set; }
    /// <summary>Null = no upper bound (the rule covers everything at or above MinAmount).</summary>
    public decimal? MaxAmount { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? CreatedByEmail { get; set; }

    public List<ApprovalRuleStep> Steps { get; set; } = new();
}

/// <summary>One step of an approval rule. The required role defaults to "Admin".</summary>
public sealed class ApprovalRuleStep
{
    public Guid Id { get; set; }
    public Guid RuleId { get; set; }
    public int StepOrder { get; set; }
    /// <summary>
    /// Defaults to "Admin". ApproverEmail can optionally narrow the step to a single person.
    /// </summary>
    public string RequiredRole { get; set; } = "Admin";
    public string? ApproverEmail { get; set; }
}

/// <summary>A live (or decided) approval request against one document. The matched policy is
/// snapshotted into StepsJson.</summary>
public sealed class ApprovalRequest
{
    public Guid Id { get; set; }
    public ApprovalDocType DocType { get; set; }
    public Guid DocId { get; set; }
    public string? DocRef { get; set; }
    public decimal Amount { get; set; }
    public Guid RuleId { get; set; }
    public string RuleName { get; set; } = "";
    /// <summary>
    /// Snapshot of the rule's steps at request time, so later edits to the rule do not change a
    /// live request. The default is "[]".
    /// </summary>
    public string StepsJson { get; set; } = "[]";
    /// <summary>
    /// Steps are 1-based. CurrentStep runs from 1 to TotalSteps, and the defaults describe a
    /// single-step request.
    /// </summary>
    public int CurrentStep { get; set; } = 1;
    public int TotalSteps { get; set; } = 1;
    public ApprovalStatus Status { get; set; } = ApprovalStatus.Pending;
    public string CreatedByEmail { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? DecidedAtUtc { get; set; }

    public List<ApprovalDecision> Decisions { get; set; } = new();
}

/// <summary>Audit row for each approver decision on a request.</summary>
public sealed class ApprovalDecision
{
    public Guid Id { get; set; }
    public Guid RequestId { get; set; }
    /// <summary>
    /// Matches the step that was being decided. A request can collect several decisions, one per
    /// step.
    /// </summary>
    public int StepOrder { get; set; }
    public bool Approved { get; set; }
    public string ByEmail { get; set; } = "";
    public string? Comment { get; set; }
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
}
