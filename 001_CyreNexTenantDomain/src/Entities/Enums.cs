/*
 * Declares the tenant domain's shared enumerations. Every member has an explicit integer, so a
 * cast to or from int keeps its meaning even if declarations are reordered. The types hold no
 * methods or state. Sets that start at 0 make their first member the value of default(T) and of
 * any field never assigned. Sets that start at 1 leave such a field at 0, which matches no member
 * and fails Enum.IsDefined. Several sets put Other at 99, leaving the values below it free for new
 * members without renumbering.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Numbered 0-5 without a gap, so an anomaly whose kind was never assigned reads as
/// DuplicatePayment.
/// </summary>
public enum AnomalyKind
{
    DuplicatePayment = 0, OutlierAmount = 1, UnusualVendor = 2,
    RoundNumberFraud = 3, OffHoursTransaction = 4, BenfordViolation = 5
}

/// <summary>
/// Runs from Low = 0 to Critical = 3, so severity &gt;= High selects High and Critical.
/// FraudAlertSeverity uses the same names at 1-4, so an int cast between the two shifts every level
/// by one.
/// </summary>
public enum AnomalySeverity { Low = 0, Medium = 1, High = 2, Critical = 3 }

public enum AnomalyStatus { Open = 0, Reviewed = 1, Dismissed = 2, Confirmed = 3 }

public enum AppointmentReminderKind { First = 0, Second = 1, Manual = 2 }

public enum ApprovalDocType { VendorBill = 1, Expense = 2, ManualJournal = 3, Payroll = 4 }

public enum ApprovalStatus { Pending = 0, Approved = 1, Rejected = 2, Cancelled = 3 }

/// <summary>
/// Categories 1-7 are contiguous and Other is 99, leaving 8-98 free. 0 is not a category.
/// </summary>
public enum AssetCategory
{
    Vehicle = 1, Equipment = 2, Building = 3, Furniture = 4,
    Computer = 5, Software = 6, Other = 99
}

public enum BackupKind { Scheduled = 0, Manual = 1, PreRestore = 2 }

/// <summary>
/// Restored = 4 follows Failed = 3, so a test such as status &gt;= Completed also matches Failed
/// and Restored.
/// </summary>
public enum BackupStatus { Pending = 0, Running = 1, Completed = 2, Failed = 3, Restored = 4 }

public enum BankChangeStatus { Pending = 0, Approved = 1, Rejected = 2 }

/// <summary>
/// Reauthorize = 2 lies between Connected and Disconnected, so status &gt; Connected matches
/// Reauthorize, Disconnected and Failed.
/// </summary>
public enum BankConnectionStatus { Pending = 0, Connected = 1, Reauthorize = 2, Disconnected = 3, Failed = 4 }

/// <summary>
/// Shares member names with BankProvider but not all its numbers. Only the member valued 1 keeps
/// its value in both types, so a plain int cast between them can name a different provider.
/// </summary>
public enum BankFeedProvider { Manual = 0, Plaid = 1, Flinks = 2, MX = 3, Yodlee = 4 }

public enum BankFeedStatus { NotConnected = 0, Connected = 1, Error = 2, Syncing = 3 }

/// <summary>
/// Starts at 1, so an unset field holds 0, which is no loan status.
/// </summary>
public enum BankLoanStatus { Active = 1, Closed = 2, Cancelled = 3 }

public enum BankProvider { Flinks = 0, Plaid = 1, Mock = 99 }

/// <summary>
/// AutoMatched = 1 and ManualMatched = 2 are separate values, so testing for one does not catch the
/// other. Unreconciled = 0 is the default.
/// </summary>
public enum BankReconciliationStatus { Unreconciled = 0, AutoMatched = 1, ManualMatched = 2, Ignored = 3 }

/// <summary>
/// Transfer and Fee are 3 and 4 here but 2 and 3 in BankTransactionType2, so values cannot be cast
/// between the two types without remapping.
/// </summary>
public enum BankTransactionType
{
    Deposit = 1, Withdrawal = 2, Transfer = 3, Fee = 4, Interest = 5, Other = 99
}

/// <summary>
/// Starts at 0 with Debit as the default. It has no Other member, so any value outside 0-3 is
/// undefined.
/// </summary>
public enum BankTransactionType2 { Debit = 0, Credit = 1, Transfer = 2, Fee = 3 }

public enum BlogPostStatus { Draft = 1, Published = 2, Archived = 3 }

/// <summary>
/// Eight contiguous values 0-7 with Draft as the default. Declined and Cancelled follow Approved,
/// so status &gt;= Approved matches all three.
/// </summary>
public enum BodyEstimateStatus
{
    Draft = 0, Analyzing = 1, AwaitingReview = 2, Reviewed = 3,
    Quoted = 4, Approved = 5, Declined = 6, Cancelled = 7
}

public enum BodyOperationType
{
    Replace = 0, Repair = 1, Paint = 2, Blend = 3, RemoveInstall = 4,
    Align = 5, FrameStructural = 6, Glass = 7, Mechanical = 8, Detail = 9
}

/// <summary>
/// Values rise from Product = 0 to RawMaterial = 3 in member order, so a numeric comparison of two
/// levels follows that order.
/// </summary>
public enum BomLevel { Product = 0, SubAssembly = 1, Component = 2, RawMaterial = 3 }

/// <summary>
/// Starts at 1. Expired = 5, Billed = 6 and Cancelled = 7 all lie above Confirmed = 3, so status
/// &gt; Confirmed matches each of them.
/// </summary>
public enum BookingStatus
{
    PendingPresentation = 1, PendingClientConfirmation = 2, Confirmed = 3,
    Disputed = 4, Expired = 5, Billed = 6, Cancelled = 7
}

public enum CampaignStatus { Draft = 0, Scheduled = 1, Running = 2, Completed = 3, Cancelled = 4 }

public enum CampaignType { Email = 1, Social = 2, Print = 3, Event = 4, Ad = 5, Other = 99 }

/// <summary>
/// Rejected = 5 follows Hired = 4, so stage &gt;= Offer matches Offer, Hired and Rejected.
/// </summary>
public enum CandidateStage { New = 0, Screening = 1, Interview = 2, Offer = 3, Hired = 4, Rejected = 5 }

public enum CcqSector { Residentiel = 1, InstitutionnelCommercial = 2, Industriel = 3, GenieCivilVoirie = 4 }

public enum ChatChannelType { Direct = 0, Group = 1, Context = 2 }

public enum CorrectiveActionStatus { Ouverte = 0, EnCours = 1, Terminee = 2, Verifiee = 3 }

/// <summary>
/// Reasons 1-5 plus Other = 99. A reason never assigned holds 0, which matches none of them.
/// </summary>
public enum CreditNoteReason
{
    Refund = 1, Discount = 2, GoodsReturned = 3, PricingError = 4, TaxAdjustment = 5, Other = 99
}

public enum CustomFieldEntity
{
    Customer = 1, Vendor = 2, Invoice = 3, VendorBill = 4,
    Project = 5, Employee = 6, Product = 7, Lead = 8
}

public enum CustomFieldType { Text = 1, Number = 2, Date = 3, Boolean = 4, Choice = 5, Url = 6, Email = 7 }

/// <summary>
/// None = 0 is both the default and the lowest level, so severity &gt; None is true for every level
/// from Minor to TotalLoss.
/// </summary>
public enum DamageSeverity { None = 0, Minor = 1, Moderate = 2, Severe = 3, TotalLoss = 4 }

public enum DepositKind { AdvancePayment = 0, RefundableDeposit = 1 }

public enum DepositStatus { Received = 0, PartiallyApplied = 1, Applied = 2, Refunded = 3 }

public enum DepreciationMethod { StraightLine = 1, DecliningBalance = 2, Sum50 = 3 }

/// <summary>
/// Cancelled = 4 and Refunded = 5 follow Delivered = 3, so status &gt;= Shipped matches them too.
/// </summary>
public enum EcommerceOrderStatus
{
    Pending = 0, Processing = 1, Shipped = 2, Delivered = 3, Cancelled = 4, Refunded = 5
}

public enum EcommerceProvider { Shopify = 1, WooCommerce = 2, Stripe = 3, Square = 4, Other = 99 }

public enum EcommerceSyncStatus { NeverSynced = 0, Success = 1, Failed = 2, Running = 3 }

public enum EcommerceSyncTrigger { Manual = 0, Scheduled = 1 }

public enum EftBatchKind { Vendors = 1, Payroll = 2 }


public enum EquipmentStatus { InService = 0, OutOfService = 1, UnderMaintenance = 2, Scrapped = 3 }

/// <summary>
/// AiEditedByUser = 2 is distinct from Ai = 0, so a check for Ai alone misses lines a user later
/// edited.
/// </summary>
public enum EstimateLineSource { Ai = 0, Manual = 1, AiEditedByUser = 2 }

public enum ExpenseCategory
{
    Rent = 1, Utilities = 2, OfficeSupplies = 3, Software = 4, Travel = 5, Meals = 6,
    Marketing = 7, Professional = 8, Equipment = 9, Insurance = 10, Bank = 11, Other = 99
}

public enum FraudAlertSeverity { Low = 1, Medium = 2, High = 3, Critical = 4 }

public enum FraudAlertStatus { Open = 1, InReview = 2, Dismissed = 3, ConfirmedFraud = 4 }

/// <summary>
/// ReadOnly = 1 and Prepare = 2, so level &gt;= Prepare selects only Prepare. 0 grants no named
/// level.
/// </summary>
public enum GuestAccessLevel { ReadOnly = 1, Prepare = 2 }

/// <summary>
/// Failed = 5 and Rejected = 6 follow Completed = 4, so status &gt;= Completed matches all three.
/// </summary>
public enum ImportJobStatus
{
    Pending = 0, Parsing = 1, Preview = 2, Importing = 3, Completed = 4, Failed = 5, Rejected = 6
}

public enum ImportSourceSoftware { Acomba = 0, QuickBooks = 1, Sage50 = 2, Generic = 3 }

public enum InspectionKind { Reception = 0, EnCours = 1, Finale = 2 }

public enum InspectionResult { Pending = 0, Passed = 1, Failed = 2, Conditional = 3 }

public enum JobPostingStatus { Draft = 0, Open = 1, Paused = 2, Closed = 3, Archived = 4 }

public enum LeadSource
{
    Website = 1, Referral = 2, ColdCall = 3, Email = 4, Event = 5, Advertisement = 6, Other = 99
}

/// <summary>
/// Won = 4 and Lost = 5 are the two highest values, so status &gt;= Won picks both.
/// </summary>
public enum LeadStatus { New = 0, Contacted = 1, Qualified = 2, Proposal = 3, Won = 4, Lost = 5 }

public enum LeaseStatus { Draft = 0, Active = 1, Expired = 2, Terminated = 3, Renewed = 4 }

public enum LiveChatSessionStatus { Waiting = 0, Active = 1, Ended = 2, Abandoned = 3 }

public enum MaintenanceRequestStatus { New = 0, Scheduled = 1, InProgress = 2, Completed = 3, Cancelled = 4 }

public enum MaintenanceType { Preventive = 0, Corrective = 1, Predictive = 2 }


public enum MedicalPayerType
{
    Ramq = 1, PrivateInsurance = 2, Patient = 3, WorkersComp = 4, Saaq = 5, Other = 99
}

/// <summary>
/// Refused, NoShow and Cancelled (6-8) follow Paid = 5, so status &gt;= Billed matches them as
/// well.
/// </summary>
public enum MedicalVisitStatus
{
    Scheduled = 1, InProgress = 2, Completed = 3, Billed = 4,
    Paid = 5, Refused = 6, NoShow = 7, Cancelled = 8
}

public enum MigrationEntityKind { Customers = 0, Vendors = 1, Products = 2, Invoices = 3, ChartOfAccounts = 4 }

public enum MonthlyBillingItemStatus { Pending = 1, InCharge = 2, Paid = 3, Failed = 4, Voided = 5 }

public enum MonthlyBillingItemType { Subscription = 1, Commission = 2, OneTimeFee = 3, Credit = 4 }

/// <summary>
/// Mineure = 0, Majeure = 1 and Critique = 2 rise in order, so severity &gt;= Majeure selects the
/// two upper levels.
/// </summary>
public enum NonConformitySeverity { Mineure = 0, Majeure = 1, Critique = 2 }

public enum NonConformityStatus { Ouverte = 0, EnAnalyse = 1, ActionEnCours = 2, Fermee = 3 }

/// <summary>
/// Uses the same 0-3 layout as the other priority enums, but value 2 is named Important here rather
/// than High.
/// </summary>
public enum NotificationPriority { Low = 0, Normal = 1, Important = 2, Urgent = 3 }

public enum OnlinePaymentStatus { Requested = 1, Paid = 2, Failed = 3, Cancelled = 4 }

public enum PayEquityAdjustmentStatus { Proposed = 1, Approved = 2, Applied = 3 }

public enum PayEquityPredominance { Mixed = 0, Female = 1, Male = 2 }

/// <summary>
/// Uses the same names and numbers as RoePayPeriodType, so an int cast between the two keeps the
/// frequency.
/// </summary>
public enum PayFrequency { Weekly = 0, BiWeekly = 1, SemiMonthly = 2, Monthly = 3 }

public enum PayPeriodStatus { Draft = 0, Calculated = 1, Approved = 2, Paid = 3, Cancelled = 4 }

/// <summary>
/// Cash is 1 here and in PosPaymentMethod, but Cheque is 2 here and 4 there, so the two types
/// cannot be cast into each other directly.
/// </summary>
public enum PaymentMethod
{
    Cash = 1, Cheque = 2, Etransfer = 3, BankTransfer = 4,
    CreditCard = 5, DebitCard = 6, Other = 99
}

public enum PaymentPlanMode { ProgressiveBilling = 0, InvoiceInstallments = 1 }

public enum PaymentPlanStatus { Active = 0, Completed = 1, Cancelled = 2 }

public enum PayrollEmployeeStatus { Active = 0, OnLeave = 1, Terminated = 2 }

/// <summary>
/// Unspecified = 0 is the default and views 1-18 are contiguous, so an untagged photo reads as
/// Unspecified.
/// </summary>
public enum PhotoView
{
    Unspecified = 0, FrontLeft = 1, Front = 2, FrontRight = 3, Right = 4,
    RearRight = 5, Rear = 6, RearLeft = 7, Left = 8, Roof = 9,
    EngineBay = 10, Odometer = 11, Vin = 12, InteriorFront = 13, InteriorRear = 14,
    InteriorDash = 15, Trunk = 16, Damage = 17, Other = 18
}

public enum PosPaymentMethod { Cash = 1, Debit = 2, Credit = 3, Cheque = 4, Other = 99 }

public enum PosStatus { Completed = 1, Cancelled = 2 }

public enum PractitionerStatus { Pending = 1, Active = 2, Suspended = 3, Archived = 4 }

public enum PrivacyIncidentSeverity { Low = 1, Medium = 2, High = 3, Critical = 4 }

public enum PrivacyIncidentStatus { Open = 1, Investigating = 2, Contained = 3, Resolved = 4, ReportedToCAI = 5 }

public enum PrivacyRequestKind { Access = 1, Rectification = 2, Portability = 3, Deletion = 4 }

public enum PrivacyRequestStatus { Received = 1, InProgress = 2, Completed = 3, Refused = 4 }

public enum PrivacySubjectType { Customer = 1, Employee = 2, Vendor = 3 }

public enum ProductionPriority { Low = 0, Normal = 1, High = 2, Urgent = 3 }

public enum ProductionWorkCenter
{
    Cutting = 0, Welding = 1, Assembly = 2, Painting = 3, QC = 4, Packaging = 5, Shipping = 6
}

public enum ProjectStatus { Active = 0, OnHold = 1, Completed = 2, Cancelled = 3 }

public enum PropertyType { Residential = 1, Commercial = 2, Industrial = 3, MixedUse = 4, Land = 5 }

/// <summary>
/// Pass = 0 is the default and Pending = 3 the highest value, so a result never set reads as Pass,
/// not Pending.
/// </summary>
public enum QcInspectionResult { Pass = 0, Fail = 1, Rework = 2, Pending = 3 }

public enum RecurringFrequency { Weekly = 1, Biweekly = 2, Monthly = 3, Quarterly = 4, Yearly = 5 }

public enum RecurringStatus { Active = 0, Paused = 1, Ended = 2 }

/// <summary>
/// Values are 1-3, while EmailTemplateType numbers its reminder templates 2-4, so a level is not
/// usable as a template number as is.
/// </summary>
public enum ReminderLevel { First = 1, Second = 2, Final = 3 }

public enum RentPaymentStatus { Pending = 0, Paid = 1, Late = 2, PartialPaid = 3, Skipped = 4 }

/// <summary>
/// Open through Closed are 1-5 in member order, and Voided is set apart at 99.
/// </summary>
public enum RestaurantOrderStatus { Open = 1, Sent = 2, Ready = 3, Served = 4, Closed = 5, Voided = 99 }

public enum RevenueContractStatus { Active = 1, Completed = 2, Cancelled = 3 }

public enum RevenueLineStatus { Pending = 1, Posted = 2, Cancelled = 3 }

/// <summary>
/// Ratings 1-5 rise from Unsatisfactory to Outstanding, so values can be compared or averaged as
/// scores. 0 is no rating.
/// </summary>
public enum ReviewRating
{
    Unsatisfactory = 1, NeedsImprovement = 2, Meets = 3, Exceeds = 4, Outstanding = 5
}

public enum RoePayPeriodType { Weekly = 0, BiWeekly = 1, SemiMonthly = 2, Monthly = 3 }

public enum RoeStatus { Draft = 0, Ready = 1, Transmitted = 2 }

public enum SalonAppointmentStatus
{
    Scheduled = 1, Confirmed = 2, InProgress = 3, Completed = 4, NoShow = 5, Cancelled = 6
}

/// <summary>
/// NotAssessed = 0 is the default, so No = 1 is always an explicit answer and never an unset field.
/// </summary>
public enum SeriousHarmAssessment { NotAssessed = 0, No = 1, Yes = 2 }

public enum ServiceTicketPriority { Low = 0, Normal = 1, High = 2, Urgent = 3 }

public enum ServiceTicketStatus
{
    Open = 0, Assigned = 1, InProgress = 2, OnHold = 3, Resolved = 4, Closed = 5
}

/// <summary>
/// Exception = 6 follows Delivered = 5, so status &gt;= Delivered matches it too.
/// </summary>
public enum ShipmentStatus
{
    Pending = 0, LabelCreated = 1, PickedUp = 2, InTransit = 3,
    OutForDelivery = 4, Delivered = 5, Exception = 6
}

public enum ShippingCarrier { CanadaPost = 1, UPS = 2, FedEx = 3, Purolator = 4, USPS = 5, Other = 99 }

/// <summary>
/// Viewed = 5 is numbered after Signed, Declined and Expired, so ordering by value places it after
/// them.
/// </summary>
public enum SignatureStatus
{
    Pending = 0, Sent = 1, Signed = 2, Declined = 3, Expired = 4, Viewed = 5, Cancelled = 6
}

public enum SiteLeadSource
{
    Newsletter = 1, ClientWaitlist = 2, Quiz = 3, PdfDownload = 4, ContactForm = 5, Other = 99
}

/// <summary>
/// Unknown = 0 is the default, carriers are 1-11 and Other is 99. Unknown and Other are separate
/// values.
/// </summary>
public enum SmsCarrier
{
    Unknown = 0, Bell = 1, Telus = 2, Rogers = 3, Fido = 4, Videotron = 5,
    Koodo = 6, VirginPlus = 7, Freedom = 8, Chatr = 9, PublicMobile = 10,
    SaskTel = 11, Other = 99
}

public enum SmsProvider { EmailGateway = 1, VoipMs = 2 }

public enum SmsStatus { Pending = 0, Sent = 1, Delivered = 2, Failed = 3 }

public enum SocialPlatform
{
    LinkedIn = 1, Bluesky = 2, Mastodon = 3, Threads = 4, Facebook = 5, Instagram = 6,
    Twitter = 7, TikTok = 8, YouTube = 9, Pinterest = 10, Reddit = 11
}

/// <summary>
/// PartialFailure = 4 lies between Published = 3 and Failed = 5, so status &gt;= Published also
/// matches both failure states and Cancelled.
/// </summary>
public enum SocialPostStatus
{
    Draft = 0, Scheduled = 1, Publishing = 2, Published = 3,
    PartialFailure = 4, Failed = 5, Cancelled = 6
}

public enum SubscriptionInvoiceKind { Scheduled = 0, Manual = 1 }

public enum SubscriptionStatus { Active = 0, Paused = 1, Cancelled = 2, Expired = 3 }

/// <summary>
/// Categories 0-13 are contiguous with GettingStarted as the default, and Other is 99.
/// </summary>
public enum SupportArticleCategory
{
    GettingStarted = 0, Accounting = 1, Invoicing = 2, Payroll = 3, Tax = 4,
    Banking = 5, AI = 6, Troubleshooting = 7, Billing = 8, Expenses = 9,
    Reports = 10, Modules = 11, Security = 12, Contact = 13, Other = 99
}

/// <summary>
/// Pending = 2 is numbered after Resolved = 1, so the values do not rise in the order Open,
/// Pending, Resolved.
/// </summary>
public enum SupportConversationStatus { Open = 0, Resolved = 1, Pending = 2, Archived = 3 }

public enum SupportMessageRole { User = 0, Agent = 1, System = 2, Bot = 3 }

public enum TableStatus
{
    Available = 0, Seated = 1, Ordering = 2, Served = 3, AwaitingPayment = 4, Cleaning = 5
}

public enum TicketPriority { Low = 0, Normal = 1, High = 2, Urgent = 3 }

public enum TicketStatus { New = 0, Open = 1, Pending = 2, OnHold = 3, Resolved = 4, Closed = 5 }

public enum TodoPriority { Low = 0, Normal = 1, High = 2, Urgent = 3 }

public enum TodoStatus { Open = 0, InProgress = 1, Done = 2, Cancelled = 3 }

/// <summary>
/// Description tests take 1-3 and amount tests 4-6, so value &lt;= DescriptionEquals selects every
/// text match and value &gt;= AmountEquals every amount match.
/// </summary>
public enum TransactionRuleMatch
{
    DescriptionContains = 1, DescriptionStartsWith = 2, DescriptionEquals = 3,
    AmountEquals = 4, AmountGreaterThan = 5, AmountLessThan = 6
}

public enum TrustTransactionType { Deposit = 0, Withdrawal = 1, Transfer = 2, Interest = 3, Disbursement = 4 }

public enum VacationStatus { Pending = 0, Approved = 1, Rejected = 2, Cancelled = 3 }

public enum VacationType { Vacation = 1, SickLeave = 2, Personal = 3, Unpaid = 4, Other = 99 }
