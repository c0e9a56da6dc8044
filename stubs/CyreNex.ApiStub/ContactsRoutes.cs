/*
 * Answers computed customer and vendor routes from the shared in-memory store: 360° files, a
 * party's quotes, bills and orders, vendor insights, client-portal links and recorded emails. The
 * handlers list a resource as JSON objects, keep those whose foreign key matches the route id, and
 * read fields through S, G, M and D, which turn a missing or unparsable value into null, zero or
 * DateTime.MinValue. Lists go out as deep clones through Arr. Portal links are stored under
 * "client-portal/links", and send-link reuses the customer's last stored link before creating one.
 * Vendor insights come from Analyse, over every non-draft bill, so concentration compares one
 * vendor against all vendors.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

/// <summary>
/// Routes calculées des fiches client et fournisseur : dossiers 360°, listes d'un tiers, analyse fournisseur,
/// et lien du portail client (généré, gardé, et son courriel enregistré).
/// </summary>
public static class ContactsRoutes
{
    public static void MapContactsRoutes(this WebApplication app, StubState state)
    {
        var store = state.Store;
        List<JsonObject> Items(string resource) => store.List(resource).Select(n => n!.AsObject()).ToList();
        List<JsonObject> Of(string resource, string key, Guid id) => Items(resource).Where(o => G(o, key) == id).ToList();

        // Dossier client : la fiche avec son retard calculé et ses notes de crédit, ses factures et ses paiements.
        app.MapGet("/api/tenant/customers/{id:guid}/360", (Guid id) =>
        {
            if (store.Get("customers", id) is not { } client) return Introuvable("Client");
            var factures = Of("invoices", "customerId", id);
            var numeros = factures.ToDictionary(f => G(f, "id")!.Value, f => S(f, "number"));
            JsonObject Lie(JsonObject o)
            {
                if (G(o, "invoiceId") is { } fid && numeros.TryGetValue(fid, out var n))
                    o["invoice"] = new JsonObject { ["id"] = fid.ToString(), ["number"] = n };
                return o;
            }
            // Paiements saisis sur chaque facture (invoices/{id}/payments), et ceux gardés au client.
            var paiements = factures.SelectMany(f => Items($"invoices/{G(f, "id")}/payments")).Select(p =>
                {
                    // Saisis à la facture : date et référence sous leurs noms de paiement reçu.
                    p["date"] ??= p["paymentDate"]?.DeepClone();
                    p["transactionId"] ??= p["reference"]?.DeepClone();
                    p["customerId"] = id.ToString();
                    return p;
                })
                .Concat(Of("payments", "customerId", id)).Select(Lie).ToList();
            var credits = Of("credit-notes", "customerId", id).Select(Lie).ToList();
            client["overdue"] = factures.Where(f => EnRetard(S(f, "status")) && D(f, "dueDate") < DateTime.Today).Sum(f => M(f, "total") - M(f, "amountPaid"));
            client["creditNotes"] = new JsonArray(credits.Select(c => (JsonNode)c.DeepClone()).ToArray());
            return Results.Ok(new JsonObject
            {
                ["customer"] = client,
                ["invoices"] = Arr(factures),
                ["payments"] = Arr(paiements),
                ["creditNotes"] = Arr(credits),
            });
        });
        app.MapGet("/api/tenant/customers/{id:guid}/quotes", (Guid id) => Results.Ok(Arr(Of("quotes", "customerId", id))));

        // Portail client : un jeton neuf valide 90 jours, gardé avec son lien.
        JsonObject NouveauLien(HttpRequest req, Guid id)
        {
            var jeton = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            var lien = new JsonObject
            {
                ["customerId"] = id.ToString(),
                ["token"] = jeton,
                ["url"] = $"{req.Scheme}://{req.Host}/portail/{id}?jeton={jeton}",
                ["expiresAtUtc"] = DateTime.UtcNow.AddDays(90),
            };
            store.Add("client-portal/links", lien);
            return lien;
        }
        app.MapPost("/api/tenant/client-portal/customers/{id:guid}/link", (Guid id, HttpRequest req) =>
            store.Get("customers", id) is null ? Introuvable("Client") : Results.Ok(NouveauLien(req, id)));
        app.MapPost("/api/tenant/client-portal/customers/{id:guid}/send-link", (Guid id, HttpRequest req) =>
        {
            if (store.Get("customers", id) is not { } client) return Introuvable("Client");
            var courriel = S(client, "email");
            if (string.IsNullOrWhiteSpace(courriel))
                return Results.Json(new { error = "Ce client n'a pas d'adresse courriel." }, statusCode: StatusCodes.Status400BadRequest);
            var lien = Of("client-portal/links", "customerId", id).LastOrDefault() ?? NouveauLien(req, id);
            var url = S(lien, "url");
            Envoyer(courriel!, "Votre accès au portail client",
                $"Bonjour {S(client, "name")},\n\nVoici votre lien personnel d'accès au portail : {url}", null);
            return Results.Ok(new { mocMemail = false, mailError = (string?)null, url });
        });
        // Le service de courriel du serveur : chaque envoi est enregistré (sent-emails), rien ne part.
        void Envoyer(string a, string sujet, string corps, JsonNode? pieces) => store.Add("sent-emails", new JsonObject
        {
            ["to"] = a, ["subject"] = sujet, ["body"] = corps, ["attachments"] = pieces, ["sentAtUtc"] = DateTime.UtcNow,
        });
        app.MapPost("/api/tenant/email/send", (JsonObject m) =>
        {
            if (string.IsNullOrWhiteSpace(S(m, "to")))
                return Results.Json(new { error = "Le destinataire est requis." }, statusCode: StatusCodes.Status400BadRequest);
            Envoyer(S(m, "to")!, S(m, "subject") ?? "", S(m, "body") ?? "", m["attachments"]?.DeepClone());
            return Results.Ok(new { sentTo = S(m, "to") });
        });
        app.MapGet("/api/settings/mailer", () => Results.Ok(new { host = "enregistreur-local", port = 25, mode = "enregistrement" }));

        // Dossier fournisseur : totaux, factures, paiements et crédits reçus.
        app.MapGet("/api/tenant/vendors/{id:guid}/360", (Guid id) =>
        {
            if (store.Get("vendors", id) is not { } f) return Introuvable("Fournisseur");
            var factures = Of("vendor-bills", "vendorId", id);
            var numeros = factures.ToDictionary(b => G(b, "id")!.Value, b => S(b, "number"));
            string? NumeroLie(JsonObject o) => G(o, "vendorBillId") is { } b && numeros.TryGetValue(b, out var n) ? n : S(o, "billNumber");
            var paiements = Of("vendor-payments", "vendorId", id);
            var credits = Of("vendor-credits", "vendorId", id);
            return Results.Ok(new
            {
                summary = new
                {
                    vendorId = id, vendorName = S(f, "name"), vendorEmail = S(f, "email"), vendorPhone = S(f, "phone"),
                    billCount = factures.Count,
                    totalBilled = factures.Sum(b => M(b, "total")),
                    totalPaid = paiements.Sum(p => M(p, "amount")),
                    totalCredited = credits.Sum(c => M(c, "amount")),
                    apBalance = factures.Sum(b => M(b, "balance")),
                    overdueBalance = factures.Where(b => D(b, "dueDate") < DateTime.Today).Sum(b => M(b, "balance")),
                    lastPaymentDate = paiements.Select(p => (DateTime?)D(p, "paymentDate")).Max(),
                },
                bills = factures.Select(b => new
                {
                    id = G(b, "id"), number = S(b, "number"), issueDate = D(b, "issueDate"), dueDate = D(b, "dueDate"),
                    total = M(b, "total"), amountPaid = M(b, "total") - M(b, "balance"), balance = M(b, "balance"), status = S(b, "status"),
                }),
                payments = paiements.Select(p => new
                {
                    id = G(p, "id"), paymentDate = D(p, "paymentDate"), amount = M(p, "amount"),
                    method = S(p, "method"), reference = S(p, "reference"), billNumber = NumeroLie(p),
                }),
                credits = credits.Select(c => new
                {
                    id = G(c, "id"), number = S(c, "number"), issueDate = D(c, "issueDate"), amount = M(c, "amount"),
                    reason = S(c, "reason") ?? "", description = S(c, "description"), billNumber = NumeroLie(c),
                }),
            });
        });
        app.MapGet("/api/tenant/vendors/{id:guid}/bills", (Guid id) => Results.Ok(Arr(Of("vendor-bills", "vendorId", id))));
        app.MapGet("/api/tenant/vendors/{id:guid}/purchase-orders", (Guid id) => Results.Ok(Arr(Of("purchase-orders", "vendorId", id))));
        app.MapGet("/api/tenant/vendors/{id:guid}/insights", (Guid id) =>
            store.Get("vendors", id) is { } f ? Results.Ok(Analyse(f, id, Items("vendor-bills"), Items("vendor-payments"))) : Introuvable("Fournisseur"));
    }

    /// <summary>
    /// Analyse d'un fournisseur sur ses factures (hors brouillons) et ses paiements : achats des 12 derniers mois et croissance,
    /// part dans les achats de tous les fournisseurs, délai de paiement après échéance, retards, et les recommandations qui en découlent.
    /// </summary>
    private static object Analyse(JsonObject fournisseur, Guid id, List<JsonObject> toutes, List<JsonObject> tousPaiements)
    {
        var an = DateTime.Today.AddYears(-1);
        var deuxAns = DateTime.Today.AddYears(-2);
        var recues = toutes.Where(b => S(b, "status") != "Draft").ToList();
        var factures = recues.Where(b => G(b, "vendorId") == id).ToList();
        decimal Achats(IEnumerable<JsonObject> l, DateTime depuis, DateTime avant) =>
            l.Where(b => D(b, "issueDate") >= depuis && D(b, "issueDate") < avant).Sum(b => M(b, "total"));
        var achats12 = Achats(factures, an, DateTime.Today.AddDays(1));
        var precedents = Achats(factures, deuxAns, an);
        var tousAchats12 = Achats(recues, an, DateTime.Today.AddDays(1));
        var echeances = factures.ToDictionary(b => G(b, "id")!.Value, b => D(b, "dueDate"));
        var paiements = tousPaiements.Where(p => G(p, "vendorId") == id).ToList();
        var delais = paiements.Where(p => G(p, "vendorBillId") is { } b && echeances.ContainsKey(b))
            .Select(p => (Date: D(p, "paymentDate"), Delai: (D(p, "paymentDate") - echeances[G(p, "vendorBillId")!.Value]).Days)).ToList();
        var enRetard = factures.Where(b => M(b, "balance") > 0 && D(b, "dueDate") < DateTime.Today).ToList();

        var concentration = tousAchats12 > 0 ? Math.Round(achats12 / tousAchats12 * 100, 1) : 0m;
        decimal? croissance = precedents > 0 ? Math.Round((achats12 - precedents) / precedents * 100, 1) : null;
        var retards12 = delais.Count(d => d.Delai > 0 && d.Date >= an);
        var recommandations = new List<string>();
        if (concentration >= 30) recommandations.Add($"Diversifiez : ce fournisseur pèse {concentration.ToString("N1", Fr)} % de vos achats des 12 derniers mois.");
        if (retards12 > 0) recommandations.Add($"Payez à temps : {retards12} paiement(s) en retard sur 12 mois nuisent à la relation.");
        if (croissance >= 20) recommandations.Add($"Négociez une remise de volume : vos achats ont crû de {croissance.Value.ToString("N1", Fr)} %.");
        if (delais.Count > 0 && retards12 == 0 && (fournisseur["paymentTermsDays"]?.GetValue<int>() ?? 30) < 60)
            recommandations.Add("Votre historique de paiement est bon : demandez des conditions Net 60 ou Net 90.");
        return new
        {
            concentrationPercent = concentration,
            growthPercent12mo = croissance,
            spendLast12mo = achats12,
            totalSpent = factures.Sum(b => M(b, "total")),
            totalPaid = factures.Sum(b => M(b, "total") - M(b, "balance")),
            outstandingPayable = factures.Sum(b => M(b, "balance")),
            avgPaymentDelayAfterDueDays = delais.Count > 0 ? Math.Round((decimal)delais.Average(d => Math.Max(0, d.Delai)), 1) : 0m,
            billCount = factures.Count,
            paymentCount = paiements.Count,
            paidLateCount12mo = retards12,
            overdueBillCount = enRetard.Count,
            overdueAmount = enRetard.Sum(b => M(b, "balance")),
            recommendations = recommandations,
        };
    }

    private static readonly System.Globalization.CultureInfo Fr = new("fr-CA");

    /// <summary>Une facture émise et pas encore réglée ; le statut vient par son nom ou son numéro.</summary>
    private static bool EnRetard(string? statut) =>
        Enum.TryParse<InvoiceStatus>(statut, true, out var s) && s is not (InvoiceStatus.Draft or InvoiceStatus.Paid or InvoiceStatus.Cancelled);
    private static JsonArray Arr(IEnumerable<JsonObject> l) => new(l.Select(o => (JsonNode)o.DeepClone()).ToArray());
    private static string? S(JsonObject o, string k) => o[k] is JsonValue v ? v.ToString() : null;
    private static Guid? G(JsonObject o, string k) => Guid.TryParse(S(o, k), out var g) ? g : null;
    private static decimal M(JsonObject o, string k) => o[k] is JsonValue v && v.TryGetValue(out decimal d) ? d : decimal.TryParse(S(o, k), System.Globalization.CultureInfo.InvariantCulture, out var p) ? p : 0m;
    private static DateTime D(JsonObject o, string k) => DateTime.TryParse(S(o, k), System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : DateTime.MinValue;

    private static IResult Introuvable(string quoi) =>
        Results.Json(new { error = $"{quoi} introuvable." }, statusCode: StatusCodes.Status404NotFound);
}
