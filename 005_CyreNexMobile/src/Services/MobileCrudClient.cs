/*
 * Wraps the tenant REST endpoints for customers, invoices and invoice payments in static async
 * calls that report their outcome as a CrudResult carrying either the parsed record or a French
 * error message. Each public method builds its own short-lived HttpClient and attaches the bearer
 * token read from MobileApiClient at call time. It sends or receives JSON and passes the response
 * root to ParseCustomer, ParseInvoice or ParsePayment to build the mobile records. Unsuccessful
 * status codes become failure messages, preferring the API's "error" text found by
 * TryReadErrorAsync over a generic message with the numeric status. Nothing is cached between
 * calls; the token and base URL are read again on every request.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using CyreNex.Mobile;   // MobileApiClient

namespace CyreNex.Mobile.Services;

/// <summary>
/// Client CRUD mobile : Customers + Invoices en read/write full-fields, plus encaissements.
/// Distinct du MobileApiClient qui n'a que des vues résumées pour lists.
/// </summary>
public static class MobileCrudClient
{
    /// <summary>
    /// A new client with a 60-second timeout is made for each call and disposed by the caller's
    /// using, so headers set on one request never leak into another.
    /// </summary>
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(60));

    /// <summary>
    /// Read on every call, so a base URL set on MobileApiClient after startup takes effect
    /// immediately; when it is null, the fixed fallback host is used.
    /// </summary>
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.billing.example";

    private static AuthenticationHeaderValue? AuthHeader()
    {
        // Returns null when there is no session, so requests then go out with no Authorization
        // header at all rather than with an empty bearer value.
        if (!MobileApiClient.IsAuthenticated || MobileApiClient.Token is null) return null;
        return new AuthenticationHeaderValue("Bearer", MobileApiClient.Token);
    }

    /// <summary>
    /// Maps the numeric payment method to its French label; 1 to 6 and 99 are known, so 7 or 0 both
    /// give "?".
    /// </summary>
    private static string MethodLabel(int m) => m switch
    {
        1 => "Comptant",
        2 => "Chèque",
        3 => "Virement Interac",
        4 => "Virement bancaire",
        5 => "Carte crédit",
        6 => "Carte débit",
        99 => "Autre",
        _ => "?",
    };

    // ════════════════════════════════════════════════════════════
    // CUSTOMERS
    // ════════════════════════════════════════════════════════════

    public static async Task<CrudResult<MobileCustomerFull>>
        GetCustomerAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http();
        // Set on the per-call client's default headers, which is why every method builds its
        // client before creating the request.
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/customers/{id}", ct);
            // A 404 is checked before the general success test so a missing customer gets its own
            // message; other error codes only report the number, without reading the body.
            if (resp.StatusCode == System.Net.HttpStatusCode.NotFound)
                return CrudResult<MobileCustomerFull>.Fail("Client introuvable.");
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileCustomerFull>.Fail($"Erreur serveur ({(int)resp.StatusCode}).");

            // The body is parsed from a stream into a JsonDocument, and the root is handed to
            // ParseCustomer before the document is disposed at the end of the block.
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileCustomerFull>.Ok(ParseCustomer(doc.RootElement));
        }
        catch (Exception ex)
        {
            // The catch takes every exception, including cancellation through ct, timeouts and
            // JSON or parse errors from ParseCustomer, and turns it into a failed result instead
            // of rethrowing.
            return CrudResult<MobileCustomerFull>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>
    /// Only name is required; every other field is optional, with defaults of a zero credit limit
    /// and 30-day payment terms.
    /// </summary>
    public static async Task<CrudResult<MobileCustomerFull>> CreateCustomerAsync(
        string name, string? email, string? phone, string? mobile, string? city,
        string? legalName = null, string? addressLine1 = null,
        string? province = null, string? postalCode = null,
        string? taxNumber = null, string? notes = null, string? contactName = null,
        decimal creditLimit = 0m, int paymentTermsDays = 30,
        CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Anonymous object serialized as camelCase JSON; country and currency are always sent
            // as CA and CAD, and a new customer is always created active.
            var body = new
            {
                name = name,
                legalName = legalName,
                email = email, phone = phone, mobile = mobile,
                addressLine1 = addressLine1,
                city = city, province = province, postalCode = postalCode,
                country = "CA", currency = "CAD",
                taxNumber = taxNumber,
                notes = notes, contactName = contactName,
                creditLimit = creditLimit, paymentTermsDays = paymentTermsDays,
                isActive = true,
            };
            using var resp = await http.PostAsJsonAsync(Base() + "/api/tenant/customers", body, ct);
            // The API's own "error" text wins; if the body has none or cannot be parsed, the
            // status-code message is used, e.g. "Création échouée (400)."
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileCustomerFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Création échouée ({(int)resp.StatusCode}).");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileCustomerFull>.Ok(ParseCustomer(doc.RootElement));
        }
        catch (Exception ex)
        {
            return CrudResult<MobileCustomerFull>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>
    /// Sends the whole record, not just the changed fields; the URL uses the id parameter while the
    /// body carries updated.Id.
    /// </summary>
    public static async Task<CrudResult<MobileCustomerFull>> UpdateCustomerAsync(
        Guid id, MobileCustomerFull updated, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Country and currency are forced back to CA and CAD on every update, whatever the
            // record held.
            var body = new
            {
                id = updated.Id,
                number = updated.Number,
                name = updated.Name,
                legalName = updated.LegalName,
                email = updated.Email, phone = updated.Phone, mobile = updated.Mobile,
                addressLine1 = updated.AddressLine1,
                city = updated.City, province = updated.Province, postalCode = updated.PostalCode,
                country = "CA", currency = "CAD",
                taxNumber = updated.TaxNumber,
                notes = updated.Notes, contactName = updated.ContactName,
                creditLimit = updated.CreditLimit,
                paymentTermsDays = updated.PaymentTermsDays,
                isActive = updated.IsActive,
            };
            // The server's reply, not the local record, is parsed and returned, so the caller sees
            // any values the server changed.
            using var resp = await http.PutAsJsonAsync($"{Base()}/api/tenant/customers/{id}", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileCustomerFull>.Fail(await TryReadErrorAsync(resp, ct)
                    ?? $"Modification échouée ({(int)resp.StatusCode}).");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileCustomerFull>.Ok(ParseCustomer(doc.RootElement));
        }
        catch (Exception ex)
        {
            return CrudResult<MobileCustomerFull>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>
    /// Success carries only true; a failure status reads the API error text the same way as create
    /// and update.
    /// </summary>
    public static async Task<CrudResult<bool>> DeleteCustomerAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // No response body is read on success, so the call succeeds on any 2xx status whatever
            // content comes back.
            using var resp = await http.DeleteAsync($"{Base()}/api/tenant/customers/{id}", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Suppression échouée ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return CrudResult<bool>.Fail("Réseau : " + ex.Message);
        }
    }

    // ════════════════════════════════════════════════════════════
    // INVOICES
    // ════════════════════════════════════════════════════════════

    public static async Task<CrudResult<MobileInvoiceFull>> GetInvoiceAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.GetAsync($"{Base()}/api/tenant/invoices/{id}", ct);
            // Same 404 handling as GetCustomerAsync, but for an invoice.
            if (resp.StatusCode == System.Net.HttpStatusCode.NotFound)
                return CrudResult<MobileInvoiceFull>.Fail("Facture introuvable.");
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileInvoiceFull>.Fail($"Erreur serveur ({(int)resp.StatusCode}).");

            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileInvoiceFull>.Ok(ParseInvoice(doc.RootElement));
        }
        catch (Exception ex)
        {
            return CrudResult<MobileInvoiceFull>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>
    /// POST /api/tenant/invoices avec lignes et taxe paramétrable.
    /// </summary>
    public static async Task<CrudResult<MobileInvoiceFull>> CreateInvoiceAsync(
        Guid customerId, DateTime issueDate, DateTime dueDate,
        List<(string description, decimal quantity, decimal unitPrice)> lines,
        MobileInvoiceStatusInt status = MobileInvoiceStatusInt.Sent,
        string? notes = null, string? terms = null,
        bool applyQcTaxes = false, // si true : ajoute TPS 5% + TVQ 9,975% côté mobile
        CancellationToken ct = default)
    {
        // Both checks run before any client is made, so an empty customer or an empty line list
        // fails without a network call.
        if (customerId == Guid.Empty) return CrudResult<MobileInvoiceFull>.Fail("Client requis.");
        if (lines is null || lines.Count == 0) return CrudResult<MobileInvoiceFull>.Fail("Au moins une ligne est requise.");

        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Lines are numbered from 1 in the order of the list, so the caller's order becomes
            // the invoice order.
            var bodyLines = new List<object>();
            int ln = 1;
            foreach (var (desc, qty, unitPrice) in lines)
            {
                // The subtotal is rounded to cents with Math.Round's default banker's rounding,
                // e.g. 1.5 × 10.03 = 15.045 becomes 15.04, not 15.05.
                var sub = Math.Round(qty * unitPrice, 2);
                // The combined rate is applied to the rounded subtotal, e.g. 3 × 19.99 = 59.97,
                // then 59.97 × 0.14975 = 8.9805075, which rounds to 8.98; without the flag the
                // line tax is 0.
                var tax = applyQcTaxes ? Math.Round(sub * 0.14975m, 2) : 0m;
                // Discount is always 0, and product, tax code and account are sent as null, so
                // only description, quantity and price come from the caller; a null description is
                // sent as an empty string.
                bodyLines.Add(new
                {
                    lineNumber = ln++,
                    description = desc ?? "",
                    quantity = qty,
                    unitPrice = unitPrice,
                    discount = 0m,
                    lineSubtotal = sub,
                    lineTax = tax,
                    productId = (Guid?)null,
                    taxCodeId = (Guid?)null,
                    accountId = (Guid?)null,
                });
            }

            // Dates are cut to their date part so the time of day is never sent, and the status
            // enum is sent as its integer value.
            var body = new
            {
                customerId = customerId,
                issueDate = issueDate.Date,
                dueDate = dueDate.Date,
                currency = "CAD",
                status = (int)status,
                notes = notes,
                terms = terms,
                lines = bodyLines,
            };

            using var resp = await http.PostAsJsonAsync(Base() + "/api/tenant/invoices", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileInvoiceFull>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Création échouée ({(int)resp.StatusCode}).");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            // Header totals are not computed here; they come from the server's reply through
            // ParseInvoice.
            return CrudResult<MobileInvoiceFull>.Ok(ParseInvoice(doc.RootElement));
        }
        catch (Exception ex)
        {
            return CrudResult<MobileInvoiceFull>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>PUT /api/tenant/invoices/{id} — update header + replace lines.</summary>
    public static async Task<CrudResult<MobileInvoiceFull>> UpdateInvoiceAsync(
        Guid invoiceId, Guid customerId, DateTime issueDate, DateTime dueDate,
        List<(string description, decimal quantity, decimal unitPrice)> lines,
        MobileInvoiceStatusInt status,
        string? notes = null, string? terms = null, bool applyQcTaxes = false,
        CancellationToken ct = default)
    {
        // Same guards as CreateInvoiceAsync, checked before any request is made.
        if (customerId == Guid.Empty) return CrudResult<MobileInvoiceFull>.Fail("Client requis.");
        if (lines is null || lines.Count == 0) return CrudResult<MobileInvoiceFull>.Fail("Au moins une ligne est requise.");

        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Line building matches CreateInvoiceAsync exactly; the whole list is sent on each
            // update, renumbered from 1.
            var bodyLines = new List<object>();
            int ln = 1;
            foreach (var (desc, qty, unitPrice) in lines)
            {
                var sub = Math.Round(qty * unitPrice, 2);
                var tax = applyQcTaxes ? Math.Round(sub * 0.14975m, 2) : 0m;
                bodyLines.Add(new
                {
                    lineNumber = ln++,
                    description = desc ?? "",
                    quantity = qty,
                    unitPrice = unitPrice,
                    discount = 0m,
                    lineSubtotal = sub,
                    lineTax = tax,
                    productId = (Guid?)null,
                    taxCodeId = (Guid?)null,
                    accountId = (Guid?)null,
                });
            }

            // Unlike create, status has no default here, and the body repeats the invoice id that
            // is also used in the URL.
            var body = new
            {
                id = invoiceId,
                customerId = customerId,
                issueDate = issueDate.Date,
                dueDate = dueDate.Date,
                currency = "CAD",
                status = (int)status,
                notes = notes,
                terms = terms,
                lines = bodyLines,
            };

            using var resp = await http.PutAsJsonAsync($"{Base()}/api/tenant/invoices/{invoiceId}", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileInvoiceFull>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Modification échouée ({(int)resp.StatusCode}).");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileInvoiceFull>.Ok(ParseInvoice(doc.RootElement));
        }
        catch (Exception ex)
        {
            return CrudResult<MobileInvoiceFull>.Fail("Réseau : " + ex.Message);
        }
    }

    public static async Task<CrudResult<bool>> DeleteInvoiceAsync(Guid id, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var resp = await http.DeleteAsync($"{Base()}/api/tenant/invoices/{id}", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<bool>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Suppression échouée ({(int)resp.StatusCode}).");
            return CrudResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return CrudResult<bool>.Fail("Réseau : " + ex.Message);
        }
    }

    // ════════════════════════════════════════════════════════════
    // INVOICE PAYMENTS  (encaissements + lien Stripe public)
    // ════════════════════════════════════════════════════════════

    /// <summary>GET /api/tenant/invoices/{id}/payments — historique des encaissements.</summary>
    public static async Task<CrudResult<List<MobileInvoicePaymentDto>>>
        ListInvoicePaymentsAsync(Guid invoiceId, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // Errors on this read report only the status code, without trying the API's error
            // text.
            using var resp = await http.GetAsync($"{Base()}/api/tenant/invoices/{invoiceId}/payments", ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<List<MobileInvoicePaymentDto>>.Fail($"Erreur serveur ({(int)resp.StatusCode}).");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var list = new List<MobileInvoicePaymentDto>();
            // The root must be a JSON array; any other shape throws and ends in the catch, while
            // an empty array gives a successful empty list.
            foreach (var p in doc.RootElement.EnumerateArray())
                list.Add(ParsePayment(p));
            return CrudResult<List<MobileInvoicePaymentDto>>.Ok(list);
        }
        catch (Exception ex)
        {
            return CrudResult<List<MobileInvoicePaymentDto>>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>POST /api/tenant/invoices/{id}/payments — encaisse un paiement.</summary>
    public static async Task<CrudResult<MobileInvoicePaymentDto>> RecordInvoicePaymentAsync(
        Guid invoiceId, decimal amount, MobilePaymentMethodInt method,
        DateTime? paymentDate = null, string? reference = null, string? notes = null,
        CancellationToken ct = default)
    {
        // Zero and negative amounts are refused before any request is made.
        if (amount <= 0) return CrudResult<MobileInvoicePaymentDto>.Fail("Le montant doit être supérieur à zéro.");
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // When no date is given, today's date is used, and any time of day is removed.
            var body = new
            {
                paymentDate = (paymentDate ?? DateTime.Today).Date,
                amount = amount,
                method = (int)method,
                reference = reference,
                notes = notes,
            };
            using var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/invoices/{invoiceId}/payments", body, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<MobileInvoicePaymentDto>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Encaissement échoué ({(int)resp.StatusCode}).");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            return CrudResult<MobileInvoicePaymentDto>.Ok(ParsePayment(doc.RootElement));
        }
        catch (Exception ex)
        {
            return CrudResult<MobileInvoicePaymentDto>.Fail("Réseau : " + ex.Message);
        }
    }

    /// <summary>POST /api/tenant/invoices/{id}/payment-link — crée le lien Stripe public, retourne son URL.</summary>
    public static async Task<CrudResult<string>> CreateInvoicePaymentLinkAsync(
        Guid invoiceId, CancellationToken ct = default)
    {
        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            // The POST has no body; the invoice is named only by the URL.
            using var resp = await http.PostAsync($"{Base()}/api/tenant/invoices/{invoiceId}/payment-link", null, ct);
            if (!resp.IsSuccessStatusCode)
                return CrudResult<string>.Fail(await TryReadErrorAsync(resp, ct) ?? $"Création lien échouée ({(int)resp.StatusCode}). Stripe est-il configuré pour ce tenant ?");
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            var root = doc.RootElement;
            string? url = null;
            // Three property names are tried in order and the first one holding a string wins, so
            // a "url" that is an empty string stops the search and the call then fails.
            if (root.TryGetProperty("url", out var u) && u.ValueKind == JsonValueKind.String) url = u.GetString();
            else if (root.TryGetProperty("paymentLinkUrl", out var p) && p.ValueKind == JsonValueKind.String) url = p.GetString();
            else if (root.TryGetProperty("link", out var l) && l.ValueKind == JsonValueKind.String) url = l.GetString();
            // A missing or empty URL becomes a failure even though the HTTP call succeeded.
            return string.IsNullOrEmpty(url) ? CrudResult<string>.Fail("URL Stripe non retournée par l'API.") : CrudResult<string>.Ok(url);
        }
        catch (Exception ex)
        {
            return CrudResult<string>.Fail("Réseau : " + ex.Message);
        }
    }

    // ════════════════════════════════════════════════════════════
    // PARSERS
    // ════════════════════════════════════════════════════════════

    private static readonly string[] StatusFr = { "Brouillon", "Envoyée", "Partielle", "Payée", "En retard", "Annulée" };
    private static readonly string[] MethodFr = { "?", "Comptant", "Chèque", "Virement Interac", "Virement bancaire", "Carte crédit", "Carte débit" };

    /// <summary>
    /// Builds a customer record from one JSON object; only id is required, and a missing id makes
    /// GetProperty throw, so the calling method returns a "Réseau" failure.
    /// </summary>
    private static MobileCustomerFull ParseCustomer(JsonElement c)
    {
        // Each helper checks the JSON kind first, so a null or wrong-typed value falls back to the
        // default instead of throwing.
        string? S(string n) => c.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        decimal D(string n) => c.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
        // A caller-supplied default lets paymentTermsDays fall back to 30 rather than 0 when it is
        // absent.
        int I(string n, int def = 0) => c.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : def;
        // Missing isActive defaults to true, so a customer is treated as active unless the API
        // says otherwise.
        bool B(string n, bool def = true) => c.TryGetProperty(n, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : def;

        return new MobileCustomerFull(
            Id: c.GetProperty("id").GetGuid(),
            Number: S("number") ?? "",
            Name: S("name") ?? "",
            LegalName: S("legalName"),
            Email: S("email"),
            Phone: S("phone"),
            Mobile: S("mobile"),
            AddressLine1: S("addressLine1"),
            City: S("city"),
            Province: S("province"),
            PostalCode: S("postalCode"),
            TaxNumber: S("taxNumber"),
            Notes: S("notes"),
            ContactName: S("contactName"),
            CreditLimit: D("creditLimit"),
            PaymentTermsDays: I("paymentTermsDays", 30),
            IsActive: B("isActive"));
    }

    /// <summary>
    /// Builds an invoice record from the API's JSON; header fields read with S and D tolerate
    /// missing or wrong-typed values, while line fields below are read without a kind check.
    /// </summary>
    private static MobileInvoiceFull ParseInvoice(JsonElement i)
    {
        string? S(string n) => i.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        decimal D(string n) => i.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;

        // A missing or non-numeric status becomes 0, which shows as "Brouillon" through StatusFr.
        var sVal = i.TryGetProperty("status", out var sEl) && sEl.ValueKind == JsonValueKind.Number
            ? sEl.GetInt32() : 0;

        Guid customerId = Guid.Empty;
        string custName = "";
        // Guid.Parse throws on a string that is not a GUID, which ends in the calling method's
        // catch.
        if (i.TryGetProperty("customerId", out var cidEl) && cidEl.ValueKind == JsonValueKind.String)
            customerId = Guid.Parse(cidEl.GetString()!);
        if (i.TryGetProperty("customer", out var cust) && cust.ValueKind == JsonValueKind.Object)
        {
            // The nested customer id is used only when no top-level customerId was found, and the
            // display name comes only from the nested object, e.g.
            // {"customer":{"id":…,"name":"A"}} gives that id and "A".
            if (customerId == Guid.Empty && cust.TryGetProperty("id", out var cId)) customerId = cId.GetGuid();
            if (cust.TryGetProperty("name", out var cn)) custName = cn.GetString() ?? "";
        }

        var lines = new List<MobileInvoiceLineDto>();
        // Lines are read only when "lines" is an array; otherwise the invoice has an empty list.
        // Absent line fields default to empty GUID, 0 or "", but a present value of the wrong JSON
        // kind throws.
        if (i.TryGetProperty("lines", out var linesEl) && linesEl.ValueKind == JsonValueKind.Array)
        {
            foreach (var l in linesEl.EnumerateArray())
            {
                lines.Add(new MobileInvoiceLineDto(
                    Id: l.TryGetProperty("id", out var lid) ? lid.GetGuid() : Guid.Empty,
                    LineNumber: l.TryGetProperty("lineNumber", out var lnEl) ? lnEl.GetInt32() : 0,
                    Description: l.TryGetProperty("description", out var dEl) ? (dEl.GetString() ?? "") : "",
                    Quantity: l.TryGetProperty("quantity", out var qEl) ? qEl.GetDecimal() : 0m,
                    UnitPrice: l.TryGetProperty("unitPrice", out var upEl) ? upEl.GetDecimal() : 0m,
                    Discount: l.TryGetProperty("discount", out var dEl2) ? dEl2.GetDecimal() : 0m,
                    LineSubtotal: l.TryGetProperty("lineSubtotal", out var tEl) ? tEl.GetDecimal() : 0m,
                    LineTax: l.TryGetProperty("lineTax", out var txEl) ? txEl.GetDecimal() : 0m,
                    LineTotal: l.TryGetProperty("lineTotal", out var ltEl) ? ltEl.GetDecimal() : 0m));
            }
        }

        // Balance is not read from the API but derived locally, e.g. total 114.98 with 50.00 paid
        // gives a balance of 64.98.
        var total = D("total");
        var paid = D("amountPaid");

        // Missing dates fall back to today and today plus 30 days; the status label indexes
        // StatusFr, so 3 gives "Payée" and anything outside 0–5 gives "?".
        return new MobileInvoiceFull(
            Id: i.GetProperty("id").GetGuid(),
            Number: S("number") ?? "",
            CustomerId: customerId,
            CustomerName: custName,
            IssueDate: i.TryGetProperty("issueDate", out var iDate) ? iDate.GetDateTime() : DateTime.Today,
            DueDate: i.TryGetProperty("dueDate", out var dDate) ? dDate.GetDateTime() : DateTime.Today.AddDays(30),
            Currency: S("currency") ?? "CAD",
            Subtotal: D("subtotal"),
            TaxTotal: D("taxTotal"),
            Total: total,
            AmountPaid: paid,
            Balance: total - paid,
            Status: sVal,
            StatusLabel: sVal >= 0 && sVal < StatusFr.Length ? StatusFr[sVal] : "?",
            Notes: S("notes"),
            Terms: S("terms"),
            Lines: lines);
    }

    private static MobileInvoicePaymentDto? _unused;

    /// <summary>
    /// Builds one payment record; id is required, and the other fields default to empty GUID,
    /// today, 0 or null when absent.
    /// </summary>
    private static MobileInvoicePaymentDto ParsePayment(JsonElement p)
    {
        int MethodVal()
        {
            // Seule une valeur numérique est reconnue ; sinon 0.
            if (p.TryGetProperty("method", out var m) && m.ValueKind == JsonValueKind.Number) return m.GetInt32();
            return 0;
        }
        // The method number is read once and used for both the stored value and its label, so for
        // example 99 gives "Autre".
        var paymentMethod = MethodVal();
        return new MobileInvoicePaymentDto(
            Id: p.GetProperty("id").GetGuid(),
            InvoiceId: p.TryGetProperty("invoiceId", out var iid) ? iid.GetGuid() : Guid.Empty,
            PaymentDate: p.TryGetProperty("paymentDate", out var d) ? d.GetDateTime() : DateTime.Today,
            Amount: p.TryGetProperty("amount", out var a) ? a.GetDecimal() : 0m,
            Method: paymentMethod,
            MethodLabel: MethodLabel(paymentMethod),
            Reference: p.TryGetProperty("reference", out var r) && r.ValueKind == JsonValueKind.String ? r.GetString() : null,
            Notes: p.TryGetProperty("notes", out var nt) && nt.ValueKind == JsonValueKind.String ? nt.GetString() : null);
    }

    /// <summary>Lit le message d'erreur côté API (propriété JSON « error »).</summary>
    private static async Task<string?> TryReadErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        // Reads the failed response body looking for a string "error" property; a non-JSON or
        // empty body, or any read error, is swallowed.
        try
        {
            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            if (doc.RootElement.TryGetProperty("error", out var err) && err.ValueKind == JsonValueKind.String)
                return err.GetString();
        }
        catch { }
        // Null tells the caller to fall back to its own status-code message through the ??
        // operator.
        return null;
    }
}
