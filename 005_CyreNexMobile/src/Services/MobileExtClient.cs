/*
 * Fetches tenant customers and invoices and exchanges assistant chat messages over HTTP, turning
 * the JSON replies into mobile records. Each public method builds its own client with a 120-second
 * timeout. It attaches a bearer token taken from MobileApiClient's shared sign-in state and
 * targets MobileApiClient.BaseUrl or a fallback host. Errors raised while sending or parsing are
 * swallowed, so callers get an empty list, or null for chat.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services
{
    /// <summary>Extended mobile API: customers, invoices, assistant chat.</summary>
    public static class MobileExtClient
    {
        private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(120));
        /// <summary>
        /// Falls back to a fixed host when no base URL has been set.
        /// </summary>
        private static string Base() => MobileApiClient.BaseUrl ?? "https://api.anvilworks.example";
        private static AuthenticationHeaderValue? AuthHeader()
        {
            // Returning null clears the Authorization header, so requests go out without a token
            // when not signed in or when the token is missing.
            if (!MobileApiClient.IsAuthenticated || MobileApiClient.Token == null) return null;
            return new AuthenticationHeaderValue("Bearer", MobileApiClient.Token);
        }

        public static async Task<List<MobileCustomer>> ListCustomersAsync()
        {
            using var http = Http();
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            try
            {
                using var resp = await http.GetAsync($"{Base()}/api/tenant/customers");
                // A non-success status gives an empty list, the same result as a parse failure, so
                // callers cannot tell an error from having no customers.
                if (!resp.IsSuccessStatusCode) return new();
                using var s = await resp.Content.ReadAsStreamAsync();
                using var doc = await JsonDocument.ParseAsync(s);
                var list = new List<MobileCustomer>();
                // Expects a top-level JSON array in which id and name are required: a record
                // missing either throws, and the catch discards the whole list. Email, phone and
                // city become null unless they are present as strings.
                foreach (var c in doc.RootElement.EnumerateArray())
                    list.Add(new MobileCustomer(
                        c.GetProperty("id").GetGuid(),
                        c.GetProperty("name").GetString() ?? "",
                        c.TryGetProperty("email", out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null,
                        c.TryGetProperty("phone", out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null,
                        c.TryGetProperty("city", out var cy) && cy.ValueKind == JsonValueKind.String ? cy.GetString() : null
                    ));
                return list;
            }
            catch { return new(); }
        }

        public static async Task<List<MobileInvoice>> ListInvoicesAsync()
        {
            using var http = Http();
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            try
            {
                using var resp = await http.GetAsync($"{Base()}/api/tenant/invoices");
                if (!resp.IsSuccessStatusCode) return new();
                using var s = await resp.Content.ReadAsStreamAsync();
                using var doc = await JsonDocument.ParseAsync(s);
                var list = new List<MobileInvoice>();
                // Indexed by the numeric status from the server: 0 gives "Brouillon" and 3 gives
                // "Payee", while anything outside 0 to 5, such as 7 or -1, becomes "?".
                var statusLabels = new[] { "Brouillon", "Envoyee", "Partielle", "Payee", "En retard", "Annulee" };
                foreach (var inv in doc.RootElement.EnumerateArray())
                {
                    var statusInt = inv.GetProperty("status").GetInt32();
                    // The name is empty when customer is absent, is not an object, or has no name.
                    var customerName = inv.TryGetProperty("customer", out var cust) && cust.ValueKind == JsonValueKind.Object
                        ? (cust.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "")
                        : "";
                    var total = inv.GetProperty("total").GetDecimal();
                    // A missing amountPaid counts as zero, and the balance passed on is total
                    // minus paid; for example, total 120.00 with amountPaid 45.50 gives 74.50
                    // outstanding.
                    var paid = inv.TryGetProperty("amountPaid", out var ap) ? ap.GetDecimal() : 0m;
                    list.Add(new MobileInvoice(
                        inv.GetProperty("id").GetGuid(),
                        inv.GetProperty("number").GetString() ?? "",
                        customerName,
                        total,
                        total - paid,
                        statusInt >= 0 && statusInt < statusLabels.Length ? statusLabels[statusInt] : "?",
                        inv.GetProperty("issueDate").GetDateTime()
                    ));
                }
                return list;
            }
            catch { return new(); }
        }

        /// <summary>
        /// Posts the message with an optional conversation id. Returns the server's conversation id
        /// and reply with any executed actions and learned memories, or null on any failure.
        /// </summary>
        public static async Task<ForgeronChatResp?> ForgeronChatAsync(Guid? conversationId, string message)
        {
            using var http = Http();
            http.DefaultRequestHeaders.Authorization = AuthHeader();
            try
            {
                var resp = await http.PostAsJsonAsync($"{Base()}/api/tenant/forgeron/chat",
                    new { conversationId, message });
                if (!resp.IsSuccessStatusCode) return null;
                using var s = await resp.Content.ReadAsStreamAsync();
                using var doc = await JsonDocument.ParseAsync(s);
                var root = doc.RootElement;
                var actions = new List<string>();
                var memories = new List<string>();
                // Each list stays empty when its property is missing or is not an array, and null
                // entries become empty strings.
                if (root.TryGetProperty("actionsExecuted", out var a) && a.ValueKind == JsonValueKind.Array)
                    foreach (var x in a.EnumerateArray()) actions.Add(x.GetString() ?? "");
                if (root.TryGetProperty("memoriesLearned", out var m) && m.ValueKind == JsonValueKind.Array)
                    foreach (var x in m.EnumerateArray()) memories.Add(x.GetString() ?? "");
                // conversationId and reply are required; if either is missing, the exception is
                // caught and null is returned.
                var convId = root.GetProperty("conversationId").GetGuid();
                var reply = root.GetProperty("reply").GetString() ?? "";
                return new ForgeronChatResp(convId, reply, actions, memories);
            }
            catch { return null; }
        }
    }
}
