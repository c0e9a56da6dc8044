/*
 * Registers the tenant HTTP endpoints for text messages, social posts, online-store connections
 * and the single email-branding record, all reading and writing JSON records in the shared
 * ResourceStore passed to MapMarketingRoutes. A text send first resolves the customer and carrier,
 * then Livrer reduces the number to 10 digits and checks the carrier and daily cap, writing an
 * entry to "sent-emails" when all pass; the outcome is then saved to "sms/log". Queued social
 * posts add one "social/publications" record per publishable account whose "name (network)" label
 * was targeted. A store sync marks the store "Running" under Verrou, then imports orders and
 * customers through Synchroniser outside the lock, logs a run and sets the final status; on an
 * exception it stores "Failed" and rethrows. Invoicing an order builds invoice lines from the
 * order and hands them to InvoicingRoutes.Enregistrer, then records the invoice id and number on
 * the order.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using CyreNex.Shared.Ecommerce;
using CyreNex.Shared.Sms;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

/// <summary>
/// Communications et marketing. Les services du dehors sont des stand-ins qui consignent ce qu'on leur envoie :
/// la passerelle courriel→texto des opérateurs écrit dans le courrier consigné (« sent-emails », adresse numéro@passerelle),
/// les réseaux sociaux dans « social/publications », et chaque boutique en ligne est la liste des commandes qu'on a
/// déposées chez elle (« shop-standin/{boutique}/orders »), que la synchronisation importe. Une facture tirée d'une
/// commande passe par le calcul des factures (DocumentMath).
/// </summary>
public static class MarketingRoutes
{
    private const string T = "/api/tenant/";
    private static readonly JsonSerializerOptions Lecture = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private static readonly JsonSerializerOptions Ecriture = new(JsonSerializerDefaults.Web);
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");
    private static readonly object Verrou = new();

    /// <summary>Opérateurs canadiens et domaine de leur passerelle courriel→texto.</summary>
    private static readonly Dictionary<SmsCarrier, (string Libelle, string Domaine)> Operateurs = new()
    {
        [SmsCarrier.Bell] = ("Bell", "txt.bell.ca"), [SmsCarrier.Telus] = ("Telus", "msg.telus.com"),
        [SmsCarrier.Rogers] = ("Rogers", "pcs.rogers.com"), [SmsCarrier.Fido] = ("Fido", "fido.ca"),
        [SmsCarrier.Videotron] = ("Vidéotron", "texto.videotron.ca"), [SmsCarrier.Koodo] = ("Koodo", "msg.koodomobile.com"),
        [SmsCarrier.VirginPlus] = ("Virgin Plus", "vmobile.ca"), [SmsCarrier.Freedom] = ("Freedom", "txt.freedommobile.ca"),
        [SmsCarrier.Chatr] = ("Chatr", "pcs.chatrwireless.com"), [SmsCarrier.PublicMobile] = ("Public Mobile", "msg.telus.com"),
        [SmsCarrier.SaskTel] = ("SaskTel", "sms.sasktel.com"),
    };

    private static readonly string[] Reseaux = { "bluesky", "mastodon", "facebook", "instagram", "linkedin", "threads", "x", "tiktok", "youtube", "pinterest", "reddit" };
    /// <summary>Réseaux où la publication part toute seule ; les autres gardent le compte en attente.</summary>
    private static readonly string[] Automatiques = { "bluesky", "mastodon", "facebook", "instagram", "linkedin", "threads" };

    public static void MapMarketingRoutes(this WebApplication app, ResourceStore store)
    {
        MapSms(app, store);
        MapSocial(app, store);
        MapEcommerce(app, store);

        // ── Charte courriel (une seule par entreprise) ──
        app.MapGet(T + "email-branding", () => Results.Ok(Unique(store, "email-branding") ?? JsonSerializer.SerializeToNode(new EmailBranding(), Ecriture)));
        app.MapPut(T + "email-branding", (JsonObject b) =>
        {
            b["updatedAtUtc"] = DateTime.UtcNow;
            return Results.Ok(Remplacer(store, "email-branding", b));
        });
    }

    // ───────────────────────── Textos ─────────────────────────

    private static void MapSms(WebApplication app, ResourceStore store)
    {
        app.MapGet(T + "sms/carriers", () => Results.Ok(Operateurs.Select(o => new SmsCarrierInfo(o.Key.ToString(), o.Value.Libelle, o.Value.Domaine))));
        app.MapGet(T + "sms/config", () => Results.Ok(Config(store)));
        app.MapPut(T + "sms/config", (JsonObject b) =>
        {
            b["updatedAtUtc"] = DateTime.UtcNow;
            return Results.Ok(Remplacer(store, "sms/config", b));
        });
        app.MapGet(T + "sms/status", () =>
        {
            var c = Config(store);
            var parti = EnvoyesAujourdhui(store);
            var passerelle = c.Provider == SmsProvider.EmailGateway;
            return Results.Ok(new SmsStatusInfo(c.Provider.ToString(), passerelle, passerelle ? "passerelle courriel des opérateurs" : "voip.ms",
                passerelle ? null : "voip.ms n'est pas configuré sur ce serveur : choisissez la passerelle courriel des opérateurs.",
                parti, c.DailyLimit, Math.Max(0, c.DailyLimit - parti), c.MaxRecipientsPerBatch, c.MaxBodyLength, false));
        });
        app.MapGet(T + "sms", (string? status, string? search) =>
        {
            var clients = store.List("customers").ToDictionary(c => S(c, "id"), c => S(c, "name"));
            return Results.Ok(Journal(store)
                .Where(l => string.IsNullOrEmpty(status) || (Enum.TryParse<SmsStatus>(status, out var s) && l.Status == s))
                .Where(l => string.IsNullOrWhiteSpace(search) || new[] { l.ToNumber, l.Body, clients.GetValueOrDefault(l.CustomerId.ToString() ?? "") ?? "" }
                    .Any(t => t.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(l => l.SentAtUtc));
        });
        app.MapPost(T + "sms/send", (SmsSendRequest r) =>
        {
            var client = r.CustomerId is { } cid ? Client(store, cid) : null;
            if (r.CustomerId is not null && client is null) return Err("Client introuvable.", 404);
            if (client?.SmsOptOut == true) return Err($"{client.Name} a demandé de ne plus recevoir de textos.");
            if (string.IsNullOrWhiteSpace(r.Body)) return Err("Le message est vide.");
            var operateur = Enum.TryParse<SmsCarrier>(r.Carrier, true, out var o) ? o : client?.SmsCarrier ?? SmsCarrier.Unknown;
            var log = new SmsLog { CustomerId = client?.Id, Body = Corps(Config(store), r.Body, client) };
            Livrer(store, log, r.ToNumber ?? client?.Mobile, operateur);
            log.Id = store.Add("sms/log", Noeud(log));
            return Results.Ok(log);
        });
        app.MapPost(T + "sms/{id:guid}/retry", (Guid id) =>
        {
            if (store.Get("sms/log", id)?.Deserialize<SmsLog>(Lecture) is not { } log) return Err("Texto introuvable.", 404);
            if (log.Status is SmsStatus.Sent or SmsStatus.Delivered) return Err("Ce texto est déjà parti.", 409);
            // Le réessai relit la fiche du client : un numéro ou un opérateur corrigé entre-temps sert au nouvel envoi.
            var client = log.CustomerId is { } cid ? Client(store, cid) : null;
            Livrer(store, log, client?.Mobile ?? log.ToNumber, client is { SmsCarrier: not SmsCarrier.Unknown } ? client.SmsCarrier : log.Carrier);
            store.Replace("sms/log", id, Noeud(log));
            return Results.Ok(log);
        });
        app.MapPost(T + "sms/bulk", (SmsBulkRequest r) =>
        {
            var c = Config(store);
            var ids = r.CustomerIds ?? new();
            if (string.IsNullOrWhiteSpace(r.Body)) return Err("Le message est vide.");
            if (ids.Count > c.MaxRecipientsPerBatch) return Err($"Maximum {c.MaxRecipientsPerBatch} destinataires par envoi.");
            int envoyes = 0, echecs = 0;
            var ignores = new List<string>();
            foreach (var id in ids)
            {
                var client = Client(store, id);
                if (client is null) { ignores.Add($"{id} : client introuvable"); continue; }
                if (client.SmsOptOut) { ignores.Add($"{client.Name} : désabonné(e)"); continue; }
                if (string.IsNullOrWhiteSpace(client.Mobile)) { ignores.Add($"{client.Name} : sans cellulaire"); continue; }
                var log = new SmsLog { CustomerId = client.Id, Body = Corps(c, r.Body, client) };
                Livrer(store, log, client.Mobile, client.SmsCarrier);
                store.Add("sms/log", Noeud(log));
                if (log.Status == SmsStatus.Failed) echecs++; else envoyes++;
            }
            return Results.Ok(new SmsBulkResult(Guid.NewGuid(), envoyes, echecs, ignores.Count, ignores));
        });
    }

    /// <summary>Remet le texto à la passerelle de l'opérateur (un courriel à numéro@domaine), ou note pourquoi il ne part pas.</summary>
    private static void Livrer(ResourceStore store, SmsLog log, string? numero, SmsCarrier operateur)
    {
        var chiffres = new string((numero ?? "").Where(char.IsDigit).ToArray());
        if (chiffres.Length == 11 && chiffres[0] == '1') chiffres = chiffres[1..];
        var limite = Config(store).DailyLimit;
        log.ToNumber = chiffres.Length == 10 ? chiffres : numero ?? "";
        log.Carrier = operateur;
        log.Attempts++;
        log.SentAtUtc = DateTime.UtcNow;
        log.ErrorMessage = chiffres.Length != 10 ? $"Numéro invalide : « {numero} » n'a pas 10 chiffres."
            : !Operateurs.ContainsKey(operateur) ? "Opérateur inconnu : indiquez-le pour passer par sa passerelle."
            : limite > 0 && EnvoyesAujourdhui(store) >= limite ? $"Plafond quotidien atteint ({limite} textos)."
            : null;
        log.Status = log.ErrorMessage is null ? SmsStatus.Sent : SmsStatus.Failed;
        if (log.ErrorMessage is null)
            store.Add("sent-emails", new JsonObject
            {
                ["to"] = $"{chiffres}@{Operateurs[operateur].Domaine}", ["subject"] = "", ["body"] = log.Body, ["sentAtUtc"] = log.SentAtUtc,
            });
    }

    /// <summary>Variables remplacées pour le client, préfixe de l'entreprise, accents retirés si demandé.</summary>
    private static string Corps(SmsConfig c, string texte, Customer? client)
    {
        var corps = texte.Trim().Replace("{{customerName}}", client?.Name ?? "").Replace("{{date}}", DateTime.Today.ToString("yyyy-MM-dd"));
        if (!string.IsNullOrWhiteSpace(c.Prefix)) corps = $"{c.Prefix.Trim()} : {corps}";
        return c.StripAccents
            ? new string(corps.Normalize(NormalizationForm.FormD).Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray())
            : corps;
    }

    private static List<SmsLog> Journal(ResourceStore store) => store.List("sms/log").Select(l => l!.Deserialize<SmsLog>(Lecture)!).ToList();

    private static int EnvoyesAujourdhui(ResourceStore store) =>
        Journal(store).Count(l => l.Status is SmsStatus.Sent or SmsStatus.Delivered && l.SentAtUtc.ToLocalTime().Date == DateTime.Today);

    private static SmsConfig Config(ResourceStore store) => Unique(store, "sms/config")?.Deserialize<SmsConfig>(Lecture) ?? new SmsConfig { Prefix = "" };

    private static Customer? Client(ResourceStore store, Guid id) => store.Get("customers", id)?.Deserialize<Customer>(Lecture);

    // ───────────────────────── Réseaux sociaux ─────────────────────────

    private static void MapSocial(WebApplication app, ResourceStore store)
    {
        app.MapPost(T + "social/accounts", (JsonObject b) =>
        {
            var reseau = S(b, "platformKey").ToLowerInvariant();
            var nom = S(b, "displayName").Trim();
            if (nom.Length == 0) return Err("Le nom du compte est requis.");
            if (!Reseaux.Contains(reseau)) return Err($"Réseau inconnu : « {reseau} ».");
            // Le jeton reste chez le réseau (stand-in) : seul l'état qu'il donne est gardé.
            var compte = new JsonObject
            {
                ["displayName"] = nom, ["platformKey"] = reseau, ["createdAt"] = DateTime.UtcNow,
                ["status"] = string.IsNullOrWhiteSpace(S(b, "accessToken")) ? "credential_missing" : Automatiques.Contains(reseau) ? "active" : "pending",
            };
            store.Add("social/accounts", compte);
            return Results.Ok(compte);
        });
        app.MapGet(T + "social/accounts/supported", () => Results.Ok(Cibles(store)));
        app.MapPost(T + "social/posts", (JsonObject b) =>
        {
            var titre = S(b, "title").Trim();
            var contenu = S(b, "content").Trim();
            if (titre.Length == 0 && contenu.Length == 0) return Err("Le post n'a ni titre ni contenu.");
            var cibles = (b["targets"] as JsonArray ?? new JsonArray()).Select(t => t?.GetValue<string>()).ToHashSet();
            var post = new JsonObject
            {
                ["title"] = titre, ["content"] = contenu, ["hashtags"] = S(b, "hashtags"), ["targets"] = b["targets"]?.DeepClone(),
                ["host"] = S(b, "host"), ["source"] = S(b, "source"), ["scheduledAt"] = b["scheduledAt"]?.DeepClone(),
                ["createdAt"] = DateTime.UtcNow, ["status"] = S(b, "status") is { Length: > 0 } s ? s : "draft",
            };
            if (S(post, "status") == "queued")
            {
                var comptes = Cibles(store).Where(c => c.CanPublish && cibles.Contains($"{c.DisplayName} ({c.Network})")).ToList();
                foreach (var c in comptes)
                    store.Add("social/publications", new JsonObject
                    {
                        ["accountId"] = c.AccountId, ["network"] = c.Network, ["account"] = c.DisplayName, ["title"] = titre,
                        ["text"] = $"{contenu}\n{S(b, "hashtags")}".Trim(), ["publishedAtUtc"] = DateTime.UtcNow,
                    });
                post["status"] = comptes.Count > 0 ? "published" : "failed";
                post["error"] = comptes.Count > 0 ? null : "Aucun compte cible ne peut publier.";
            }
            store.Add("social/posts", post);
            return Results.Ok(post);
        });
        app.MapPost(T + "social/ai-draft", (JsonObject b) =>
        {
            var titre = S(b, "title").Trim();
            var texte = S(b, "body").Trim();
            if (titre.Length == 0 && texte.Length == 0)
                return Results.Ok(new { textSuggestion = (string?)null, hashtags = Array.Empty<string>(),
                    warnings = new[] { "Donnez au Forgeron un titre ou quelques mots : il rédige à partir de ce que vous écrivez." } });
            var sujet = titre.Length > 0 ? titre : texte.Split('.', '\n')[0].Trim();
            var suggestion = $"📣 {sujet}\n\n{(texte.Length > 0 ? texte : $"Découvrez {sujet.ToLower(Fr)} dès aujourd'hui.")}\n\nÉcrivez-nous pour en savoir plus !";
            var motsClics = Regex.Matches($"{titre} {texte}", @"\p{L}{5,}").Select(m => m.Value.ToLower(Fr)).Distinct().Take(3).ToArray();
            return Results.Ok(new
            {
                textSuggestion = suggestion, hashtags = motsClics,
                warnings = suggestion.Length > 280 ? new[] { $"Le texte fait {suggestion.Length} caractères : X (Twitter) en coupe la fin à 280." } : Array.Empty<string>(),
            });
        });
    }

    private sealed record Cible(string AccountId, string DisplayName, string Network, bool CanPublish);

    private static List<Cible> Cibles(ResourceStore store) => store.List("social/accounts")
        .Select(a => new Cible(S(a, "id"), S(a, "displayName"), S(a, "platformKey"), S(a, "status") is "active" or "publishable")).ToList();

    // ───────────────────────── Boutiques en ligne ─────────────────────────

    private static void MapEcommerce(WebApplication app, ResourceStore store)
    {
        app.MapGet(T + "ecommerce/stores", () => Results.Ok(new { items = store.List("ecommerce/stores").Select(s => Boutique(store, s!)) }));
        app.MapPost(T + "ecommerce/stores", async (HttpRequest req) =>
        {
            var f = await req.ReadFormAsync();
            string V(string k) => f[k].ToString().Trim();
            if (!decimal.TryParse(V("fallbackTaxRate").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var taux) || taux < 0 || taux > 100)
                return Err("Le taux de taxe de repli doit être un pourcentage entre 0 et 100.");
            string canal = V("channel"), nom, url, cleBoutique, cle, genre;
            switch (canal)
            {
                case "shopify":
                    nom = cleBoutique = V("shopDomain").ToLowerInvariant();
                    if (!Regex.IsMatch(nom, @"^[a-z0-9][a-z0-9-]*\.myshopify\.com$")) return Err($"Domaine Shopify invalide : « {nom} » (attendu : ma-boutique.myshopify.com).");
                    (url, cle, genre) = ("https://" + nom, V("clientSecret"), "Secret d'application");
                    if (V("clientId").Length == 0 || cle.Length == 0) return Err("L'identifiant et le secret de l'application sont requis.");
                    break;
                case "woocommerce":
                    if (!Uri.TryCreate(V("apiBaseUrl"), UriKind.Absolute, out var u) || u.Scheme is not ("http" or "https"))
                        return Err("Adresse de boutique invalide (attendu : https://…).");
                    (nom, cleBoutique, url) = (u.Host, u.Host, u.GetLeftPart(UriPartial.Path).TrimEnd('/'));
                    (cle, genre) = V("wpUsername").Length > 0 ? (V("wpAppPassword"), "Mot de passe d'application") : (V("consumerSecret"), "Consumer secret");
                    if (cle.Length == 0 || (V("wpUsername").Length == 0 && V("consumerKey").Length == 0)) return Err("La clé et son secret sont requis.");
                    break;
                case "stripe":
                    (cleBoutique, cle, genre, url) = (V("publishableKey"), V("secretKey"), "Clé secrète", "https://dashboard.stripe.com");
                    if (cleBoutique.Length == 0 || cle.Length == 0) return Err("La clé publiable et la clé secrète sont requises.");
                    nom = $"Stripe {cleBoutique[^Math.Min(6, cleBoutique.Length)..]}";
                    break;
                case "square":
                    (cleBoutique, cle, genre, url) = (V("merchantLocationId"), V("accessToken"), "Jeton d'accès", "https://squareup.com");
                    if (cleBoutique.Length == 0 || cle.Length == 0) return Err("Le jeton d'accès et l'emplacement sont requis.");
                    nom = $"Square {cleBoutique}";
                    break;
                default:
                    return Err($"Plateforme inconnue : « {canal} ».");
            }
            if (store.List("ecommerce/stores").Any(s => S(s, "provider") == canal && S(s, "shopKey") == cleBoutique))
                return Err("Cette boutique est déjà connectée.", 409);
            var boutique = new JsonObject
            {
                ["name"] = nom, ["provider"] = canal, ["storeUrl"] = url, ["shopKey"] = cleBoutique, ["key"] = cle,
                ["credentialHint"] = $"{genre} {Indice(cle)}", ["wpUsername"] = V("wpUsername"), ["fallbackTaxRate"] = taux,
                ["autoSyncEnabled"] = true, ["syncIntervalHours"] = 6, ["isActive"] = true, ["lastSyncStatus"] = "NeverSynced",
                ["ordersImported"] = 0, ["createdAtUtc"] = DateTime.UtcNow,
            };
            store.Add("ecommerce/stores", boutique);
            return Results.Ok(Boutique(store, boutique));
        });
        app.MapPut(T + "ecommerce/stores/{id:guid}", (Guid id, EcommerceStoreRequest r) =>
        {
            if (store.Get("ecommerce/stores", id) is not { } s) return Err("Boutique introuvable.", 404);
            if (r.SyncIntervalHours is < 1 or > 24) return Err("L'intervalle de synchronisation va de 1 à 24 heures.");
            s["name"] = string.IsNullOrWhiteSpace(r.Name) ? S(s, "name") : r.Name.Trim();
            (s["autoSyncEnabled"], s["syncIntervalHours"], s["isActive"]) = (r.AutoSyncEnabled, r.SyncIntervalHours, r.IsActive);
            if (!string.IsNullOrWhiteSpace(r.AccessToken))
                (s["key"], s["credentialHint"], s["accountLabel"]) = (r.AccessToken, $"{S(s, "credentialHint").Split(' ')[0]} {Indice(r.AccessToken)}", null);
            store.Replace("ecommerce/stores", id, s);
            return Results.Ok(Boutique(store, s));
        });
        app.MapPost(T + "ecommerce/stores/{id:guid}/test", (Guid id) =>
        {
            if (store.Get("ecommerce/stores", id) is not { } s) return Err("Boutique introuvable.", 404);
            var refus = RefusCle(s);
            if (refus is null) { s["accountLabel"] = S(s, "name"); store.Replace("ecommerce/stores", id, s); }
            return Results.Ok(new { success = refus is null, accountLabel = refus is null ? S(s, "name") : null, currency = refus is null ? "CAD" : null, error = refus });
        });
        app.MapPost(T + "ecommerce/stores/{id:guid}/sync", (Guid id) =>
        {
            JsonObject? s;
            lock (Verrou)
            {
                s = store.Get("ecommerce/stores", id);
                if (s is null) return Err("Boutique introuvable.", 404);
                if (S(s, "lastSyncStatus") == "Running") return Err("Une synchronisation de cette boutique est déjà en cours.", 409);
                s["lastSyncStatus"] = "Running";
                store.Replace("ecommerce/stores", id, s);
            }
            try { return Results.Ok(Synchroniser(store, id, s)); }
            catch (Exception ex)
            {
                (s["lastSyncStatus"], s["lastSyncError"]) = ("Failed", ex.Message);
                store.Replace("ecommerce/stores", id, s);
                throw;
            }
        });
        app.MapGet(T + "ecommerce/orders", (Guid? storeId) => Results.Ok(new
        {
            items = store.List("ecommerce/orders").Where(o => storeId is null || S(o, "storeId") == storeId.ToString())
                .OrderByDescending(o => Date(o, "orderDate")),
        }));
        app.MapGet(T + "ecommerce/runs", (int? limit, Guid? storeId) =>
        {
            var passes = store.List("ecommerce/runs").Where(r => storeId is null || S(r, "storeId") == storeId.ToString()).Reverse().ToList();
            return Results.Ok(new { total = passes.Count, items = passes.Take(limit ?? 50) });
        });
        app.MapPost(T + "ecommerce/orders/{id:guid}/invoice", (Guid id) =>
        {
            if (store.Get("ecommerce/orders", id) is not { } o) return Err("Commande introuvable.", 404);
            if (S(o, "invoiceId").Length > 0) return Err($"La commande est déjà facturée ({S(o, "invoiceNumber")}).", 409);
            if (S(o, "customerId").Length == 0) return Err("La commande n'a pas de client : resynchronisez la boutique.");
            var lignes = new JsonArray((o["lines"] as JsonArray ?? new JsonArray()).Select(l => (JsonNode)new JsonObject
            {
                ["description"] = S(l, "title"), ["itemCode"] = S(l, "sku"), ["quantity"] = Dec(l, "quantity"), ["price"] = Dec(l, "unitPrice"),
                ["discount"] = Dec(l, "discount"), ["lineTax"] = Dec(l, "lineTax"), ["kind"] = S(l, "isShipping") == "true" ? "Fee" : "Item",
            }).ToArray());
            var facture = new JsonObject
            {
                ["customerId"] = S(o, "customerId"), ["issueDate"] = o["orderDate"]?.DeepClone(), ["dueDate"] = o["orderDate"]?.DeepClone(),
                ["notes"] = $"Commande {S(o, "externalOrderNumber")} de {S(o, "storeName")}", ["lines"] = lignes,
            };
            if (InvoicingRoutes.Enregistrer(store, facture, null) is string refus) return Err(refus);
            (o["invoiceId"], o["invoiceNumber"]) = (S(facture, "id"), S(facture, "number"));
            store.Replace("ecommerce/orders", id, o);
            return Results.Ok(new { invoiceId = S(facture, "id"), invoiceNumber = S(facture, "number") });
        });
    }

    /// <summary>
    /// Importe les commandes déposées chez la boutique : une nouvelle commande est créée (et son client, retrouvé par
    /// son courriel ou créé), une commande déjà importée est mise à jour si son statut ou son paiement a changé.
    /// </summary>
    private static JsonObject Synchroniser(ResourceStore store, Guid id, JsonObject s)
    {
        var chrono = Stopwatch.StartNew();
        int lues = 0, creees = 0, majs = 0, clients = 0;
        var erreur = RefusCle(s) ?? (S(s, "isActive") == "false" ? "Boutique désactivée : réactivez-la pour la synchroniser." : null);
        var debut = DateTime.UtcNow;
        if (erreur is null)
            foreach (var c in store.List($"shop-standin/{S(s, "shopKey").ToLowerInvariant()}/orders").OfType<JsonObject>())
            {
                lues++;
                var existante = store.List("ecommerce/orders").OfType<JsonObject>()
                    .FirstOrDefault(o => S(o, "storeId") == id.ToString() && S(o, "externalOrderId") == S(c, "id"));
                var (statut, paiement) = (S(c, "status") is { Length: > 0 } st ? st : "Pending", S(c, "financialStatus") is { Length: > 0 } fs ? fs : "pending");
                if (existante is not null)
                {
                    if (S(existante, "status") == statut && S(existante, "financialStatus") == paiement) continue;
                    (existante["status"], existante["financialStatus"]) = (statut, paiement);
                    store.Replace("ecommerce/orders", Guid.Parse(S(existante, "id")), existante);
                    majs++;
                    continue;
                }
                var courriel = S(c, "email");
                var client = store.List("customers").FirstOrDefault(k => courriel.Length > 0 && S(k, "email").Equals(courriel, StringComparison.OrdinalIgnoreCase));
                var clientId = client is null ? (Guid?)null : Guid.Parse(S(client, "id"));
                if (client is null && courriel.Length > 0)
                {
                    clientId = store.Add("customers", new JsonObject { ["name"] = S(c, "customerName") is { Length: > 0 } n ? n : courriel, ["email"] = courriel, ["isActive"] = true });
                    clients++;
                }
                var lignes = (c["lines"] as JsonArray ?? new JsonArray()).Select(l => new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString(), ["sku"] = S(l, "sku"), ["title"] = S(l, "title"), ["quantity"] = Dec(l, "quantity"),
                    ["unitPrice"] = Dec(l, "price"), ["discount"] = Dec(l, "discount"),
                    ["lineSubtotal"] = Dec(l, "quantity") * Dec(l, "price") - Dec(l, "discount"), ["lineTax"] = Dec(l, "tax"), ["isShipping"] = false,
                }).ToList();
                if (Dec(c, "shipping") > 0m)
                    lignes.Add(new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["title"] = "Livraison", ["quantity"] = 1m, ["unitPrice"] = Dec(c, "shipping"),
                        ["discount"] = 0m, ["lineSubtotal"] = Dec(c, "shipping"), ["lineTax"] = 0m, ["isShipping"] = true });
                decimal sousTotal = lignes.Where(l => S(l, "isShipping") != "true").Sum(l => Dec(l, "lineSubtotal")), taxe = lignes.Sum(l => Dec(l, "lineTax"));
                store.Add("ecommerce/orders", new JsonObject
                {
                    ["storeId"] = id.ToString(), ["storeName"] = S(s, "name"), ["provider"] = S(s, "provider"), ["externalOrderId"] = S(c, "id"),
                    ["externalOrderNumber"] = S(c, "number"), ["orderDate"] = c["createdAt"]?.DeepClone() ?? DateTime.UtcNow,
                    ["customerEmail"] = courriel, ["customerName"] = S(c, "customerName"), ["customerId"] = clientId?.ToString(),
                    ["status"] = statut, ["financialStatus"] = paiement, ["fulfillmentStatus"] = S(c, "fulfillmentStatus"),
                    ["subtotal"] = sousTotal, ["discount"] = lignes.Sum(l => Dec(l, "discount")), ["shipping"] = Dec(c, "shipping"), ["tax"] = taxe,
                    ["total"] = sousTotal + taxe + Dec(c, "shipping"), ["currency"] = S(c, "currency") is { Length: > 0 } dev ? dev : "CAD",
                    ["importedAtUtc"] = DateTime.UtcNow, ["lines"] = new JsonArray(lignes.ToArray<JsonNode>()),
                });
                creees++;
            }
        var run = new JsonObject
        {
            ["storeId"] = id.ToString(), ["storeName"] = S(s, "name"), ["startedAtUtc"] = debut, ["finishedAtUtc"] = DateTime.UtcNow,
            ["trigger"] = "Manual", ["success"] = erreur is null, ["ordersFetched"] = lues, ["ordersCreated"] = creees, ["ordersUpdated"] = majs,
            ["customersCreated"] = clients, ["invoicesCreated"] = 0, ["paymentsRecorded"] = 0, ["warnings"] = 0, ["errorMessage"] = erreur,
            ["durationMs"] = (int)chrono.ElapsedMilliseconds,
            ["status"] = erreur is null ? "success" : "failed", ["importedCount"] = lues, ["updatedCount"] = majs, ["errorCount"] = erreur is null ? 0 : 1,
        };
        store.Add("ecommerce/runs", run);
        (s["lastSyncStatus"], s["lastSyncError"], s["lastSyncedAtUtc"]) = (erreur is null ? "Success" : "Failed", erreur, DateTime.UtcNow);
        s["ordersImported"] = (int)Dec(s, "ordersImported") + creees;
        store.Replace("ecommerce/stores", id, s);
        return run;
    }

    /// <summary>
    /// La boutique (stand-in) accepte une clé de la forme que la plateforme délivre : shpss_… (Shopify), cs_… ou un mot de passe
    /// d'application de 24 caractères (WooCommerce), sk_… ou rk_… (Stripe), EAAA… (Square). Null : acceptée.
    /// </summary>
    private static string? RefusCle(JsonNode s)
    {
        var cle = S(s, "key");
        return S(s, "provider") switch
        {
            "shopify" when !cle.StartsWith("shpss_") => "Shopify a refusé le secret de l'application (attendu : shpss_…).",
            "woocommerce" when !(cle.StartsWith("cs_") || (S(s, "wpUsername").Length > 0 && Regex.IsMatch(cle.Replace(" ", ""), "^[A-Za-z0-9]{24}$")))
                => "WooCommerce a refusé la clé (attendu : cs_… ou un mot de passe d'application de 24 caractères).",
            "stripe" when !(cle.StartsWith("sk_") || cle.StartsWith("rk_")) => "Stripe a refusé la clé secrète (attendu : sk_… ou rk_…).",
            "square" when !cle.StartsWith("EAAA") => "Square a refusé le jeton d'accès (attendu : EAAA…).",
            _ => null,
        };
    }

    /// <summary>La boutique telle que le client la lit : sans sa clé, avec les commandes du mois.</summary>
    private static EcommerceStoreDto Boutique(ResourceStore store, JsonNode s)
    {
        var mois = store.List("ecommerce/orders").Where(o => S(o, "storeId") == S(s, "id")
            && Date(o, "orderDate") is { } d && d.Year == DateTime.Today.Year && d.Month == DateTime.Today.Month).ToList();
        return new EcommerceStoreDto(Guid.Parse(S(s, "id")), S(s, "name"), S(s, "provider"), S(s, "storeUrl"), S(s, "accountLabel") is { Length: > 0 } a ? a : null,
            S(s, "credentialHint"), S(s, "isActive") != "false", S(s, "autoSyncEnabled") != "false", (int)Dec(s, "syncIntervalHours"),
            Date(s, "lastSyncedAtUtc"), S(s, "lastSyncStatus"), S(s, "lastSyncError") is { Length: > 0 } e ? e : null, (int)Dec(s, "ordersImported"),
            mois.Count, mois.Sum(o => Dec(o, "total")));
    }

    private static string Indice(string cle) => cle.Length > 8 ? $"{cle[..4]}…{cle[^4..]}" : "••••";

    // ───────────────────────── Aides ─────────────────────────

    private static JsonObject? Unique(ResourceStore store, string resource) => store.List(resource).OfType<JsonObject>().FirstOrDefault();

    /// <summary>Ressource unique (réglages, charte) : remplace celle qui existe, sinon l'ajoute.</summary>
    private static JsonObject Remplacer(ResourceStore store, string resource, JsonObject b)
    {
        if (Unique(store, resource) is { } ancien) store.Replace(resource, Guid.Parse(S(ancien, "id")), b);
        else store.Add(resource, b);
        return b;
    }

    private static JsonObject Noeud<TValeur>(TValeur valeur) => JsonSerializer.SerializeToNode(valeur, Ecriture)!.AsObject();

    private static string S(JsonNode? o, string p) =>
        o?[p] is not JsonValue v ? "" : v.GetValueKind() == JsonValueKind.String ? v.Deserialize<string>()! : v.ToJsonString();

    private static decimal Dec(JsonNode? o, string p) =>
        decimal.TryParse(S(o, p), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    private static DateTime? Date(JsonNode? o, string p) => o?[p] is JsonValue v && v.TryGetValue(out DateTime d) ? d : null;

    private static IResult Err(string message, int statut = 400) => Results.Json(new { error = message }, statusCode: statut);
}
