using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using CyreNex.Tenant.Domain.Conformite;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.Paiements;

namespace CyreNex.ApiStub;

/// <summary>
/// Computed routes of payroll and HR: full payroll (employees, SIN, settings, periods, calculation),
/// remittance matching against stored bank transactions, the Record of Employment from stored paystubs,
/// sales reps' commissions from their customers' invoices, pay equity through A2Conformite, CCQ remittance.
/// The server's tax engine is not here: the calculation gives gross pay only and says so.
/// </summary>
public static class PayrollRoutes
{
    private const string T = "/api/tenant/";
    private const string NoteRetenues = "Retenues non calculées : le moteur fiscal du serveur n'est pas dans ce stand-in (net = brut).";
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    public static void MapPayrollRoutes(this WebApplication app, ResourceStore store)
    {
        // ---- Full payroll ----
        app.MapPost(T + "payroll/employees", (JsonObject b) =>
        {
            b["employeeNumber"] ??= b["number"]?.DeepClone();
            b["vacationRate"] ??= b["holidayRate"]?.DeepClone();
            b["status"] ??= "Active";
            b["jurisdiction"] ??= "Quebec";
            store.Add("payroll/employees", b);
            return Results.Ok(b);
        });
        app.MapPatch(T + "payroll/employees/{id:guid}", (Guid id, JsonObject b) => Merge(store, "payroll/employees", id, b));
        app.MapPut(T + "payroll/employees/{id:guid}/sin", (Guid id, JsonObject b) =>
        {
            var nas = new string(S(b, "sin").Where(char.IsDigit).ToArray());
            if (nas.Length != 9) return Err("Le NAS doit contenir 9 chiffres.");
            if (!Luhn(nas)) return Err("NAS invalide : le chiffre de contrôle ne concorde pas.");
            var masque = "•••-•••-" + nas[6..];
            if (store.Get("payroll/employees", id) is null) return Err("Employé introuvable.", 404);
            Merge(store, "payroll/employees", id, new JsonObject { ["sinMasked"] = masque });
            return Results.Ok(new { sin = masque });
        });
        app.MapGet(T + "payroll/settings", () => Results.Ok(store.List("payroll/settings").FirstOrDefault() ?? new JsonObject()));
        app.MapPut(T + "payroll/settings", (JsonObject b) =>
        {
            var old = store.List("payroll/settings").FirstOrDefault()?.AsObject();
            foreach (var (cle, masque) in new[] { ("originatorAccount", "originatorAccountMasked"), ("originatorReturnAccount", "originatorReturnAccountMasked") })
            {
                var compte = S(b, cle);
                b.Remove(cle);
                b[masque] = compte.Length > 0 ? "••••" + ProtectionFournisseur.Last4(compte) : old?[masque]?.DeepClone();
                b[cle + "Set"] = b[masque] is not null;
            }
            if (old is null) store.Add("payroll/settings", b); else store.Replace("payroll/settings", G(old, "id")!.Value, b);
            return Results.Ok(b);
        });
        app.MapPost(T + "payroll/settings/chiffrer", () =>
        {
            var reglages = store.List("payroll/settings").FirstOrDefault();
            var comptes = (B(reglages, "originatorAccountSet") ? 1 : 0) + (B(reglages, "originatorReturnAccountSet") ? 1 : 0)
                          + store.List("payroll/employees").Count(e => S(e, "account").Length > 0);
            return Results.Ok(new { mock = true, comptesChiffres = 0, comptesMisCourant = comptes });
        });
        app.MapPost(T + "payroll/periods", (JsonObject b) =>
        {
            var (debut, fin, paie) = (Dt(b, "periodStart") ?? Dt(b, "start"), Dt(b, "periodEnd") ?? Dt(b, "end"), Dt(b, "payDate") ?? Dt(b, "pay"));
            if (debut is null || fin is null || paie is null) return Err("Les trois dates de la période sont requises.");
            var p = new JsonObject
            {
                ["number"] = $"P{debut:yyyy}-{store.List("payroll/periods").Count + 1:000}",
                ["frequency"] = Frequence(b).ToString(), ["periodStart"] = debut, ["periodEnd"] = fin, ["payDate"] = paie,
                ["status"] = nameof(PayPeriodStatus.Draft)
            };
            store.Add("payroll/periods", p);
            return Results.Ok(p);
        });
        app.MapPost(T + "payroll/periods/{id:guid}/compute", (Guid id, JsonObject b) =>
        {
            var p = store.Get("payroll/periods", id);
            if (p is null) return Err("Période introuvable.", 404);
            if (S(p, "status") != nameof(PayPeriodStatus.Draft)) return Err("Cette période est déjà calculée.", 409);
            var parAn = Frequence(p) switch { PayFrequency.Weekly => 52, PayFrequency.BiWeekly => 26, PayFrequency.SemiMonthly => 24, _ => 12 };
            int talons = 0; decimal brut = 0;
            foreach (var ligne in b["employees"]?.AsArray() ?? new JsonArray())
            {
                if (G(ligne, "employeeId") is not { } eid || store.Get("payroll/employees", eid) is not { } emp) continue;
                var heures = ligne!["days"]?.AsArray().Sum(d => D(d, "hours")) ?? 0m;
                var salaire = D(emp, "annualSalary");
                var montant = Math.Round(salaire > 0 ? salaire / parAn : heures * D(emp, "hourlyRate"), 2);
                if (montant == 0) continue;
                store.Add("payroll/paystubs", new JsonObject
                {
                    ["employeeId"] = eid.ToString(), ["periodId"] = id.ToString(), ["periodStart"] = p["periodStart"]?.DeepClone(),
                    ["periodEnd"] = p["periodEnd"]?.DeepClone(), ["payDate"] = p["payDate"]?.DeepClone(), ["hours"] = heures,
                    ["grossPay"] = montant, ["totalDeductions"] = 0m, ["netPay"] = montant
                });
                talons++; brut += montant;
            }
            p["status"] = nameof(PayPeriodStatus.Calculated); p["grossTotal"] = brut; p["note"] = NoteRetenues;
            store.Replace("payroll/periods", id, p);
            return Results.Ok(new { stubs = talons, totals = new { gross = brut, net = brut, remittance = 0m }, message = NoteRetenues });
        });

        // ---- Remittance payments: unposted bank debits equal to a period's net pay ----
        app.MapGet(T + "payroll/remittances/bank-proposals", () => Results.Ok(new { propositions = Propositions(store) }));
        app.MapPost(T + "payroll/remittances/bank-proposals/apply", (JsonObject b) =>
        {
            var ids = b["transactionIds"]?.AsArray().Select(x => Guid.Parse(x!.GetValue<string>())).ToList() ?? new();
            var exactes = Propositions(store).Select(x => x.TransactionId).ToHashSet();
            var rapports = ids.Select(id =>
            {
                var tx = store.Get("bank-transactions", id);
                if (tx is null) return new Rapport(false, false, "", "Transaction bancaire introuvable.");
                if (B(tx, "payrollPosted")) return new Rapport(true, true, S(tx, "payrollEntry"), "Déjà comptabilisée.");
                if (!exactes.Contains(id)) return new Rapport(false, false, "", "Ne correspond plus exactement à une remise de paie.");
                tx["payrollPosted"] = true; tx["payrollEntry"] = "PAIE-" + id.ToString()[..8].ToUpperInvariant();
                store.Replace("bank-transactions", id, tx);
                return new Rapport(true, false, S(tx, "payrollEntry"), "Virement de paie comptabilisé au grand livre.");
            }).ToList();
            return Results.Ok(new { demandees = ids.Count, comptabilisees = rapports.Count(r => r.Comptabilisee && !r.DejaComptabilisee), rapports });
        });

        // ---- Record of Employment from the employee's stored paystubs ----
        app.MapGet(T + "payroll/roe/reason-codes", () => Results.Ok(MotifsRoe.Select(m => new { code = m.Key, label = m.Value })));
        app.MapPost(T + "payroll/roe/preview", (JsonObject b) => Results.Ok(Roe(store, b)));
        app.MapPost(T + "payroll/roe", (JsonObject b) =>
        {
            var r = Roe(store, b);
            if (r["errors"]!.AsArray().FirstOrDefault() is { } e) return Err(e.GetValue<string>());
            r["status"] = "Draft";
            store.Add("payroll/roe", r);
            return Results.Ok(r);
        });
        app.MapGet(T + "payroll/roe/{id:guid}/fiche", (Guid id) =>
        {
            if (store.Get("payroll/roe", id) is not { } r) return Err("Relevé d'emploi introuvable.", 404);
            var emp = G(r, "employeeId") is { } eid ? store.Get("payroll/employees", eid) : null;
            var fiche = $"Relevé d'emploi — fiche de saisie ROE Web\r\nEmployé : {S(emp, "firstName")} {S(emp, "lastName")}  NAS : {S(emp, "sinMasked")}\r\n"
                        + $"Bloc 6 : {S(r, "payPeriodType")}\r\nBloc 10 : {Jour(r, "firstDayWorked")}\r\nBloc 11 : {Jour(r, "lastDayPaid")}\r\nBloc 12 : {Jour(r, "finalPayPeriodEnd")}\r\n"
                        + $"Bloc 15A : {D(r, "insurableHours"):0.00}\r\nBloc 15B : {D(r, "insurableEarnings"):0.00}\r\nBloc 16 : {S(r, "reasonCode")} {S(r, "contactName")} {S(r, "contactPhone")}\r\n"
                        + $"Bloc 17A : {D(r, "vacationPay"):0.00}\r\nBloc 17C : {D(r, "otherMoney"):0.00}\r\nBloc 18 : {S(r, "comments")}\r\nÉchéance : {Jour(r, "dueDate")}\r\n";
            return Results.File(Encoding.UTF8.GetBytes(fiche), "text/plain; charset=utf-8", $"ROE-{Jour(r, "lastDayPaid")}.txt");
        });
        app.MapPost(T + "payroll/roe/{id:guid}/transmitted", (Guid id, JsonObject b) =>
        {
            if (S(b, "serialNumber").Trim().Length == 0) return Err("Inscris le numéro de série remis par ROE Web.");
            return Merge(store, "payroll/roe", id, new JsonObject
            { ["serviceCanadaSerial"] = S(b, "serialNumber").Trim(), ["status"] = "Transmitted", ["transmittedAtUtc"] = DateTime.UtcNow });
        });

        // ---- Sales reps and commissions ----
        app.MapPut(T + "representantes", (JsonObject b) =>
        {
            if (G(b, "id") is not { } id || id == Guid.Empty || !store.Replace("representantes", id, b)) store.Add("representantes", b);
            return Results.Ok(b);
        });
        app.MapPost(T + "prospects-representant", (JsonObject b) =>
        {
            var nom = S(b, "entreprise").Trim();
            if (store.List("prospects-representant").Any(p => Meme(S(p, "companyName"), nom)) || store.List("customers").Any(c => Meme(S(c, "name"), nom)))
                return Err($"« {nom} » est déjà inscrite ou déjà cliente : inscription refusée.", 409);
            var p = new JsonObject
            {
                ["representanteId"] = S(b, "repId"), ["companyName"] = nom, ["contactName"] = S(b, "contact"), ["email"] = S(b, "courriel"),
                ["phone"] = S(b, "tel"), ["registeredAtUtc"] = DateTime.UtcNow, ["status"] = "Inscrit"
            };
            store.Add("prospects-representant", p);
            return Results.Ok(p);
        });
        app.MapGet(T + "prospects-representant/csv", () =>
        {
            var lignes = store.List("prospects-representant").Select(p => new[]
                { S(p, "companyName"), S(p, "contactName"), S(p, "email"), S(p, "phone"), Jour(p, "registeredAtUtc"), S(p, "status") });
            var csv = A2Conformite.Csv(lignes.Prepend(new[] { "Entreprise", "Personne-ressource", "Courriel", "Téléphone", "Inscrit le", "Statut" }));
            return Results.File(Encoding.UTF8.GetBytes(csv), "text/csv", "annexe-A-registre.csv");
        });
        app.MapGet(T + "representantes/{id:guid}/commissions", (Guid id, int annee, int mois) =>
            Commissions(store, id, annee, mois) is { } c ? Results.Ok(c) : Err("Représentante introuvable.", 404));
        app.MapGet(T + "representantes/{id:guid}/commissions/pdf", (Guid id, int annee, int mois) =>
        {
            if (Commissions(store, id, annee, mois) is not { } c) return Err("Représentante introuvable.", 404);
            var lignes = new List<string> { $"Relevé de commissions - {c.Representante} - {c.Mois}", "" };
            lignes.AddRange(c.Lignes.Select(l => $"{l.Date:yyyy-MM-dd}  {l.Client}  {l.Facture}  base {l.Base:N2} $  {l.Taux:0.##} %  commission {l.Commission:N2} $"));
            lignes.AddRange(new[] { "", $"Commission {c.Commission:N2} $   Déductions {c.Deductions:N2} $   Net à payer {c.NetAPayer:N2} $   Échéance {c.Echeance}" });
            return Results.File(InvoicingRoutes.Pdf(lignes), "application/pdf", $"commissions-{annee}-{mois:00}.pdf");
        });
        app.MapPost(T + "commission-releves", (JsonObject b) =>
        {
            if (G(b, "repId") is not { } rep || Commissions(store, rep, (int)D(b, "annee"), (int)D(b, "mois")) is not { } c)
                return Err("Représentante introuvable.", 404);
            var mois = new DateTime((int)D(b, "annee"), (int)D(b, "mois"), 1);
            if (store.List("commission-releves").Any(r => G(r, "representanteId") == rep && Dt(r, "month") == mois))
                return Err("Le relevé de ce mois est déjà figé.", 409);
            var releve = new JsonObject { ["representanteId"] = rep.ToString(), ["month"] = mois, ["netPayable"] = c.NetAPayer, ["vendorBillId"] = null };
            store.Add("commission-releves", releve);
            return Results.Ok(releve);
        });
        app.MapPost(T + "commission-releves/{id:guid}/facture-fournisseur", (Guid id) =>
        {
            if (store.Get("commission-releves", id) is not { } r) return Err("Relevé introuvable.", 404);
            if (G(r, "vendorBillId") is not null) return Err("La facture fournisseur de ce relevé existe déjà.", 409);
            var rep = G(r, "representanteId") is { } rid ? store.Get("representantes", rid) : null;
            var numero = $"COM-{Dt(r, "month"):yyyy-MM}-{S(rep, "fullName")}";
            var facture = store.Add("vendor-bills", new JsonObject
            {
                ["vendorId"] = S(rep, "vendorId"), ["number"] = numero, ["billDate"] = DateTime.Today, ["total"] = D(r, "netPayable"),
                ["status"] = "Draft", ["description"] = "Commissions du mois (relevé figé)"
            });
            r["vendorBillId"] = facture.ToString();
            store.Replace("commission-releves", id, r);
            return Results.Ok(new { id = facture, number = numero });
        });

        // ---- Pay equity (A2Conformite) ----
        app.MapGet(T + "pay-equity/categories", () =>
            Results.Ok(All<PayEquityCategory>(store, "pay-equity/categories").Select(c => new { category = c, predominance = A2Conformite.Predominance(c) })));
        app.MapPut(T + "pay-equity/scores", (JsonObject b) =>
        {
            var existant = store.List("pay-equity/scores").FirstOrDefault(s => G(s, "categoryId") == G(b, "categoryId") && G(s, "factorId") == G(b, "factorId"));
            if (existant is null) store.Add("pay-equity/scores", b); else store.Replace("pay-equity/scores", G(existant, "id")!.Value, b);
            return Results.Ok(b);
        });
        app.MapGet(T + "pay-equity/analysis", () =>
        {
            var actifs = store.List("payroll/employees").Count(e => S(e, "status") is "Active" or "0");
            return Results.Ok(new { activeEmployees = actifs, thresholdReached = actifs >= 10, verified = false, results = Analyse(store) });
        });
        app.MapPost(T + "pay-equity/adjustments/generate", () =>
        {
            var proposes = store.List("pay-equity/adjustments").Where(a => D(a, "status") == (int)PayEquityAdjustmentStatus.Proposed).ToList();
            foreach (var r in Analyse(store).Where(r => r.Ecart > 0))
            {
                var a = new JsonObject { ["categoryId"] = r.CategoryId.ToString(), ["annualAmount"] = r.Ecart, ["status"] = (int)PayEquityAdjustmentStatus.Proposed, ["note"] = r.Methode };
                if (proposes.FirstOrDefault(x => G(x, "categoryId") == r.CategoryId) is { } x) store.Replace("pay-equity/adjustments", G(x, "id")!.Value, a);
                else store.Add("pay-equity/adjustments", a);
            }
            return Results.Ok(store.List("pay-equity/adjustments"));
        });
        app.MapPut(T + "pay-equity/adjustments/{id:guid}", (Guid id, JsonObject b) => Merge(store, "pay-equity/adjustments", id, b));
        app.MapPost(T + "pay-equity/posting", (bool post) =>
        {
            var maintenant = DateTime.UtcNow;
            var rapport = A2Conformite.RapportAffichage(Analyse(store), All<PayEquityAdjustment>(store, "pay-equity/adjustments"), "l'entreprise", maintenant);
            if (post) store.Add("pay-equity/postings", JsonSerializer.SerializeToNode(new PayEquityPosting
                { ReportText = rapport, PostedAtUtc = maintenant, NextReviewDueUtc = maintenant.AddYears(5) }, Web)!.AsObject());
            return Results.Ok(new { report = rapport, nextReviewDueUtc = maintenant.AddYears(5) });
        });

        // ---- CCQ: hours × trade rate (overtime × 1.5), contribution = gross × trade rate ----
        // Without a period (the mobile app's list) the stored entries are answered as kept.
        app.MapGet(T + "ccq/entries", (DateTime? from, DateTime? to) =>
            from is null && to is null ? Results.Ok(store.List("ccq/entries")) : Results.Ok(EntreesCcq(store, from, to)));
        app.MapGet(T + "ccq/remittance", (DateTime from, DateTime to) =>
        {
            var e = EntreesCcq(store, from, to);
            return Results.Ok(new
            {
                entryCount = e.Count, totalRegularHours = e.Sum(x => x.RegularHours), totalOvertimeHours = e.Sum(x => x.OvertimeHours),
                totalGrossPay = e.Sum(x => x.GrossPay), totalCcqContribution = e.Sum(x => x.CcqContribution),
                byTrade = e.GroupBy(x => (x.Code, x.TradeName)).Select(g => new
                {
                    code = g.Key.Code, name = g.Key.TradeName, regularHours = g.Sum(x => x.RegularHours), overtimeHours = g.Sum(x => x.OvertimeHours),
                    grossPay = g.Sum(x => x.GrossPay), ccqContribution = g.Sum(x => x.CcqContribution)
                }),
                byEmployee = e.GroupBy(x => x.EmployeeName).Select(g => new
                {
                    name = g.Key, hoursWorked = g.Sum(x => x.RegularHours + x.OvertimeHours),
                    totalGrossPay = g.Sum(x => x.GrossPay), totalCcqContribution = g.Sum(x => x.CcqContribution)
                })
            });
        });
    }

    // ---- Computations ----

    private sealed record Proposition(Guid TransactionId, string Confiance, bool Appliquable, string Type, string Periode, decimal Montant,
        string Date, string Description, string Resume, object[] Debits);

    private static List<Proposition> Propositions(ResourceStore store)
    {
        var talons = store.List("payroll/paystubs");
        var dues = store.List("payroll/periods").Where(p => S(p, "status") == nameof(PayPeriodStatus.Calculated))
            .Select(p => (Periode: S(p, "number"), Net: talons.Where(t => G(t, "periodId") == G(p, "id")).Sum(t => D(t, "netPay")))).ToList();
        var res = new List<Proposition>();
        foreach (var tx in store.List("bank-transactions").Where(t => D(t, "amount") < 0 && !B(t, "payrollPosted")))
        {
            var (periode, net) = dues.FirstOrDefault(d => d.Net > 0 && d.Net == -D(tx, "amount"));
            if (periode is null) continue;
            res.Add(new Proposition(G(tx, "id")!.Value, "Exacte", true, "PaieNette", periode, D(tx, "amount"), S(tx, "date"), S(tx, "description"),
                $"Égal à la paie nette de la période {periode} ({net:N2} $).", new object[] { new { compte = "2310", libelle = "Salaires à payer", montant = net } }));
        }
        return res;
    }

    private sealed record Rapport(bool Comptabilisee, bool DejaComptabilisee, string Ecriture, string Message);

    private static readonly Dictionary<string, string> MotifsRoe = new()
    {
        ["A00"] = "Manque de travail / fin de contrat", ["B00"] = "Grève ou lock-out", ["D00"] = "Maladie ou blessure",
        ["E00"] = "Départ volontaire", ["F00"] = "Maternité ou parental", ["G00"] = "Retraite", ["H00"] = "Travail partagé",
        ["J00"] = "Apprenti en formation", ["K00"] = "Autre"
    };

    /// <summary>Blocks 10–15 of the ROE from the employee's paystubs up to the last day paid; errors block saving.</summary>
    private static JsonObject Roe(ResourceStore store, JsonObject b)
    {
        var erreurs = new JsonArray();
        var avis = new JsonArray();
        var emp = G(b, "employeeId") is { } eid ? store.Get("payroll/employees", eid) : null;
        var dernier = Dt(b, "lastDayPaid");
        var code = S(b, "reasonCode");
        if (emp is null) erreurs.Add("Choisis un employé de la paie.");
        if (dernier is null) erreurs.Add("Le dernier jour payé (bloc 11) est requis.");
        if (code.Length == 0) erreurs.Add("Le motif (bloc 16) est requis.");
        else if (code.StartsWith('K') && S(b, "comments").Length == 0) erreurs.Add("Le bloc 18 est obligatoire avec le code K00.");
        var talons = store.List("payroll/paystubs")
            .Where(t => G(t, "employeeId") == G(emp, "id") && (dernier is null || Dt(t, "periodStart") <= dernier))
            .OrderByDescending(t => Dt(t, "periodEnd")).ToList();
        if (emp is not null && talons.Count == 0) erreurs.Add("Aucun bulletin de paie calculé pour cet employé : les blocs 15A et 15B ne peuvent pas être établis.");
        var hebdo = D(b, "weeklyHours");
        var heures = talons.Sum(t => D(t, "hours") > 0 ? D(t, "hours")
            : Math.Round(hebdo * (((Dt(t, "periodEnd") - Dt(t, "periodStart"))?.Days ?? 0) + 1) / 7m, 2));
        if (talons.Count > 0 && heures == 0) avis.Add("Aucune heure aux bulletins : indique les heures normales par semaine.");
        var fin = Dt(talons.FirstOrDefault(), "periodEnd") ?? dernier;
        return new JsonObject
        {
            ["employeeId"] = S(b, "employeeId"), ["reasonCode"] = code, ["payPeriodType"] = S(emp, "frequency"),
            ["firstDayWorked"] = Dt(b, "firstDayWorked") ?? Dt(emp, "hireDate"), ["lastDayPaid"] = dernier, ["finalPayPeriodEnd"] = fin,
            ["insurableHours"] = heures, ["insurableEarnings"] = talons.Sum(t => D(t, "grossPay")), ["dueDate"] = fin?.AddDays(5),
            ["periods"] = new JsonArray(talons.Select((t, i) => (JsonNode)new JsonObject { ["index"] = i + 1, ["earnings"] = D(t, "grossPay") }).ToArray()),
            ["contactName"] = S(b, "contactName"), ["contactPhone"] = S(b, "contactPhone"), ["vacationPay"] = D(b, "vacationPay"),
            ["otherMoney"] = D(b, "otherMoney"), ["comments"] = S(b, "comments"), ["errors"] = erreurs, ["warnings"] = avis
        };
    }

    private sealed record LigneCommission(DateTime Date, string Client, string Facture, decimal Montant, decimal Base, decimal Taux, decimal Commission, string Type);

    private sealed record CommissionMois(string Representante, string Mois, decimal Base, decimal Commission, decimal Deductions, decimal ReportEntrant,
        decimal NetAPayer, decimal ReportSortant, string? Alerte, string? RappelAnnexeB, string Echeance, List<LigneCommission> Lignes);

    /// <summary>Invoices of the month of the customers the rep referred (prospect linked by customerId or by name),
    /// at the phase 1 rate during the first months after the first billing, the phase 2 rate after.</summary>
    private static CommissionMois? Commissions(ResourceStore store, Guid repId, int annee, int mois)
    {
        if (store.Get("representantes", repId) is not { } rep) return null;
        var debut = new DateTime(annee, mois, 1);
        var clients = store.List("customers");
        var lignes = new List<LigneCommission>();
        foreach (var p in store.List("prospects-representant").Where(p => G(p, "representanteId") == repId))
        {
            var client = G(p, "customerId") ?? G(clients.FirstOrDefault(c => Meme(S(c, "name"), S(p, "companyName"))), "id");
            var finPhase1 = (Dt(p, "firstBillingDate") ?? Dt(rep, "effectiveDate") ?? debut).AddMonths((int)D(rep, "phase1Months"));
            foreach (var f in store.List("invoices").Where(f => client is not null && G(f, "customerId") == client
                         && Dt(f, "invoiceDate") is { } d && d >= debut && d < debut.AddMonths(1)))
            {
                var date = Dt(f, "invoiceDate")!.Value;
                var taux = date < finPhase1 ? D(rep, "ratePhase1Percent") : D(rep, "ratePhase2Percent");
                lignes.Add(new LigneCommission(date, S(p, "companyName"), S(f, "number"), D(f, "totalTaxIncluded"), D(f, "total"), taux,
                    Math.Round(D(f, "total") * taux / 100m, 2, MidpointRounding.AwayFromZero), "Facture"));
            }
        }
        var commission = lignes.Sum(l => l.Commission);
        return new CommissionMois(S(rep, "fullName"), debut.ToString("MMMM yyyy", CultureInfo.GetCultureInfo("fr-CA")), lignes.Sum(l => l.Base),
            commission, 0m, 0m, commission, 0m, null, null, debut.AddMonths(1).AddDays(14).ToString("yyyy-MM-dd"), lignes);
    }

    private static List<EquiteCategorieResultat> Analyse(ResourceStore store) => A2Conformite.Analyser(
        All<PayEquityCategory>(store, "pay-equity/categories"), All<PayEquityScore>(store, "pay-equity/scores"), All<PayEquityFactor>(store, "pay-equity/factors"));

    private sealed record EntreeCcq(Guid Id, DateTime WorkDate, string EmployeeName, string Code, string TradeName, decimal RegularHours,
        decimal OvertimeHours, decimal GrossPay, decimal CcqContribution);

    private static List<EntreeCcq> EntreesCcq(ResourceStore store, DateTime? from, DateTime? to)
    {
        var metiers = store.List("ccq/trades");
        var employes = store.List("payroll/employees");
        // The mobile app keeps weekly entries (weekOf, tradeId, hours) beside the desktop's daily ones.
        DateTime? Quand(JsonNode? e) => Dt(e, "date") ?? Dt(e, "weekOf");
        return store.List("ccq/entries").Where(e => Quand(e) is { } d && (from is null || d >= from) && (to is null || d <= to)).Select(e =>
        {
            var m = metiers.FirstOrDefault(t => G(t, "id") == (G(e, "tradeClassificationId") ?? G(e, "tradeId")));
            var emp = employes.FirstOrDefault(x => G(x, "id") == G(e, "employeeProfileId"));
            var (reg, sup) = (D(e, "regularHours") + D(e, "hours"), D(e, "overtimeHours"));
            var brut = Math.Round((reg + sup * 1.5m) * D(m, "baseRate"), 2, MidpointRounding.AwayFromZero);
            return new EntreeCcq(G(e, "id")!.Value, Quand(e)!.Value, $"{S(emp, "firstName")} {S(emp, "lastName")}".Trim(), S(m, "code"), S(m, "name"),
                reg, sup, brut, Math.Round(brut * D(m, "contribution"), 2, MidpointRounding.AwayFromZero));
        }).OrderBy(e => e.WorkDate).ToList();
    }

    // ---- Small readers of stored JSON ----

    private static IResult Err(string message, int status = 400) => Results.Json(new { error = message }, statusCode: status);

    private static IResult Merge(ResourceStore store, string resource, Guid id, JsonObject b)
    {
        if (store.Get(resource, id) is not { } o) return Err("Élément introuvable.", 404);
        foreach (var (cle, valeur) in b.ToList()) if (valeur is not null) o[cle] = valeur.DeepClone();
        store.Replace(resource, id, o);
        return Results.Ok(o);
    }

    private static List<T> All<T>(ResourceStore store, string resource) => store.List(resource).Deserialize<List<T>>(Web)!;

    private static string S(JsonNode? o, string k) =>
        o?[k] is JsonValue v ? (v.TryGetValue(out string? s) ? s : v.ToJsonString()) : "";

    private static decimal D(JsonNode? o, string k) =>
        decimal.TryParse(S(o, k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    private static bool B(JsonNode? o, string k) => S(o, k) == "true";

    private static Guid? G(JsonNode? o, string k) => Guid.TryParse(S(o, k), out var g) ? g : null;

    private static DateTime? Dt(JsonNode? o, string k) =>
        o?[k] is JsonValue v && v.TryGetValue(out DateTime d) ? d
        : DateTime.TryParse(S(o, k), CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : null;

    private static string Jour(JsonNode? o, string k) => Dt(o, k)?.ToString("yyyy-MM-dd") ?? "";

    private static PayFrequency Frequence(JsonNode? o) => Enum.TryParse<PayFrequency>(S(o, "frequency"), out var f) ? f : PayFrequency.BiWeekly;

    private static bool Meme(string a, string b) => a.Trim().Equals(b.Trim(), StringComparison.OrdinalIgnoreCase) && a.Trim().Length > 0;

    private static bool Luhn(string chiffres) =>
        chiffres.Select((c, i) => (c - '0') * (i % 2 == 1 ? 2 : 1)).Sum(n => n > 9 ? n - 9 : n) % 10 == 0;
}
