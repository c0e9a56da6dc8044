/*
 * Wraps a group of tenant endpoints for the mobile app in static methods. Each method builds a
 * fresh HTTP client, attaches a bearer header from MobileApiClient's shared login state and calls
 * one route under the shared base URL. It then parses the JSON reply by hand with JsonDocument
 * into records. No state is kept between calls: BaseUrl, IsAuthenticated and Token are read at
 * call time, so the login must already be in place for an authenticated request. Every failure
 * becomes false, null or an empty list, whether it is a non-success status, a network error, a
 * cancellation or a malformed reply, so callers cannot tell an error from an empty result.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// HTTP client + DTOs for the audit log, cash-flow forecast, anomaly, recurring-invoice, smart-reminder and financial-coach endpoints.
/// </summary>
public static class MobileToolsClient
{
    /// <summary>
    /// Every public method creates and disposes its own client through this helper and passes a
    /// 60-second span to the factory, so no client or header is shared between calls.
    /// </summary>
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(60));

    /// <summary>
    /// When MobileApiClient has no base URL, this falls back to a fixed default host. Every route
    /// below starts with a slash and is appended to this value, so a base that ends in a slash
    /// produces a double slash.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.cyrenex.example";

    /// <summary>
    /// Returns a Bearer header only when the authenticated flag is set and a token exists.
    /// Otherwise it returns null, and assigning null to Authorization sends the request with no
    /// auth header at all.
    /// </summary>
    private static System.Net.Http.Headers.AuthenticationHeaderValue? AuthHeader() =>
        MobileApiClient.IsAuthenticated && MobileApiClient.Token != null
            ? new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", MobileApiClient.Token)
            : null;

    // ============ Audit log mobile ============
    public static async Task<bool> LogAuditAsync(string action, string? target = null, string? detail = null, CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            // The default web serializer options write a null target or detail as a JSON null
            // rather than leaving the property out.
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/audit-log/mobile", new { action, target, detail }, ct);
            // Only the status code decides the result, and the response body is never read.
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public static async Task<List<MobileAuditEntry>> GetAuditLogAsync(int take = 50, CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            // take goes into the query string unchecked, so zero or negative values reach the
            // server as given.
            using var resp = await http.GetAsync($"{Base()}/api/tenant/audit-log/mobile?take={take}", ct);
            if (!resp.IsSuccessStatusCode) return new List<MobileAuditEntry>();
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var list = new List<MobileAuditEntry>();
            // The root must be a JSON array; any other root throws, and the catch then returns an
            // empty list rather than a partial one.
            foreach (var el in doc.RootElement.EnumerateArray())
            {
                // A missing action becomes an empty string, and target or detail stay null unless
                // they hold a JSON string. A missing atUtc becomes the current UTC time, but one
                // that is present and unparsable throws and empties the whole result.
                list.Add(new MobileAuditEntry(
                    el.TryGetProperty("action",   out var a) ? a.GetString() ?? "" : "",
                    el.TryGetProperty("target",   out var t) && t.ValueKind == JsonValueKind.String ? t.GetString() : null,
                    el.TryGetProperty("detail",   out var d) && d.ValueKind == JsonValueKind.String ? d.GetString() : null,
                    el.TryGetProperty("atUtc",    out var u) ? u.GetDateTime() : DateTime.UtcNow));
            }
            return list;
        }
        catch { return new List<MobileAuditEntry>(); }
    }

    // ============ Cashflow forecast ============
    public static async Task<CashflowForecast?> GetCashflowForecastAsync(CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            using var resp = await http.GetAsync($"{Base()}/api/tenant/reports/cashflow-forecast", ct);
            // A non-success status returns null, the same value the catch produces, so callers see
            // a single no-forecast case.
            if (!resp.IsSuccessStatusCode) return null;
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var r = doc.RootElement;
            // Each field copies the key of the same name and horizon.
            return new CashflowForecast(
                Expected30d: dec("expected30d"),
                Expected60d: dec("expected60d"),
                Expected90d: dec("expected90d"),
                OutgoingScheduled30d: dec("outgoingScheduled30d"),
                OutgoingScheduled60d: dec("outgoingScheduled60d"),
                OutgoingScheduled90d: dec("outgoingScheduled90d"),
                NetProjected30d: dec("netProjected30d"),
                NetProjected60d: dec("netProjected60d"),
                NetProjected90d: dec("netProjected90d"),
                Insight: r.TryGetProperty("insight", out var i) ? i.GetString() ?? "" : "");
            // This local function is declared after the return but is still in scope, and it
            // captures r. An absent key gives 0, while a non-numeric value throws, which the catch
            // turns into a null forecast.
            decimal dec(string n) => r.TryGetProperty(n, out var v) ? v.GetDecimal() : 0;
        }
        catch { return null; }
    }

    /// <summary>
    /// EntityId stays null unless the reply carries it as a JSON string; the other three fields
    /// default to empty strings.
    /// </summary>
    public sealed record AnomalyItem(string Kind, string Severity, string Message, string? EntityId);

    public static async Task<List<AnomalyItem>> ScanAnomaliesAsync(CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            using var resp = await http.GetAsync($"{Base()}/api/tenant/anomalies/scan", ct);
            // A failed status yields the same empty list as a scan that found nothing.
            if (!resp.IsSuccessStatusCode) return new List<AnomalyItem>();
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var list = new List<AnomalyItem>();
            // Unlike the audit log, this reply is an object with its list under items. A missing
            // or non-array items gives an empty list without any error.
            if (doc.RootElement.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array)
                foreach (var el in items.EnumerateArray())
                    list.Add(new AnomalyItem(
                        el.TryGetProperty("kind", out var k) ? k.GetString() ?? "" : "",
                        el.TryGetProperty("severity", out var sv) ? sv.GetString() ?? "" : "",
                        el.TryGetProperty("message", out var m) ? m.GetString() ?? "" : "",
                        el.TryGetProperty("entityId", out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null));
            return list;
        }
        catch { return new List<AnomalyItem>(); }
    }

    // ============ Recurring invoices ============
    public sealed record RecurringTemplate(
        string Id, Guid CustomerId, string CustomerName, decimal Total,
        string Frequency, DateTime NextRunDate, string LineDescription, decimal LineUnitPrice);

    public static async Task<List<RecurringTemplate>> ListRecurringAsync(CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            using var resp = await http.GetAsync($"{Base()}/api/tenant/invoices/recurring", ct);
            if (!resp.IsSuccessStatusCode) return new List<RecurringTemplate>();
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var list = new List<RecurringTemplate>();
            // GetProperty throws when any of the eight keys is absent, so one incomplete element
            // discards the whole list through the catch. A JSON null frequency becomes monthly,
            // and a null id, name or description becomes an empty string.
            foreach (var el in doc.RootElement.EnumerateArray())
            {
                list.Add(new RecurringTemplate(
                    el.GetProperty("id").GetString() ?? "",
                    el.GetProperty("customerId").GetGuid(),
                    el.GetProperty("customerName").GetString() ?? "",
                    el.GetProperty("total").GetDecimal(),
                    el.GetProperty("frequency").GetString() ?? "monthly",
                    el.GetProperty("nextRunDate").GetDateTime(),
                    el.GetProperty("lineDescription").GetString() ?? "",
                    el.GetProperty("lineUnitPrice").GetDecimal()));
            }
            return list;
        }
        catch { return new List<RecurringTemplate>(); }
    }

    public static async Task<bool> CreateRecurringAsync(Guid customerId, string frequency, string desc,
        decimal price, decimal qty, DateTime startDate, CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            // desc, price and qty are renamed to description, unitPrice and quantity in the body.
            // startDate is written by System.Text.Json in ISO 8601 form.
            var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/invoices/recurring",
                new { customerId, frequency, description = desc, unitPrice = price, quantity = qty, startDate }, ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public static async Task<bool> DeleteRecurringAsync(string id, CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            // id goes into the path as given, with no URL encoding, so a character such as a slash
            // or question mark changes the route.
            var resp = await http.DeleteAsync($"{Base()}/api/tenant/invoices/recurring/{id}", ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public static async Task<(bool Success, string? InvoiceNumber)> RunRecurringNowAsync(string id, CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            // Posts with no body. A successful reply without an invoiceNumber still returns (true,
            // null), so a null number does not mean failure.
            var resp = await http.PostAsync($"{Base()}/api/tenant/invoices/recurring/{id}/run-now", null, ct);
            if (!resp.IsSuccessStatusCode) return (false, null);
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var n = doc.RootElement.TryGetProperty("invoiceNumber", out var i) ? i.GetString() : null;
            // Success is decided by the status alone; a non-string invoiceNumber throws from
            // GetString and turns the result into (false, null).
            return (true, n);
        }
        catch { return (false, null); }
    }

    // ============ Smart reminders ============
    public sealed record SmartRemindersResult(int Reminded, int Skipped, int Failed, List<string> Details);

    public static async Task<SmartRemindersResult?> RunSmartRemindersAsync(CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            var resp = await http.PostAsync($"{Base()}/api/tenant/automations/run-reminders", null, ct);
            if (!resp.IsSuccessStatusCode) return null;
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var r = doc.RootElement;
            var details = new List<string>();
            // JSON null entries in details become empty strings, while a number or object entry
            // throws from GetString and makes the whole result null.
            if (r.TryGetProperty("details", out var d) && d.ValueKind == JsonValueKind.Array)
                foreach (var el in d.EnumerateArray()) details.Add(el.GetString() ?? "");
            // Missing counters default to zero. A value outside the Int32 range, or a non-integer
            // value, throws and is caught, so the method returns null.
            return new SmartRemindersResult(
                r.TryGetProperty("reminded", out var a) ? a.GetInt32() : 0,
                r.TryGetProperty("skipped", out var b) ? b.GetInt32() : 0,
                r.TryGetProperty("failed", out var c) ? c.GetInt32() : 0,
                details);
        }
        catch { return null; }
    }

    // ============ Financial coach ============
    public static async Task<FinancialCoachReply?> AskFinancialCoachAsync(string? question = null, CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            // A null question is still sent, as a question property holding JSON null.
            var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/forgeron/financial-coach", new { question }, ct);
            if (!resp.IsSuccessStatusCode) return null;
            await using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var r = doc.RootElement;
            var recs = new List<string>();
            if (r.TryGetProperty("recommendations", out var rr) && rr.ValueKind == JsonValueKind.Array)
                foreach (var el in rr.EnumerateArray()) recs.Add(el.GetString() ?? "");
            // When absent, summary defaults to empty, healthScore to 0 and grade to a question
            // mark, and a JSON null grade also becomes the question mark. A non-numeric
            // healthScore throws, so the method returns null.
            return new FinancialCoachReply(
                r.TryGetProperty("summary", out var sm) ? sm.GetString() ?? "" : "",
                recs,
                r.TryGetProperty("healthScore", out var h) ? h.GetDecimal() : 0,
                r.TryGetProperty("grade", out var g) ? g.GetString() ?? "?" : "?");
        }
        catch { return null; }
    }
}
