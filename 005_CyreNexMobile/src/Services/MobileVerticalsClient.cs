/*
 * Reads and updates tenant data over JSON HTTP for several business areas: booking, restaurant,
 * salon, CCQ, real estate, daycare and medical. Every call builds a new HttpClient from
 * SecureHttpFactory and, while the user is signed in, adds a bearer token taken from
 * MobileApiClient's shared static state. List readers go through GetDocAsync, which turns a failed
 * fetch into an empty list, then map each array element field by field, using a default for any
 * missing property. Write calls return true only on a success status, and false on an error status
 * or any exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyreNex.Mobile.Services;

public static class MobileVerticalsClient
{
    /// <summary>
    /// Each caller disposes the client it gets here with a using declaration, so no connection
    /// state is kept between calls. Every request has a 30-second timeout.
    /// </summary>
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(30));
    /// <summary>
    /// When MobileApiClient.BaseUrl is null, a fixed default host is used instead.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.saas-platform.example";

    /// <summary>
    /// Returns null unless the user is authenticated and a token exists. Assigning null to the
    /// fresh client's Authorization header means the request goes out with no credentials.
    /// </summary>
    private static AuthenticationHeaderValue? AuthHeader()
        => MobileApiClient.IsAuthenticated && MobileApiClient.Token is not null
            ? new AuthenticationHeaderValue("Bearer", MobileApiClient.Token) : null;

    /// <summary>
    /// Returns null for any non-success status and for any exception, including a cancelled token.
    /// Callers therefore cannot tell a network failure from a rejected request. The returned
    /// JsonDocument belongs to the caller, who must dispose it; every caller here does so with
    /// using.
    /// </summary>
    private static async Task<JsonDocument?> GetDocAsync(string url, CancellationToken ct)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode) return null;
            // The body is fully parsed before the using on resp disposes the response, because the
            // parse is awaited inside its scope.
            return await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
        }
        catch { return null; }
    }

    // ── Booking ───────────────────────────────────────────────────

    public static async Task<List<BookingInboxItem>> GetBookingInboxAsync(CancellationToken ct = default)
    {
        var list = new List<BookingInboxItem>();
        // A null document gives an empty list. A document whose root is not an array makes
        // EnumerateArray throw outside any try, so that error reaches the caller.
        using var doc = await GetDocAsync($"{Base()}/api/tenant/booking/inbox", ct);
        if (doc is null) return list;
        // Missing fields fall back to defaults: id becomes Guid.Empty, strings become empty,
        // startUtc becomes the current UTC time and amount becomes 0. A present id that is not a
        // valid GUID string makes GetGuid throw.
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new BookingInboxItem(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("code", out var c) ? c.GetString() ?? "" : "",
                el.TryGetProperty("customerName", out var cn) ? cn.GetString() ?? "" : "",
                el.TryGetProperty("startUtc", out var s) ? s.GetDateTime() : DateTime.UtcNow,
                el.TryGetProperty("status", out var st) ? st.GetString() ?? "" : "",
                el.TryGetProperty("amount", out var a) ? a.GetDecimal() : 0m));
        return list;
    }

    /// <summary>
    /// Maps the same record shape and defaults as the inbox, but reads from the history endpoint.
    /// </summary>
    public static async Task<List<BookingInboxItem>> GetBookingHistoryAsync(CancellationToken ct = default)
    {
        var list = new List<BookingInboxItem>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/booking/history", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new BookingInboxItem(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("code", out var c) ? c.GetString() ?? "" : "",
                el.TryGetProperty("customerName", out var cn) ? cn.GetString() ?? "" : "",
                el.TryGetProperty("startUtc", out var s) ? s.GetDateTime() : DateTime.UtcNow,
                el.TryGetProperty("status", out var st) ? st.GetString() ?? "" : "",
                el.TryGetProperty("amount", out var a) ? a.GetDecimal() : 0m));
        return list;
    }

    public static async Task<bool> ConfirmBookingAsync(string code, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // The code is percent-escaped so it stays one path segment. For example, "A B/1"
            // becomes "A%20B%2F1". The POST sends no body.
            using var r = await http.PostAsync($"{Base()}/api/tenant/booking/{Uri.EscapeDataString(code)}/confirm", null, ct);
            return r.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    // ── Restaurant order close ────────────────────────────────────

    public static async Task<bool> CloseRestaurantOrderAsync(Guid orderId, string paymentMethod, decimal tip, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Serialises to an object such as {"paymentMethod":"cash","tip":2.5}. The property
            // names come from the parameter names.
            using var body = JsonContent.Create(new { paymentMethod, tip });
            // The Guid is formatted with its default hyphenated form when placed in the path.
            using var r = await http.PostAsync($"{Base()}/api/tenant/restaurant/orders/{orderId}/close", body, ct);
            return r.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    // ── Salon appointment cancel ──────────────────────────────────

    public static async Task<bool> CancelSalonAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Get current appointment to preserve other fields, then PUT with status=Cancelled
            using var get = await http.GetAsync($"{Base()}/api/tenant/salon/appointments", ct);
            if (!get.IsSuccessStatusCode) return false;
            using var doc = await JsonDocument.ParseAsync(await get.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            // default(JsonElement) cannot serve as a "not found" marker, so a separate flag
            // records whether a match was seen.
            JsonElement found = default;
            bool foundIt = false;
            // The first element with a matching id wins. Elements without an id are skipped. An id
            // that is not a GUID throws, and the catch turns that into false.
            foreach (var el in doc.RootElement.EnumerateArray())
                if (el.TryGetProperty("id", out var id) && id.GetGuid() == appointmentId) { found = el; foundIt = true; break; }
            if (!foundIt) return false;

            // Build updated payload: copy all fields, override status=Cancelled(6)
            using var updDoc = JsonDocument.Parse(found.GetRawText());
            // Keys keep their original spelling. A duplicate property name in the source keeps its
            // last value.
            var updated = new Dictionary<string, object?>();
            foreach (var prop in updDoc.RootElement.EnumerateObject())
            {
                if (prop.Name == "status") updated[prop.Name] = 6; // SalonAppointmentStatus.Cancelled
                else
                {
                    // Numbers are widened to decimal, so 45 is sent back as 45. Objects and arrays
                    // become their raw JSON text and are sent as strings. For example, {"a":1}
                    // goes out as the string "{\"a\":1}".
                    updated[prop.Name] = prop.Value.ValueKind switch
                    {
                        JsonValueKind.String => prop.Value.GetString(),
                        JsonValueKind.Number => (object?)prop.Value.GetDecimal(),
                        JsonValueKind.True   => true,
                        JsonValueKind.False  => false,
                        JsonValueKind.Null   => null,
                        _ => prop.Value.GetRawText()
                    };
                }
            }
            // An explicit request message is used for the PUT. It shares the client that already
            // carries the bearer header, so both the GET and the PUT are authenticated the same
            // way.
            using var putReq = new HttpRequestMessage(HttpMethod.Put, $"{Base()}/api/tenant/salon/appointments/{appointmentId}");
            putReq.Content = JsonContent.Create(updated);
            using var resp = await http.SendAsync(putReq, ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    // ── CCQ entries ───────────────────────────────────────────────

    public static async Task<bool> CreateCcqEntryAsync(Guid tradeId, DateTime weekOf, decimal hours, decimal hourlyRate, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // grossPay is worked out here rather than by the server: 37.5 hours at 40 per hour
            // gives 1500. The same weekOf value is sent under both weekOf and weekStartUtc.
            var body = JsonContent.Create(new { tradeId = tradeId, weekOf = weekOf, hours = hours,
                hourlyRate = hourlyRate, grossPay = hours * hourlyRate, weekStartUtc = weekOf });
            using var r = await http.PostAsync($"{Base()}/api/tenant/ccq/entries", body, ct);
            return r.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    /// <summary>
    /// Each trade becomes an (Id, Name) tuple. A missing id gives Guid.Empty and a missing name
    /// gives an empty string.
    /// </summary>
    public static async Task<List<(Guid Id, string Name)>> GetCcqTradesAsync(CancellationToken ct = default)
    {
        var list = new List<(Guid, string)>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/ccq/trades", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add((el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                      el.TryGetProperty("name", out var n) ? n.GetString() ?? "" : ""));
        return list;
    }

    // ── Real estate ───────────────────────────────────────────────
    public static async Task<List<RealEstateProperty>> GetPropertiesAsync(CancellationToken ct = default)
    {
        // A missing units field defaults to 1, not 0. The other numeric defaults in this class are
        // 0.
        var list = new List<RealEstateProperty>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/real-estate/properties", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new RealEstateProperty(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("address", out var a) ? a.GetString() ?? "" : "",
                el.TryGetProperty("city", out var c) ? c.GetString() ?? "" : "",
                el.TryGetProperty("units", out var u) ? u.GetInt32() : 1,
                el.TryGetProperty("monthlyRent", out var r) ? r.GetDecimal() : 0m));
        return list;
    }

    /// <summary>
    /// endDate stays null when the field is absent or JSON null. Any other value must parse as a
    /// date or GetDateTime throws.
    /// </summary>
    public static async Task<List<RealEstateLease>> GetLeasesAsync(CancellationToken ct = default)
    {
        var list = new List<RealEstateLease>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/real-estate/leases", ct);
        if (doc is null) return list;
        // A missing startDate falls back to the current UTC time, so an absent start looks like a
        // lease beginning now.
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new RealEstateLease(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("tenantName", out var tn) ? tn.GetString() ?? "" : "",
                el.TryGetProperty("propertyAddress", out var pa) ? pa.GetString() ?? "" : "",
                el.TryGetProperty("startDate", out var s) ? s.GetDateTime() : DateTime.UtcNow,
                el.TryGetProperty("endDate", out var e) && e.ValueKind != JsonValueKind.Null ? e.GetDateTime() : null,
                el.TryGetProperty("monthlyRent", out var r) ? r.GetDecimal() : 0m,
                el.TryGetProperty("status", out var st) ? st.GetString() ?? "" : ""));
        return list;
    }

    // ── Restaurant ────────────────────────────────────────────────
    public static async Task<List<RestaurantTable>> GetTablesAsync(CancellationToken ct = default)
    {
        // A missing seats count is 0 and a missing status is an empty string.
        var list = new List<RestaurantTable>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/restaurant/tables", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new RestaurantTable(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                el.TryGetProperty("seats", out var s) ? s.GetInt32() : 0,
                el.TryGetProperty("status", out var st) ? st.GetString() ?? "" : ""));
        return list;
    }

    /// <summary>
    /// A missing openedAt is replaced by the current UTC time, and a missing total by 0.
    /// </summary>
    public static async Task<List<RestaurantOrder>> GetOrdersAsync(CancellationToken ct = default)
    {
        var list = new List<RestaurantOrder>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/restaurant/orders", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new RestaurantOrder(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("tableName", out var tn) ? tn.GetString() ?? "" : "",
                el.TryGetProperty("total", out var t) ? t.GetDecimal() : 0m,
                el.TryGetProperty("status", out var st) ? st.GetString() ?? "" : "",
                el.TryGetProperty("openedAt", out var oa) ? oa.GetDateTime() : DateTime.UtcNow));
        return list;
    }

    // ── Salon ─────────────────────────────────────────────────────
    public static async Task<List<SalonAppointment>> GetSalonAppointmentsAsync(CancellationToken ct = default)
    {
        // Reads the same endpoint that CancelSalonAppointmentAsync scans for its lookup. Here
        // status is read with GetString.
        var list = new List<SalonAppointment>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/salon/appointments", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new SalonAppointment(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("customerName", out var cn) ? cn.GetString() ?? "" : "",
                el.TryGetProperty("serviceName", out var sn) ? sn.GetString() ?? "" : "",
                el.TryGetProperty("startUtc", out var s) ? s.GetDateTime() : DateTime.UtcNow,
                el.TryGetProperty("status", out var st) ? st.GetString() ?? "" : "",
                el.TryGetProperty("price", out var p) ? p.GetDecimal() : 0m));
        return list;
    }

    // ── Daycare ───────────────────────────────────────────────────
    public static async Task<List<DaycareChild>> GetDaycareChildrenAsync(CancellationToken ct = default)
    {
        // parentName is kept only when it is a JSON string; a number, null or absent field gives
        // null. A missing birthDate becomes the current UTC time.
        var list = new List<DaycareChild>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/daycare/children", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new DaycareChild(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("fullName", out var n) ? n.GetString() ?? "" : "",
                el.TryGetProperty("birthDate", out var b) ? b.GetDateTime() : DateTime.UtcNow,
                el.TryGetProperty("parentName", out var pn) && pn.ValueKind == JsonValueKind.String ? pn.GetString() : null));
        return list;
    }

    // ── Medical ───────────────────────────────────────────────────
    public static async Task<List<MedicalPatient>> GetMedicalPatientsAsync(CancellationToken ct = default)
    {
        // insurer is null unless it is a JSON string. lastVisit is null when absent or JSON null.
        var list = new List<MedicalPatient>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/medical/patients", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new MedicalPatient(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("fullName", out var n) ? n.GetString() ?? "" : "",
                el.TryGetProperty("insurer", out var ins) && ins.ValueKind == JsonValueKind.String ? ins.GetString() : null,
                el.TryGetProperty("lastVisit", out var lv) && lv.ValueKind != JsonValueKind.Null ? lv.GetDateTime() : null));
        return list;
    }

    // ── CCQ ───────────────────────────────────────────────────────
    public static async Task<List<CcqEntry>> GetCcqEntriesAsync(CancellationToken ct = default)
    {
        // Entries carry tradeName, not the tradeId sent by CreateCcqEntryAsync. grossPay is read
        // as stored by the server, not worked out again from hours.
        var list = new List<CcqEntry>();
        using var doc = await GetDocAsync($"{Base()}/api/tenant/ccq/entries", ct);
        if (doc is null) return list;
        foreach (var el in doc.RootElement.EnumerateArray())
            list.Add(new CcqEntry(
                el.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty,
                el.TryGetProperty("tradeName", out var tn) ? tn.GetString() ?? "" : "",
                el.TryGetProperty("weekOf", out var w) ? w.GetDateTime() : DateTime.UtcNow,
                el.TryGetProperty("hours", out var h) ? h.GetDecimal() : 0m,
                el.TryGetProperty("grossPay", out var gp) ? gp.GetDecimal() : 0m));
        return list;
    }
}
