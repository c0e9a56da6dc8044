/*
 * Calls the tenant vendor and vendor-bill endpoints and turns their JSON into the mobile records.
 * Each call builds its own client with a 60-second timeout. It sends a bearer header only while
 * MobileApiClient holds an authenticated session, and it targets MobileApiClient.BaseUrl or a
 * fixed fallback. List calls return an empty list on any failure. Single-item and write calls
 * return a CrudResult that holds either the parsed record or a French message. Parsing is lenient:
 * the s and d helpers turn absent or wrongly typed properties into null or zero.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Mobile client for vendors and vendor bills (Factures fournisseurs) under /api/tenant/vendors and
/// /api/tenant/vendor-bills, in the same shape as MobileSalesDocClient.
/// </summary>
public static class MobileVendorClient
{
    /// <summary>
    /// Each method creates one of these and disposes it through its using declaration.
    /// </summary>
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(60));

    /// <summary>
    /// Uses the server stored at login; until a login has set BaseUrl, requests go to a fixed
    /// default host.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.ledgerapp.example";

    /// <summary>
    /// Null when there is no authenticated session or no token, and assigning null leaves the
    /// request without an Authorization header.
    /// </summary>
    private static AuthenticationHeaderValue? AuthHeader()
        => MobileApiClient.IsAuthenticated && MobileApiClient.Token != null
            ? new AuthenticationHeaderValue("Bearer", MobileApiClient.Token)
            : null;

    /// <summary>Labels of VendorBillStatus 0–4.</summary>
    private static readonly string[] BillStatusFr = { "Brouillon", "À traiter", "Approuvée", "Payée", "Contestée" };

    // ---------- Vendors ----------

    public static async Task<List<MobileVendor>> ListVendorsAsync(string? search, CancellationToken ct = default)
    {
        // The header is set on this client only, so every call reads the current session token
        // again.
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // An empty or blank search leaves out the query string; otherwise the term is
            // URL-escaped, e.g. "a&b" becomes ?search=a%26b.
            var url = Base() + "/api/tenant/vendors" + (string.IsNullOrWhiteSpace(search) ? "" : "?search=" + Uri.EscapeDataString(search));
            using var resp = await http.GetAsync(url, ct);
            // A non-success status gives an empty list, just as the catch below does for network
            // or parse errors.
            if (!resp.IsSuccessStatusCode) return new List<MobileVendor>();
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            var list = new List<MobileVendor>();
            // Expects a JSON array. Each element needs a GUID id, a missing number or name becomes
            // an empty string, and the other fields become null. A root that is not an array, or a
            // bad id, throws, and the catch then empties the whole result.
            foreach (var v in doc.RootElement.EnumerateArray())
                list.Add(new MobileVendor(v.GetProperty("id").GetGuid(), s(v, "number") ?? "", s(v, "name") ?? "",
                    s(v, "email"), s(v, "phone"), s(v, "city")));
            return list;
        }
        catch { return new List<MobileVendor>(); }
    }

    public static async Task<CrudResult<MobileVendorFull>> GetVendorAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/vendors/{id}", ct);
            // The status code goes into the message, e.g. a 404 gives "Fournisseur introuvable
            // (404).".
            if (!resp.IsSuccessStatusCode) return CrudResult<MobileVendorFull>.Fail($"Fournisseur introuvable ({(int)resp.StatusCode}).");
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            return CrudResult<MobileVendorFull>.Ok(ParseVendor(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileVendorFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>POST when <paramref name="id"/> is null, else PUT on that vendor.</summary>
    public static async Task<CrudResult<MobileVendorFull>> CreateOrUpdateVendorAsync(
        Guid? id, string name, string? email, string? phone, string? mobile, string? city,
        int paymentTermsDays, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // The body always sends isActive = true, on create and on update alike.
            var body = new { name, email, phone, mobile, city, paymentTermsDays, isActive = true };
            // A value in id selects PUT on /vendors/{id}; null selects POST on the collection.
            // Both responses are parsed as the saved vendor.
            using var resp = id.HasValue
                ? await http.PutAsJsonAsync($"{Base()}/api/tenant/vendors/{id}", body, ct)
                : await http.PostAsJsonAsync(Base() + "/api/tenant/vendors", body, ct);
            // Prefers the server's own "error" text; the generic message with the status code
            // applies only when no such text can be read.
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileVendorFull>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Sauvegarde échouée ({(int)resp.StatusCode}).");
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            return CrudResult<MobileVendorFull>.Ok(ParseVendor(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileVendorFull>.Fail("Réseau : " + ex.Message); }
    }

    // ---------- Vendor bills ----------

    public static async Task<List<MobileVendorBill>> ListVendorBillsAsync(CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(Base() + "/api/tenant/vendor-bills", ct);
            if (!resp.IsSuccessStatusCode) return new List<MobileVendorBill>();
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            var list = new List<MobileVendorBill>();
            // Each element goes through the full parser and is then cut down to the list record,
            // which drops currency, subtotal, tax total, notes and lines.
            foreach (var b in doc.RootElement.EnumerateArray())
            {
                var f = ParseBill(b);
                list.Add(new MobileVendorBill(f.Id, f.Number, f.VendorId, f.VendorName, f.IssueDate, f.DueDate,
                    f.Total, f.AmountPaid, f.Balance, f.Status, f.StatusLabel));
            }
            return list;
        }
        catch { return new List<MobileVendorBill>(); }
    }

    public static async Task<CrudResult<MobileVendorBillFull>> GetVendorBillAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/vendor-bills/{id}", ct);
            if (!resp.IsSuccessStatusCode) return CrudResult<MobileVendorBillFull>.Fail($"Facture introuvable ({(int)resp.StatusCode}).");
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            return CrudResult<MobileVendorBillFull>.Ok(ParseBill(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileVendorBillFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Lines arrive as tuples, both dates lose their time part and the currency is fixed to CAD;
    /// taxTotal is sent exactly as the caller passes it.
    /// </summary>
    public static async Task<CrudResult<MobileVendorBillFull>> CreateVendorBillAsync(
        Guid vendorId, DateTime issueDate, DateTime dueDate,
        List<(string description, decimal quantity, decimal unitPrice)> lines,
        decimal taxTotal, MobileVendorBillStatusInt status, string? notes, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Counter for lineNumber. ToList below runs the Select once, so the lines are numbered
            // 1, 2, 3 in list order.
            int n = 1;
            var body = new
            {
                vendorId,
                issueDate = issueDate.Date,
                dueDate = dueDate.Date,
                currency = "CAD",
                status = (int)status,
                taxTotal,
                notes,
                lines = lines.Select(l => new { lineNumber = n++, l.description, l.quantity, l.unitPrice }).ToList(),
            };
            using var resp = await http.PostAsJsonAsync(Base() + "/api/tenant/vendor-bills", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileVendorBillFull>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Création échouée ({(int)resp.StatusCode}).");
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            return CrudResult<MobileVendorBillFull>.Ok(ParseBill(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileVendorBillFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Success carries true; a failure message comes from the server's error text or, failing that,
    /// from the status code.
    /// </summary>
    public static async Task<CrudResult<bool>> DeleteVendorBillAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.DeleteAsync($"{Base()}/api/tenant/vendor-bills/{id}", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Suppression échouée ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex) { return CrudResult<bool>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>POST /api/tenant/vendor-bills/{id}/payments; the server updates the bill's balance.</summary>
    public static async Task<CrudResult<bool>> RecordVendorBillPaymentAsync(
        Guid billId, decimal amount, MobilePaymentMethodInt method, DateTime paymentDate,
        string? reference, string? notes, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // The payment date is sent without its time part, and the method is sent as the
            // integer value of the domain enum.
            var body = new { paymentDate = paymentDate.Date, amount, method = (int)method, reference, notes };
            using var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/vendor-bills/{billId}/payments", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Paiement échoué ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex) { return CrudResult<bool>.Fail("Réseau : " + ex.Message); }
    }

    // ---------- Helpers ----------

    private static MobileVendorFull ParseVendor(JsonElement v) => new(
        v.GetProperty("id").GetGuid(), s(v, "number") ?? "", s(v, "name") ?? "", s(v, "legalName"),
        s(v, "email"), s(v, "phone"), s(v, "mobile"), s(v, "addressLine1"), s(v, "city"), s(v, "province"),
        s(v, "postalCode"), s(v, "taxNumber"), s(v, "notes"), s(v, "contactName"), s(v, "bankAccount"),
        v.TryGetProperty("paymentTermsDays", out var pt) && pt.ValueKind == JsonValueKind.Number ? pt.GetInt32() : 30,
        !v.TryGetProperty("isActive", out var a) || a.ValueKind != JsonValueKind.False);

    /// <summary>
    /// Builds the full bill from one JSON object. Only id is required; every other field falls back
    /// to a default.
    /// </summary>
    private static MobileVendorBillFull ParseBill(JsonElement b)
    {
        // A missing or non-numeric status counts as 0, which maps to the label "Brouillon".
        int status = b.TryGetProperty("status", out var sp) && sp.ValueKind == JsonValueKind.Number ? sp.GetInt32() : 0;
        // The vendor name is read only from a nested vendor object; without one it is an empty
        // string.
        string vendorName = b.TryGetProperty("vendor", out var vp) && vp.ValueKind == JsonValueKind.Object ? s(vp, "name") ?? "" : "";
        var lines = new List<MobileVendorBillLineDto>();
        // A missing or non-array lines property leaves the list empty; absent quantities, prices
        // and totals in a line become 0.
        if (b.TryGetProperty("lines", out var lp) && lp.ValueKind == JsonValueKind.Array)
            foreach (var l in lp.EnumerateArray())
                lines.Add(new MobileVendorBillLineDto(
                    l.TryGetProperty("id", out var lid) && lid.ValueKind == JsonValueKind.String ? lid.GetGuid() : Guid.Empty,
                    l.TryGetProperty("lineNumber", out var ln) ? ln.GetInt32() : 0,
                    s(l, "description") ?? "", d(l, "quantity"), d(l, "unitPrice"), d(l, "lineTotal")));
        // Missing dates become today and today plus 30 days, and a missing currency becomes CAD.
        // The label comes from BillStatusFr only for statuses 0 to 4, e.g. 3 gives "Payée" and 7
        // gives "?".
        return new MobileVendorBillFull(
            b.GetProperty("id").GetGuid(),
            s(b, "number") ?? "",
            b.TryGetProperty("vendorId", out var vid) && vid.ValueKind == JsonValueKind.String ? vid.GetGuid() : Guid.Empty,
            vendorName,
            b.TryGetProperty("issueDate", out var isd) ? isd.GetDateTime() : DateTime.Today,
            b.TryGetProperty("dueDate", out var dd) ? dd.GetDateTime() : DateTime.Today.AddDays(30),
            s(b, "currency") ?? "CAD",
            d(b, "subtotal"), d(b, "taxTotal"), d(b, "total"), d(b, "amountPaid"), d(b, "balance"),
            status,
            status >= 0 && status < BillStatusFr.Length ? BillStatusFr[status] : "?",
            s(b, "notes"),
            lines);
    }

    /// <summary>
    /// Returns the string value or null; a number or a JSON null in that property also gives null.
    /// </summary>
    private static string? s(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// Returns the numeric value as a decimal, or 0 otherwise; e.g. "12.50" sent as a JSON string
    /// gives 0, not 12.5.
    /// </summary>
    private static decimal d(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;

    /// <summary>
    /// Reads the body's "error" string. Any other shape, or a body that cannot be parsed, gives
    /// null, so the caller uses its own message.
    /// </summary>
    private static async Task<string?> TryReadErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        try
        {
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            return doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
        }
        catch { return null; }
    }
}
