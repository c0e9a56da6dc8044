using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

/// <summary>
/// Computed routes of the restaurant: the floor's table states, orders recomputed by RestaurantMath
/// (line discounts, GST/QST, total with tip), kitchen steps, closing with payment and tip, the sales
/// journal as a SHA-256 hash chain (verify, end-of-day Z report, CSV, reversing entries) and the POS
/// transactions a close records. Plain lists and saves go to the generic store.
/// </summary>
public static class RestaurantRoutes
{
    private const string T = "/api/tenant/";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private static readonly object Verrou = new();

    public static void MapRestaurantRoutes(this WebApplication app, ResourceStore store)
    {
        // ---- Tables ----
        // The mobile app reads the tables and orders under its own names: both apps get them.
        app.MapGet(T + "restaurant/tables", () => Results.Ok(Mobile(store, "restaurant/tables", ("name", "code"), ("seats", "capacity"))));
        app.MapGet(T + "restaurant/orders", () => Results.Ok(Mobile(store, "restaurant/orders", ("tableName", "tableLabel"), ("openedAt", "openedAtUtc"))));
        app.MapPut(T + "restaurant/tables/{id:guid}/status", (Guid id, JsonObject b) =>
        {
            if (store.Get("restaurant/tables", id) is not { } t) return Err("Table introuvable.", 404);
            t["status"] = S(b, "status");
            if (S(b, "status") == nameof(TableStatus.Available)) t["partySize"] = null;
            store.Replace("restaurant/tables", id, t);
            return Results.Ok(t);
        });
        app.MapDelete(T + "restaurant/tables/{id:guid}", (Guid id) =>
        {
            if (store.Get("restaurant/tables", id) is not { } t) return Err("Table introuvable.", 404);
            if (store.List("restaurant/orders").All(o => S(o, "tableId") != id.ToString()))
            {
                store.Remove("restaurant/tables", id);
                return Results.Ok(new { archived = false });
            }
            t["isActive"] = false;
            store.Replace("restaurant/tables", id, t);
            return Results.Ok(new { archived = true });
        });

        // ---- Orders ----
        app.MapPost(T + "restaurant/orders", (JsonObject b) =>
        {
            var o = Lire(b);
            lock (Verrou)
            {
                o.OrderNumber = $"R-{store.List("restaurant/orders").Count + 1:000000}";
                o.OpenedAtUtc = DateTime.UtcNow;
                o.Status = RestaurantOrderStatus.Open;
                foreach (var i in o.Items) { i.SentToKitchen = false; i.SentAtUtc = null; }
                RestaurantMath.Recalculer(o, InvoicingRoutes.TauxTps, InvoicingRoutes.TauxTvq, true, true);
                o.Id = store.Add("restaurant/orders", Ecrire(o, null));
            }
            Table(store, o.TableId, TableStatus.Ordering);
            return Results.Json(o, Json);
        });
        app.MapPut(T + "restaurant/orders/{id:guid}", (Guid id, JsonObject b) => Modifier(store, id, (o, ancien) =>
        {
            var nouveau = Lire(b);
            foreach (var envoyee in ancien.Items.Where(i => i.SentToKitchen))
            {
                var meme = nouveau.Items.FirstOrDefault(i => i.LineNumber == envoyee.LineNumber);
                if (meme is null) return "Une ligne partie en cuisine ne se retire plus : annulez la commande ou ajoutez un rabais.";
                (meme.SentToKitchen, meme.SentAtUtc) = (true, envoyee.SentAtUtc);
            }
            if (nouveau.TableId != ancien.TableId) { Table(store, ancien.TableId, TableStatus.Available); Table(store, nouveau.TableId, TableStatus.Ordering); }
            (o.TableId, o.TableLabel, o.Covers, o.ServerId, o.ServerName, o.Notes, o.Discount, o.Items) =
                (nouveau.TableId, nouveau.TableLabel, nouveau.Covers, nouveau.ServerId, nouveau.ServerName, nouveau.Notes, nouveau.Discount, nouveau.Items);
            return null;
        }));
        app.MapPost(T + "restaurant/orders/{id:guid}/send", (Guid id) => Modifier(store, id, (o, _) =>
        {
            var lignes = o.Items.Where(i => !i.SentToKitchen).ToList();
            if (lignes.Count == 0) return "Toutes les lignes sont déjà parties en cuisine.";
            foreach (var i in lignes) (i.SentToKitchen, i.SentAtUtc) = (true, DateTime.UtcNow);
            o.Status = RestaurantOrderStatus.Sent;
            return null;
        }));
        app.MapPost(T + "restaurant/orders/{id:guid}/ready", (Guid id) => Modifier(store, id, (o, _) =>
        {
            if (o.Status != RestaurantOrderStatus.Sent) return "Seule une commande en cuisine peut être prête.";
            o.Status = RestaurantOrderStatus.Ready;
            return null;
        }));
        app.MapPost(T + "restaurant/orders/{id:guid}/serve", (Guid id) => Modifier(store, id, (o, _) =>
        {
            if (o.Status is not (RestaurantOrderStatus.Sent or RestaurantOrderStatus.Ready)) return "Cette commande n'est pas en cuisine.";
            o.Status = RestaurantOrderStatus.Served;
            Table(store, o.TableId, TableStatus.Served);
            return null;
        }));
        app.MapGet(T + "restaurant/orders/{id:guid}/bill", (Guid id) =>
        {
            if (store.Get("restaurant/orders", id) is not { } j) return Err("Commande introuvable.", 404);
            var o = Lire(j);
            RestaurantMath.Recalculer(o, InvoicingRoutes.TauxTps, InvoicingRoutes.TauxTvq, true, true);
            return Results.Ok(o.Items.OrderBy(i => i.LineNumber).Select(i => new
            {
                i.LineNumber, i.Description, Modifiers = i.Modifiers ?? "", Course = i.Course ?? "", i.Quantity, i.UnitPrice, i.Discount,
                i.LineSubtotal, i.LineTax, i.LineTotal, i.SentToKitchen
            }));
        });
        app.MapPost(T + "restaurant/orders/{id:guid}/void", (Guid id, JsonObject b) =>
        {
            var motif = S(b, "reason").Trim();
            if (motif.Length == 0) return Err("Le motif d'annulation est obligatoire.");
            return Modifier(store, id, (o, _) =>
            {
                o.Status = RestaurantOrderStatus.Voided;
                Table(store, o.TableId, TableStatus.Available);
                return null;
            }, new JsonObject { ["voidReason"] = motif, ["voidedAtUtc"] = DateTime.UtcNow });
        });
        app.MapPost(T + "restaurant/orders/{id:guid}/close", (Guid id, JsonObject b) =>
        {
            // The mobile app sends the French label (« Comptant »), the desktop client the code.
            var mode = S(b, "paymentMethod") switch { "Comptant" => "Cash", "Débit" => "Debit", "Crédit" => "Credit", "Autre" => "Other", var m => m };
            if (!Enum.TryParse<PosPaymentMethod>(mode, out var moyen)) return Err("Mode de paiement inconnu.");
            lock (Verrou)
            {
                if (store.Get("restaurant/orders", id) is not { } j) return Err("Commande introuvable.", 404);
                var o = Lire(j);
                if (o.Status == RestaurantOrderStatus.Closed) return Err("Cette commande est déjà encaissée.", 409);
                if (o.Status == RestaurantOrderStatus.Voided) return Err("Cette commande est annulée : elle ne s'encaisse plus.", 409);
                if (o.Items.Count == 0) return Err("La commande n'a aucune ligne.");
                o.Tip = D(b, "tip");
                RestaurantMath.Recalculer(o, InvoicingRoutes.TauxTps, InvoicingRoutes.TauxTvq, true, true);
                o.Status = RestaurantOrderStatus.Closed;
                o.PaymentMethod = mode;
                var facture = $"FR-{store.List("invoices").Count + 1:000000}";
                var factureId = store.Add("invoices", new JsonObject
                {
                    ["number"] = facture, ["customerId"] = Guid.Empty, ["issueDate"] = DateTime.UtcNow, ["status"] = (int)InvoiceStatus.Paid, ["subtotal"] = o.Subtotal - o.Discount,
                    ["taxTotal"] = o.TaxTotal, ["total"] = o.Total - o.Tip, ["balance"] = 0m, ["notes"] = "Restaurant — commande " + o.OrderNumber
                });
                store.Replace("restaurant/orders", id, Ecrire(o, j, new JsonObject { ["closedAtUtc"] = DateTime.UtcNow, ["invoiceNumber"] = facture }));
                Inscrire(store, new RestaurantSalesJournalEntry
                {
                    OrderId = o.Id, OrderNumber = o.OrderNumber, InvoiceNumber = facture, Subtotal = o.Subtotal, Discount = o.Discount,
                    Gst = o.GstTotal, Qst = o.QstTotal, Tip = o.Tip, Total = o.Total, PaymentMethod = mode, EntryType = "Vente"
                });
                store.Add("pos/transactions", new JsonObject
                {
                    ["txNumber"] = $"POS-{store.List("pos/transactions").Count + 1:000000}", ["txDate"] = DateTime.UtcNow,
                    ["lines"] = new JsonArray(o.Items.Select(i => (JsonNode)new JsonObject { ["description"] = i.Description }).ToArray()),
                    ["paymentMethod"] = mode, ["status"] = nameof(PosStatus.Completed), ["total"] = o.Total, ["invoiceId"] = factureId.ToString()
                });
                Table(store, o.TableId, TableStatus.Cleaning);
                var avis = moyen is PosPaymentMethod.Debit or PosPaymentMethod.Credit
                    ? new[] { "Aucun terminal de paiement n'est relié : le paiement par carte se confirme sur votre terminal." } : Array.Empty<string>();
                return Results.Json(new { order = o, invoiceNumber = facture, warnings = avis }, Json);
            }
        });

        // ---- POS transactions ----
        app.MapPost(T + "pos/transactions/{id:guid}/cancel", (Guid id, JsonObject b) =>
        {
            if (store.Get("pos/transactions", id) is not { } tx) return Err("Transaction introuvable.", 404);
            if (S(tx, "status") == nameof(PosStatus.Cancelled)) return Err("Cette vente est déjà annulée.", 409);
            var quand = tx["txDate"]!.GetValue<DateTime>();
            if (S(tx, "invoiceId").Length > 0 && quand.ToLocalTime().Date != DateTime.Today)
                return Err("Une vente avec reçu ne s'annule que le jour même.", 409);
            (tx["status"], tx["cancelReason"], tx["cancelledAtUtc"]) = (nameof(PosStatus.Cancelled), S(b, "reason"), DateTime.UtcNow);
            store.Replace("pos/transactions", id, tx);
            return Results.Ok(tx);
        });

        // ---- Sales journal ----
        app.MapGet(T + "restaurant/journal", (int? take) =>
        {
            var mois = DateTime.Today;
            return Results.Ok(Journal(store).Where(e => e.ServiceDay.Year == mois.Year && e.ServiceDay.Month == mois.Month)
                .OrderByDescending(e => e.Sequence).Take(take ?? 40));
        });
        app.MapGet(T + "restaurant/journal/verify", () =>
        {
            var (lignes, anomalie, message) = Verifier(Journal(store));
            return Results.Ok(anomalie is null
                ? new { intact = true, lines = lignes, firstAnomalySequence = (long?)null, message = "" }
                : new { intact = false, lines = lignes, firstAnomalySequence = anomalie, message });
        });
        app.MapGet(T + "restaurant/journal/end-of-day", (string? day) =>
        {
            if (!DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var jour))
                return Err("Date invalide (AAAA-MM-JJ).");
            var tout = Journal(store);
            var lignes = tout.Where(e => e.ServiceDay.Date == jour).OrderBy(e => e.Sequence).ToList();
            var ventes = lignes.Where(e => e.EntryType == "Vente").ToList();
            var (_, anomalie, message) = Verifier(tout);
            var annulees = store.List("restaurant/orders").Count(o => S(o, "status") == nameof(RestaurantOrderStatus.Voided)
                && o!["voidedAtUtc"]?.GetValue<DateTime>().ToLocalTime().Date == jour);
            return Results.Ok(new
            {
                ventes = ventes.Count, annulations = annulees, contreEcritures = lignes.Count - ventes.Count,
                subtotal = lignes.Sum(e => e.Subtotal), discount = lignes.Sum(e => e.Discount), gst = lignes.Sum(e => e.Gst),
                qst = lignes.Sum(e => e.Qst), tip = lignes.Sum(e => e.Tip), total = lignes.Sum(e => e.Total),
                parMode = lignes.GroupBy(e => e.PaymentMethod).Select(g => new { paymentMethod = g.Key, count = g.Count(e => e.EntryType == "Vente"), total = g.Sum(e => e.Total) }),
                premiereSequence = lignes.FirstOrDefault()?.Sequence, derniereSequence = lignes.LastOrDefault()?.Sequence,
                codeControle = lignes.LastOrDefault()?.Hash[..12].ToUpperInvariant() ?? "",
                journalIntegre = anomalie is null, anomalie = message
            });
        });
        app.MapGet(T + "restaurant/journal/export", () =>
        {
            var csv = new StringBuilder("sequence;jour;heure_utc;type;commande;facture;mode;sous_total;rabais;tps;tvq;pourboire;total;corrige;motif;empreinte\n");
            foreach (var e in Journal(store))
                csv.AppendLine(string.Join(';', e.Sequence, e.ServiceDay.ToString("yyyy-MM-dd"), e.OccurredAtUtc.ToString("O"), e.EntryType, e.OrderNumber,
                    e.InvoiceNumber, e.PaymentMethod, M(e.Subtotal), M(e.Discount), M(e.Gst), M(e.Qst), M(e.Tip), M(e.Total), e.ReversesSequence,
                    e.Reason?.Replace(';', ','), e.Hash));
            return Results.File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv", "journal-ventes.csv");
        });
        app.MapPost(T + "restaurant/journal/{seq:long}/reverse", (long seq, JsonObject b) =>
        {
            var motif = S(b, "reason").Trim();
            if (motif.Length < 5) return Err("Le motif doit compter au moins 5 caractères.");
            lock (Verrou)
            {
                var tout = Journal(store);
                if (tout.FirstOrDefault(e => e.Sequence == seq) is not { } vente) return Err($"Aucune ligne n° {seq} au journal.", 404);
                if (vente.EntryType != "Vente") return Err("Seule une vente se contre-passe.", 409);
                if (tout.FirstOrDefault(e => e.ReversesSequence == seq) is { } deja)
                    return Err($"Cette vente a déjà sa contre-écriture (ligne {deja.Sequence}).", 409);
                var ligne = Inscrire(store, new RestaurantSalesJournalEntry
                {
                    OrderId = vente.OrderId, OrderNumber = vente.OrderNumber, InvoiceNumber = vente.InvoiceNumber, Subtotal = -vente.Subtotal,
                    Discount = -vente.Discount, Gst = -vente.Gst, Qst = -vente.Qst, Tip = -vente.Tip, Total = -vente.Total,
                    PaymentMethod = vente.PaymentMethod, EntryType = "Correction", ReversesSequence = seq, Reason = motif
                });
                return Results.Ok(new { sequence = ligne.Sequence, warning = "La commande et sa facture restent telles quelles : remboursez le client au besoin." });
            }
        });
    }

    private static RestaurantOrder Lire(JsonNode j) => j.Deserialize<RestaurantOrder>(Json)!;

    /// <summary>The order as JSON, keeping the keys the entity lacks (closing, voiding) from the stored version.</summary>
    private static JsonObject Ecrire(RestaurantOrder o, JsonObject? ancien, JsonObject? ajouts = null)
    {
        var j = JsonSerializer.SerializeToNode(o, Json)!.AsObject();
        foreach (var (cle, valeur) in ancien ?? new JsonObject())
            if (!j.ContainsKey(cle)) j[cle] = valeur?.DeepClone();
        foreach (var (cle, valeur) in ajouts ?? new JsonObject()) j[cle] = valeur?.DeepClone();
        return j;
    }

    /// <summary>Applies a change to an open order and recomputes it; the change returns a refusal text or null.</summary>
    private static IResult Modifier(ResourceStore store, Guid id, Func<RestaurantOrder, RestaurantOrder, string?> changer, JsonObject? ajouts = null)
    {
        lock (Verrou)
        {
            if (store.Get("restaurant/orders", id) is not { } j) return Err("Commande introuvable.", 404);
            var o = Lire(j);
            if (o.Status is RestaurantOrderStatus.Closed or RestaurantOrderStatus.Voided)
                return Err(o.Status == RestaurantOrderStatus.Closed ? "Cette commande est déjà encaissée." : "Cette commande est annulée.", 409);
            if (changer(o, Lire(j)) is { } refus) return Err(refus, 409);
            RestaurantMath.Recalculer(o, InvoicingRoutes.TauxTps, InvoicingRoutes.TauxTvq, true, true);
            store.Replace("restaurant/orders", id, Ecrire(o, j, ajouts));
            return Results.Json(o, Json);
        }
    }

    /// <summary>The stored items, each with the mobile app's names added from the desktop entity's where they are missing.</summary>
    private static JsonArray Mobile(ResourceStore store, string resource, params (string Nom, string Source)[] noms) =>
        new(store.List(resource).Select(n =>
        {
            var o = n!.DeepClone().AsObject();
            foreach (var (nom, source) in noms) o[nom] ??= o[source]?.DeepClone();
            return (JsonNode)o;
        }).ToArray());

    private static void Table(ResourceStore store, Guid? id, TableStatus statut)
    {
        if (id is not { } tableId || store.Get("restaurant/tables", tableId) is not { } t) return;
        t["status"] = statut.ToString();
        store.Replace("restaurant/tables", tableId, t);
    }

    private static List<RestaurantSalesJournalEntry> Journal(ResourceStore store) =>
        store.List("restaurant/journal").Select(e => e.Deserialize<RestaurantSalesJournalEntry>(Json)!).OrderBy(e => e.Sequence).ToList();

    /// <summary>Appends an entry at the end of the chain: next sequence, previous entry's hash, its own hash.</summary>
    private static RestaurantSalesJournalEntry Inscrire(ResourceStore store, RestaurantSalesJournalEntry e)
    {
        var dernier = Journal(store).LastOrDefault();
        e.Sequence = (dernier?.Sequence ?? 0) + 1;
        e.PreviousHash = dernier?.Hash ?? "";
        e.OccurredAtUtc = DateTime.UtcNow;
        e.ServiceDay = DateTime.Today;
        e.Hash = Empreinte(e);
        e.Id = store.Add("restaurant/journal", JsonSerializer.SerializeToNode(e, Json)!.AsObject());
        return e;
    }

    private static string Empreinte(RestaurantSalesJournalEntry e) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join('|',
        e.Sequence, e.OrderNumber, e.InvoiceNumber, e.ServiceDay.ToString("yyyy-MM-dd"), e.OccurredAtUtc.ToUniversalTime().ToString("O"), M(e.Subtotal),
        M(e.Discount), M(e.Gst), M(e.Qst), M(e.Tip), M(e.Total), e.PaymentMethod, e.EntryType, e.ReversesSequence, e.Reason, e.PreviousHash)))).ToLowerInvariant();

    /// <summary>Walks the chain: no gap in the sequence, each previous hash and each own hash recomputed.</summary>
    private static (int Lignes, long? Anomalie, string Message) Verifier(List<RestaurantSalesJournalEntry> journal)
    {
        var precedente = "";
        for (var i = 0; i < journal.Count; i++)
        {
            var e = journal[i];
            if (e.Sequence != i + 1) return (journal.Count, e.Sequence, $"trou de séquence : la ligne {i + 1} manque.");
            if (e.PreviousHash != precedente) return (journal.Count, e.Sequence, "le chaînage avec la ligne précédente est rompu.");
            if (Empreinte(e) != e.Hash) return (journal.Count, e.Sequence, "le contenu de la ligne ne correspond plus à son empreinte.");
            precedente = e.Hash;
        }
        return (journal.Count, null, "");
    }

    private static string M(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

    private static string S(JsonNode? o, string p) =>
        o?[p] is not JsonValue v ? "" : v.GetValueKind() == JsonValueKind.String ? v.Deserialize<string>()! : v.ToJsonString();

    private static decimal D(JsonNode? o, string p) =>
        decimal.TryParse(S(o, p), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    private static IResult Err(string message, int statut = 400) => Results.Json(new { error = message }, statusCode: statut);
}
