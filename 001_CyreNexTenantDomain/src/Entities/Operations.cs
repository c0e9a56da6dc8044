/*
 * Declares status, reason, event, step and trigger enumerations with explicit integer values, so
 * each member's number stays fixed even if members are reordered or inserted.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum VendorBillStatus
{
    Draft = 0,
    Pending = 1,
    Approved = 2,
    Paid = 3,
    Disputed = 4,
}

/// <summary>
/// Numbering starts at 1, so default(VendorCreditReason), the value an unassigned field holds, is 0
/// and matches no named member.
/// </summary>
public enum VendorCreditReason
{
    Refund = 1,
    Discount = 2,
    GoodsReturned = 3,
    PricingError = 4,
    TaxAdjustment = 5,
    Other = 99,
}

public enum WaitlistStatus
{
    Waiting = 0,
    Offered = 1,
    Booked = 2,
    Cancelled = 3,
    Expired = 4,
}

/// <summary>
/// Also starts at 1, so an unassigned value is 0 and names no event.
/// </summary>
public enum WebhookEvent
{
    InvoiceCreated = 1,
    InvoicePaid = 2,
    CustomerCreated = 3,
    ExpenseCreated = 4,
    LeadCreated = 5,
    AnyChange = 99,
}

public enum WorkOrderStatus
{
    Draft = 0,
    Confirmed = 1,
    InProgress = 2,
    Completed = 3,
    Cancelled = 4,
}

public enum WorkflowRunStatus
{
    Pending = 0,
    Running = 1,
    Completed = 2,
    Failed = 3,
    Cancelled = 4,
}

public enum WorkflowStepType
{
    SendEmail = 0,
    SendSms = 1,
    WaitDelay = 2,
    UpdateField = 3,
    CreateTask = 4,
    Branch = 5,
    Tag = 6,
}

public enum WorkflowTrigger
{
    NewCustomer = 0,
    InvoicePaid = 1,
    InvoiceOverdue = 2,
    QuoteAccepted = 3,
    QuoteSent = 4,
    BirthDate = 5,
    CustomDate = 6,
    Manual = 7,
    FormSubmitted = 8,
}
