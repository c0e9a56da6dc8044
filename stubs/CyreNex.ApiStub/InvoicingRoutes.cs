/*
 * Serves invoice, deposit and payment-plan routes over JSON objects in a ResourceStore. Saving an
 * invoice runs Calculer for lines, GST/QST and totals, then Solder to derive balance and status.
 * Invoice payments and deposit applications both feed Encaisser, and undoing an application
 * replays Consommer and Encaisser with a negative amount. Payment plans store raw installments,
 * and Plan rebuilds their state, paid and balance from the linked invoices whenever a plan is
 * returned. Sending only records a sent-emails entry, PDFs are hand-assembled one-page text files,
 * and the reading helpers turn missing or malformed fields into 0, null, MinValue or a default.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.Paiements;

namespace CyreNex.ApiStub;

/// <summary>
/// Factures clients : totaux par DocumentMath, paiements (ventilés par RecuTaxes) qui font le solde et le statut,
/// acomptes imputés et rendus, plans de paiement et échéances, PDF de remplacement et envoi consigné.
/// </summary>
public static class InvoicingRoutes
{
    /// <summary>The Quebec GST and QST rates the stand-in charges (also used by RestaurantRoutes and the body shop).</summary>
    internal const decimal TauxTps = 0.05m, TauxTvq = 0.09975m;
    private static readonly JsonSerializerOptions Lecture = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private static readonly JsonSerializerOptions Ecriture = new(JsonSerializerDefaults.Web);
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public static void MapInvoicingRoutes(this WebApplication app, ResourceStore store)
    {
        // ── Factures ──
        app.MapPost("/api/tenant/invoices", (JsonObject f) => Repondre(Enregistrer(store, f, null)));
        app.MapPut("/api/tenant/invoices/{id:guid}", (Guid id, JsonObject f) => Repondre(Enregistrer(store, f, id)));
        app.MapGet("/api/tenant/invoices/page", (int? skip, int? take, string? search, string? status) =>
        {
            var toutes = store.List("invoices").OfType<JsonObject>()
                .Where(f => status is null || (status == "Overdue" ? EnRetard(f) : Enum.TryParse<InvoiceStatus>(status, out var s) && Statut(f) == s))
                .Where(f => string.IsNullOrWhiteSpace(search) || new[] { "number", "customerName", "customerPo" }
                    .Any(k => Texte(f, k)?.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase) == true))
                .OrderByDescending(f => Date(f, "issueDate")).ThenByDescending(f => Texte(f, "number")).ToList();
            var page = toutes.Skip(skip ?? 0).Take(take ?? 50).ToList();
            return Results.Ok(new { items = page, total = toutes.Count, truncated = (skip ?? 0) + page.Count < toutes.Count });
        });
        app.MapGet("/api/tenant/invoices/{id:guid}/pdf", (Guid id) => store.Get("invoices", id) is { } f
            ? Results.File(Pdf(LignesPdf(f)), "application/pdf", $"facture-{Texte(f, "number")}.pdf")
            : Introuvable("Facture"));
        app.MapPost("/api/tenant/invoices/{id:guid}/send", (Guid id) =>
        {
            if (store.Get("invoices", id) is not { } f) return Introuvable("Facture");
            var no = Texte(f, "number");
            var a = Courriel(store, IdDe(f, "customerId"), $"Facture {no}",
                $"Facture {no} : total {Argent(Dec(f, "total"))}, échéance le {Date(f, "dueDate"):yyyy-MM-dd}.", $"facture-{no}.pdf", id);
            if (a is null) return SansCourriel();
            if (Statut(f) == InvoiceStatus.Draft) { f["status"] = (int)InvoiceStatus.Sent; store.Replace("invoices", id, f); }
            return Results.Ok(new { sentTo = a });
        });
        app.MapPost("/api/tenant/invoices/{id:guid}/payments", (Guid id, JsonObject p) =>
        {
            if (store.Get("invoices", id) is not { } f) return Introuvable("Facture");
            var montant = Dec(p, "amount");
            var solde = Dec(f, "total") - Dec(f, "amountPaid");
            if (montant <= 0m) return Erreur("Le montant du paiement doit être supérieur à zéro.");
            if (montant > solde) return Erreur($"Le paiement ({Argent(montant)}) dépasse le solde de la facture ({Argent(solde)}).");
            var v = RecuTaxes.Repartir(montant, Dec(f, "total"), Dec(f, "gstAmount"), Dec(f, "qstAmount"));
            p["invoiceId"] = id.ToString();
            p["horsTaxes"] = v.HorsTaxes; p["tps"] = v.Tps; p["tvq"] = v.Tvq;
            store.Add($"invoices/{id}/payments", p);
            Encaisser(store, id, f, montant);
            return Results.Ok(p);
        });

        // ── Acomptes ──
        app.MapGet("/api/tenant/deposits", (string? customerId) => Results.Ok(store.List("deposits").OfType<JsonObject>()
            .Where(d => customerId is null || Texte(d, "customerId") == customerId).OrderBy(d => Date(d, "receivedDate"))));
        app.MapPost("/api/tenant/deposits", (JsonObject d) =>
        {
            var montant = Dec(d, "amount");
            if (IdDe(d, "customerId") is not { } clientId) return Erreur("Le client de l'acompte est requis.");
            if (montant <= 0m) return Erreur("Le montant de l'acompte doit être supérieur à zéro.");
            var genre = Lire(d["kind"], DepositKind.AdvancePayment);
            // An advance payment is tax-included: GST/QST fall due when it is received; a refundable deposit carries none.
            var ht = genre == DepositKind.AdvancePayment ? Math.Round(montant / (1 + TauxTps + TauxTvq), 2, MidpointRounding.AwayFromZero) : montant;
            var tps = genre == DepositKind.AdvancePayment ? DocumentMath.TaxFor(ht, true, TauxTps, TauxTvq, true, false) : 0m;
            var depot = Objet(new
            {
                number = $"DEP-{DateTime.Today.Year}-{store.List("deposits").Count + 1:D6}",
                customerId = clientId, customerName = Texte(store.Get("customers", clientId), "name") ?? "",
                quoteId = IdDe(d, "quoteId"), kind = genre, receivedDate = d["receivedDate"] is null ? DateTime.Today : Date(d, "receivedDate"),
                method = Lire(d["method"], PaymentMethod.Cheque), reference = Texte(d, "reference") ?? "", amount = montant,
                subtotal = ht, gstAmount = tps, qstAmount = montant - ht - tps, appliedAmount = 0m, remaining = montant,
                status = DepositStatus.Received, notes = Texte(d, "notes") ?? "",
            });
            store.Add("deposits", depot);
            return Results.Ok(depot);
        });
        app.MapPost("/api/tenant/deposits/{id:guid}/apply", (Guid id, JsonObject corps) =>
            IdDe(corps, "invoiceId") is { } facture ? Repondre(Imputer(store, id, facture)) : Erreur("La facture est requise."));
        app.MapGet("/api/tenant/invoices/{id:guid}/deposits", (Guid id) =>
            Results.Ok(store.List("deposit-applications").OfType<JsonObject>().Where(a => Texte(a, "invoiceId") == id.ToString())));
        app.MapPost("/api/tenant/invoices/{id:guid}/deposits/auto-apply", (Guid id) =>
        {
            if (store.Get("invoices", id) is not { } f) return Introuvable("Facture");
            int n = 0;
            decimal total = 0m;
            foreach (var d in store.List("deposits").OfType<JsonObject>()
                         .Where(d => Texte(d, "customerId") == Texte(f, "customerId") && Dec(d, "remaining") > 0m
                                     && Lire(d["status"], DepositStatus.Refunded) != DepositStatus.Refunded)
                         .OrderBy(d => Date(d, "receivedDate")))
            {
                if (Imputer(store, IdDe(d, "id")!.Value, id) is not JsonObject a) break;
                n++;
                total += Dec(a, "amount");
            }
            return Results.Ok(new { count = n, total });
        });
        app.MapPost("/api/tenant/deposits/{id:guid}/applications/{applicationId:guid}/undo", (Guid id, Guid applicationId) =>
        {
            if (store.Get("deposit-applications", applicationId) is not { } a || Texte(a, "depositId") != id.ToString())
                return Introuvable("Imputation");
            var montant = Dec(a, "amount");
            store.Remove("deposit-applications", applicationId);
            if (store.Get("deposits", id) is { } d) Consommer(store, id, d, -montant);
            var facture = IdDe(a, "invoiceId")!.Value;
            if (store.Get("invoices", facture) is { } f) Encaisser(store, facture, f, -montant);
            return Results.Ok(new { undone = montant });
        });
        app.MapPost("/api/tenant/deposits/{id:guid}/refund", (Guid id) =>
        {
            if (store.Get("deposits", id) is not { } d) return Introuvable("Acompte");
            if (Lire(d["status"], DepositStatus.Refunded) != DepositStatus.Received)
                return Erreur("Seul un acompte encore entier se rembourse : annulez d'abord ses imputations.");
            d["status"] = (int)DepositStatus.Refunded;
            d["remaining"] = 0m;
            store.Replace("deposits", id, d);
            return Results.Ok(d);
        });

        // ── Plans de paiement ──
        app.MapGet("/api/tenant/payment-plans", (string? quoteId, string? invoiceId, string? status) => Results.Ok(
            store.List("payment-plans").OfType<JsonObject>().Select(p => Plan(store, p))
                .Where(p => string.IsNullOrEmpty(quoteId) || Texte(p, "quoteId") == quoteId)
                .Where(p => string.IsNullOrEmpty(invoiceId) || Texte(p, "invoiceId") == invoiceId)
                .Where(p => status is null || Lire(p["status"], PaymentPlanStatus.Active).ToString() == status)));
        app.MapGet("/api/tenant/payment-plans/{id:guid}", (Guid id) =>
            store.Get("payment-plans", id) is { } p ? Results.Ok(Plan(store, p)) : Introuvable("Plan"));
        app.MapGet("/api/tenant/payment-plans/due-dates", (int? days) =>
        {
            var limite = DateTime.Today.AddDays(days ?? 30);
            return Results.Ok(store.List("payment-plans").OfType<JsonObject>().Select(p => Plan(store, p))
                .Where(p => Lire(p["status"], PaymentPlanStatus.Cancelled) == PaymentPlanStatus.Active)
                .SelectMany(p => p["jalons"]!.AsArray().OfType<JsonObject>().Select(j => (p, j)))
                .Where(x => Texte(x.j, "etat") is "AVenir" or "EnRetard" or "Partiel" or "Planifie" or "Facture" && Date(x.j, "dueDate") <= limite)
                .OrderBy(x => Date(x.j, "dueDate"))
                .Select(x => new
                {
                    planId = Texte(x.p, "id"), planNumber = Texte(x.p, "number"), planName = Texte(x.p, "name"), mode = x.p["mode"]?.DeepClone(),
                    customerId = Texte(x.p, "customerId"), customerName = Texte(x.p, "customerName"),
                    jalonId = Texte(x.j, "id"), sequence = x.j["sequence"]?.DeepClone(), label = Texte(x.j, "label"),
                    dueDate = Date(x.j, "dueDate"), amount = Dec(x.j, "amount"), solde = Dec(x.j, "solde"),
                    etat = Texte(x.j, "etat"), etatFr = Texte(x.j, "etatFr"), invoiceId = Texte(x.j, "invoiceId"), invoiceNumber = Texte(x.j, "invoiceNumber"),
                }));
        });
        app.MapPost("/api/tenant/payment-plans", (JsonObject e) => Repondre(CreerPlan(store, e)));
        app.MapPost("/api/tenant/payment-plans/{id:guid}/installments/{jalonId:guid}/invoice", (Guid id, Guid jalonId) =>
        {
            if (store.Get("payment-plans", id) is not { } p || Jalon(p, jalonId) is not { } j) return Introuvable("Jalon");
            if (Lire(Plan(store, p)["status"], PaymentPlanStatus.Cancelled) != PaymentPlanStatus.Active) return Erreur("Ce plan n'est plus actif.");
            if (Lire(p["mode"], PaymentPlanMode.InvoiceInstallments) != PaymentPlanMode.ProgressiveBilling) return Erreur("Seul un jalon de soumission se facture.");
            if (j["invoiceId"] is not null) return Erreur("Ce jalon est déjà facturé.");
            var brouillon = Objet(new
            {
                customerId = IdDe(p, "customerId"), status = InvoiceStatus.Draft, issueDate = DateTime.Today, dueDate = DateTime.Today.AddDays(30),
                quoteNumber = Texte(p, "quoteNumber"), chargeGst = true, chargeQst = true,
                lines = new[] { new { description = $"{Texte(j, "label")} (soumission {Texte(p, "quoteNumber")})", quantity = 1m, price = Dec(j, "amount") } },
            });
            if (Enregistrer(store, brouillon, null) is not JsonObject f) return Erreur("La facture du jalon n'a pas pu être créée.");
            j["invoiceId"] = Texte(f, "id");
            j["invoiceNumber"] = Texte(f, "number");
            store.Replace("payment-plans", id, p);
            return Results.Ok(new { number = Texte(f, "number"), invoiceId = Texte(f, "id") });
        });
        app.MapPut("/api/tenant/payment-plans/{id:guid}/installments/{jalonId:guid}", (Guid id, Guid jalonId, JsonObject corps) =>
        {
            if (store.Get("payment-plans", id) is not { } p || Jalon(p, jalonId) is not { } j) return Introuvable("Jalon");
            if (j["invoiceId"] is not null) return Erreur("Un jalon déjà facturé ne se modifie plus.");
            if (!string.IsNullOrWhiteSpace(Texte(corps, "label"))) j["label"] = Texte(corps, "label");
            if (corps["dueDate"] is not null) j["dueDate"] = Date(corps, "dueDate");
            store.Replace("payment-plans", id, p);
            return Results.Ok(Plan(store, p));
        });
        app.MapPost("/api/tenant/payment-plans/{id:guid}/send", (Guid id) => Aviser(store, id, false));
        app.MapPost("/api/tenant/payment-plans/{id:guid}/remind", (Guid id) => Aviser(store, id, true));
        app.MapPost("/api/tenant/payment-plans/{id:guid}/cancel", (Guid id) =>
        {
            if (store.Get("payment-plans", id) is not { } p) return Introuvable("Plan");
            p["status"] = (int)PaymentPlanStatus.Cancelled;
            foreach (var j in p["jalons"]!.AsArray().OfType<JsonObject>().Where(j => j["invoiceId"] is null)) j["annule"] = true;
            store.Replace("payment-plans", id, p);
            return Results.Ok(Plan(store, p));
        });
    }

    // ── Factures : calcul, solde, numéro ──

    /// <summary>Valide et calcule la facture (lignes, TPS/TVQ, totaux), puis l'enregistre ; rend l'objet ou le refus.</summary>
    internal static object Enregistrer(ResourceStore store, JsonObject f, Guid? id)
    {
        var ancien = id is { } i ? store.Get("invoices", i) : null;
        if (id is not null && ancien is null) return "Facture introuvable.";
        if (IdDe(f, "customerId") is not { } clientId) return "Le client est requis : choisissez le client de la facture.";
        if (Calculer(f) is { } refus) return refus;
        f["amountPaid"] = ancien is null ? 0m : Dec(ancien, "amountPaid");
        var client = store.Get("customers", clientId);
        f["customer"] = client;
        f["customerName"] = Texte(client, "name");
        if (string.IsNullOrWhiteSpace(Texte(f, "number"))) f["number"] = Texte(ancien, "number") ?? ProchainNumero(store);
        f["status"] = (int)Statut(f);
        Solder(f);
        if (id is { } existant) store.Replace("invoices", existant, f);
        else store.Add("invoices", f);
        return f;
    }

    /// <summary>Lignes (DocumentMath), TPS/TVQ et totaux d'un document (facture ou soumission) ; rend le refus, sinon null.</summary>
    internal static string? Calculer(JsonObject f)
    {
        var sources = (f["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
        var lignes = sources.Select(n =>
        {
            var l = n.Deserialize<InvoiceLine>(Lecture)!;
            if (n["price"] is null && n["unitPrice"] is not null) l.Price = Dec(n, "unitPrice");
            return l;
        }).ToList();
        if (DocumentMath.Validate(lignes) is { } refus) return refus;
        // Without chargeGst/chargeQst the lines keep the tax their app computed (DocumentMath's rule).
        bool? tps = f["chargeGst"]?.GetValue<bool>(), tvq = f["chargeQst"]?.GetValue<bool>();
        decimal gst = 0m, qst = 0m;
        foreach (var l in lignes)
        {
            DocumentMath.Compute(l);
            if (tps is null && tvq is null) continue;
            var taxable = l.Kind != DocLineKind.Section && !l.IsTaxExempt;
            var g = DocumentMath.TaxFor(l.LineSubtotal, taxable, TauxTps, TauxTvq, tps == true, false);
            var q = DocumentMath.TaxFor(l.LineSubtotal, taxable, TauxTps, TauxTvq, false, tvq == true);
            l.LineTax = g + q;
            gst += g;
            qst += q;
            DocumentMath.Compute(l);
        }
        var t = DocumentMath.Totals(lignes);
        // The computed amounts go back into each line as sent, so fields other clients keep (unitPrice, lineNumber…) stay.
        foreach (var (n, l) in sources.Zip(lignes))
        {
            n["price"] = l.Price; n["discount"] = l.Discount;
            n["lineSubtotal"] = l.LineSubtotal; n["lineTax"] = l.LineTax; n["lineTotal"] = l.LineTotal;
        }
        f["subtotal"] = t.Subtotal; f["feesSubtotal"] = t.FeesSubtotal;
        f["gstAmount"] = gst; f["qstAmount"] = qst; f["taxTotal"] = t.Tax; f["total"] = t.Total;
        return null;
    }

    private static string ProchainNumero(ResourceStore store) =>
        $"FAC-{store.List("invoices").OfType<JsonObject>().Select(f => Regex.Match(Texte(f, "number") ?? "", @"^FAC-(\d+)$"))
            .Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max() + 1:0000}";

    /// <summary>Solde et statut suivent le montant payé (une facture annulée garde son statut).</summary>
    private static void Solder(JsonObject f)
    {
        decimal total = Dec(f, "total"), paye = Dec(f, "amountPaid");
        f["balance"] = total - paye;
        var s = Statut(f);
        if (s == InvoiceStatus.Cancelled) return;
        if (paye > 0m) s = paye >= total ? InvoiceStatus.Paid : InvoiceStatus.PartiallyPaid;
        else if (s is InvoiceStatus.Paid or InvoiceStatus.PartiallyPaid) s = InvoiceStatus.Sent;
        f["status"] = (int)s;
    }

    internal static void Encaisser(ResourceStore store, Guid id, JsonObject f, decimal montant)
    {
        f["amountPaid"] = Dec(f, "amountPaid") + montant;
        Solder(f);
        store.Replace("invoices", id, f);
    }

    private static bool EnRetard(JsonObject f) => Statut(f) == InvoiceStatus.Overdue
        || (Statut(f) is InvoiceStatus.Sent or InvoiceStatus.PartiallyPaid && Date(f, "dueDate").Date < DateTime.Today && Dec(f, "balance") > 0m);

    // ── Acomptes ──

    /// <summary>Déduit de la facture ce qui reste de l'acompte (au plus son solde) ; rend l'imputation ou le refus.</summary>
    private static object Imputer(ResourceStore store, Guid depotId, Guid factureId)
    {
        if (store.Get("deposits", depotId) is not { } d) return "Acompte introuvable.";
        if (store.Get("invoices", factureId) is not { } f) return "Facture introuvable.";
        if (Lire(d["status"], DepositStatus.Refunded) == DepositStatus.Refunded) return "Cet acompte a été remboursé.";
        if (Texte(d, "customerId") != Texte(f, "customerId")) return "Cet acompte appartient à un autre client.";
        var reste = Dec(d, "remaining");
        if (reste <= 0m) return "Cet acompte est déjà entièrement imputé.";
        var solde = Dec(f, "total") - Dec(f, "amountPaid");
        if (solde <= 0m) return "La facture est déjà soldée : aucun acompte à déduire.";
        var montant = Math.Min(reste, solde);
        var v = RecuTaxes.Repartir(montant, Dec(f, "total"), Dec(f, "gstAmount"), Dec(f, "qstAmount"));
        var a = Objet(new
        {
            depositId = depotId, depositNumber = Texte(d, "number"), invoiceId = factureId, invoiceNumber = Texte(f, "number"),
            appliedDate = DateTime.Today, amount = montant, subtotal = v.HorsTaxes, gstAmount = v.Tps, qstAmount = v.Tvq,
        });
        store.Add("deposit-applications", a);
        Consommer(store, depotId, d, montant);
        Encaisser(store, factureId, f, montant);
        return a;
    }

    private static void Consommer(ResourceStore store, Guid id, JsonObject d, decimal montant)
    {
        var applique = Dec(d, "appliedAmount") + montant;
        d["appliedAmount"] = applique;
        d["remaining"] = Dec(d, "amount") - applique;
        d["status"] = (int)(applique <= 0m ? DepositStatus.Received : applique >= Dec(d, "amount") ? DepositStatus.Applied : DepositStatus.PartiallyApplied);
        store.Replace("deposits", id, d);
    }

    // ── Plans de paiement ──

    private static object CreerPlan(ResourceStore store, JsonObject e)
    {
        var mode = Lire(e["mode"], PaymentPlanMode.InvoiceInstallments);
        JsonObject? facture = null, soumission = null;
        decimal baseMontant;
        if (mode == PaymentPlanMode.InvoiceInstallments)
        {
            facture = IdDe(e, "invoiceId") is { } fi ? store.Get("invoices", fi) : null;
            if (facture is null) return "La facture du plan est introuvable.";
            if (Statut(facture) == InvoiceStatus.Draft) return "Finalisez la facture (statut « Envoyée ») avant d'y poser un échéancier.";
            baseMontant = Dec(facture, "total") - Dec(facture, "amountPaid");
        }
        else
        {
            soumission = IdDe(e, "quoteId") is { } qi ? store.Get("quotes", qi) : null;
            if (soumission is null) return "La soumission du plan est introuvable.";
            if (Lire(soumission["status"], QuoteStatus.Draft) != QuoteStatus.Accepted) return "Seule une soumission acceptée se facture par jalons.";
            baseMontant = Dec(soumission, "subtotal");
        }
        if (baseMontant <= 0m) return "Il ne reste rien à répartir.";
        var doc = (facture ?? soumission)!;
        if (store.List("payment-plans").OfType<JsonObject>().Select(p => Plan(store, p)).Any(p =>
                Lire(p["status"], PaymentPlanStatus.Cancelled) == PaymentPlanStatus.Active && Texte(p, facture is null ? "quoteId" : "invoiceId") == Texte(doc, "id")))
            return "Ce document a déjà un plan actif.";
        var jalons = new JsonArray();
        decimal somme = 0m;
        foreach (var (j, n) in (e["jalons"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select((j, n) => (j, n)))
        {
            var genre = Lire(j["kind"], InstallmentKind.Balance);
            var montant = genre switch
            {
                InstallmentKind.Percent => Math.Round(baseMontant * Dec(j, "percent") / 100m, 2, MidpointRounding.AwayFromZero),
                InstallmentKind.FixedAmount => Dec(j, "amount"),
                _ => baseMontant - somme,
            };
            somme += montant;
            jalons.Add(Objet(new
            {
                id = Guid.NewGuid(), sequence = n + 1, label = Texte(j, "label") ?? $"Jalon {n + 1}", kind = genre,
                percent = genre == InstallmentKind.Percent ? Dec(j, "percent") : 0m, amount = montant, dueDate = Date(j, "dueDate"),
            }));
        }
        if (jalons.Count == 0) return "Un plan a besoin d'au moins un jalon.";
        if (Math.Abs(baseMontant - somme) > 0.02m) return $"Le total des jalons ({Argent(somme)}) ne correspond pas au montant à répartir ({Argent(baseMontant)}).";
        var numero = Texte(doc, "number");
        var plan = Objet(new
        {
            number = $"PP-{store.List("payment-plans").Count + 1:D4}",
            name = Texte(e, "name") ?? (facture is null ? $"Jalons {numero}" : $"Échéancier {numero}"),
            mode, status = PaymentPlanStatus.Active, customerId = IdDe(doc, "customerId"),
            customerName = Texte(store.Get("customers", IdDe(doc, "customerId") ?? Guid.Empty), "name") ?? "",
            quoteId = Texte(soumission, "id"), quoteNumber = soumission is null ? null : numero,
            invoiceId = Texte(facture, "id"), invoiceNumber = facture is null ? null : numero,
            currency = Texte(doc, "currency") ?? "CAD", baseAmount = baseMontant, paidAtCreation = facture is null ? 0m : Dec(facture, "amountPaid"),
            reminderDaysBefore = (int)Dec(e, "reminderDaysBefore"), autoInvoice = e["autoInvoice"]?.GetValue<bool>() ?? false,
            notes = Texte(e, "notes"), createdAtUtc = DateTime.UtcNow,
        });
        plan["jalons"] = jalons;
        store.Add("payment-plans", plan);
        return Plan(store, plan);
    }

    /// <summary>
    /// Le plan tel que l'écran le lit : chaque jalon avec son état, son payé et son solde (un échéancier impute les
    /// paiements de la facture dans l'ordre des échéances ; un jalon de soumission suit sa propre facture), puis les cumuls.
    /// </summary>
    private static JsonObject Plan(ResourceStore store, JsonObject p)
    {
        var parJalons = Lire(p["mode"], PaymentPlanMode.InvoiceInstallments) == PaymentPlanMode.ProgressiveBilling;
        var statut = Lire(p["status"], PaymentPlanStatus.Active);
        var facture = IdDe(p, "invoiceId") is { } fi ? store.Get("invoices", fi) : null;
        var aImputer = facture is null ? 0m : Dec(facture, "amountPaid") - Dec(p, "paidAtCreation");
        decimal facture_ = 0m, encaisse = 0m, resteEncaisser = 0m;
        var jalons = new JsonArray();
        foreach (var j in p["jalons"]!.AsArray().OfType<JsonObject>())
        {
            var montant = Dec(j, "amount");
            var jf = parJalons && IdDe(j, "invoiceId") is { } ji ? store.Get("invoices", ji) : null;
            decimal paye, solde;
            if (parJalons) { paye = jf is null ? 0m : Dec(jf, "amountPaid"); solde = jf is null ? 0m : Dec(jf, "total") - paye; }
            else { paye = Math.Min(montant, Math.Max(0m, aImputer)); aImputer -= paye; solde = montant - paye; }
            var retard = Date(j, "dueDate").Date < DateTime.Today;
            var (etat, etatFr) = j["annule"] is not null ? ("Annule", "Annulé")
                : parJalons ? (jf is null ? (retard ? ("EnRetard", "À facturer, en retard") : ("Planifie", "À facturer")) : solde <= 0m ? ("Paye", "Payé") : ("Facture", "Facturé"))
                : solde <= 0m ? ("Paye", "Payé") : retard ? ("EnRetard", "En retard") : paye > 0m ? ("Partiel", "Payé en partie") : ("AVenir", "À venir");
            if (jf is not null) facture_ += montant;
            encaisse += paye;
            resteEncaisser += parJalons ? solde : 0m;
            var o = (JsonObject)j.DeepClone();
            o["etat"] = etat; o["etatFr"] = etatFr; o["paye"] = paye; o["solde"] = solde;
            o["invoiceTotal"] = jf is null ? null : Dec(jf, "total");
            o["invoiceStatus"] = jf is null ? null : (int)Statut(jf);
            o["aFacturer"] = parJalons && statut == PaymentPlanStatus.Active && jf is null && etat != "Annule";
            jalons.Add(o);
        }
        var ouverts = jalons.OfType<JsonObject>().Where(j => Texte(j, "etat") is not ("Annule" or "Paye")).OrderBy(j => Date(j, "dueDate")).ToList();
        if (statut == PaymentPlanStatus.Active && ouverts.Count == 0) statut = PaymentPlanStatus.Completed;
        var r = (JsonObject)p.DeepClone();
        r["status"] = (int)statut;
        r["jalons"] = jalons;
        r["facture"] = parJalons ? facture_ : Dec(p, "baseAmount");
        r["resteAFacturer"] = parJalons ? Dec(p, "baseAmount") - facture_ : 0m;
        r["encaisse"] = encaisse;
        r["resteAEncaisser"] = parJalons ? resteEncaisser : Dec(p, "baseAmount") - encaisse;
        r["prochaineDate"] = ouverts.Count == 0 ? null : Date(ouverts[0], "dueDate");
        r["prochainLibelle"] = ouverts.Count == 0 ? null : Texte(ouverts[0], "label");
        r["prochainMontant"] = ouverts.Count == 0 ? null : Dec(ouverts[0], "amount");
        r["enRetard"] = jalons.OfType<JsonObject>().Count(j => Texte(j, "etat") == "EnRetard");
        return r;
    }

    private static JsonObject? Jalon(JsonObject p, Guid id) =>
        p["jalons"]?.AsArray().OfType<JsonObject>().FirstOrDefault(j => Texte(j, "id") == id.ToString());

    /// <summary>Envoie au client l'échéancier, ou le rappel de la prochaine échéance (envoi consigné).</summary>
    private static IResult Aviser(ResourceStore store, Guid id, bool rappel)
    {
        if (store.Get("payment-plans", id) is not { } brut) return Introuvable("Plan");
        var p = Plan(store, brut);
        var lignes = p["jalons"]!.AsArray().OfType<JsonObject>()
            .Where(j => !rappel || Texte(j, "etat") is "AVenir" or "EnRetard" or "Partiel")
            .Select(j => $"{Date(j, "dueDate"):yyyy-MM-dd} · {Texte(j, "label")} · {Argent(Dec(j, rappel ? "solde" : "amount"))}").ToList();
        if (rappel && lignes.Count == 0) return Erreur("Aucune échéance à rappeler sur ce plan.");
        var a = Courriel(store, IdDe(p, "customerId"), (rappel ? "Rappel d'échéance — " : "Échéancier — ") + Texte(p, "name"),
            string.Join("\n", rappel ? lignes.Take(1) : lignes), null, id);
        return a is null ? SansCourriel() : Results.Ok(new { sentTo = a });
    }

    // ── Envoi consigné (le service de courriel du serveur) ──

    internal static string? Courriel(ResourceStore store, Guid? clientId, string sujet, string corps, string? pieceJointe, Guid lie)
    {
        var a = Texte(clientId is { } c ? store.Get("customers", c) : null, "email");
        if (string.IsNullOrWhiteSpace(a)) return null;
        store.Add("sent-emails", Objet(new { to = a, subject = sujet, body = corps, attachment = pieceJointe, relatedId = lie, sentAtUtc = DateTime.UtcNow }));
        return a;
    }

    internal static IResult SansCourriel() => Erreur("Le client n'a pas d'adresse courriel : ajoutez-la à sa fiche avant l'envoi.");

    // ── PDF de remplacement : numéro, client, lignes et total ──

    private static IEnumerable<string> LignesPdf(JsonObject f)
    {
        yield return $"FACTURE {Texte(f, "number")}";
        yield return $"Client : {Texte(f, "customerName")}";
        yield return $"Date : {Date(f, "issueDate"):yyyy-MM-dd}    Echeance : {Date(f, "dueDate"):yyyy-MM-dd}";
        yield return "";
        foreach (var l in (f["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            yield return Lire(l["kind"], DocLineKind.Item) == DocLineKind.Section
                ? (Texte(l, "description") ?? "").ToUpperInvariant()
                : $"{Texte(l, "description")}    {Dec(l, "quantity"):0.##} x {Argent(Dec(l, "price"))}    {Argent(Dec(l, "lineSubtotal"))}";
        yield return "";
        yield return $"Sous-total : {Argent(Dec(f, "subtotal"))}";
        yield return $"TPS : {Argent(Dec(f, "gstAmount"))}    TVQ : {Argent(Dec(f, "qstAmount"))}";
        yield return $"TOTAL : {Argent(Dec(f, "total"))}";
    }

    internal static byte[] Pdf(IEnumerable<string> lignes)
    {
        var latin = Encoding.Latin1;
        var texte = new StringBuilder("BT /F1 11 Tf 50 800 Td 15 TL\n");
        foreach (var l in lignes) texte.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
        texte.Append("ET");
        var objets = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {latin.GetByteCount(texte.ToString())} >>\nstream\n{texte}\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var positions = new List<int>();
        for (var i = 0; i < objets.Length; i++)
        {
            positions.Add(latin.GetByteCount(pdf.ToString()));
            pdf.Append($"{i + 1} 0 obj\n{objets[i]}\nendobj\n");
        }
        var xref = latin.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objets.Length + 1}\n0000000000 65535 f \n");
        foreach (var p in positions) pdf.Append($"{p:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objets.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return latin.GetBytes(pdf.ToString());
    }

    // ── Lecture des objets JSON ──

    internal static IResult Repondre(object r) => r is string refus ? Erreur(refus) : Results.Ok(r);
    internal static IResult Erreur(string message) => Results.Json(new { error = message }, statusCode: StatusCodes.Status400BadRequest);
    internal static IResult Introuvable(string quoi) => Results.Json(new { error = $"{quoi} introuvable." }, statusCode: StatusCodes.Status404NotFound);
    internal static JsonObject Objet(object o) => JsonSerializer.SerializeToNode(o, Ecriture)!.AsObject();
    internal static string Argent(decimal v) => v.ToString("#,##0.00", Fr) + " $";
    internal static T Lire<T>(JsonNode? n, T defaut) where T : struct, Enum
    {
        try { return n is null ? defaut : n.Deserialize<T>(Lecture); }
        catch (JsonException) { return defaut; }
    }
    private static InvoiceStatus Statut(JsonObject f) => Lire(f["status"], InvoiceStatus.Draft);
    internal static string? Texte(JsonObject? o, string k) => o?[k] is JsonValue v && v.TryGetValue(out string? s) ? s : null;
    internal static Guid? IdDe(JsonObject? o, string k) => Guid.TryParse(Texte(o, k), out var g) && g != Guid.Empty ? g : null;
    internal static decimal Dec(JsonObject? o, string k) =>
        o?[k] is JsonValue v && decimal.TryParse(v.ToJsonString().Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0m;
    internal static DateTime Date(JsonObject? o, string k) =>
        o?[k] is JsonValue v && (v.TryGetValue(out DateTime d) || (v.TryGetValue(out string? s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))) ? d : DateTime.MinValue;
}
