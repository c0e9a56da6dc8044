/*
 * Carries automation-center settings between client and API as plain mutable objects: one settings
 * class, the name of a job that can be run on demand, and the duration of a run. Feature switches
 * start off (false), while day counts, rates and limits start from non-zero defaults. With
 * System.Text.Json, a payload that omits a property keeps that starting value, because only the
 * properties present in the JSON are assigned.
 */
namespace CyreNex.Shared.Dtos.Automations;

/// <summary>
/// Réglages du centre d'automatisation tels que l'API les échange (le serveur les range dans AiAutomationConfig).
/// Les nombres partent des mêmes valeurs que le formulaire.
/// </summary>
public sealed class AutomationConfigDto
{
    /// <summary>
    /// Each bool switch without an initializer defaults to false, so a freshly constructed object
    /// has these automations turned off.
    /// </summary>
    public bool RecurringInvoicesEnabled { get; set; }
    public bool SendDraftInvoicesEnabled { get; set; }
    public bool InvoiceRemindersEnabled { get; set; }
    public bool MonthlyStatementsEnabled { get; set; }
    public bool AutoCreateClientPortalTokenEnabled { get; set; }
    public bool VendorRecurringEnabled { get; set; }
    public bool ImportVendorBillsFromEmailEnabled { get; set; }
    public bool DailyOperationalBriefingEnabled { get; set; }
    public bool SubscriptionExpiryWarningEnabled { get; set; }
    /// <summary>
    /// Starts at 30 days; it sits next to its switch, and the object holds both values together
    /// whether or not the switch is on.
    /// </summary>
    public int SubscriptionExpiryWarningDays { get; set; } = 30;
    public bool QuoteExpiryWarningEnabled { get; set; }
    public int QuoteExpiryWarningDays { get; set; } = 3;
    public bool QuebecCnesstReminderEnabled { get; set; }
    /// <summary>
    /// A double that starts at 1.5. This class does no scaling or range check, so the value travels
    /// exactly as entered.
    /// </summary>
    public double QuebecCnesstRatePercent { get; set; } = 1.5;
    public bool ExpenseReceiptOcrEnabled { get; set; }
    public bool ForecastDigestEnabled { get; set; }
    public bool CashFlowForecastEnabled { get; set; }
    public bool CreditUtilizationAlertEnabled { get; set; }
    public bool MonthlyCreditHealthReportEnabled { get; set; }
    public bool ChurnRiskBriefEnabled { get; set; }
    public bool WeeklyCashFlowDigestEnabled { get; set; }
    public bool QuarterlyGstHstReminderEnabled { get; set; }
    public bool WeeklyJobCostingDigestEnabled { get; set; }
    public bool DailySecurityAuditEnabled { get; set; }
    public bool LowStockAlertEnabled { get; set; }
    public int ChurnRiskDormantDays { get; set; } = 90;
    /// <summary>
    /// Starts at 6. Nothing in this class limits it to the hours of a day, so any int passes
    /// through unchanged.
    /// </summary>
    public int RunHourLocal { get; set; } = 6;
    public string? AccountantEmail { get; set; }
    /// <summary>
    /// Starts at 0.85 and is a double. This class does not clamp it to any range.
    /// </summary>
    public double MinAutoMatchScore { get; set; } = 0.85;
    /// <summary>
    /// A decimal with no initializer, so it starts at 0 unlike the other numeric settings.
    /// </summary>
    public decimal DailyAiBudgetUsd { get; set; }
    public bool AiCategorizeEnabled { get; set; }
    public bool AiPolishMemoEnabled { get; set; }
    public bool AiExplainAnomaliesEnabled { get; set; }
    public bool AiInvoiceDescriptionsEnabled { get; set; }
    public bool AiCustomerEmailsEnabled { get; set; }
    public string? PreferredModel { get; set; }
    public int DailyRequestLimit { get; set; } = 200;
    /// <summary>
    /// A free-text string rather than an enum, so any value in the JSON is accepted as is; it
    /// starts as "high".
    /// </summary>
    public string AnomalyDigestMinSeverity { get; set; } = "high";
    public bool BankAutoMatchEnabled { get; set; }
    public bool BackupDailyNotifyEnabled { get; set; }
    public bool RentAutoEnabled { get; set; }
    public bool QuebecCcqEnabled { get; set; }
    public bool QuebecQuarterlyTaxReportEnabled { get; set; }
    public bool QuebecAnnualTaxReportEnabled { get; set; }
    public bool QuebecT4aSummaryEnabled { get; set; }
    public bool QuebecT5018ConstructionEnabled { get; set; }
    public bool QuebecReleve24RsgEnabled { get; set; }
    public bool QuebecDasReminderEnabled { get; set; }
    public bool QuebecT4R1ReminderEnabled { get; set; }
    public bool AiClassifyVendorExpenseEnabled { get; set; }
    public bool AiTagSuggestForDocumentEnabled { get; set; }
    public bool MonthlyProfitAndLossReportEnabled { get; set; }
    public bool WeeklyArAgingDigestEnabled { get; set; }
    public bool SecurityAuditEnabled { get; set; }
    public bool AiSuggestOnEmailRejectionEnabled { get; set; }
    public bool AiSummarizeEmailThreadEnabled { get; set; }
    public bool VendorBillDueReminderEnabled { get; set; }
    /// <summary>
    /// Starts at 3, the same starting value as QuoteExpiryWarningDays.
    /// </summary>
    public int VendorBillReminderDaysBeforeDue { get; set; } = 3;
    public bool PaymentThankYouEmailEnabled { get; set; }
    public bool PaymentNotifyVendorEnabled { get; set; }
    public bool WeeklyBusinessHealthScoreEnabled { get; set; }
    public bool MonthlyChurnRiskBriefEnabled { get; set; }
    public bool WeeklyAnomalyDigestEnabled { get; set; }
    public bool BankBalanceReportEnabled { get; set; }

    /// <summary>Détection de chaque incohérence du rapport d'adoption, par code.</summary>
    public Dictionary<string, bool> MismatchDetectionEnabled { get; set; } = new();
}

/// <summary>Une automatisation que l'on peut lancer à la demande (▶ Exécuter).</summary>
public sealed class AutomationJobInfoDto
{
    /// <summary>
    /// Starts as the empty string, so an instance built without a name still has a non-null Name.
    /// </summary>
    public string Name { get; set; } = "";
}

/// <summary>Résultat d'une exécution à la demande.</summary>
public sealed record AutomationJobRunDto(long DurationMs);
