/*
 * Fetches tenant finance data from the mobile API as JSON and maps each element of the returned
 * array into a record: bank accounts and their transactions, employees, paystubs, projects and
 * time entries. Each public method builds a URL from Base(), passes it to GetDocAsync, and walks
 * the root array, putting defaults in place of absent fields. GetDocAsync attaches the bearer
 * token from MobileApiClient when the session is authenticated, and turns any non-success status
 * or exception into null. The callers report that null as an empty list. No state is kept between
 * calls.
 */
using System.Text.Json;

namespace CyreNex.Mobile.Services;

public static class MobileFinanceClient
{
    // ---- bank accounts ----
    public static async Task<List<BankAccount>> GetBankAccountsAsync(CancellationToken ct = default)
    {
        var list = new List<BankAccount>();
        // The using disposes the JsonDocument from GetDocAsync, which the caller owns. Null means
        // the request failed, so an empty list comes back rather than an exception.
        using var doc = await GetDocAsync(Base() + "/api/tenant/bank-accounts", ct);
        if (doc is null) return list;
        // The root must be a JSON array. A missing id becomes Guid.Empty, and a missing or null
        // name becomes an empty string. Currency falls back to CAD when absent or null, and
        // accountNumber is kept only when it is a JSON string.
        foreach (var a in doc.RootElement.EnumerateArray())
            list.Add(new BankAccount(
                a.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                a.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                a.TryGetProperty("accountNumber", out var an) && an.ValueKind == JsonValueKind.String ? an.GetString() : null,
                a.TryGetProperty("balance", out var b) ? b.GetDecimal() : 0m,
                a.TryGetProperty("currency", out var c) ? c.GetString() ?? "CAD" : "CAD"));
        return list;
    }

    public static async Task<List<BankTx>> GetBankTransactionsAsync(Guid accountId, CancellationToken ct = default)
    {
        var list = new List<BankTx>();
        // accountId goes into the query string in Guid's default hyphenated text form.
        using var doc = await GetDocAsync(Base() + $"/api/tenant/bank-transactions?accountId={accountId}", ct);
        if (doc is null) return list;
        // A missing date is replaced by DateTime.UtcNow at parse time, so such rows look current.
        // Reconciled is true only when the property exists and is true.
        foreach (var t in doc.RootElement.EnumerateArray())
            list.Add(new BankTx(
                t.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                t.TryGetProperty("date", out var d) ? d.GetDateTime() : DateTime.UtcNow,
                t.TryGetProperty("description", out var de) ? de.GetString() ?? "" : "",
                t.TryGetProperty("amount", out var am) ? am.GetDecimal() : 0m,
                t.TryGetProperty("reconciled", out var r) && r.GetBoolean()));
        return list;
    }

    // ---- employees ----
    public static async Task<List<Employee>> GetEmployeesAsync(CancellationToken ct = default)
    {
        var list = new List<Employee>();
        using var doc = await GetDocAsync(Base() + "/api/tenant/employees", ct);
        if (doc is null) return list;
        // Salary stays null when the property is absent or JSON null, where the decimal fields in
        // the other methods default to 0. Title and department are kept only as JSON strings.
        foreach (var e in doc.RootElement.EnumerateArray())
            list.Add(new Employee(
                e.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                e.TryGetProperty("fullName", out var f) ? f.GetString() ?? "" : "",
                e.TryGetProperty("title", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString() : null,
                e.TryGetProperty("department", out var dept) && dept.ValueKind == JsonValueKind.String ? dept.GetString() : null,
                e.TryGetProperty("salary", out var s) && s.ValueKind != JsonValueKind.Null ? s.GetDecimal() : null));
        return list;
    }

    // ---- payroll ----
    public static async Task<List<Paystub>> GetPaystubsAsync(CancellationToken ct = default)
    {
        var list = new List<Paystub>();
        using var doc = await GetDocAsync(Base() + "/api/tenant/paystubs", ct);
        if (doc is null) return list;
        // A missing grossPay or netPay becomes 0, and a missing periodEnd becomes the current UTC
        // time.
        foreach (var p in doc.RootElement.EnumerateArray())
            list.Add(new Paystub(
                p.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                p.TryGetProperty("employeeName", out var n) ? n.GetString() ?? "" : "",
                p.TryGetProperty("periodEnd", out var pe) ? pe.GetDateTime() : DateTime.UtcNow,
                p.TryGetProperty("grossPay", out var gp) ? gp.GetDecimal() : 0m,
                p.TryGetProperty("netPay", out var np) ? np.GetDecimal() : 0m));
        return list;
    }

    // ---- projects ----
    public static async Task<List<ProjectSummary>> GetProjectsAsync(CancellationToken ct = default)
    {
        var list = new List<ProjectSummary>();
        using var doc = await GetDocAsync(Base() + "/api/tenant/projects", ct);
        if (doc is null) return list;
        // startDate is nullable here: an absent or JSON null value gives null rather than a
        // substituted current time.
        foreach (var p in doc.RootElement.EnumerateArray())
            list.Add(new ProjectSummary(
                p.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                p.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                p.TryGetProperty("status", out var s) ? s.GetString() ?? "" : "",
                p.TryGetProperty("budget", out var b) ? b.GetDecimal() : 0m,
                p.TryGetProperty("spent", out var sp) ? sp.GetDecimal() : 0m,
                p.TryGetProperty("startDate", out var sd) && sd.ValueKind != JsonValueKind.Null ? sd.GetDateTime() : null));
        return list;
    }

    public static async Task<List<TimeEntry>> GetTimeEntriesAsync(CancellationToken ct = default)
    {
        var list = new List<TimeEntry>();
        using var doc = await GetDocAsync(Base() + "/api/tenant/time-entries", ct);
        if (doc is null) return list;
        // Description is optional and kept only as a JSON string. Hours default to 0 when absent.
        foreach (var t in doc.RootElement.EnumerateArray())
            list.Add(new TimeEntry(
                t.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                t.TryGetProperty("projectName", out var n) ? n.GetString() ?? "" : "",
                t.TryGetProperty("date", out var d) ? d.GetDateTime() : DateTime.UtcNow,
                t.TryGetProperty("hours", out var h) ? h.GetDecimal() : 0m,
                t.TryGetProperty("description", out var de) && de.ValueKind == JsonValueKind.String ? de.GetString() : null));
        return list;
    }

    // ---- http helpers ----
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(30));
    /// <summary>
    /// Falls back to a fixed default host when MobileApiClient.BaseUrl is null.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.ledgerhub.example";
    /// <summary>
    /// Gives a Bearer header only when the session is authenticated and a token is present.
    /// Otherwise it is null, and the request goes out without an Authorization header.
    /// </summary>
    private static System.Net.Http.Headers.AuthenticationHeaderValue? AuthHeader() =>
        MobileApiClient.IsAuthenticated && MobileApiClient.Token is not null
            ? new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", MobileApiClient.Token)
            : null;

    private static async Task<JsonDocument?> GetDocAsync(string url, CancellationToken ct)
    {
        using var http = Http();
        // The header is read from MobileApiClient on every call, so a changed token is used on the
        // next request.
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        // The catch also takes OperationCanceledException, so cancelling ct yields null, and thus
        // an empty list, instead of a thrown cancellation.
        try
        {
            // The response is disposed when the try block exits. ParseAsync has by then read the
            // whole stream into the document, so the document stays usable.
            using var resp = await http.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode) return null;
            var stream = await resp.Content.ReadAsStreamAsync(ct);
            return await JsonDocument.ParseAsync(stream, cancellationToken: ct);
        }
        catch { return null; }
    }
}
