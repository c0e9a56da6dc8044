using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.N3;

namespace CyreNex.ApiStub;

/// <summary>
/// The computed routes the mobile app (005) calls: document totals and numbers, payments, reports,
/// smart import, marketplace catalogue, the AI stand-ins and the vertical actions. Everything is
/// computed from the stored data; the line and stock math goes through the 001 domain rules.
/// </summary>
public static class MobileRoutes
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public static void MapMobileRoutes(this WebApplication app, StubState state)
    {
        var store = state.Store;

        // Invoices and their payments: InvoicingRoutes.cs.

        // ── Purchase orders ──
        app.MapPost("/api/tenant/purchase-orders", (JsonObject body) =>
        {
            if (ComputeDocument(store, body, "vendors", "vendor", "unitCost", null) is { } error) return Error(error);
            body["number"] = NextNumber(store, "purchase-orders", "BC");
            store.Add("purchase-orders", body);
            return Results.Created($"/api/tenant/purchase-orders/{body["id"]}", body);
        });
        app.MapPut("/api/tenant/purchase-orders/{id:guid}", (Guid id, JsonObject body) =>
        {
            var old = store.Get("purchase-orders", id);
            if (old is null) return Missing();
            body["number"] = old["number"]?.DeepClone();
            if (ComputeDocument(store, body, "vendors", "vendor", "unitCost", null) is { } error) return Error(error);
            store.Replace("purchase-orders", id, body);
            return Results.Ok(body);
        });
        app.MapPost("/api/tenant/purchase-orders/{id:guid}/convert", (Guid id) =>
        {
            var po = store.Get("purchase-orders", id);
            if (po is null) return Missing();
            var bill = new JsonObject
            {
                ["vendorId"] = po["vendorId"]?.DeepClone(),
                ["issueDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                ["dueDate"] = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"),
                ["currency"] = po["currency"]?.DeepClone() ?? "CAD",
                ["status"] = (int)VendorBillStatus.Pending,
                ["taxTotal"] = Dec(po, "taxTotal"),
                ["notes"] = $"Créée depuis le bon d'achat {Str(po, "number")}.",
                ["lines"] = new JsonArray((po["lines"] as JsonArray ?? new JsonArray()).Select(l => (JsonNode?)new JsonObject
                {
                    ["lineNumber"] = l?["lineNumber"]?.DeepClone(),
                    ["description"] = Str(l, "description"),
                    ["quantity"] = Dec(l, "quantity"),
                    ["unitPrice"] = Dec(l, "unitCost"),
                }).ToArray()),
            };
            var billId = AddVendorBill(store, bill);
            // The order is converted once received: it is marked so.
            po["status"] = (int)PurchaseOrderStatus.Received;
            store.Replace("purchase-orders", id, po);
            return Results.Ok(new { id = billId });
        });

        // ── Vendor bills ──
        app.MapPost("/api/tenant/vendor-bills", (JsonObject body, bool? acceptDuplicate, HttpContext c) =>
        {
            if (ComputeDocument(store, body, "vendors", "vendor", "unitPrice", 0m) is { } error) return Error(error);
            if (acceptDuplicate != true && PurchasingRoutes.Doublon(store, body, null) is { } duplicate) return duplicate;
            AddVendorBill(store, body, FinanceRoutes.Caller(c).Email);
            return Results.Created($"/api/tenant/vendor-bills/{body["id"]}", body);
        });
        app.MapPost("/api/tenant/vendor-bills/{id:guid}/payments", (Guid id, JsonObject body) =>
            PurchasingRoutes.Payer(store, id, body));

        // ── Reports ──
        app.MapGet("/api/tenant/reports/monthly-trend", () =>
        {
            var invoices = Billed(store.List("invoices"));
            var bills = store.List("vendor-bills").OfType<JsonObject>().ToList();
            var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-11);
            return Results.Ok(Enumerable.Range(0, 12).Select(i => first.AddMonths(i)).Select(m => new
            {
                month = m.ToString("MMM yyyy", Fr),
                revenue = invoices.Where(x => InMonth(x, m)).Sum(x => Dec(x, "total")),
                expenses = bills.Where(x => InMonth(x, m)).Sum(x => Dec(x, "total")),
            }));
        });
        app.MapGet("/api/tenant/reports/sales-by-product", (DateTime? from, DateTime? to, int? top) =>
        {
            var products = store.List("products").OfType<JsonObject>().ToList();
            var rows = Billed(store.List("invoices"))
                .Where(i => (from is null || DateOf(i, "issueDate") >= from.Value.Date) && (to is null || DateOf(i, "issueDate") < to.Value.Date.AddDays(1)))
                .SelectMany(i => (i["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                .GroupBy(l => Str(l, "description").Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => new
                {
                    sku = Str(products.FirstOrDefault(p => string.Equals(Str(p, "name"), g.Key, StringComparison.OrdinalIgnoreCase)), "sku"),
                    name = g.Key,
                    quantity = g.Sum(l => Dec(l, "quantity")),
                    revenue = g.Sum(l => Dec(l, "lineSubtotal")),
                })
                .OrderByDescending(r => r.revenue)
                .Take(top ?? int.MaxValue);
            return Results.Ok(new { rows });
        });
        app.MapGet("/api/tenant/reports/low-stock", () =>
        {
            // A tracked product is low when the domain's replenishment rule suggests an order for it.
            var rows = store.List("products").OfType<JsonObject>()
                .Where(p => p["trackInventory"]?.GetValue<bool>() == true)
                .Where(LowStock)
                .Select(p => new { sku = Str(p, "sku"), name = Str(p, "name"), quantityOnHand = Dec(p, "quantityOnHand"), reorderLevel = Dec(p, "reorderLevel") });
            return Results.Ok(new { rows });
        });

        // ── Smart import: the AI extraction stand-in reads the uploaded text ──
        app.MapPost("/api/tenant/smart-import/vendor-bill", async (HttpRequest request, bool autoApprove) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            if (file is null) return Error("Aucun fichier reçu.");
            using var reader = new StreamReader(file.OpenReadStream(), Encoding.UTF8);
            var (vendorName, lines, tax) = ExtractBill(await reader.ReadToEndAsync());
            if (vendorName is null || lines.Count == 0)
                return Results.Json(new { error = "Aucune ligne de facture reconnue dans le document." }, statusCode: StatusCodes.Status422UnprocessableEntity);
            var vendor = store.List("vendors").OfType<JsonObject>()
                .FirstOrDefault(v => string.Equals(Str(v, "name"), vendorName, StringComparison.OrdinalIgnoreCase));
            var vendorId = vendor is null ? store.Add("vendors", new JsonObject { ["name"] = vendorName, ["number"] = NextNumber(store, "vendors", "FOU") }) : Guid.Parse(Str(vendor, "id"));
            var bill = new JsonObject
            {
                ["vendorId"] = vendorId.ToString(),
                ["issueDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                ["dueDate"] = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"),
                ["currency"] = "CAD",
                ["status"] = (int)(autoApprove ? VendorBillStatus.Approved : VendorBillStatus.Pending),
                ["taxTotal"] = tax,
                ["notes"] = "Importée de " + file.FileName,
                ["lines"] = new JsonArray(lines.Select((l, i) => (JsonNode?)new JsonObject
                    { ["lineNumber"] = i + 1, ["description"] = l.Description, ["quantity"] = l.Quantity, ["unitPrice"] = l.UnitPrice }).ToArray()),
            };
            if (ComputeDocument(store, bill, "vendors", "vendor", "unitPrice", 0m) is { } error) return Error(error);
            AddVendorBill(store, bill);
            return Results.Ok(new { success = true, message = $"{lines.Count} ligne(s) extraite(s) de {file.FileName}.", vendorBill = bill, vendor = new { id = vendorId, name = vendorName } });
        });

        // ── Module marketplace (prices as the mobile screen states them; billing stays unpaid) ──
        app.MapGet("/api/tenant/modules/catalog", () =>
        {
            HashSet<string> enabled;
            lock (state) enabled = new HashSet<string>(state.EnabledModules, StringComparer.OrdinalIgnoreCase);
            var packaged = ModulePackageCatalog.Packages.SelectMany(p => p.Modules).ToHashSet();
            var packages = ModulePackageCatalog.Packages.Select(p => new
            {
                slug = p.Slug, kind = "package", nameFr = p.NameFr, descriptionFr = p.DescriptionFr, icon = p.Icon,
                monthlyPriceCad = 49.99m, moduleIds = p.Modules.Select(m => m.ToString()).ToArray(),
                isSubscribed = p.Modules.All(m => enabled.Contains(m.ToString())), isIncludedInTier = false,
            }).ToList();
            var modules = Enum.GetValues<ModuleId>().Where(m => !packaged.Contains(m)).Select(m => new
            {
                slug = m.ToString(), kind = "module", nameFr = m.ToString(), descriptionFr = "", icon = "🧩",
                monthlyPriceCad = 19.99m, moduleIds = Array.Empty<string>(),
                isSubscribed = enabled.Contains(m.ToString()), isIncludedInTier = false,
            }).ToList();
            const decimal tierPrice = 29m; // LicenseTier.Base29: no paid tier is set on the stand-in
            return Results.Ok(new
            {
                currentTier = LicenseTier.Base29.ToString(),
                currentTierPriceCad = tierPrice,
                packages,
                individualModules = modules,
                totalMonthlyCommitmentCad = tierPrice + packages.Count(p => p.isSubscribed) * 49.99m + modules.Count(m => m.isSubscribed) * 19.99m,
            });
        });

        // ── Financial coach: a plain stand-in for the AI, built from the question and the books ──
        app.MapPost("/api/tenant/forgeron/financial-coach", (JsonObject body) =>
        {
            var question = Str(body, "question");
            var open = store.List("invoices").OfType<JsonObject>().Where(i => Int(i, "status") is 1 or 2 or 4).ToList();
            var receivable = open.Sum(i => Dec(i, "total") - Dec(i, "amountPaid"));
            var overdue = open.Where(i => Int(i, "status") == 4 || DateOf(i, "dueDate") < DateTime.Today).ToList();
            var overdueAmount = overdue.Sum(i => Dec(i, "total") - Dec(i, "amountPaid"));
            var payable = store.List("vendor-bills").OfType<JsonObject>().Where(b => Int(b, "status") is 1 or 2 or 4).Sum(b => Dec(b, "balance"));
            var drafts = store.List("invoices").OfType<JsonObject>().Count(i => Int(i, "status") == 0);
            var score = HealthScore(receivable, overdueAmount, payable, drafts);
            var grade = score >= 85 ? "A" : score >= 70 ? "B" : score >= 55 ? "C" : score >= 40 ? "D" : "E";
            var recommendations = new List<string>();
            if (overdue.Count > 0) recommendations.Add($"Relancez les {overdue.Count} facture(s) en retard ({overdueAmount.ToString("C2", Fr)}).");
            if (payable > receivable) recommendations.Add($"Vos comptes fournisseurs ({payable.ToString("C2", Fr)}) dépassent vos comptes clients : étalez les paiements.");
            if (drafts > 0) recommendations.Add($"Envoyez les {drafts} facture(s) restée(s) en brouillon.");
            if (recommendations.Count == 0) recommendations.Add("Rien d'urgent : continuez à facturer et à encaisser à temps.");
            var subject = string.IsNullOrWhiteSpace(question) ? "Bilan financier" : $"« {question.Trim()} »";
            return Results.Ok(new
            {
                summary = $"{subject} — À recevoir : {receivable.ToString("C2", Fr)} dont {overdueAmount.ToString("C2", Fr)} en retard ; à payer : {payable.ToString("C2", Fr)}. Score de santé {score}/100 ({grade}).",
                recommendations, healthScore = score, grade,
            });
        });

        // ── Forgeron V2: plain stand-in, answers from the question and the stored counts ──
        app.MapPost("/api/forgeron-v2/chat", (JsonObject body) =>
        {
            var sessionId = Str(body, "sessionId");
            var message = Str(body, "message");
            store.Add("forgeron-v2/sessions/" + sessionId, new JsonObject { ["role"] = "user", ["content"] = message, ["createdAtUtc"] = DateTime.UtcNow });
            var reply = ForgeronReply(store, message);
            store.Add("forgeron-v2/sessions/" + sessionId, new JsonObject { ["role"] = "assistant", ["content"] = reply, ["createdAtUtc"] = DateTime.UtcNow });
            return Results.Ok(new { reply, model = "stand-in", intent = "question", toolsUsed = Array.Empty<string>(), iterations = 1, memoriesRecalled = 0, elapsedMs = 0 });
        });
        app.MapPost("/api/forgeron-v2/clear/{sessionId}", (string sessionId) =>
        {
            foreach (var m in store.List("forgeron-v2/sessions/" + sessionId).OfType<JsonObject>())
                store.Remove("forgeron-v2/sessions/" + sessionId, Guid.Parse(Str(m, "id")));
            return Results.Ok(new { cleared = true });
        });

        // ── Mobile audit log ──
        app.MapPost("/api/tenant/audit-log/mobile", (JsonObject body) =>
        {
            body["atUtc"] = DateTime.UtcNow;
            store.Add("audit-log/mobile", body);
            return Results.Created("/api/tenant/audit-log/mobile", body);
        });
        app.MapGet("/api/tenant/audit-log/mobile", (int? take) =>
            Results.Ok(store.List("audit-log/mobile").OfType<JsonObject>().Reverse().Take(take ?? 50)));

        // ── Banking: transactions of one account ──
        app.MapGet("/api/tenant/bank-transactions", (Guid? accountId) =>
            Results.Ok(store.List("bank-transactions").OfType<JsonObject>()
                .Where(t => accountId is null || string.Equals(Str(t, "accountId"), accountId.ToString(), StringComparison.OrdinalIgnoreCase))));

        // ── Verticals ──
        app.MapPost("/api/tenant/booking/{code}/confirm", (string code) =>
        {
            var item = store.List("booking/inbox").OfType<JsonObject>().FirstOrDefault(b => Str(b, "code") == code);
            if (item is null) return Missing();
            store.Remove("booking/inbox", Guid.Parse(Str(item, "id")));
            item["status"] = "Confirmée";
            store.Add("booking/history", item);
            return Results.Ok(item);
        });
        // Closing a restaurant order: RestaurantRoutes (RestaurantMath, journal, register), for both apps.
        app.MapPut("/api/tenant/salon/appointments/{id:guid}", (Guid id, JsonObject body) =>
        {
            // The server answers appointment statuses by their names (SalonAppointmentStatus).
            if (body["status"] is JsonValue v && v.TryGetValue(out decimal n))
                body["status"] = ((SalonAppointmentStatus)(int)n).ToString();
            return store.Replace("salon/appointments", id, body) ? Results.Ok(body) : Missing();
        });
        app.MapPost("/api/tenant/ccq/entries", (JsonObject body) =>
        {
            var trade = Guid.TryParse(Str(body, "tradeId") is { Length: > 0 } t ? t : Str(body, "tradeClassificationId"), out var tid) ? store.Get("ccq/trades", tid) : null;
            if (trade is null) return Error("Métier CCQ inconnu.");
            body["tradeName"] = Str(trade, "name");
            body["grossPay"] = Math.Round(Dec(body, "hours") * Dec(body, "hourlyRate"), 2, MidpointRounding.AwayFromZero);
            store.Add("ccq/entries", body);
            return Results.Created("/api/tenant/ccq/entries", body);
        });

        // ── Site blog (CMS) ──
        app.MapPut("/api/tenant/cms/posts/{slug}", (string slug, JsonObject body) =>
        {
            var post = store.List("cms/posts").OfType<JsonObject>().FirstOrDefault(p => Str(p, "slug") == slug);
            if (post is null) return Missing();
            var id = Guid.Parse(Str(post, "id"));
            foreach (var (key, value) in body.ToList()) post[key] = value?.DeepClone();
            store.Replace("cms/posts", id, post);
            return Results.Ok(post);
        });
        app.MapPost("/api/tenant/cms/ai-chat", (JsonObject body) =>
        {
            var message = Str(body, "message").Trim();
            var conversationId = Guid.TryParse(Str(body, "conversationId"), out var cid) ? cid : Guid.NewGuid();
            var title = message.Length > 60 ? message[..60].TrimEnd() + "…" : message;
            var reply = $"Proposition de titre : « {char.ToUpper(title[0], Fr)}{title[1..]} ». Plan suggéré : une introduction sur « {title} », trois points clés, puis une conclusion avec un appel à l'action.";
            return Results.Ok(new { conversationId, reply, actionsExecuted = Array.Empty<string>(), createdPostId = (Guid?)null });
        });
        app.MapPost("/api/tenant/cms/publish", (JsonObject body) =>
        {
            var published = 0;
            foreach (var post in store.List("cms/posts").OfType<JsonObject>().Where(p => Int(p, "status") == (int)BlogPostStatus.Draft))
            {
                post["status"] = (int)BlogPostStatus.Published;
                post["publishedAt"] = DateTime.UtcNow.ToString("o");
                store.Replace("cms/posts", Guid.Parse(Str(post, "id")), post);
                published++;
            }
            store.Add("cms/publications", new JsonObject { ["summary"] = Str(body, "summary"), ["published"] = published, ["atUtc"] = DateTime.UtcNow });
            return Results.Ok(new { published });
        });
    }

    // ───────────────────────── helpers ─────────────────────────

    /// <summary>
    /// Computes the lines and totals of a document (DocumentMath), embeds its party {id, name} and,
    /// when <paramref name="paid"/> is given, its amount paid and balance. Returns the domain's
    /// validation message when a line is refused.
    /// </summary>
    internal static string? ComputeDocument(ResourceStore store, JsonObject doc, string partyResource, string partyKey, string priceKey, decimal? paid)
    {
        var lines = (doc["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
        var math = lines.Select(l => new InvoiceLine
        {
            Description = Str(l, "description"), Quantity = Dec(l, "quantity"), Price = Dec(l, priceKey),
            Discount = Dec(l, "discount"), LineTax = Dec(l, "lineTax"),
            // The desktop documents also send the line kind, price mode, discount percent and exemption (name or value).
            Kind = Enum.TryParse<DocLineKind>(Str(l, "kind"), true, out var kind) ? kind : DocLineKind.Item,
            PriceMode = Enum.TryParse<DocPriceMode>(Str(l, "priceMode"), true, out var mode) ? mode : DocPriceMode.PerUnit,
            DiscountPercent = l["discountPercent"] is null ? null : Dec(l, "discountPercent"), IsTaxExempt = Str(l, "isTaxExempt") == "true",
        }).ToList();
        if (DocumentMath.Validate(math) is { } error) return error;
        for (int i = 0; i < lines.Count; i++)
        {
            DocumentMath.Compute(math[i]);
            lines[i]["id"] ??= Guid.NewGuid().ToString();
            lines[i]["lineSubtotal"] = math[i].LineSubtotal;
            lines[i]["lineTax"] = math[i].LineTax;
            lines[i]["lineTotal"] = math[i].LineTotal;
        }
        var totals = DocumentMath.Totals(math);
        // Header totals sent without lines (a vendor bill keyed in from the vendor sheet) stay as sent.
        var subtotal = lines.Count == 0 && doc["subtotal"] is not null ? Dec(doc, "subtotal") : totals.Subtotal;
        // A tax given for the whole document (vendor bills) stands beside the line taxes.
        var tax = totals.Tax + (lines.All(l => Dec(l, "lineTax") == 0m) ? Dec(doc, "taxTotal") : 0m);
        doc["subtotal"] = subtotal;
        doc["taxTotal"] = tax;
        doc["total"] = subtotal + tax;
        if (paid is { } p)
        {
            doc["amountPaid"] = p;
            doc["balance"] = subtotal + tax - p;
        }
        var partyIdKey = partyKey + "Id";
        if (Guid.TryParse(Str(doc, partyIdKey), out var partyId) && store.Get(partyResource, partyId) is { } party)
            doc[partyKey] = new JsonObject { ["id"] = partyId.ToString(), ["name"] = Str(party, "name") };
        return null;
    }

    private static Guid AddVendorBill(ResourceStore store, JsonObject bill, string createdBy = "")
    {
        if (bill["subtotal"] is null) ComputeDocument(store, bill, "vendors", "vendor", "unitPrice", 0m);
        if (string.IsNullOrWhiteSpace(Str(bill, "number"))) bill["number"] = NextNumber(store, "vendor-bills", "FF");
        var id = store.Add("vendor-bills", bill);
        // A vendor bill that an approval rule covers opens its request, as the approvals POST does.
        FinanceRoutes.Demander(store, ApprovalDocType.VendorBill, id, Str(bill, "number"), Dec(bill, "total"), createdBy);
        return id;
    }

    /// <summary>
    /// Reads a supplier bill from plain text: the first line names the vendor, each line ending with a
    /// quantity and a unit price (separated by ';', ',' or tabs) is an item, and a line starting with
    /// TPS, TVQ or Taxes adds its amount to the tax.
    /// </summary>
    private static (string? Vendor, List<(string Description, decimal Quantity, decimal UnitPrice)> Lines, decimal Tax) ExtractBill(string text)
    {
        string? vendor = null;
        var lines = new List<(string, decimal, decimal)>();
        decimal tax = 0m;
        foreach (var raw in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            var cells = raw.Split(new[] { ';', '\t', ',' }).Select(c => c.Trim()).ToArray();
            if (cells.Length >= 2 && (cells[0].StartsWith("TPS", StringComparison.OrdinalIgnoreCase) || cells[0].StartsWith("TVQ", StringComparison.OrdinalIgnoreCase)
                || cells[0].StartsWith("Taxe", StringComparison.OrdinalIgnoreCase)) && Num(cells[^1]) is { } t)
                tax += t;
            else if (cells.Length >= 3 && Num(cells[^2]) is { } q && Num(cells[^1]) is { } p)
                lines.Add((string.Join(" ", cells[..^2]), q, p));
            else
                vendor ??= raw;
        }
        return (vendor, lines, tax);
    }

    private static decimal? Num(string s) =>
        decimal.TryParse(s.Replace("$", "").Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : null;

    internal static string ForgeronReply(ResourceStore store, string message)
    {
        var m = message.ToLowerInvariant();
        var parts = new List<string>();
        if (m.Contains("factur"))
        {
            var inv = store.List("invoices").OfType<JsonObject>().ToList();
            var unpaid = inv.Where(i => Int(i, "status") is 1 or 2 or 4).ToList();
            parts.Add($"Vous avez {inv.Count} facture(s), dont {unpaid.Count} à encaisser pour {unpaid.Sum(i => Dec(i, "total") - Dec(i, "amountPaid")).ToString("C2", Fr)}.");
        }
        if (m.Contains("client")) parts.Add($"Votre carnet compte {store.List("customers").Count} client(s).");
        if (m.Contains("fournisseur")) parts.Add($"Vous avez {store.List("vendors").Count} fournisseur(s) et {store.List("vendor-bills").Count} facture(s) fournisseur.");
        if (m.Contains("stock") || m.Contains("produit")) parts.Add($"Le catalogue compte {store.List("products").Count} produit(s).");
        return parts.Count > 0
            ? string.Join(" ", parts)
            : $"Je n'ai pas trouvé de données liées à « {message.Trim()} ». Demandez-moi vos factures, clients, fournisseurs ou stocks.";
    }

    /// <summary>The financial coach's health score: 100, less up to 40 for the overdue share of receivables, 20 when payables exceed them, 10 for drafts.</summary>
    internal static decimal HealthScore(decimal receivable, decimal overdue, decimal payable, int drafts)
    {
        var score = 100m;
        if (receivable > 0) score -= Math.Round(40m * overdue / receivable);
        if (payable > receivable) score -= 20m;
        if (drafts > 0) score -= 10m;
        return score;
    }

    /// <summary>A product is low when the domain's replenishment rule (its own threshold, no order pending) suggests an order for it.</summary>
    internal static bool LowStock(JsonObject p) => Reapprovisionnement.Calculer(new Reapprovisionnement.EntreeProduit(
        Guid.Empty, Str(p, "sku"), Str(p, "name"), null, Dec(p, "quantityOnHand"), 0m,
        Dec(p, "reorderLevel"), Dec(p, "costPrice"), null, Array.Empty<ProductSupplier>())) is not null;

    private static List<JsonObject> Billed(JsonArray invoices) => invoices.OfType<JsonObject>()
        .Where(i => Int(i, "status") is not ((int)InvoiceStatus.Draft or (int)InvoiceStatus.Cancelled)).ToList();

    private static bool InMonth(JsonObject doc, DateTime month) =>
        DateOf(doc, "issueDate") is { } d && d.Year == month.Year && d.Month == month.Month;

    internal static string NextNumber(ResourceStore store, string resource, string prefix)
    {
        var max = store.List(resource).OfType<JsonObject>()
            .Select(d => Str(d, "number")).Where(n => n.StartsWith(prefix + "-"))
            .Select(n => int.TryParse(n[(prefix.Length + 1)..], out var k) ? k : 0).DefaultIfEmpty(0).Max();
        return $"{prefix}-{max + 1:0000}";
    }

    private static string Str(JsonNode? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue(out string? s) ? s : o?[key]?.ToString() ?? "";

    private static decimal Dec(JsonNode? o, string key) =>
        o?[key] is JsonValue v && (v.TryGetValue(out decimal d) || decimal.TryParse(v.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out d)) ? d : 0m;

    private static int Int(JsonNode? o, string key) => (int)Dec(o, key);

    private static DateTime? DateOf(JsonNode? o, string key) =>
        DateTime.TryParse(Str(o, key), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    private static IResult Error(string message) => Results.Json(new { error = message }, statusCode: StatusCodes.Status400BadRequest);

    private static IResult Missing() => Results.Json(new { error = "Élément introuvable." }, statusCode: StatusCodes.Status404NotFound);
}
