/*
 * Serves quote, recurring-invoice and subscription routes over the shared ResourceStore, passing
 * data between collections keyed by path strings such as "quotes", "quotes/{id}/online",
 * "invoices/recurring" and "subscriptions". Quotes are validated and numbered SOU-0001 and upward
 * by Enregistrer, and a quote is converted by copying its fields into a new draft invoice saved
 * through InvoicingRoutes.Enregistrer. Online links keep at most one active send, because each new
 * send first cancels the active ones through Annuler. A link's Expired state is worked out each
 * time Envois reads it. Running a recurring model saves an invoice dated at its nextRunDate, then
 * moves that date forward with Suivante and ends the model once the next date passes its endDate.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CyreNex.Tenant.Domain.Entities;
using static CyreNex.ApiStub.InvoicingRoutes;

namespace CyreNex.ApiStub;

/// <summary>
/// Soumissions : totaux par DocumentMath (comme les factures), PDF, envoi consigné, conversion en facture et liens
/// d'acceptation en ligne ; génération d'un modèle récurrent ; factures et annulation d'un abonnement.
/// </summary>
public static class QuotesRoutes
{
    private const string T = "/api/tenant/";

    public static void MapQuotesRoutes(this WebApplication app, ResourceStore store)
    {
        // ── Soumissions ──
        app.MapPost(T + "quotes", (JsonObject q) => Repondre(Enregistrer(store, q, null)));
        app.MapPut(T + "quotes/{id:guid}", (Guid id, JsonObject q) => Repondre(Enregistrer(store, q, id)));
        app.MapGet(T + "quotes/{id:guid}/pdf", (Guid id) => store.Get("quotes", id) is { } q
            ? Results.File(Pdf(LignesPdf(q)), "application/pdf", $"soumission-{Texte(q, "number")}.pdf")
            : Introuvable("Soumission"));
        app.MapPost(T + "quotes/{id:guid}/send", (Guid id) =>
        {
            if (store.Get("quotes", id) is not { } q) return Introuvable("Soumission");
            var no = Texte(q, "number");
            var a = Courriel(store, IdDe(q, "customerId"), $"Soumission {no}",
                $"Soumission {no} : total {Argent(Dec(q, "total"))}, valide jusqu'au {Date(q, "expiryDate"):yyyy-MM-dd}.", $"soumission-{no}.pdf", id);
            if (a is null) return SansCourriel();
            Envoyee(store, id, q);
            return Results.Ok(new { sentTo = a });
        });
        app.MapPost(T + "quotes/{id:guid}/convert", (Guid id) =>
        {
            if (store.Get("quotes", id) is not { } q) return Introuvable("Soumission");
            if (Lire(q["status"], QuoteStatus.Draft) == QuoteStatus.ConvertedToInvoice)
                return Erreur($"Cette soumission est déjà convertie en facture ({Texte(q, "invoiceNumber")}).");
            // The invoice keeps the quote's lines and references; its lines go through DocumentMath again (InvoicingRoutes).
            var termes = (int)Dec(store.Get("customers", IdDe(q, "customerId") ?? Guid.Empty), "paymentTermsDays");
            var f = Objet(new
            {
                customerId = IdDe(q, "customerId"), status = InvoiceStatus.Draft, issueDate = DateTime.Today,
                dueDate = DateTime.Today.AddDays(termes > 0 ? termes : 30), quoteNumber = Texte(q, "number"), customerPo = Texte(q, "customerReference"),
            });
            foreach (var k in new[] { "currency", "salesperson", "deliveryDate", "shippingMethod", "shipToName", "shipToAddress", "terms", "notes", "chargeGst", "chargeQst", "lines" })
                f[k] = q[k]?.DeepClone();
            if (InvoicingRoutes.Enregistrer(store, f, null) is not JsonObject facture) return Erreur("La facture n'a pas pu être créée.");
            q["status"] = (int)QuoteStatus.ConvertedToInvoice;
            q["invoiceId"] = Texte(facture, "id");
            q["invoiceNumber"] = Texte(facture, "number");
            store.Replace("quotes", id, q);
            return Results.Ok(new { id = Texte(facture, "id"), number = Texte(facture, "number") });
        });

        // ── Acceptation en ligne : un envoi par lien, le dernier seul actif ──
        app.MapGet(T + "quotes/{id:guid}/online", (Guid id) => Results.Ok(Envois(store, id).OrderByDescending(e => Date(e, "createdAtUtc"))));
        app.MapPost(T + "quotes/{id:guid}/online/send", (Guid id, JsonObject corps) =>
        {
            if (store.Get("quotes", id) is not { } q) return Introuvable("Soumission");
            var jours = (int)Dec(corps, "days");
            if (jours is < 1 or > 90) return Erreur("Le lien est valable de 1 à 90 jours.");
            var expire = DateTime.UtcNow.AddDays(jours);
            var a = Courriel(store, IdDe(q, "customerId"), $"Soumission {Texte(q, "number")} à accepter en ligne",
                $"{Texte(corps, "message")}\nLien valable jusqu'au {expire.ToLocalTime():yyyy-MM-dd}.".TrimStart(), null, id);
            if (a is null) return SansCourriel();
            Annuler(store, id);
            var envoi = Objet(new { quoteId = id, status = "Sent", sentTo = a, message = Texte(corps, "message"), createdAtUtc = DateTime.UtcNow, expiresAtUtc = expire });
            store.Add($"quotes/{id}/online", envoi);
            Envoyee(store, id, q);
            return Results.Ok(envoi);
        });
        app.MapPost(T + "quotes/{id:guid}/online/cancel", (Guid id) =>
            Annuler(store, id) == 0 ? Erreur("Aucun lien actif à annuler pour cette soumission.") : Results.Ok(new { cancelled = true }));

        // ── Facturation récurrente : la facture du modèle, puis la prochaine date avance d'une période ──
        app.MapPost(T + "invoices/recurring/{id:guid}/run-now", (Guid id) =>
        {
            if (store.Get("invoices/recurring", id) is not { } m) return Introuvable("Modèle");
            if (Lire(m["status"], RecurringStatus.Active) != RecurringStatus.Active) return Erreur("Seul un modèle actif génère une facture.");
            var date = Date(m, "nextRunDate").Date;
            var f = Objet(new
            {
                customerId = IdDe(m, "customerId"), status = InvoiceStatus.Draft, issueDate = date, currency = Texte(m, "currency") ?? "CAD",
                dueDate = date.AddDays((double)Dec(m, "paymentTermsDays")), notes = Texte(m, "notes"), recurringTemplateId = id, chargeGst = true, chargeQst = true,
                lines = (m["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                    .Select(l => new { description = Texte(l, "description"), quantity = Dec(l, "quantity"), price = Dec(l, "unitPrice") }),
            });
            if (InvoicingRoutes.Enregistrer(store, f, null) is not JsonObject facture) return Erreur("La facture du modèle n'a pas pu être créée.");
            var suivante = Suivante(Lire(m["frequency"], RecurringFrequency.Monthly), date);
            m["lastRunDate"] = date;
            m["nextRunDate"] = suivante;
            if (m["endDate"] is not null && suivante > Date(m, "endDate")) m["status"] = (int)RecurringStatus.Ended;
            store.Replace("invoices/recurring", id, m);
            return Results.Ok(new { invoiceId = Texte(facture, "id"), invoiceNumber = Texte(facture, "number") });
        });

        // ── Abonnements ──
        app.MapGet(T + "subscriptions/{id:guid}/invoices", (Guid id) =>
        {
            if (store.Get("subscriptions", id) is not { } s) return Introuvable("Abonnement");
            var courriels = store.List("sent-emails").OfType<JsonObject>().ToList();
            return Results.Ok(store.List("invoices").OfType<JsonObject>().Where(f => Texte(f, "subscriptionId") == id.ToString()).Select(f =>
            {
                var debut = f["periodStart"] is null ? Date(f, "issueDate") : Date(f, "periodStart");
                return new
                {
                    invoiceId = Texte(f, "id"), invoiceNumber = Texte(f, "number"), periodStart = debut,
                    periodEnd = f["periodEnd"] is null ? debut.AddMonths(Math.Max(1, (int)Dec(s, "billingCycleMonths"))).AddDays(-1) : Date(f, "periodEnd"),
                    total = Dec(f, "total"), invoiceStatus = Lire(f["status"], InvoiceStatus.Draft), amountPaid = Dec(f, "amountPaid"),
                    emailSentAtUtc = courriels.Where(c => Texte(c, "relatedId") == Texte(f, "id")).Select(c => (DateTime?)Date(c, "sentAtUtc")).Max(),
                    kind = Lire(f["subscriptionKind"], SubscriptionInvoiceKind.Scheduled),
                };
            }).OrderByDescending(r => r.periodStart));
        });
        app.MapPost(T + "subscriptions/{id:guid}/cancel", (Guid id, JsonObject corps) =>
        {
            if (store.Get("subscriptions", id) is not { } s) return Introuvable("Abonnement");
            if (corps["endDate"] is null) return Erreur("La date de fin du service est requise.");
            var fin = Date(corps, "endDate").Date;
            if (fin < Date(s, "startDate").Date) return Erreur($"La date de fin ne peut pas précéder le début de l'abonnement ({Date(s, "startDate"):yyyy-MM-dd}).");
            s["status"] = (int)SubscriptionStatus.Cancelled;
            s["endDate"] = fin;
            s["cancellationReason"] = Texte(corps, "reason");
            s["nextBillingDate"] = null;
            store.Replace("subscriptions", id, s);
            return Results.Ok(s);
        });
    }

    /// <summary>Valide et calcule la soumission (mêmes règles que la facture), numérote SOU-0001…, puis l'enregistre.</summary>
    private static object Enregistrer(ResourceStore store, JsonObject q, Guid? id)
    {
        var ancien = id is { } i ? store.Get("quotes", i) : null;
        if (id is not null && ancien is null) return "Soumission introuvable.";
        if (IdDe(q, "customerId") is not { } clientId) return "Le client est requis : choisissez le client de la soumission.";
        if (Calculer(q) is { } refus) return refus;
        q["customer"] = store.Get("customers", clientId);
        if (string.IsNullOrWhiteSpace(Texte(q, "number")))
            q["number"] = Texte(ancien, "number") ?? $"SOU-{store.List("quotes").OfType<JsonObject>().Select(o => Regex.Match(Texte(o, "number") ?? "", @"^SOU-(\d+)$"))
                .Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max() + 1:0000}";
        foreach (var k in new[] { "invoiceId", "invoiceNumber" }) q[k] = ancien?[k]?.DeepClone();
        q["status"] = (int)Lire(q["status"], QuoteStatus.Draft);
        if (id is { } existant) store.Replace("quotes", existant, q);
        else store.Add("quotes", q);
        return q;
    }

    /// <summary>Une soumission en brouillon passe à « Envoyée » quand le client la reçoit.</summary>
    private static void Envoyee(ResourceStore store, Guid id, JsonObject q)
    {
        if (Lire(q["status"], QuoteStatus.Draft) != QuoteStatus.Draft) return;
        q["status"] = (int)QuoteStatus.Sent;
        store.Replace("quotes", id, q);
    }

    /// <summary>Les envois du lien, chacun avec son état du moment : un lien non répondu passe expiré à sa date.</summary>
    private static IEnumerable<JsonObject> Envois(ResourceStore store, Guid id) => store.List($"quotes/{id}/online").OfType<JsonObject>().Select(e =>
    {
        if (Texte(e, "status") is "Sent" or "Viewed" && Date(e, "expiresAtUtc") < DateTime.UtcNow) e["status"] = "Expired";
        e["active"] = Texte(e, "status") is "Sent" or "Viewed";
        return e;
    });

    /// <summary>Annule les liens encore actifs de la soumission ; rend leur nombre.</summary>
    private static int Annuler(ResourceStore store, Guid id)
    {
        var actifs = Envois(store, id).Where(e => e["active"]!.GetValue<bool>()).ToList();
        foreach (var e in actifs)
        {
            e["status"] = "Cancelled";
            e["active"] = false;
            store.Replace($"quotes/{id}/online", IdDe(e, "id")!.Value, e);
        }
        return actifs.Count;
    }

    /// <summary>The next run date of a recurring model (invoices here, vendor bills in PurchasingRoutes).</summary>
    internal static DateTime Suivante(RecurringFrequency frequence, DateTime date) => frequence switch
    {
        RecurringFrequency.Weekly => date.AddDays(7),
        RecurringFrequency.Biweekly => date.AddDays(14),
        RecurringFrequency.Quarterly => date.AddMonths(3),
        RecurringFrequency.Yearly => date.AddYears(1),
        _ => date.AddMonths(1),
    };

    private static IEnumerable<string> LignesPdf(JsonObject q)
    {
        yield return $"SOUMISSION {Texte(q, "number")}";
        yield return $"Client : {Texte(q["customer"] as JsonObject, "name")}";
        yield return $"Date : {Date(q, "issueDate"):yyyy-MM-dd}    Valide jusqu'au : {Date(q, "expiryDate"):yyyy-MM-dd}";
        yield return "";
        foreach (var l in (q["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            yield return $"{Texte(l, "description")}    {Dec(l, "quantity"):0.##} x {Argent(Dec(l, "price"))}    {Argent(Dec(l, "lineSubtotal"))}";
        yield return "";
        yield return $"Sous-total : {Argent(Dec(q, "subtotal"))}";
        yield return $"TPS : {Argent(Dec(q, "gstAmount"))}    TVQ : {Argent(Dec(q, "qstAmount"))}";
        yield return $"TOTAL : {Argent(Dec(q, "total"))}";
        yield return "";
        yield return "Acceptee par : ______________________    Date : ____________";
    }
}
