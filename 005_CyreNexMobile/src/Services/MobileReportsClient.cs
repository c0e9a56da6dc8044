/*
 * Fetches three tenant reports (monthly trend, sales by product and low stock) over HTTP and turns
 * each JSON reply into a list of record rows. Each method builds its own client with a 60-second
 * timeout and reads the URL root from MobileApiClient.BaseUrl. It attaches a bearer token only
 * when MobileApiClient reports a signed-in session. Replies may be a bare array or an object
 * wrapping one under a named key, and missing or mistyped fields fall back to empty strings or
 * zero. Any non-success status or exception yields an empty list, so an empty result covers both
 * failure and no data.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

public static class MobileReportsClient
{
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(60));
    /// <summary>
    /// The literal host is used only when BaseUrl is null.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.reports-host.example";
    /// <summary>
    /// A null result leaves the request with no Authorization header, so the server sees an
    /// anonymous call.
    /// </summary>
    private static AuthenticationHeaderValue? AuthHeader()
    {
        if (!MobileApiClient.IsAuthenticated || MobileApiClient.Token is null) return null;
        return new AuthenticationHeaderValue("Bearer", MobileApiClient.Token);
    }

    public static async Task<List<MobileMonthlyTrendPoint>> GetMonthlyTrendAsync(CancellationToken ct = default)
    {
        // A fresh client is created per call and disposed at the end, so setting
        // DefaultRequestHeaders below affects only this one request.
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            // Cancelling ct raises an exception that the catch turns into an empty list rather
            // than passing it to the caller.
            using var resp = await http.GetAsync($"{Base()}/api/tenant/reports/monthly-trend", ct);
            // A non-2xx status returns an empty list without reading the body.
            if (!resp.IsSuccessStatusCode) return new();
            using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var result = new List<MobileMonthlyTrendPoint>();
            var root = doc.RootElement;
            // Unwraps an object holding "points"; for {"points":[{"month":"Jan","revenue":10}]}
            // this yields one point ("Jan", 10, 0).
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("points", out var points)) root = points;
            // An object without "points", a non-array "points" or any other JSON kind ends with an
            // empty list.
            if (root.ValueKind != JsonValueKind.Array) return result;
            foreach (var r in root.EnumerateArray())
            {
                string label = "";
                // "month" takes precedence over "label"; if neither is a string, the label stays
                // empty.
                if (r.TryGetProperty("month", out var m) && m.ValueKind == JsonValueKind.String) label = m.GetString() ?? "";
                else if (r.TryGetProperty("label", out var l) && l.ValueKind == JsonValueKind.String) label = l.GetString() ?? "";
                // GetDecimal throws when a number does not fit a decimal, and the catch then
                // discards every row parsed so far.
                decimal rev = r.TryGetProperty("revenue", out var rv) && rv.ValueKind == JsonValueKind.Number ? rv.GetDecimal() : 0m;
                decimal exp = r.TryGetProperty("expenses", out var ex) && ex.ValueKind == JsonValueKind.Number ? ex.GetDecimal() : 0m;
                result.Add(new MobileMonthlyTrendPoint(label, rev, exp));
            }
            return result;
        }
        catch { return new(); }
    }

    public static async Task<List<MobileSalesByProductRow>> GetSalesByProductAsync(CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            using var resp = await http.GetAsync($"{Base()}/api/tenant/reports/sales-by-product", ct);
            if (!resp.IsSuccessStatusCode) return new();
            using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var result = new List<MobileSalesByProductRow>();
            var root = doc.RootElement;
            // This uses the same unwrapping as the trend report, but the wrapper key here is
            // "rows".
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("rows", out var rows)) root = rows;
            if (root.ValueKind != JsonValueKind.Array) return result;
            foreach (var r in root.EnumerateArray())
            {
                string sku = r.TryGetProperty("sku", out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
                // "name" is preferred, then "productName"; otherwise the name is empty.
                string name = r.TryGetProperty("name", out v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : (r.TryGetProperty("productName", out v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "");
                decimal qty = r.TryGetProperty("quantity", out v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
                decimal rev = r.TryGetProperty("revenue", out v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
                result.Add(new MobileSalesByProductRow(sku, name, qty, rev));
            }
            return result;
        }
        catch { return new(); }
    }

    public static async Task<List<MobileLowStockRow>> GetLowStockAsync(CancellationToken ct = default)
    {
        using var http = Http();
        try
        {
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            using var resp = await http.GetAsync($"{Base()}/api/tenant/reports/low-stock", ct);
            if (!resp.IsSuccessStatusCode) return new();
            using var s = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var result = new List<MobileLowStockRow>();
            var root = doc.RootElement;
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("rows", out var rows)) root = rows;
            if (root.ValueKind != JsonValueKind.Array) return result;
            foreach (var r in root.EnumerateArray())
            {
                string sku = r.TryGetProperty("sku", out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
                string name = r.TryGetProperty("name", out v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
                // Missing or non-numeric values become 0, so such a row reports zero on hand and a
                // zero reorder level.
                decimal qty = r.TryGetProperty("quantityOnHand", out v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
                decimal reorder = r.TryGetProperty("reorderLevel", out v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
                result.Add(new MobileLowStockRow(sku, name, qty, reorder));
            }
            return result;
        }
        catch { return new(); }
    }
}

