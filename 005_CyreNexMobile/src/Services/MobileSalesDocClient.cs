/*
 * Wraps the tenant REST endpoints for quotes, purchase orders and products in static async calls.
 * Each call builds its own HttpClient and attaches a bearer header taken from MobileApiClient. It
 * sends one request to a path under Base() and reads the JSON reply with the shared ParseQuote,
 * ParsePO or ParseProduct readers, which in turn use the tolerant s, d and b getters. List calls
 * return plain lists, which are empty on a non-success status. Single-item calls return a
 * CrudResult holding either the parsed DTO or a French message built from the server's error field
 * or the status code. The two convert calls read only the new document's id and then fetch the
 * full invoice or vendor bill through MobileCrudClient or MobileVendorClient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Mobile clients for Quotes (Devis) and Purchase Orders (Achat fournisseur).
/// All bearer-auth endpoints under /api/tenant/{quotes|purchase-orders}.
/// Convert endpoints return the newly-created Invoice/VendorBill DTO so the
/// caller can drill right in.
/// </summary>
public static class MobileSalesDocClient
{
    /// <summary>
    /// Every public method builds its own client here and disposes it with using, so the
    /// Authorization header set on DefaultRequestHeaders belongs to that one call only. The
    /// 60-second timeout bounds each request, and when it expires the exception goes to the calling
    /// method's catch.
    /// </summary>
    private static HttpClient Http()
        => SecureHttpFactory.Create(TimeSpan.FromSeconds(60));

    /// <summary>
    /// Every URL is this value plus a path such as /api/tenant/quotes. When MobileApiClient.BaseUrl
    /// is null, the fixed fallback host is used instead. Because the parts are simply concatenated,
    /// a base URL ending in a slash would produce a double slash in each path.
    /// </summary>
    private static string Base()
        => MobileApiClient.BaseUrl ?? "https://api.ledgerapp.example";

    /// <summary>
    /// Returns a header only when MobileApiClient reports authenticated and also holds a token.
    /// Otherwise null is assigned, the request goes out with no Authorization header, and whatever
    /// non-success status comes back takes the method's failure branch.
    /// </summary>
    private static AuthenticationHeaderValue? AuthHeader()
        => MobileApiClient.IsAuthenticated && MobileApiClient.Token != null
            ? new AuthenticationHeaderValue("Bearer", MobileApiClient.Token)
            : null;

    // ---------- Quotes ----------

    private static readonly string[] QuoteStatusFr = { "Brouillon", "Envoyée", "Acceptée", "Refusée", "Expirée", "Convertie" };

    /// <summary>
    /// Fetches every quote as a summary row. A non-success status returns an empty list, and so
    /// does any exception through the bare catch, including network errors and cancellation. An
    /// empty result therefore looks the same whether the tenant has no quotes or the call failed.
    /// </summary>
    public static async Task<List<MobileQuote>> ListQuotesAsync(CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // No query string or paging parameters are sent, so each element the server returns
            // becomes one row.
            using var resp = await http.GetAsync(Base() + "/api/tenant/quotes", ct);
            if (!resp.IsSuccessStatusCode) return new List<MobileQuote>();
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var list = new List<MobileQuote>();
            // EnumerateArray throws if the root is not a JSON array, and the catch turns that into
            // an empty list.
            foreach (var q in doc.RootElement.EnumerateArray())
            {
                // A missing customerId gives Guid.Empty. A customerId present as null or as a
                // non-GUID string makes GetGuid throw, and that single row empties the whole
                // result through the catch.
                Guid customerId = q.TryGetProperty("customerId", out var gidP) ? gidP.GetGuid() : Guid.Empty;
                string customerName = "";
                // The name comes from a nested customer object. If customer is absent, null, or
                // has no name, the row shows empty text rather than failing.
                if (q.TryGetProperty("customer", out var cp) && cp.ValueKind == JsonValueKind.Object
                    && cp.TryGetProperty("name", out var nm)) customerName = nm.GetString() ?? "";
                // Status is read only when it is a JSON number. A string or missing value falls
                // back to 0, which the label lookup shows as Brouillon.
                int statusInt = q.TryGetProperty("status", out var sp) && sp.ValueKind == JsonValueKind.Number ? sp.GetInt32() : 0;
                // id is required: GetProperty throws when it is absent. Missing dates default to
                // today and to today plus 30 days. The label indexes QuoteStatusFr by the status
                // integer, so 5 gives Convertie while 6 or -1 gives ?.
                list.Add(new MobileQuote(
                    q.GetProperty("id").GetGuid(),
                    s(q, "number") ?? "",
                    customerId,
                    customerName,
                    q.TryGetProperty("issueDate", out var isP) ? isP.GetDateTime() : DateTime.Today,
                    q.TryGetProperty("expiryDate", out var exP) ? exP.GetDateTime() : DateTime.Today.AddDays(30),
                    d(q, "total"),
                    statusInt,
                    statusInt >= 0 && statusInt < QuoteStatusFr.Length ? QuoteStatusFr[statusInt] : "?"));
            }
            return list;
        }
        catch { return new List<MobileQuote>(); }
    }

    /// <summary>
    /// Loads one quote with its lines through ParseQuote. A non-success status returns a failure
    /// carrying only the code, for example Erreur (404). for a 404, because this method does not
    /// read the error body the way the write calls do.
    /// </summary>
    public static async Task<CrudResult<MobileQuoteFull>> GetQuoteAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/quotes/{id}", ct);
            if (!resp.IsSuccessStatusCode) return CrudResult<MobileQuoteFull>.Fail($"Erreur ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            // Exceptions from ParseQuote, such as a missing id or a malformed line field, are
            // caught below and reported with the Réseau prefix, the same way as network failures.
            return CrudResult<MobileQuoteFull>.Ok(ParseQuote(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileQuoteFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Posts a new quote and returns the server's copy as parsed by ParseQuote. The body sends no
    /// totals or number, so those values in the result come only from the server's reply.
    /// </summary>
    public static async Task<CrudResult<MobileQuoteFull>> CreateQuoteAsync(
        Guid customerId, DateTime issueDate, DateTime expiryDate,
        List<(string Description, decimal Qty, decimal Price)> lines,
        MobileQuoteStatusInt status = MobileQuoteStatusInt.Sent,
        string? notes = null, string? terms = null,
        CancellationToken ct = default)
    {
        // Both checks run before any client is built, so a request with an empty customer or no
        // lines never reaches the network.
        if (customerId == Guid.Empty) return CrudResult<MobileQuoteFull>.Fail("Client requis.");
        if (lines == null || lines.Count == 0) return CrudResult<MobileQuoteFull>.Fail("Au moins une ligne requise.");
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var lineObjs = new List<object>();
            int idx = 1;
            // Line numbers follow list order starting at 1, because idx++ yields its value before
            // incrementing; three lines go out as 1, 2 and 3. Each line carries a zero taxRate,
            // and a null description is sent as empty text.
            foreach (var (desc, qty, price) in lines)
                lineObjs.Add(new
                {
                    lineNumber = idx++,
                    description = desc ?? "",
                    quantity = qty,
                    unitPrice = price,
                    taxRate = 0m,
                });
            // .Date truncates both dates to midnight, dropping the time of day. Currency is always
            // CAD, status is sent as its integer value, and null notes or terms are serialised as
            // JSON null.
            var body = new
            {
                customerId,
                issueDate = issueDate.Date,
                expiryDate = expiryDate.Date,
                currency = "CAD",
                status = (int)status,
                notes,
                terms,
                lines = lineObjs,
            };
            // PostAsJsonAsync serialises the anonymous object with System.Text.Json's web
            // defaults, so the camelCase member names written here are sent as they stand.
            using var resp = await http.PostAsJsonAsync(Base() + "/api/tenant/quotes", body, ct);
            // The server's error string is used when TryReadErrorAsync finds one. Otherwise the
            // message falls back to the status code, for example Création échouée (400).
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileQuoteFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Création échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileQuoteFull>.Ok(ParseQuote(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileQuoteFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Sends the same payload as CreateQuoteAsync plus the quote id, which appears both in the URL
    /// and in the body. Status has no default here, so each update must state it.
    /// </summary>
    public static async Task<CrudResult<MobileQuoteFull>> UpdateQuoteAsync(
        Guid quoteId, Guid customerId, DateTime issueDate, DateTime expiryDate,
        List<(string Description, decimal Qty, decimal Price)> lines,
        MobileQuoteStatusInt status,
        string? notes = null, string? terms = null,
        CancellationToken ct = default)
    {
        // Validation matches creation and also runs before any network use.
        if (customerId == Guid.Empty) return CrudResult<MobileQuoteFull>.Fail("Client requis.");
        if (lines == null || lines.Count == 0) return CrudResult<MobileQuoteFull>.Fail("Au moins une ligne requise.");
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var lineObjs = new List<object>();
            int idx = 1;
            // Line numbers are rebuilt from 1 on every update in the order the list is passed. The
            // body carries no line ids, only this renumbered list.
            foreach (var (desc, qty, price) in lines)
                lineObjs.Add(new
                {
                    lineNumber = idx++,
                    description = desc ?? "",
                    quantity = qty,
                    unitPrice = price,
                    taxRate = 0m,
                });
            var body = new
            {
                id = quoteId,
                customerId,
                issueDate = issueDate.Date,
                expiryDate = expiryDate.Date,
                currency = "CAD",
                status = (int)status,
                notes,
                terms,
                lines = lineObjs,
            };
            // The PUT targets the quote's own URL, and the reply is parsed exactly like a created
            // quote.
            using var resp = await http.PutAsJsonAsync($"{Base()}/api/tenant/quotes/{quoteId}", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileQuoteFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Modification échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileQuoteFull>.Ok(ParseQuote(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileQuoteFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Success depends only on the status code. The response body is not read, and an Ok result
    /// always holds true.
    /// </summary>
    public static async Task<CrudResult<bool>> DeleteQuoteAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.DeleteAsync($"{Base()}/api/tenant/quotes/{id}", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Suppression échouée ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex) { return CrudResult<bool>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>Convert a quote into an invoice, returning the new invoice DTO.</summary>
    public static async Task<CrudResult<MobileInvoiceFull>> ConvertQuoteToInvoiceAsync(Guid quoteId, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // A POST with no content triggers the conversion on the server; only the created
            // invoice's id is read from the reply.
            using var resp = await http.PostAsync($"{Base()}/api/tenant/quotes/{quoteId}/convert", null, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileInvoiceFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Conversion échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var invoiceId = doc.RootElement.GetProperty("id").GetGuid();
            // A second request loads the full invoice through MobileCrudClient and its result is
            // returned unchanged. A failure here, or a reply with no id above, is reported as a
            // failure even though the conversion request itself already succeeded.
            return await MobileCrudClient.GetInvoiceAsync(invoiceId, ct);
        }
        catch (Exception ex) { return CrudResult<MobileInvoiceFull>.Fail("Réseau : " + ex.Message); }
    }

    // ---------- PO ----------

    private static readonly string[] POStatusFr = { "Brouillon", "Envoyé", "Partiel", "Reçu", "Annulé" };

    /// <summary>
    /// Parses rows the same way as ListQuotesAsync but with vendor fields, and expectedDate
    /// defaults to today plus 14 days.
    /// </summary>
    public static async Task<List<MobilePO>> ListPOsAsync(CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(Base() + "/api/tenant/purchase-orders", ct);
            if (!resp.IsSuccessStatusCode) return new List<MobilePO>();
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var list = new List<MobilePO>();
            foreach (var p in doc.RootElement.EnumerateArray())
            {
                Guid vendorId = p.TryGetProperty("vendorId", out var vP) ? vP.GetGuid() : Guid.Empty;
                string vendorName = "";
                if (p.TryGetProperty("vendor", out var vendP) && vendP.ValueKind == JsonValueKind.Object
                    && vendP.TryGetProperty("name", out var vn)) vendorName = vn.GetString() ?? "";
                // Status falls back to 0 when it is not a number. POStatusFr holds five labels, so
                // 4 gives Annulé and 5 gives ?.
                int statusInt = p.TryGetProperty("status", out var sP) && sP.ValueKind == JsonValueKind.Number ? sP.GetInt32() : 0;
                list.Add(new MobilePO(
                    p.GetProperty("id").GetGuid(),
                    s(p, "number") ?? "",
                    vendorId,
                    vendorName,
                    p.TryGetProperty("issueDate", out var isP) ? isP.GetDateTime() : DateTime.Today,
                    p.TryGetProperty("expectedDate", out var exP) ? exP.GetDateTime() : DateTime.Today.AddDays(14),
                    d(p, "total"),
                    statusInt,
                    statusInt >= 0 && statusInt < POStatusFr.Length ? POStatusFr[statusInt] : "?"));
            }
            return list;
        }
        // An unreachable server is let through, so the cached list loader can fall back to the
        // offline cache; every other failure gives an empty list.
        catch (Exception ex) when (ex is not HttpRequestException and not TaskCanceledException) { return new List<MobilePO>(); }
    }

    /// <summary>
    /// As with GetQuoteAsync, a non-success status yields only the code and the error body is not
    /// read.
    /// </summary>
    public static async Task<CrudResult<MobilePOFull>> GetPOAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/purchase-orders/{id}", ct);
            if (!resp.IsSuccessStatusCode) return CrudResult<MobilePOFull>.Fail($"Erreur ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobilePOFull>.Ok(ParsePO(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobilePOFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Follows the same flow as CreateQuoteAsync, except that PO lines carry unitCost with no
    /// taxRate and the body has no terms field.
    /// </summary>
    public static async Task<CrudResult<MobilePOFull>> CreatePOAsync(
        Guid vendorId, DateTime issueDate, DateTime expectedDate,
        List<(string Description, decimal Qty, decimal Cost)> lines,
        MobilePOStatusInt status = MobilePOStatusInt.Sent,
        string? notes = null,
        CancellationToken ct = default)
    {
        // A missing vendor or an empty line list stops the call before any client is created.
        if (vendorId == Guid.Empty) return CrudResult<MobilePOFull>.Fail("Fournisseur requis.");
        if (lines == null || lines.Count == 0) return CrudResult<MobilePOFull>.Fail("Au moins une ligne requise.");
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var lineObjs = new List<object>();
            int idx = 1;
            // Lines are numbered from 1 in list order, as for quotes.
            foreach (var (desc, qty, cost) in lines)
                lineObjs.Add(new
                {
                    lineNumber = idx++,
                    description = desc ?? "",
                    quantity = qty,
                    unitCost = cost,
                });
            var body = new
            {
                vendorId,
                issueDate = issueDate.Date,
                expectedDate = expectedDate.Date,
                currency = "CAD",
                status = (int)status,
                notes,
                lines = lineObjs,
            };
            using var resp = await http.PostAsJsonAsync(Base() + "/api/tenant/purchase-orders", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobilePOFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Création échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobilePOFull>.Ok(ParsePO(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobilePOFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// The PO id goes both in the URL and in the body, and the line numbering restarts at 1.
    /// </summary>
    public static async Task<CrudResult<MobilePOFull>> UpdatePOAsync(
        Guid poId, Guid vendorId, DateTime issueDate, DateTime expectedDate,
        List<(string Description, decimal Qty, decimal Cost)> lines,
        MobilePOStatusInt status,
        string? notes = null,
        CancellationToken ct = default)
    {
        if (vendorId == Guid.Empty) return CrudResult<MobilePOFull>.Fail("Fournisseur requis.");
        if (lines == null || lines.Count == 0) return CrudResult<MobilePOFull>.Fail("Au moins une ligne requise.");
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            var lineObjs = new List<object>();
            int idx = 1;
            foreach (var (desc, qty, cost) in lines)
                lineObjs.Add(new
                {
                    lineNumber = idx++,
                    description = desc ?? "",
                    quantity = qty,
                    unitCost = cost,
                });
            var body = new
            {
                id = poId,
                vendorId,
                issueDate = issueDate.Date,
                expectedDate = expectedDate.Date,
                currency = "CAD",
                status = (int)status,
                notes,
                lines = lineObjs,
            };
            using var resp = await http.PutAsJsonAsync($"{Base()}/api/tenant/purchase-orders/{poId}", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobilePOFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Modification échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobilePOFull>.Ok(ParsePO(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobilePOFull>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// As with the other deletes, only the status code is checked and the body is left unread.
    /// </summary>
    public static async Task<CrudResult<bool>> DeletePOAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.DeleteAsync($"{Base()}/api/tenant/purchase-orders/{id}", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Suppression échouée ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex) { return CrudResult<bool>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>Convert a PO into a VendorBill, returning the new vendor-bill DTO.</summary>
    public static async Task<CrudResult<MobileVendorBillFull>> ConvertPOToBillAsync(Guid poId, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // The conversion is triggered with an empty POST, and only the new bill's id is taken
            // from the reply.
            using var resp = await http.PostAsync($"{Base()}/api/tenant/purchase-orders/{poId}/convert", null, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileVendorBillFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Conversion échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var billId = doc.RootElement.GetProperty("id").GetGuid();
            // The bill is fetched in a second request through MobileVendorClient. If that request
            // fails, the conversion has still taken place on the server.
            return await MobileVendorClient.GetVendorBillAsync(billId, ct);
        }
        catch (Exception ex) { return CrudResult<MobileVendorBillFull>.Fail("Réseau : " + ex.Message); }
    }

    // ---------- Products catalog ----------

    public static async Task<List<MobileProduct>> ListProductsAsync(CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync(Base() + "/api/tenant/products", ct);
            if (!resp.IsSuccessStatusCode) return new List<MobileProduct>();
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var list = new List<MobileProduct>();
            // Each element goes through ParseProduct, which throws when id is missing. That
            // exception is neither HttpRequestException nor TaskCanceledException, so the filter
            // below returns an empty list for it.
            foreach (var p in doc.RootElement.EnumerateArray())
                list.Add(ParseProduct(p));
            return list;
        }
        // An unreachable server is let through, so the cached list loader can fall back to the
        // offline cache; every other failure gives an empty list.
        catch (Exception ex) when (ex is not HttpRequestException and not TaskCanceledException) { return new List<MobileProduct>(); }
    }

    /// <summary>
    /// A null existingId means create: the body carries Guid.Empty as its id and is POSTed to the
    /// collection. A value means update: the body is PUT to that product's URL.
    /// </summary>
    public static async Task<CrudResult<MobileProduct>> CreateOrUpdateProductAsync(
        Guid? existingId,
        string sku, string name, string? description,
        decimal salePrice, decimal costPrice,
        bool trackInventory, decimal quantityOnHand, decimal reorderLevel, string? unit,
        CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // isActive is always sent as true, so saving through this method also marks the
            // product active. Prices and quantities are sent as given, without range checks.
            var body = new
            {
                id = existingId ?? Guid.Empty,
                sku,
                name,
                description,
                salePrice,
                costPrice,
                trackInventory,
                quantityOnHand,
                reorderLevel,
                unit,
                isActive = true,
            };
            HttpResponseMessage resp;
            if (existingId.HasValue)
                resp = await http.PutAsJsonAsync($"{Base()}/api/tenant/products/{existingId}", body, ct);
            else
                resp = await http.PostAsJsonAsync(Base() + "/api/tenant/products", body, ct);
            // Both verbs share one error path; a failed save with no error field gives, for
            // example, Sauvegarde échouée (409).
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileProduct>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Sauvegarde échouée ({(int)resp.StatusCode}).");
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            // The created or updated product is read back from the reply through ParseProduct.
            return CrudResult<MobileProduct>.Ok(ParseProduct(doc.RootElement));
        }
        catch (Exception ex) { return CrudResult<MobileProduct>.Fail("Réseau : " + ex.Message); }
    }

    /// <summary>
    /// Removes a product by id; like the other deletes, it checks only the status code.
    /// </summary>
    public static async Task<CrudResult<bool>> DeleteProductAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http(); http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.DeleteAsync($"{Base()}/api/tenant/products/{id}", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Suppression échouée ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex) { return CrudResult<bool>.Fail("Réseau : " + ex.Message); }
    }

    // ---------- Helpers ----------

    private static MobileQuoteFull ParseQuote(JsonElement q)
    {
        // Serves GetQuoteAsync, CreateQuoteAsync and UpdateQuoteAsync. Top-level fields go through
        // the tolerant s and d helpers, so a missing or null subtotal reads as 0 and a missing
        // currency as CAD.
        int statusInt = q.TryGetProperty("status", out var sp) && sp.ValueKind == JsonValueKind.Number ? sp.GetInt32() : 0;
        Guid customerId = q.TryGetProperty("customerId", out var gidP) ? gidP.GetGuid() : Guid.Empty;
        string customerName = "";
        if (q.TryGetProperty("customer", out var cp) && cp.ValueKind == JsonValueKind.Object
            && cp.TryGetProperty("name", out var nm)) customerName = nm.GetString() ?? "";
        var lines = new List<MobileQuoteLineDto>();
        // Lines are read only when lines is an array; otherwise the quote comes back with an empty
        // list. Inside each line the getters check that a field is present but not its value kind,
        // so a field present as null throws and the caller reports it as a Réseau failure.
        if (q.TryGetProperty("lines", out var linesP) && linesP.ValueKind == JsonValueKind.Array)
        {
            foreach (var l in linesP.EnumerateArray())
                lines.Add(new MobileQuoteLineDto(
                    l.TryGetProperty("id", out var linIdP) ? linIdP.GetGuid() : Guid.Empty,
                    l.TryGetProperty("lineNumber", out var ln) ? ln.GetInt32() : 0,
                    l.TryGetProperty("description", out var dn) ? (dn.GetString() ?? "") : "",
                    l.TryGetProperty("quantity", out var qn) ? qn.GetDecimal() : 0m,
                    l.TryGetProperty("unitPrice", out var pr) ? pr.GetDecimal() : 0m,
                    l.TryGetProperty("lineTotal", out var tot) ? tot.GetDecimal() : 0m));
        }
        Guid? convertedInvoiceId = null;
        // Only a string value is read, so a null convertedInvoiceId leaves the field null, while a
        // string that is not a GUID throws.
        if (q.TryGetProperty("convertedInvoiceId", out var cidP) && cidP.ValueKind == JsonValueKind.String)
            convertedInvoiceId = cidP.GetGuid();
        return new MobileQuoteFull(
            q.GetProperty("id").GetGuid(),
            s(q, "number") ?? "",
            customerId,
            customerName,
            q.TryGetProperty("issueDate", out var isP) ? isP.GetDateTime() : DateTime.Today,
            q.TryGetProperty("expiryDate", out var exP) ? exP.GetDateTime() : DateTime.Today.AddDays(30),
            s(q, "currency") ?? "CAD",
            d(q, "subtotal"),
            d(q, "taxTotal"),
            d(q, "total"),
            statusInt,
            statusInt >= 0 && statusInt < QuoteStatusFr.Length ? QuoteStatusFr[statusInt] : "?",
            s(q, "notes"),
            s(q, "terms"),
            convertedInvoiceId,
            lines);
    }

    private static MobilePOFull ParsePO(JsonElement p)
    {
        // Mirrors ParseQuote with vendor fields, unitCost lines, a 14-day expectedDate default,
        // and no terms or converted-document id.
        int statusInt = p.TryGetProperty("status", out var sp) && sp.ValueKind == JsonValueKind.Number ? sp.GetInt32() : 0;
        Guid vendorId = p.TryGetProperty("vendorId", out var vIdP) ? vIdP.GetGuid() : Guid.Empty;
        string vendorName = "";
        if (p.TryGetProperty("vendor", out var vendP) && vendP.ValueKind == JsonValueKind.Object
            && vendP.TryGetProperty("name", out var vn)) vendorName = vn.GetString() ?? "";
        var lines = new List<MobilePOLineDto>();
        if (p.TryGetProperty("lines", out var linesP) && linesP.ValueKind == JsonValueKind.Array)
        {
            foreach (var l in linesP.EnumerateArray())
                lines.Add(new MobilePOLineDto(
                    l.TryGetProperty("id", out var linIdP) ? linIdP.GetGuid() : Guid.Empty,
                    l.TryGetProperty("lineNumber", out var ln) ? ln.GetInt32() : 0,
                    l.TryGetProperty("description", out var dn) ? (dn.GetString() ?? "") : "",
                    l.TryGetProperty("quantity", out var qn) ? qn.GetDecimal() : 0m,
                    l.TryGetProperty("unitCost", out var uc) ? uc.GetDecimal() : 0m,
                    l.TryGetProperty("lineTotal", out var tot) ? tot.GetDecimal() : 0m));
        }
        return new MobilePOFull(
            p.GetProperty("id").GetGuid(),
            s(p, "number") ?? "",
            vendorId,
            vendorName,
            p.TryGetProperty("issueDate", out var isP) ? isP.GetDateTime() : DateTime.Today,
            p.TryGetProperty("expectedDate", out var exP) ? exP.GetDateTime() : DateTime.Today.AddDays(14),
            s(p, "currency") ?? "CAD",
            d(p, "subtotal"),
            d(p, "taxTotal"),
            d(p, "total"),
            statusInt,
            statusInt >= 0 && statusInt < POStatusFr.Length ? POStatusFr[statusInt] : "?",
            s(p, "notes"),
            lines);
    }

    /// <summary>
    /// trackInventory defaults to false and isActive to true when either is absent or not a
    /// boolean. sku and name become empty text, while description and unit stay null.
    /// </summary>
    private static MobileProduct ParseProduct(JsonElement p)
        => new(
            p.GetProperty("id").GetGuid(),
            s(p, "sku") ?? "",
            s(p, "name") ?? "",
            s(p, "description"),
            d(p, "salePrice"),
            d(p, "costPrice"),
            b(p, "trackInventory"),
            d(p, "quantityOnHand"),
            d(p, "reorderLevel"),
            s(p, "unit"),
            b(p, "isActive", defaultValue: true));

    /// <summary>
    /// Returns null unless the property exists and is a JSON string, so a number such as 42 under
    /// number gives null, which callers then replace with empty text.
    /// </summary>
    private static string? s(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// Reads only JSON numbers; a quoted "12.50", null, or an absent property gives 0m. A zero
    /// total can therefore mean either a real zero or an unreadable value.
    /// </summary>
    private static decimal d(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;

    /// <summary>
    /// Accepts only the true or false literals; the string "true" or the number 1 gives
    /// defaultValue.
    /// </summary>
    private static bool b(JsonElement e, string name, bool defaultValue = false)
        => e.TryGetProperty(name, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)
            ? v.GetBoolean() : defaultValue;

    /// <summary>
    /// Called only after a non-success status. It reads the body once and returns the error text
    /// when the root is an object with a string error field; for example, {"error":"x"} gives x.
    /// </summary>
    private static async Task<string?> TryReadErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        try
        {
            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            // A non-JSON body, such as an HTML error page, makes ParseAsync throw, and a
            // non-object root makes TryGetProperty throw. Both reach the catch and return null,
            // which sends the caller to its status-code message.
            return doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String
                ? e.GetString() : null;
        }
        catch { return null; }
    }
}
