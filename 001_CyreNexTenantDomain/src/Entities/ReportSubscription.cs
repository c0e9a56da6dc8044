namespace CyreNex.Tenant.Domain.Entities;

/// <summary>A recurring report email (monthly / weekly / daily) sent to its recipients.</summary>
public sealed class ReportSubscription
{
    /// <summary>
    /// Primary key; ReportRecipient.SubscriptionId and ReportDelivery.SubscriptionId refer back to
    /// it.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>Display name shown in the portal and delivery log.</summary>
    public string Name { get; set; } = "";

    /// <summary>monthly | weekly | daily.</summary>
    public string Frequency { get; set; } = "monthly";

    /// <summary>Hour of day (0–23) the email is sent, in tenant-local time.</summary>
    public int SendHour { get; set; } = 7;

    /// <summary>IANA time zone the schedule + period are evaluated in (e.g. America/Toronto).</summary>
    public string TimeZoneId { get; set; } = "America/Toronto";

    /// <summary>Which period the report covers: prev_month | prev_week | prev_day.</summary>
    public string PeriodMode { get; set; } = "prev_month";

    /// <summary>Weekly only — scheduled ISO weekday, Mon=1 … Sun=7.</summary>
    public int? DayOfWeekIso { get; set; }

    /// <summary>Monthly only — scheduled day-of-month.</summary>
    public int? DayOfMonth { get; set; }

    /// <summary>CSV of report keys attached to the email.</summary>
    public string ReportKeysCsv { get; set; } = "";

    /// <summary>pdf | html.</summary>
    public string Format { get; set; } = "pdf";

    public bool IsEnabled { get; set; } = true;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? CreatedByEmail { get; set; }

    /// <summary>
    /// Null when no run is scheduled. SendHour and DayOfWeekIso/DayOfMonth are read in TimeZoneId,
    /// but this value is stored in UTC.
    /// </summary>
    public DateTime? NextRunUtc { get; set; }
    public DateTime? LastRunUtc { get; set; }
    public string? LastStatus { get; set; }
    /// <summary>
    /// Count of failed runs in a row, kept next to LastStatus. Defaults to 0.
    /// </summary>
    public int ConsecutiveFailures { get; set; }

    /// <summary>
    /// Starts as an empty list, so code can add recipients without checking for null.
    /// </summary>
    public List<ReportRecipient> Recipients { get; set; } = new();
}

/// <summary>One recipient row on a subscription.</summary>
public sealed class ReportRecipient
{
    public Guid Id { get; set; }
    /// <summary>
    /// Matches ReportSubscription.Id of the subscription that owns this row.
    /// </summary>
    public Guid SubscriptionId { get; set; }
    public ReportSubscription? Subscription { get; set; }

    public string? DisplayName { get; set; }
    public string Email { get; set; } = "";
    /// <summary>internal | external.</summary>
    public string Kind { get; set; } = "internal";
}

/// <summary>Log of every dispatch attempt, scheduled or on-demand.</summary>
public sealed class ReportDelivery
{
    public Guid Id { get; set; }
    /// <summary>
    /// Because this can be null, deleting a subscription is not needed to keep its delivery rows.
    /// </summary>
    public Guid? SubscriptionId { get; set; }      // null for on-demand sends
    /// <summary>
    /// All per-recipient rows from one dispatch share this value, so group by it to see a whole
    /// run.
    /// </summary>
    public Guid RunId { get; set; }                // groups one run's per-recipient rows
    /// <summary>
    /// Copy of the subscription name, so the log still shows a name when SubscriptionId is null.
    /// </summary>
    public string SubscriptionName { get; set; } = "";

    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
    public string Recipient { get; set; } = "";
    public string ReportKeysCsv { get; set; } = "";
    public string Format { get; set; } = "pdf";
    public string Trigger { get; set; } = "scheduled";   // scheduled | manual | test

    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }
    public string? TriggeredByEmail { get; set; }

    /// <summary>sent | failed | retrying | queued | disabled.</summary>
    public string Status { get; set; } = "sent";
    public string? Detail { get; set; }          // error text on failure
    /// <summary>
    /// Starts at 1 for the first try. NextRetryUtc is used with the retrying status.
    /// </summary>
    public int Attempt { get; set; } = 1;
    public DateTime? NextRetryUtc { get; set; }
}
