namespace CyreNex.Shared.Sms;

/// <summary>
/// Every recipient field is optional and Body defaults to an empty string, so a request may name a
/// number, a customer, a template or none.
/// </summary>
public sealed record SmsSendRequest(
    string? ToNumber = null, Guid? CustomerId = null,
    string? Carrier = null, string Body = "", Guid? TemplateId = null);

/// <summary>
/// CustomerIds defaults to null rather than an empty list.
/// </summary>
public sealed record SmsBulkRequest(System.Collections.Generic.List<Guid>? CustomerIds = null, string Body = "", Guid? TemplateId = null);

/// <summary>
/// Counts are kept separately from SkippedReasons, which holds text entries.
/// </summary>
public sealed record SmsBulkResult(Guid BatchId, int Sent, int Failed, int Skipped,
    System.Collections.Generic.List<string> SkippedReasons);

public sealed record SmsCarrierInfo(string Carrier, string Label, string GatewayDomain);

/// <summary>
/// Summary of the SMS pipeline —
/// the actual provider and daily budget state.
/// </summary>
public sealed record SmsStatusInfo(
    string Provider,
    bool ProviderConfigured,
    string ProviderLabel,
    string? ProviderProblem,
    int SentToday,
    int DailyLimit,
    int RemainingToday,
    int MaxRecipientsPerBatch,
    int MaxBodyLength,
    bool VoipMsAvailable);

/// <summary>Preview of an SMS body: its length and segment count.</summary>
public sealed record SmsTemplatePreview(string Body, int Length, int Segments);
