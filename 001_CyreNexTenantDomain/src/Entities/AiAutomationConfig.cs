namespace CyreNex.Tenant.Domain.Entities;

public sealed class AiAutomationConfig
{
    /// <summary>
    /// Every feature and automation flag below defaults to false, so a new config turns nothing on.
    /// </summary>
    public Guid Id { get; set; }

    // Feature toggles
    public bool AutoCategorizeBankTransactions { get; set; }
    public bool ImproveTransactionMemos { get; set; }
    public bool ExplainAnomalies { get; set; }
    public bool WriteInvoiceDescriptions { get; set; }
    public bool GenerateCustomerEmails { get; set; }
    public bool ClassifyVendors { get; set; }
    public bool AutoTagDocuments { get; set; }
    public bool EnhanceReceiptOcr { get; set; }
    public bool SummarizeCustomerThreads { get; set; }

    // Agentic automations (autonomous actions)
    public bool AutoGenerateRecurringInvoices { get; set; }
    /// <summary>
    /// These flags let actions run without a user clicking anything. Turning one on changes
    /// behaviour for the whole tenant.
    /// </summary>
    public bool AutoSendDraftInvoices { get; set; }
    public bool AutoSendInvoiceReminders { get; set; }
    public bool AutoSendMonthlyStatements { get; set; }
    /// <summary>Auto-mint a portal-access token when a brand-new customer is created
    /// that has an email but no active client token.</summary>
    public bool AutoCreatePortalTokenOnNewCustomer { get; set; }
    public bool AutoImportVendorBillsFromEmail { get; set; }
    /// <summary>
    /// Posting is further limited by AutoPostMaxPerBill and AutoPostMaxPerVendorPerDay below.
    /// </summary>
    public bool AutoPostVendorBills { get; set; }
    public bool AutoGenerateRecurringVendorBills { get; set; }
    /// <summary>
    /// Only matches at or above AutoMatchMinScore are meant to be applied.
    /// </summary>
    public bool AutoApplyBankMatches { get; set; }
    /// <summary>Quarterly GST/HST+QST sales-tax report recurrence.</summary>
    public bool AutoGenerateQuarterlySalesTaxReport { get; set; }
    /// <summary>Annual fiscal-year sales-tax report recurrence.</summary>
    public bool AutoGenerateAnnualSalesTaxReport { get; set; }
    /// <summary>
    /// When reminders or filings are sent to an accountant, AccountantEmail on the next line is the
    /// target, and it may be null.
    /// </summary>
    public bool AutoPrepareTaxFilings { get; set; }
    public string? AccountantEmail { get; set; }
    public bool AutoGenerateT4ASummary { get; set; }
    public bool AutoGenerateT5018 { get; set; }
    public bool AutoGenerateReleve24 { get; set; }
    /// <summary>Snapshot the tenant data on a daily recurrence.</summary>
    public bool AutoDailyBackup { get; set; }
    /// <summary>Monthly rent-payment generation for active leases.</summary>
    public bool AutoGenerateMonthlyRentPayments { get; set; }
    /// <summary>Monthly CCQ report generation.</summary>
    public bool AutoGenerateMonthlyCcqReport { get; set; }
    /// <summary>Daily security posture report.</summary>
    public bool AutoSecurityAudit { get; set; }
    /// <summary>Daily low-stock inventory alerts — find on-hand items below reorder level.</summary>
    public bool AutoLowStockAlerts { get; set; }
    /// <summary>Daily subscription-expiry reminder — finds subscriptions nearing
    /// their next invoice or period end and logs an automation entry per match.</summary>
    public bool AutoSubscriptionExpiryReminders { get; set; }
    /// <summary>Days ahead to scan for subscription expiries.</summary>
    public int SubscriptionExpiryReminderDays { get; set; } = 30;
    /// <summary>Reminder for upcoming source-deduction (DAS) remittances.</summary>
    public bool AutoDasRemittanceReminders { get; set; }
    /// <summary>Reminder ahead of the T4 / Relevé 1 filing deadline.</summary>
    public bool AutoT4Releve1Reminder { get; set; }
    /// <summary>Reminder for CNESST remittances that are coming due.</summary>
    public bool AutoCnesstReminder { get; set; }
    /// <summary>Employer CNESST classification rate.</summary>
    public decimal CnesstClassificationRate { get; set; } = 1.5m;
    /// <summary>Monthly P&amp;L summary email.</summary>
    public bool AutoMonthlyPnlEmail { get; set; }
    /// <summary>Weekly accounts-receivable aging report email.</summary>
    public bool AutoWeeklyAgingReport { get; set; }
    /// <summary>Automatically send a thank-you email when an invoice is fully paid.</summary>
    public bool AutoSendThankYouEmail { get; set; }
    /// <summary>Automatically email the vendor when a vendor bill is paid.</summary>
    public bool AutoNotifyVendorOnPayment { get; set; }
    /// <summary>Customer churn-risk evaluation. Flags customers idle beyond the threshold.</summary>
    public bool AutoMonthlyChurnRiskAlert { get; set; }
    /// <summary>Days of inactivity (no effective sale) before a customer is considered at churn risk.</summary>
    public int ChurnRiskDormantDays { get; set; } = 90;
    /// <summary>Anomaly digest — scans for duplicate payments and unusual expenses.</summary>
    public bool AutoWeeklyAnomalyDigest { get; set; }
    /// <summary>Minimum severity to include in the anomaly digest — "high" (default), "medium", or "low".</summary>
    public string AnomalyDigestMinSeverity { get; set; } = "high";
    /// <summary>Digest of quotes nearing expiry with no invoice created.</summary>
    public bool AutoQuoteExpiryReminders { get; set; }
    /// <summary>Days ahead of quote expiry to start flagging in the digest.</summary>
    public int QuoteExpiryReminderDays { get; set; } = 3;
    /// <summary>Digest of unpaid vendor bills nearing due date.</summary>
    public bool AutoVendorBillDueReminders { get; set; }
    /// <summary>Days ahead of a bill's due date to start flagging in the digest.</summary>
    public int VendorBillReminderDays { get; set; } = 3;
    /// <summary>Daily overview email to the tenant's organization owner.</summary>
    public bool AutoDailyMorningBriefing { get; set; }
    /// <summary>Tenant's Owner email (organization login), for the daily owner overview.</summary>
    public string? OwnerEmail { get; set; }
    /// <summary>Weekly 0–100 financial health score email.</summary>
    public bool AutoWeeklyHealthScore { get; set; }

    /// <summary>Master SDK rate gate: per-day rolling counter.</summary>
    public int RequestsToday { get; set; }
    /// <summary>
    /// RequestsToday counts up toward this limit. For example, with the default of 200, request
    /// number 201 on the same day is over the cap.
    /// </summary>
    public int DailyRequestLimit { get; set; } = 200;
    /// <summary>
    /// Starts at midnight UTC of the construction day (DateTime.UtcNow.Date). The code that resets
    /// the counter must move this forward.
    /// </summary>
    public DateTime CounterResetAtUtc { get; set; } = DateTime.UtcNow.Date;

    /// <summary>Hour of day (0–23, server local time) at which the daily recurrence
    /// should fire.</summary>
    public int DailyRunHour { get; set; } = 6;

    /// <summary>Preferred model id. When null/empty, a deterministic scripted mode is
    /// used instead of LLM inference.</summary>
    public string? PreferredModel { get; set; }

    /// <summary>Auto-post gates: only bills at or below the per-bill cap and within each
    /// vendor's total-per-day cap, and only matches at or above the minimum score, are
    /// posted automatically.</summary>
    public decimal AutoPostMaxPerBill { get; set; } = 1000m;
    /// <summary>
    /// The per-bill cap and the per-vendor daily cap are both applied. For example, three bills of
    /// 900 each pass the 1000 per-bill cap, but their total of 2700 exceeds the 2500 daily cap, so
    /// the third one does not post.
    /// </summary>
    public decimal AutoPostMaxPerVendorPerDay { get; set; } = 2500m;
    /// <summary>
    /// A match score is compared on a 0..1 scale, so the default of 0.85 means 85%.
    /// </summary>
    public decimal AutoMatchMinScore { get; set; } = 0.85m;


    public string? UpdatedByEmail { get; set; }
    /// <summary>
    /// Defaults to construction time. A settings change has to set this and UpdatedByEmail itself.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class AiAutomationLog
{
    public Guid Id { get; set; }
    public string AutomationKind { get; set; } = ""; // e.g. "TransactionCategorization"
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
    public string? Model { get; set; }
    public string? InputSummary { get; set; }
    public string? OutputSummary { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int DurationMs { get; set; }
    public int? ItemsProcessed { get; set; }
    public string? UserEmail { get; set; }
}
