/*
 * Answers the Forgeron, automation, agent and MCP routes from in-memory state alone, with no AI
 * model behind them. Jobs, proposed actions, Forgeron settings, model profiles, automation
 * settings and the run journal live in the closures of each Map method, and the rest goes through
 * the shared ResourceStore. A chat job always finishes after a fixed 300 ms delay and answers from
 * the question and the stored data. An automation run does no business work, so it records zero
 * items and a duration close to zero.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CyreNex.Shared.Dtos.Automations;
using CyreNex.Tenant.Domain.B4;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

/// <summary>
/// Computed routes of the AI and automation screens of the desktop client.
/// - Forgeron (v3 jobs, v2 conversations): the AI model is an outside service; its stand-in here answers each job
///   from the question, the screen it was asked from and the stored data, says it is a stand-in, runs the job to
///   completion in the background, and records the action it proposes ("crée le client …"), done only on confirmation.
///   The module is billing: without "ForgeronIa" enabled (a test's in-process call) the routes answer 402.
/// - Automation centre: settings kept as sent (AutomationConfigDto), shown back under the AiAutomationConfig names;
///   a job run is recorded (AiAutomationLog) with its measured duration; stats are counted from those records.
/// - Agents studio: rules parsed and checked by AgentLangage; the low-stock scan applies the enabled rules to the
///   stored products (Condition, Gabarit) and creates their task or draft purchase request; runs are journaled.
/// - MCP assistants: tokens generated (only their hash kept), revoked; /mcp answers an assistant's tool call with a
///   token, journals it, and records write proposals that wait for approval or refusal.
/// </summary>
public static class ForgeronRoutes
{
    private const string T = "/api/tenant/";
    private const string Stub = "Substitut du modèle d'IA : réponse tirée de votre question et de vos données, sans modèle.";
    private static readonly Regex CreerClient = new(@"^\s*cr[ée]{1,2}r?\s+(?:le|un|une)\s+client\s+(?<nom>.+?)(?:\s+à\s+(?<ville>[^.]+?))?\s*\.?\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static void MapForgeronRoutes(this WebApplication app, StubState state)
    {
        MapChat(app, state);
        MapAutomations(app);
        MapAgents(app, state.Store);
        MapMcp(app, state.Store);
    }

    // ───────────── Forgeron ─────────────
    private static void MapChat(WebApplication app, StubState state)
    {
        var store = state.Store;
        var jobs = new ConcurrentDictionary<string, JsonObject>();
        var actions = new ConcurrentDictionary<string, JsonObject>();
        var reglages = new JsonObject { ["writeEnabled"] = true, ["mode"] = "confirm" };
        var profils = new JsonArray(
            new JsonObject { ["id"] = "polyvalent", ["icon"] = "🔨", ["label"] = "Polyvalent", ["model"] = "substitut-general", ["installed"] = true, ["loaded"] = true },
            new JsonObject { ["id"] = "code", ["icon"] = "💻", ["label"] = "Code et formules", ["model"] = "substitut-code", ["installed"] = false, ["loaded"] = false });
        bool Actif() { lock (state) return state.EnabledModules.Contains("ForgeronIa"); }
        IResult NonActif() => Results.Json(new { error = "Le module Forgeron IA n'est pas actif sur votre licence." }, statusCode: 402);

        app.MapGet("/api/forgeron-v3/status", () =>
        {
            if (!Actif()) return NonActif();
            lock (reglages) return Results.Ok(new
            {
                healthy = true, writeEnabled = reglages["writeEnabled"]!.GetValue<bool>(), mode = S(reglages, "mode"),
                canManageWrite = true, canInstallModels = true, maxActionsPerHour = 30, profiles = profils.DeepClone(),
            });
        });
        app.MapPut("/api/forgeron-v3/settings", (JsonObject b) =>
        {
            lock (reglages)
            {
                reglages["writeEnabled"] = b["writeEnabled"]?.GetValue<bool>() == true;
                reglages["mode"] = S(b, "mode") == "skip" ? "skip" : "confirm";
                return Results.Ok(reglages.DeepClone());
            }
        });
        app.MapPost("/api/forgeron-v3/profiles/{id}/install", (string id) =>
        {
            lock (reglages)
            {
                if (profils.OfType<JsonObject>().FirstOrDefault(p => S(p, "id") == id) is not { } p) return Introuvable("profil");
                p["installed"] = true;
                return Results.Ok(p.DeepClone());
            }
        });

        app.MapPost("/api/forgeron-v3/jobs", (JsonObject b) =>
        {
            if (!Actif()) return NonActif();
            var question = (S(b, "input") is { Length: > 0 } i ? i : S(b, "message")).Trim();
            var sessionId = S(b, "sessionId") is { Length: > 0 } s ? s : Guid.NewGuid().ToString("N");
            if (jobs.Values.FirstOrDefault(j => { lock (j) return S(j, "sessionId") == sessionId && S(j, "status") == "running"; }) is { } enCours)
                return Results.Json(new { error = "Forgeron travaille déjà sur votre demande précédente.", runningJobId = S(enCours, "jobId") }, statusCode: 409);
            var jobId = Guid.NewGuid().ToString("N");
            var job = new JsonObject { ["jobId"] = jobId, ["sessionId"] = sessionId, ["status"] = "running", ["progress"] = new JsonArray("Lecture de votre demande…") };
            jobs[jobId] = job;
            Message(store, sessionId, "user", question);
            var ecran = b["ecran"]?.DeepClone() as JsonObject;
            var images = (b["attachments"] as JsonArray)?.Count ?? 0;
            _ = Task.Run(async () =>
            {
                await Task.Delay(300);
                lock (job)
                {
                    if (S(job, "status") != "running") return;
                    var (texte, proposition) = Repondre(store, question, ecran, images, reglages, actions);
                    job["text"] = texte;
                    if (proposition is not null) job["proposal"] = proposition;
                    job["status"] = "done";
                    Message(store, sessionId, "assistant", texte);
                }
            });
            return Results.Json(new { jobId, sessionId }, statusCode: 202);
        });
        app.MapGet("/api/forgeron-v3/jobs/{id}", (string id) =>
        {
            if (!jobs.TryGetValue(id, out var job)) return Introuvable("travail");
            lock (job) return Results.Ok(job.DeepClone());
        });
        app.MapPost("/api/forgeron-v3/jobs/{id}/cancel", (string id) =>
        {
            if (!jobs.TryGetValue(id, out var job)) return Introuvable("travail");
            lock (job)
                if (S(job, "status") == "running") { job["status"] = "cancelled"; job["error"] = "Demande arrêtée."; }
            return Results.Ok(new { ok = true });
        });
        app.MapPost("/api/forgeron-v3/actions/{id}/confirm", (string id) =>
        {
            if (!actions.TryGetValue(id, out var a)) return Introuvable("action");
            lock (a)
            {
                if (S(a, "status") != "pending") return Results.Json(new { error = "Cette action n'est plus en attente." }, statusCode: 409);
                a["status"] = "done";
                var (ok, message) = CreerLeClient(store, S(a, "name"), S(a, "city"));
                return Results.Ok(new { ok, verified = ok, message });
            }
        });
        app.MapPost("/api/forgeron-v3/actions/{id}/cancel", (string id) =>
        {
            if (!actions.TryGetValue(id, out var a)) return Introuvable("action");
            lock (a) a["status"] = "cancelled";
            return Results.Ok(new { ok = true });
        });

        // Conversations: an index (sessionId, title, lastAtUtc, messageCount) beside the messages the mobile chat keeps too.
        app.MapGet("/api/forgeron-v2/conversations", () =>
            Results.Ok(store.List("forgeron-v2/conversations").OfType<JsonObject>().OrderByDescending(c => S(c, "lastAtUtc"))));
        app.MapGet("/api/forgeron-v2/conversations/{sid}/messages", (string sid) => Results.Ok(store.List("forgeron-v2/sessions/" + sid)));
        app.MapDelete("/api/forgeron-v2/conversations/{sid}", (string sid) =>
        {
            if (Conversation(store, sid) is not { } c) return Introuvable("conversation");
            store.Remove("forgeron-v2/conversations", Guid.Parse(S(c, "id")));
            foreach (var m in store.List("forgeron-v2/sessions/" + sid).OfType<JsonObject>())
                store.Remove("forgeron-v2/sessions/" + sid, Guid.Parse(S(m, "id")));
            return Results.NoContent();
        });
        app.MapPut("/api/forgeron-v2/conversations/{sid}/title", (string sid, JsonObject b) =>
        {
            if (Conversation(store, sid) is not { } c) return Introuvable("conversation");
            // A blank title goes back to the automatic one (the first question).
            c["title"] = S(b, "title").Trim() is { Length: > 0 } t ? t : S(c, "autoTitle");
            store.Replace("forgeron-v2/conversations", Guid.Parse(S(c, "id")), c);
            return Results.Ok(c);
        });
    }

    /// <summary>The stand-in's answer: the screen asked from, the images received, what the stored data say about the question, and the proposed action.</summary>
    private static (string Texte, JsonObject? Proposition) Repondre(ResourceStore store, string question, JsonObject? ecran, int images,
        JsonObject reglages, ConcurrentDictionary<string, JsonObject> actions)
    {
        var parts = new List<string> { Stub };
        if (ecran is not null)
            parts.Add($"Écran : {(S(ecran, "moduleLabel") is { Length: > 0 } m ? m : "—")}" + (S(ecran, "recordLabel") is { Length: > 0 } r ? $", sélection : {r}" : "") + ".");
        if (images > 0) parts.Add($"{images} image(s) reçue(s).");
        var demande = CreerClient.Match(question);
        if (!demande.Success)
        {
            parts.Add(MobileRoutes.ForgeronReply(store, question));
            return (string.Join("\n\n", parts), null);
        }
        var nom = demande.Groups["nom"].Value.Trim();
        var ville = demande.Groups["ville"].Value.Trim();
        bool ecrire; string mode;
        lock (reglages) { ecrire = reglages["writeEnabled"]!.GetValue<bool>(); mode = S(reglages, "mode"); }
        if (!ecrire)
        {
            parts.Add($"Les actions de Forgeron sont désactivées : je ne peux pas créer le client « {nom} ».");
            return (string.Join("\n\n", parts), null);
        }
        if (mode == "skip")
        {
            parts.Add(CreerLeClient(store, nom, ville).Message);
            return (string.Join("\n\n", parts), null);
        }
        var id = Guid.NewGuid().ToString("N");
        actions[id] = new JsonObject { ["status"] = "pending", ["name"] = nom, ["city"] = ville };
        var lignes = new JsonArray("+ Nom : " + nom);
        if (ville.Length > 0) lignes.Add("+ Ville : " + ville);
        parts.Add("Je vous propose l'action ci-dessous ; rien n'est fait avant votre confirmation.");
        return (string.Join("\n\n", parts), new JsonObject { ["id"] = id, ["title"] = $"Créer le client « {nom} »", ["lines"] = lignes });
    }

    /// <summary>Creates the customer, then reads it back: verified only when the stored name is the one asked for.</summary>
    private static (bool Ok, string Message) CreerLeClient(ResourceStore store, string nom, string ville)
    {
        var id = store.Add("customers", new JsonObject { ["name"] = nom, ["city"] = ville.Length > 0 ? ville : null, ["isActive"] = true });
        return S(store.Get("customers", id), "name") == nom
            ? (true, $"Client « {nom} » créé" + (ville.Length > 0 ? $" ({ville})." : "."))
            : (false, $"Le client « {nom} » n'a pas pu être relu après sa création.");
    }

    private static JsonObject? Conversation(ResourceStore store, string sid) =>
        store.List("forgeron-v2/conversations").OfType<JsonObject>().FirstOrDefault(c => S(c, "sessionId") == sid);

    private static void Message(ResourceStore store, string sid, string role, string contenu)
    {
        var now = Iso(DateTime.UtcNow);
        store.Add("forgeron-v2/sessions/" + sid, new JsonObject { ["role"] = role, ["content"] = contenu, ["createdAtUtc"] = now });
        if (Conversation(store, sid) is { } c)
        {
            c["lastAtUtc"] = now;
            c["messageCount"] = store.List("forgeron-v2/sessions/" + sid).Count;
            store.Replace("forgeron-v2/conversations", Guid.Parse(S(c, "id")), c);
            return;
        }
        var titre = contenu.Length > 60 ? contenu[..60] + "…" : contenu;
        store.Add("forgeron-v2/conversations", new JsonObject
        {
            ["sessionId"] = sid, ["title"] = titre, ["autoTitle"] = titre, ["lastAtUtc"] = now, ["messageCount"] = 1,
        });
    }

    // ───────────── Automation centre ─────────────
    private static void MapAutomations(WebApplication app)
    {
        var config = new AutomationConfigDto();
        var journal = new List<AiAutomationLog>();

        app.MapGet(T + "automations/config", () => { lock (journal) return Results.Ok(config); });
        app.MapPut(T + "automations/config", (AutomationConfigDto c) => { lock (journal) config = c; return Results.Ok(c); });
        app.MapGet(T + "ai/config", () => { lock (journal) return Results.Ok(Entite(config)); });
        app.MapGet(T + "ai/health", (HttpRequest r) => Results.Ok(new
        {
            healthy = true, defaultModel = "substitut-general", endpoint = $"{r.Scheme}://{r.Host} (substitut du modèle)",
            availableModels = new[] { "substitut-general", "substitut-code" },
        }));
        app.MapPost(T + "automations/jobs/{name}/run", (string name) =>
        {
            // The stand-in has no business job to run: it records the run and its measured duration.
            var chrono = Stopwatch.StartNew();
            var log = new AiAutomationLog { Id = Guid.NewGuid(), AutomationKind = name, Model = "substitut", Success = true, ItemsProcessed = 0 };
            log.DurationMs = (int)chrono.ElapsedMilliseconds;
            lock (journal) journal.Add(log);
            return Results.Ok(new { name, durationMs = log.DurationMs, itemsProcessed = 0 });
        });
        app.MapGet(T + "automations/stats", (int? days) =>
        {
            lock (journal)
            {
                var depuis = DateTime.UtcNow.AddDays(-(days ?? 7));
                var recents = journal.Where(l => l.AtUtc >= depuis).ToList();
                // Listed: every automation switched on, and every one that ran in the period.
                var noms = typeof(AutomationConfigDto).GetProperties()
                    .Where(p => p.PropertyType == typeof(bool) && p.Name.EndsWith("Enabled") && (bool)p.GetValue(config)!)
                    .Select(p => p.Name[..^"Enabled".Length]).Concat(recents.Select(l => l.AutomationKind)).Distinct();
                var jobs = noms.Select(n =>
                {
                    var runs = recents.Where(l => l.AutomationKind == n).OrderBy(l => l.AtUtc).ToList();
                    return new
                    {
                        name = n, runs = runs.Count, items = runs.Sum(l => l.ItemsProcessed ?? 0),
                        lastRunAtUtc = runs.LastOrDefault()?.AtUtc, lastSuccess = runs.LastOrDefault()?.Success ?? false,
                    };
                }).ToList();
                return Results.Ok(new { totalRuns = recents.Count, totalItems = recents.Sum(l => l.ItemsProcessed ?? 0), jobs });
            }
        });
    }

    /// <summary>The settings under the names the server keeps them (AiAutomationConfig), as GET ai/config gives them.</summary>
    private static AiAutomationConfig Entite(AutomationConfigDto c) => new()
    {
        AutoCategorizeBankTransactions = c.AiCategorizeEnabled,
        ImproveTransactionMemos = c.AiPolishMemoEnabled,
        ExplainAnomalies = c.AiExplainAnomaliesEnabled,
        WriteInvoiceDescriptions = c.AiInvoiceDescriptionsEnabled,
        GenerateCustomerEmails = c.AiCustomerEmailsEnabled,
        DailyRequestLimit = c.DailyRequestLimit,
        AnomalyDigestMinSeverity = c.AnomalyDigestMinSeverity,
        ClassifyVendors = c.AiClassifyVendorExpenseEnabled,
        AutoTagDocuments = c.AiTagSuggestForDocumentEnabled,
        EnhanceReceiptOcr = c.AiSuggestOnEmailRejectionEnabled,
        SummarizeCustomerThreads = c.AiSummarizeEmailThreadEnabled,
        AutoGenerateRecurringInvoices = c.RecurringInvoicesEnabled,
        AutoSendDraftInvoices = c.SendDraftInvoicesEnabled,
        AutoSendInvoiceReminders = c.InvoiceRemindersEnabled,
        AutoSendMonthlyStatements = c.MonthlyStatementsEnabled,
        AutoCreatePortalTokenOnNewCustomer = c.AutoCreateClientPortalTokenEnabled,
        AutoImportVendorBillsFromEmail = c.ImportVendorBillsFromEmailEnabled,
        AutoGenerateRecurringVendorBills = c.VendorRecurringEnabled,
        AutoApplyBankMatches = c.BankAutoMatchEnabled,
        AutoMatchMinScore = (decimal)c.MinAutoMatchScore,
        AutoGenerateQuarterlySalesTaxReport = c.QuebecQuarterlyTaxReportEnabled,
        AutoGenerateAnnualSalesTaxReport = c.QuebecAnnualTaxReportEnabled,
        AutoGenerateT4ASummary = c.QuebecT4aSummaryEnabled,
        AutoGenerateT5018 = c.QuebecT5018ConstructionEnabled,
        AutoGenerateReleve24 = c.QuebecReleve24RsgEnabled,
        AutoDailyBackup = c.BackupDailyNotifyEnabled,
        AutoGenerateMonthlyRentPayments = c.RentAutoEnabled,
        AutoGenerateMonthlyCcqReport = c.QuebecCcqEnabled,
        AutoSecurityAudit = c.SecurityAuditEnabled,
        AutoLowStockAlerts = c.LowStockAlertEnabled,
        AutoSubscriptionExpiryReminders = c.SubscriptionExpiryWarningEnabled,
        SubscriptionExpiryReminderDays = c.SubscriptionExpiryWarningDays,
        AutoDasRemittanceReminders = c.QuebecDasReminderEnabled,
        AutoT4Releve1Reminder = c.QuebecT4R1ReminderEnabled,
        AutoCnesstReminder = c.QuebecCnesstReminderEnabled,
        CnesstClassificationRate = (decimal)c.QuebecCnesstRatePercent,
        AutoMonthlyPnlEmail = c.MonthlyProfitAndLossReportEnabled,
        AutoWeeklyAgingReport = c.WeeklyArAgingDigestEnabled,
        AutoDailyMorningBriefing = c.DailyOperationalBriefingEnabled,
        AutoWeeklyHealthScore = c.WeeklyBusinessHealthScoreEnabled,
        AutoMonthlyChurnRiskAlert = c.MonthlyChurnRiskBriefEnabled,
        ChurnRiskDormantDays = c.ChurnRiskDormantDays,
        AutoWeeklyAnomalyDigest = c.WeeklyAnomalyDigestEnabled,
        AutoQuoteExpiryReminders = c.QuoteExpiryWarningEnabled,
        QuoteExpiryReminderDays = c.QuoteExpiryWarningDays,
        AutoVendorBillDueReminders = c.VendorBillDueReminderEnabled,
        VendorBillReminderDays = c.VendorBillReminderDaysBeforeDue,
        AutoSendThankYouEmail = c.PaymentThankYouEmailEnabled,
        AutoNotifyVendorOnPayment = c.PaymentNotifyVendorEnabled,
        DailyRunHour = c.RunHourLocal,
        AccountantEmail = c.AccountantEmail,
        PreferredModel = c.PreferredModel ?? "substitut-general",
    };

    // ───────────── Agents studio ─────────────
    private static void MapAgents(WebApplication app, ResourceStore store)
    {
        var arrete = false;
        void Journal(string nom, string issue, string entite, string detail) => store.Add("agents/runs", new JsonObject
        {
            ["atUtc"] = Iso(DateTime.UtcNow), ["automationName"] = nom, ["outcome"] = issue, ["createdEntity"] = entite, ["detail"] = detail,
        });

        app.MapGet(T + "agents/language", () =>
        {
            // One example per event the language knows, each checked by the parser itself.
            var exemples = AgentLangage.Evenements.Select(e =>
            {
                var action = e.Cle == "stock_bas" ? "préparer une demande d'achat" : "créer une tâche : vérifier";
                return new[] { e.Libelle.ToLowerInvariant(), e.Phrases[0] }.Select(q => $"Quand {q} alors {action}")
                    .First(x => AgentLangage.Analyser(x).Erreur is null);
            });
            return Results.Ok(new { examples = exemples, events = AgentLangage.Evenements.Select(e => e.Libelle), actions = AgentLangage.Actions.Select(a => a.Libelle) });
        });
        app.MapGet(T + "agents", () => Results.Ok(new { stopped = arrete, agents = store.List("agents") }));
        app.MapPost(T + "agents/preview", (JsonObject b) =>
        {
            var analyse = AgentLangage.Analyser(S(b, "text"));
            return Results.Ok(new { ok = analyse.Erreur is null, error = analyse.Erreur });
        });
        app.MapPost(T + "agents", (JsonObject b) =>
        {
            var analyse = AgentLangage.Analyser(S(b, "text"));
            if (analyse.Regle is not { } r) return Results.Json(new { error = analyse.Erreur }, statusCode: 400);
            var agent = new JsonObject
            {
                ["name"] = S(b, "name").Trim() is { Length: > 0 } n ? n : AgentLangage.Evenements.First(e => e.Cle == r.EvenementCle).Libelle,
                ["ruleText"] = S(b, "text").Trim(), ["isEnabled"] = true, ["runCount"] = 0, ["errorCount"] = 0,
                ["eventKey"] = r.EvenementCle, ["field"] = r.Champ, ["op"] = r.Operateur, ["value"] = r.Valeur,
                ["actionKey"] = r.ActionCle, ["actionText"] = r.ActionTexte,
            };
            store.Add("agents", agent);
            return Results.Created(T + "agents/" + S(agent, "id"), agent);
        });
        app.MapPut(T + "agents/{id:guid}", (Guid id, JsonObject b) =>
        {
            if (store.Get("agents", id) is not { } agent) return Introuvable("agents");
            agent["isEnabled"] = b["active"]?.GetValue<bool>() == true;
            store.Replace("agents", id, agent);
            return Results.Ok(agent);
        });
        app.MapPost(T + "agents/stop", () => { arrete = true; Journal("Studio", "arrete", "", "Tous les agents sont arrêtés."); return Results.Ok(new { stopped = true }); });
        app.MapPost(T + "agents/resume", () => { arrete = false; Journal("Studio", "ok", "", "Studio repris."); return Results.Ok(new { stopped = false }); });
        app.MapPost(T + "agents/scan-stock", () =>
        {
            if (arrete)
            {
                Journal("Balayage du stock", "arrete", "", "Studio arrêté : aucune action.");
                return Results.Ok(new { created = 0 });
            }
            var bas = store.List("products").OfType<JsonObject>().Where(MobileRoutes.LowStock).ToList();
            var crees = 0;
            foreach (var agent in store.List("agents").OfType<JsonObject>().Where(a => a["isEnabled"]?.GetValue<bool>() == true && S(a, "eventKey") == "stock_bas"))
            {
                foreach (var p in bas)
                {
                    var qte = D(p, "quantityOnHand");
                    if (!AgentLangage.Condition(S(agent, "field"), S(agent, "op"), S(agent, "value"), new Dictionary<string, decimal> { ["quantite"] = qte })) continue;
                    var valeurs = new Dictionary<string, string>
                    {
                        ["produit"] = S(p, "name"), ["quantite"] = qte.ToString(CultureInfo.InvariantCulture), ["seuil"] = D(p, "reorderLevel").ToString(CultureInfo.InvariantCulture),
                    };
                    var texte = AgentLangage.Gabarit(agent["actionText"]?.ToString(), valeurs, $"Stock bas : {S(p, "name")} ({qte} en main, seuil {valeurs["seuil"]})");
                    string entite;
                    if (S(agent, "actionKey") == "creer_tache")
                    {
                        store.Add("tasks", new JsonObject { ["title"] = texte, ["createdByAi"] = true, ["agentId"] = S(agent, "id") });
                        entite = $"tâche « {texte} »";
                    }
                    else
                    {
                        store.Add("procurement/requisitions", new JsonObject
                        {
                            ["justification"] = texte, ["status"] = 0, ["createdByAi"] = true,
                            ["lines"] = new JsonArray(new JsonObject { ["productId"] = S(p, "id"), ["description"] = S(p, "name"), ["quantity"] = D(p, "reorderLevel") - qte }),
                        });
                        entite = "demande d'achat (brouillon)";
                    }
                    agent["runCount"] = (int)D(agent, "runCount") + 1;
                    Journal(S(agent, "name"), "ok", entite, S(p, "name"));
                    crees++;
                }
                store.Replace("agents", Guid.Parse(S(agent, "id")), agent);
            }
            return Results.Ok(new { created = crees });
        });
        app.MapGet(T + "agents/runs", (int? limit) =>
            Results.Ok(store.List("agents/runs").OfType<JsonObject>().OrderByDescending(r => S(r, "atUtc")).Take(limit ?? 100)));
    }

    // ───────────── MCP assistants ─────────────
    private static readonly (string Scope, string Label, bool Write, string Tool, string Resource)[] Portees =
    {
        ("invoices:read", "Lire les factures", false, "list_invoices", "invoices"),
        ("customers:read", "Lire les clients", false, "list_customers", "customers"),
        ("drafts:propose", "Proposer des brouillons de factures", true, "propose_invoice_draft", "mcp/pending"),
    };

    private static void MapMcp(WebApplication app, ResourceStore store)
    {
        bool Valide(JsonObject t) => t["isRevoked"]?.GetValue<bool>() != true
            && DateTime.TryParse(S(t, "expiresAtUtc"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var fin) && fin > DateTime.UtcNow;
        List<JsonObject> Jetons() => store.List("mcp/tokens").OfType<JsonObject>().ToList();
        List<JsonObject> Recents(string r, int limite) => store.List(r).OfType<JsonObject>().OrderByDescending(o => S(o, "createdAtUtc") + S(o, "atUtc")).Take(limite).ToList();

        app.MapGet(T + "mcp/status", () => Results.Ok(new
        {
            endpoint = "/mcp", activeTokens = Jetons().Count(Valide), externalAiAllowed = true,
            pending = store.List("mcp/pending").OfType<JsonObject>().Count(p => S(p, "status") == "Pending"),
        }));
        app.MapGet(T + "mcp/scopes", () => Results.Ok(Portees.Select(p => new { scope = p.Scope, label = p.Label, write = p.Write })));
        app.MapGet(T + "mcp/tokens", () => Results.Ok(Jetons().OrderByDescending(t => S(t, "createdAtUtc")).Select(t =>
        {
            t.Remove("hash");
            t["expired"] = !Valide(t) && t["isRevoked"]?.GetValue<bool>() != true;
            return t;
        })));
        app.MapPost(T + "mcp/tokens", (JsonObject b) =>
        {
            var jours = (int)D(b, "expiresInDays");
            if (S(b, "name").Trim().Length == 0) return Results.Json(new { error = "Donnez un nom au jeton." }, statusCode: 400);
            if (jours is < 1 or > 3650) return Results.Json(new { error = "Durée invalide : entre 1 et 3650 jours." }, statusCode: 400);
            var secret = "ftk_mcp_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            var jeton = new JsonObject
            {
                ["name"] = S(b, "name").Trim(), ["prefix"] = secret[..12] + "…", ["scopes"] = b["scopes"]?.DeepClone() ?? new JsonArray(),
                ["createdAtUtc"] = Iso(DateTime.UtcNow), ["expiresAtUtc"] = Iso(DateTime.UtcNow.AddDays(jours)), ["isRevoked"] = false,
                ["lastUsedAtUtc"] = null, ["hash"] = Empreinte(secret),
            };
            var id = store.Add("mcp/tokens", jeton);
            return Results.Ok(new { id, name = S(jeton, "name"), prefix = S(jeton, "prefix"), token = secret });
        });
        app.MapPost(T + "mcp/tokens/{id:guid}/revoke", (Guid id) =>
        {
            if (store.Get("mcp/tokens", id) is not { } t) return Introuvable("mcp/tokens");
            t["isRevoked"] = true;
            t["revokedAtUtc"] = Iso(DateTime.UtcNow);
            store.Replace("mcp/tokens", id, t);
            return Results.Ok(new { ok = true });
        });
        app.MapGet(T + "mcp/pending", () => Results.Ok(Recents("mcp/pending", 100)));
        app.MapPost(T + "mcp/pending/{id:guid}/{decision}", (Guid id, string decision) =>
        {
            if (decision is not ("approve" or "reject")) return Introuvable("mcp/pending");
            if (store.Get("mcp/pending", id) is not { } p) return Introuvable("mcp/pending");
            if (S(p, "status") != "Pending") return Results.Json(new { error = "Cette proposition est déjà traitée." }, statusCode: 409);
            p["status"] = decision == "approve" ? "Approved" : "Rejected";
            p["decidedAtUtc"] = Iso(DateTime.UtcNow);
            store.Replace("mcp/pending", id, p);
            return Results.Ok(p);
        });
        app.MapGet(T + "mcp/audit", (int? limit) => Results.Ok(Recents("mcp/audit", limit ?? 50)));

        // The server's MCP endpoint, called by an outside assistant with its token: { method, params: { name, arguments } }.
        app.MapPost("/mcp", (HttpRequest r, JsonObject b) =>
        {
            var entete = r.Headers.Authorization.ToString();
            var empreinte = Empreinte(entete.StartsWith("Bearer ") ? entete[7..].Trim() : "");
            var jeton = Jetons().FirstOrDefault(t => S(t, "hash") == empreinte);
            var outil = S(b["params"], "name");
            IResult Consigner(int statut, string issue, object corps)
            {
                store.Add("mcp/audit", new JsonObject
                {
                    ["atUtc"] = Iso(DateTime.UtcNow), ["tokenName"] = jeton is null ? "(jeton inconnu)" : S(jeton, "name"),
                    ["tool"] = outil, ["method"] = outil.Length > 0 ? "" : S(b, "method"), ["outcome"] = issue, ["httpStatus"] = statut,
                });
                return Results.Json(corps, statusCode: statut);
            }
            if (jeton is null || !Valide(jeton)) return Consigner(401, "refuse", new { error = "Jeton MCP inconnu, révoqué ou expiré." });
            var portee = Portees.FirstOrDefault(p => p.Tool == outil);
            if (portee.Tool is null) return Consigner(400, "erreur", new { error = $"Outil inconnu : « {outil} »." });
            if (jeton["scopes"] is not JsonArray accordees || !accordees.Any(s => s?.ToString() == portee.Scope))
                return Consigner(403, "refuse", new { error = $"Ce jeton n'a pas la permission « {portee.Label} »." });
            jeton["lastUsedAtUtc"] = Iso(DateTime.UtcNow);
            store.Replace("mcp/tokens", Guid.Parse(S(jeton, "id")), jeton);
            if (!portee.Write) return Consigner(200, "ok", new { result = store.List(portee.Resource) });
            var arguments = b["params"]?["arguments"]?.DeepClone() as JsonObject ?? new JsonObject();
            var id = store.Add("mcp/pending", new JsonObject
            {
                ["createdAtUtc"] = Iso(DateTime.UtcNow), ["tokenName"] = S(jeton, "name"), ["status"] = "Pending",
                ["summary"] = S(arguments, "summary") is { Length: > 0 } s ? s : "Brouillon de facture", ["arguments"] = arguments,
            });
            return Consigner(200, "ok", new { result = new { pendingId = id, status = "Pending" } });
        });
    }

    private static string Iso(DateTime d) => d.ToString("o", CultureInfo.InvariantCulture);

    private static string Empreinte(string secret) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(secret)));

    private static IResult Introuvable(string quoi) => Results.Json(new { error = $"Élément introuvable dans « {quoi} »." }, statusCode: 404);

    private static string S(JsonNode? o, string cle) =>
        o?[cle] is JsonValue v && v.TryGetValue(out string? s) ? s : o?[cle]?.ToString() ?? "";

    private static decimal D(JsonNode? o, string cle) =>
        decimal.TryParse(S(o, cle), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;
}
