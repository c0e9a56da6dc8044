using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.Paiements;
using Microsoft.AspNetCore.DataProtection;

namespace CyreNex.ApiStub;

/// <summary>
/// Paiements sortants et entrants. Fichiers EFT : générés par Cpa005 depuis les éléments choisis et les paramètres de
/// l'expéditeur, puis relus par Cpa005.ValiderFichier ; coordonnées bancaires des fournisseurs par ProtectionFournisseur
/// (empreinte, 4 derniers chiffres, double approbation par deux autres administrateurs, blocage des paiements).
/// Paiement en ligne : le fournisseur de paiement relève de la facturation ; le lien est consigné et reste impayé, seul
/// l'appel en processus d'un test (ApiStubHost.MarkOnlinePaymentPaid) le dit payé, reçu ventilé par RecuTaxes.
/// Peppol : le fichier UBL est bâti de la facture et des adresses gardées, avec sa validation structurelle ; rien n'est
/// transmis au réseau Peppol.
/// </summary>
public static class PaymentsRoutes
{
    private const string T = "/api/tenant/";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Comptes bancaires et fichiers chiffrés ; les clés vivent en mémoire, comme les données.</summary>
    private static readonly IDataProtector Coffre = new EphemeralDataProtectionProvider().CreateProtector("CyreNex.ApiStub.Paiements");
    private static readonly byte[] CleEmpreinte = RandomNumberGenerator.GetBytes(32);

    private static readonly (string Id, string Libelle)[] Modes =
        [("stripe", "Carte de crédit (Stripe)"), ("interac", "Virement Interac"), ("moneris", "Carte de crédit (Moneris)")];

    public static void MapPaymentsRoutes(this WebApplication app, ResourceStore s)
    {
        MapEft(app, s);
        MapVendorBank(app, s);
        MapOnline(app, s);
        MapPeppol(app, s);
    }

    // ------------------------------------------------------------------ EFT (CPA-005)

    private sealed record DemandeLot(string? Kind, List<Guid>? Ids, DateTime FundsDate);

    private sealed record Candidat(Guid Id, string Label, decimal Amount, DateTime? Date, string Blocked,
        string Payee, string Reference, string Institution, string Transit, string Account);

    private static void MapEft(WebApplication app, ResourceStore s)
    {
        app.MapGet(T + "eft/settings", () =>
        {
            if (Reglages(s) is not { } r)
                return Ok(new { configured = false, warning = "Saisissez les paramètres de l'expéditeur fournis par votre banque avant de générer un fichier." });
            var defauts = Cpa005.ErreursEntree(Expediteur(r, r.LastFileCreationNumber + 1), DateTime.Today, []).Where(e => e != "Aucun paiement.").ToList();
            return Ok(new
            {
                configured = true,
                settings = new
                {
                    r.OriginatorId, r.DestinationDataCentre, r.OriginatorDataCentre, r.ShortName, r.LongName,
                    r.ReturnInstitutionId, r.UserId, r.Currency, returnAccountSet = r.ReturnAccountEncrypted is not null,
                },
                warning = defauts.Count == 0 ? null : "Paramètres à corriger : " + string.Join(" ", defauts),
            });
        });
        app.MapPut(T + "eft/settings", (JsonObject b) =>
        {
            var r = Reglages(s) ?? new EftSettings();
            (r.OriginatorId, r.DestinationDataCentre, r.OriginatorDataCentre) = (S(b, "originatorId").Trim(), S(b, "destinationDataCentre").Trim(), S(b, "originatorDataCentre").Trim());
            (r.ShortName, r.LongName, r.ReturnInstitutionId) = (S(b, "shortName").Trim(), S(b, "longName").Trim(), S(b, "returnInstitutionId").Trim());
            (r.UserId, r.Currency, r.UpdatedAtUtc) = (S(b, "userId").Trim(), S(b, "currency") is "USD" ? "USD" : "CAD", DateTime.UtcNow);
            // An empty return account keeps the one stored.
            if (S(b, "returnAccountNumber").Trim() is { Length: > 0 } compte) r.ReturnAccountEncrypted = Coffre.Protect(compte);
            Garder(s, "eft/settings", r.Id, r, id => r.Id = id);
            return Ok(new { saved = true });
        });
        app.MapGet(T + "vendors/lookup", (int? take) => Ok(Items(s, "vendors").OrderBy(v => S(v, "name"), StringComparer.CurrentCultureIgnoreCase)
            .Take(take ?? 50).Select(v => new { id = S(v, "id"), name = S(v, "name") })));
        app.MapGet(T + "eft/candidates", (string? kind) => Ok(Candidats(s, Genre(kind)).Select(c => new
        {
            c.Id, c.Label, c.Amount, date = c.Date, blocked = c.Blocked,
        })));

        app.MapPost(T + "eft/batches/preview", (DemandeLot d) =>
        {
            var (genre, choisis, erreurs) = Lot(s, d);
            var paiements = Paiements(genre, choisis, d.FundsDate);
            if (Reglages(s) is not { } r) erreurs.Add("Saisissez les paramètres de l'expéditeur avant de générer un fichier.");
            else erreurs.AddRange(Cpa005.ErreursEntree(Expediteur(r, r.LastFileCreationNumber + 1), DateTime.Today, paiements));
            return Ok(new { valid = erreurs.Count == 0, count = paiements.Count, totalCents = paiements.Sum(p => p.Centimes), errors = erreurs });
        });
        app.MapPost(T + "eft/batches", (DemandeLot d, HttpContext c) =>
        {
            var (genre, choisis, erreurs) = Lot(s, d);
            if (Reglages(s) is not { } r) return Err("Saisissez les paramètres de l'expéditeur avant de générer un fichier.");
            if (erreurs.Count > 0) return Err(string.Join(" ", erreurs));
            var x = Expediteur(r, r.LastFileCreationNumber + 1);
            var paiements = Paiements(genre, choisis, d.FundsDate);
            Cpa005.Resultat f;
            try { f = Cpa005.Generer(x, DateTime.Today, paiements); }
            catch (InvalidOperationException e) { return Err(e.Message); }
            if (Cpa005.ValiderFichier(f.Contenu) is { Count: > 0 } defauts) return Err("Le fichier généré ne passe pas sa relecture : " + string.Join(" ", defauts), 500);
            var lot = new EftBatch
            {
                Kind = genre, FileCreationNumber = x.NumeroCreationFichier, CreationDate = DateTime.Today, FundsDate = d.FundsDate.Date,
                ItemCount = f.NbPaiements, TotalCents = f.TotalCentimes, CreatedByEmail = FinanceRoutes.Caller(c).Email,
                FileSha256 = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(f.Contenu))), FileContentEncrypted = Coffre.Protect(f.Contenu),
                Items = choisis.Zip(paiements, (k, p) => new EftItem
                {
                    SourceKind = genre, SourceId = k.Id, AmountCents = p.Centimes, PayeeName = k.Payee, AccountLast4 = ProtectionFournisseur.Last4(k.Account),
                    TraceNumber = Cpa005.NumeroSuivi(x, p.NoSequence), Sequence = p.NoSequence, Reference = k.Reference,
                }).ToList(),
            };
            Garder(s, "eft/batches", Guid.Empty, lot, id => lot.Id = id);
            r.LastFileCreationNumber = x.NumeroCreationFichier;
            Garder(s, "eft/settings", r.Id, r, _ => { });
            return Ok(new { lot.Id, lot.FileCreationNumber, count = lot.ItemCount, lot.TotalCents });
        });
        app.MapGet(T + "eft/batches", () => Ok(All<EftBatch>(s, "eft/batches").OrderByDescending(b => b.CreatedAtUtc).Select(b => new
        {
            b.Id, b.Kind, b.FileCreationNumber, b.CreationDate, b.FundsDate, b.ItemCount, b.TotalCents, b.Status, b.SentAtUtc, b.CancelReason,
        })));
        app.MapGet(T + "eft/batches/{id:guid}/file", (Guid id) =>
            Une<EftBatch>(s, "eft/batches", id) is not { } b ? Err("Fichier introuvable.", 404)
            : b.Status == EftBatchStatus.Cancelled ? Err("Ce fichier est annulé : il ne doit pas être déposé.", 409)
            : Results.File(Encoding.ASCII.GetBytes(Coffre.Unprotect(b.FileContentEncrypted!)), "text/plain", $"EFT-{b.CreationDate:yyyyMMdd}-{b.FileCreationNumber:0000}.txt"));
        app.MapPost(T + "eft/batches/{id:guid}/mark-sent", (Guid id, HttpContext c) => Changer(s, id, b =>
        {
            (b.Status, b.SentAtUtc, b.SentByEmail) = (EftBatchStatus.Sent, DateTime.UtcNow, FinanceRoutes.Caller(c).Email);
            // Only the confirmed sending pays the vendor bills, each for its item's amount.
            foreach (var i in b.Items.Where(i => i.SourceKind == EftBatchKind.Vendors))
                if (s.Get("vendor-bills", i.SourceId) is { } f)
                {
                    var montant = i.AmountCents / 100m;
                    s.Add("vendor-payments", Node(new { vendorId = S(f, "vendorId"), vendorBillId = i.SourceId, amount = montant, paymentDate = b.FundsDate, method = "EFT", reference = $"EFT {b.FileCreationNumber:0000}" }));
                    f["amountPaid"] = M(f, "amountPaid") + montant;
                    f["balance"] = Math.Max(0m, M(f, "total") - M(f, "amountPaid"));
                    if (M(f, "balance") <= 0.01m) f["status"] = (int)VendorBillStatus.Paid;
                    s.Replace("vendor-bills", i.SourceId, f);
                }
        }));
        app.MapPost(T + "eft/batches/{id:guid}/cancel", (Guid id, JsonObject b) => Changer(s, id, lot =>
            (lot.Status, lot.CancelledAtUtc, lot.CancelReason) = (EftBatchStatus.Cancelled, DateTime.UtcNow, S(b, "reason").Trim() is { Length: > 0 } m ? m : null)));
    }

    private static EftSettings? Reglages(ResourceStore s) => All<EftSettings>(s, "eft/settings").FirstOrDefault();

    private static Cpa005.Expediteur Expediteur(EftSettings r, int numero) => new(r.OriginatorId, numero, r.DestinationDataCentre, r.OriginatorDataCentre,
        r.ShortName, r.LongName, r.ReturnInstitutionId, Clair(r.ReturnAccountEncrypted), r.UserId, r.Currency);

    private static EftBatchKind Genre(string? kind) => kind == "payroll" ? EftBatchKind.Payroll : EftBatchKind.Vendors;

    /// <summary>
    /// What can still be paid: approved vendor bills with a balance (blocked while ProtectionFournisseur says so), or the
    /// paystubs of calculated or approved pay periods (blocked without direct deposit or with bad bank details). An element
    /// already in a file that is not cancelled is not offered again.
    /// </summary>
    private static List<Candidat> Candidats(ResourceStore s, EftBatchKind genre)
    {
        var pris = All<EftBatch>(s, "eft/batches").Where(b => b.Status != EftBatchStatus.Cancelled).SelectMany(b => b.Items).Select(i => i.SourceId).ToHashSet();
        if (genre == EftBatchKind.Vendors)
        {
            var banques = All<VendorBankDetails>(s, "vendor-bank");
            return Items(s, "vendor-bills")
                .Where(f => Lire(f["status"], VendorBillStatus.Draft) == VendorBillStatus.Approved && M(f, "total") - M(f, "amountPaid") > 0m && !pris.Contains(G(f, "id")!.Value))
                .Select(f =>
                {
                    var lignes = banques.Where(d => d.VendorId == G(f, "vendorId")).ToList();
                    var compte = lignes.FirstOrDefault(d => d.IsCurrent && d.Status == BankChangeStatus.Approved);
                    var nom = S(s.Get("vendors", G(f, "vendorId") ?? Guid.Empty), "name");
                    return new Candidat(G(f, "id")!.Value, $"{nom} — facture {S(f, "number")}", M(f, "total") - M(f, "amountPaid"), Dt(f, "dueDate"),
                        ProtectionFournisseur.Blocage(lignes) ?? "", nom, S(f, "number"),
                        Clair(compte?.InstitutionEncrypted), Clair(compte?.TransitEncrypted), Clair(compte?.AccountEncrypted));
                }).ToList();
        }
        var periodes = Items(s, "payroll/periods").Where(p => S(p, "status") is "Calculated" or "Approved").Select(p => S(p, "id")).ToHashSet();
        return Items(s, "payroll/paystubs").Where(t => periodes.Contains(S(t, "periodId")) && M(t, "netPay") > 0m && !pris.Contains(G(t, "id")!.Value))
            .Select(t =>
            {
                var e = s.Get("payroll/employees", G(t, "employeeId") ?? Guid.Empty);
                var nom = $"{S(e, "firstName")} {S(e, "lastName")}".Trim();
                // The new-employee dialog sends institution/transit/account, the edit dialog bankInstitution/bankTransit/bankAccount.
                var (inst, transit, compte) = (Un(e, "bankInstitution", "institution"), Un(e, "bankTransit", "transit"), Un(e, "bankAccount", "account"));
                var blocage = S(e, "directDepositEnabled") == "true" || S(e, "directDeposit") == "true"
                    ? string.Join(" ", Cpa005.ErreursCoordonnees(inst, transit, compte)) : "Dépôt direct non activé pour cet employé.";
                return new Candidat(G(t, "id")!.Value, $"{nom} — paie du {Dt(t, "payDate"):yyyy-MM-dd}", M(t, "netPay"), Dt(t, "payDate"), blocage,
                    nom, "PAIE " + S(t, "periodId")[..Math.Min(8, S(t, "periodId").Length)], inst, transit, compte);
            }).ToList();
    }

    /// <summary>The chosen elements that can still be paid, and why each of the others cannot.</summary>
    private static (EftBatchKind, List<Candidat>, List<string>) Lot(ResourceStore s, DemandeLot d)
    {
        var genre = Genre(d.Kind);
        var offerts = Candidats(s, genre).ToDictionary(c => c.Id);
        var (choisis, erreurs) = (new List<Candidat>(), new List<string>());
        foreach (var id in d.Ids ?? [])
            if (!offerts.TryGetValue(id, out var c)) erreurs.Add("Un élément choisi n'est plus à payer (déjà dans un fichier, payé ou retiré).");
            else if (c.Blocked != "") erreurs.Add($"{c.Label} : {c.Blocked}");
            else choisis.Add(c);
        return (genre, choisis, erreurs);
    }

    private static List<Cpa005.Paiement> Paiements(EftBatchKind genre, List<Candidat> choisis, DateTime fonds) =>
        choisis.Select((c, i) => new Cpa005.Paiement(genre == EftBatchKind.Payroll ? Cpa005.TypeTransactionPaie : Cpa005.TypeTransactionFournisseur,
            (long)Math.Round(c.Amount * 100m, MidpointRounding.AwayFromZero), fonds, c.Institution, c.Transit, c.Account, c.Payee, c.Reference, i + 1)).ToList();

    /// <summary>Confirming or cancelling: only a file still generated (neither sent nor cancelled) can be.</summary>
    private static IResult Changer(ResourceStore s, Guid id, Action<EftBatch> action)
    {
        if (Une<EftBatch>(s, "eft/batches", id) is not { } b) return Err("Fichier introuvable.", 404);
        if (b.Status != EftBatchStatus.Generated)
            return Err(b.Status == EftBatchStatus.Sent ? "Ce fichier est déjà envoyé à la banque : il ne peut plus être annulé." : "Ce fichier est annulé.", 409);
        action(b);
        s.Replace("eft/batches", id, Node(b));
        return Ok(new { b.Id, b.Status });
    }

    // ------------------------------------------------------------------ vendor bank details

    private static void MapVendorBank(WebApplication app, ResourceStore s)
    {
        app.MapPost(T + "vendor-bank/{vendorId:guid}", (Guid vendorId, JsonObject b, HttpContext c) =>
        {
            if (s.Get("vendors", vendorId) is null) return Err("Fournisseur introuvable.", 404);
            var (inst, transit, compte) = (S(b, "institutionId").Trim(), S(b, "transitNumber").Trim(), S(b, "accountNumber").Trim());
            if (Cpa005.ErreursCoordonnees(inst, transit, compte) is { Count: > 0 } erreurs) return Err(string.Join(" ", erreurs));
            var actuel = All<VendorBankDetails>(s, "vendor-bank").FirstOrDefault(d => d.VendorId == vendorId && d.IsCurrent && d.Status == BankChangeStatus.Approved);
            if (actuel is not null && ProtectionFournisseur.EmpreinteCorrespond(actuel.Fingerprint, inst, transit, compte, CleEmpreinte))
                return Err("Ces coordonnées sont déjà celles du fournisseur.", 409);
            var d = new VendorBankDetails
            {
                VendorId = vendorId, InstitutionEncrypted = Coffre.Protect(inst), TransitEncrypted = Coffre.Protect(transit), AccountEncrypted = Coffre.Protect(compte),
                Fingerprint = ProtectionFournisseur.Empreinte(inst, transit, compte, CleEmpreinte), AccountLast4 = ProtectionFournisseur.Last4(compte),
                IsChange = actuel is not null, ProposedByEmail = FinanceRoutes.Caller(c).Email,
            };
            Garder(s, "vendor-bank", Guid.Empty, d, id => d.Id = id);
            return Ok(new { d.Id, d.IsChange, d.AccountLast4 });
        });
        app.MapGet(T + "vendor-bank/alerts", () =>
        {
            var lignes = All<VendorBankDetails>(s, "vendor-bank");
            return Ok(lignes.Where(d => d.Status == BankChangeStatus.Pending).OrderBy(d => d.ProposedAtUtc).Select(d => new
            {
                d.Id, vendor = S(s.Get("vendors", d.VendorId), "name"), newAccountLast4 = d.AccountLast4,
                currentAccountLast4 = lignes.FirstOrDefault(x => x.VendorId == d.VendorId && x.IsCurrent && x.Status == BankChangeStatus.Approved)?.AccountLast4,
                d.ProposedByEmail, approvals = d.Approver1Email is null ? 0 : 1, d.IsChange,
                message = d.IsChange ? "Changement de coordonnées : aucun paiement EFT à ce fournisseur avant les deux approbations." : "Premières coordonnées du fournisseur.",
            }));
        });
        app.MapPost(T + "vendor-bank/{id:guid}/approve", (Guid id, HttpContext c) => Decider(s, id, c, (d, qui) =>
        {
            if (ProtectionFournisseur.RefusApprobation(d, qui) is { } refus) return refus;
            if (ProtectionFournisseur.Approuver(d, qui, DateTime.UtcNow))
            {
                // The approved details replace the vendor's current ones.
                foreach (var ancien in All<VendorBankDetails>(s, "vendor-bank").Where(x => x.VendorId == d.VendorId && x.IsCurrent))
                {
                    ancien.IsCurrent = false;
                    s.Replace("vendor-bank", ancien.Id, Node(ancien));
                }
                d.IsCurrent = true;
            }
            return null;
        }));
        app.MapPost(T + "vendor-bank/{id:guid}/reject", (Guid id, JsonObject b, HttpContext c) => Decider(s, id, c, (d, _) =>
        {
            if (d.Status != BankChangeStatus.Pending) return "Ces coordonnées ne sont plus en attente.";
            (d.Status, d.DecidedAtUtc, d.RejectReason) = (BankChangeStatus.Rejected, DateTime.UtcNow, S(b, "reason").Trim() is { Length: > 0 } m ? m : null);
            return null;
        }));
    }

    /// <summary>An administrator's decision on pending details; the rule answers a refusal (409) or null.</summary>
    private static IResult Decider(ResourceStore s, Guid id, HttpContext c, Func<VendorBankDetails, string, string?> regle)
    {
        if (Une<VendorBankDetails>(s, "vendor-bank", id) is not { } d) return Err("Coordonnées bancaires introuvables.", 404);
        var u = FinanceRoutes.Caller(c);
        if (!u.Roles.Any(r => r is "Admin" or "Owner")) return Err("Réservé à l'administrateur.", 403);
        if (regle(d, u.Email) is { } refus) return Err(refus, 409);
        s.Replace("vendor-bank", id, Node(d));
        return Ok(new { d.Id, d.Status, approvals = d.Approver1Email is null ? 0 : d.Approver2Email is null ? 1 : 2 });
    }

    // ------------------------------------------------------------------ online payments

    private static void MapOnline(WebApplication app, ResourceStore s)
    {
        app.MapGet(T + "online-payments/providers", () => Ok(Modes.Select(m => new { id = m.Id, libelle = m.Libelle, enabled = true, testMode = true })));
        app.MapGet(T + "online-payments/requests", () => Ok(All<OnlinePaymentRequest>(s, "online-payments/requests").OrderByDescending(d => d.CreatedAtUtc)));
        app.MapPost(T + "invoices/{id:guid}/pay-online", (Guid id, JsonObject b, HttpContext c) =>
        {
            if (s.Get("invoices", id) is not { } f) return Err("Facture introuvable.", 404);
            if (Modes.FirstOrDefault(m => m.Id == S(b, "provider").ToLowerInvariant()).Id is not { } mode) return Err("Ce mode de paiement n'est pas activé sur le serveur.");
            var solde = M(f, "total") - M(f, "amountPaid");
            if (Lire(f["status"], InvoiceStatus.Draft) is InvoiceStatus.Draft or InvoiceStatus.Cancelled || solde <= 0.004m)
                return Err("Seule une facture envoyée dont il reste un solde peut être payée en ligne.");
            // The provider stand-in answers in test mode: the link is recorded and the request stays unpaid.
            var reference = "essai_" + Guid.NewGuid().ToString("N")[..16];
            var d = new OnlinePaymentRequest
            {
                InvoiceId = id, Provider = mode, ExternalReference = reference, Amount = solde, Currency = S(f, "currency") is { Length: 3 } devise ? devise : "CAD",
                PayUrl = $"{c.Request.Scheme}://{c.Request.Host}/paiement/{reference}", CreatedByEmail = FinanceRoutes.Caller(c).Email,
            };
            Garder(s, "online-payments/requests", Guid.Empty, d, nouveau => d.Id = nouveau);
            return Ok(new { d.Id, d.PayUrl, d.Amount, d.Currency, d.TestMode });
        });
    }

    /// <summary>
    /// Test call (through ApiStubHost): the provider reports the request paid. The invoice receives the payment, its
    /// taxes split by RecuTaxes, and its balance and status follow.
    /// </summary>
    internal static void Paid(ResourceStore s, Guid requestId)
    {
        var d = Une<OnlinePaymentRequest>(s, "online-payments/requests", requestId)!;
        var f = s.Get("invoices", d.InvoiceId)!;
        var v = RecuTaxes.Repartir(d.Amount, M(f, "total"), M(f, "gstAmount"), M(f, "qstAmount"));
        d.InvoicePaymentId = s.Add($"invoices/{d.InvoiceId}/payments", Node(new
        {
            invoiceId = d.InvoiceId, paymentDate = DateTime.Today, amount = d.Amount, reference = d.ExternalReference,
            method = d.Provider == "interac" ? PaymentMethod.Etransfer : PaymentMethod.CreditCard, horsTaxes = v.HorsTaxes, tps = v.Tps, tvq = v.Tvq,
        }));
        InvoicingRoutes.Encaisser(s, d.InvoiceId, f, d.Amount);
        (d.Status, d.PaidAtUtc) = (OnlinePaymentStatus.Paid, DateTime.UtcNow);
        s.Replace("online-payments/requests", requestId, Node(d));
    }

    // ------------------------------------------------------------------ Peppol

    private sealed record Probleme(string Code, string Texte, bool Fatal);

    private static void MapPeppol(WebApplication app, ResourceStore s)
    {
        app.MapGet(T + "peppol/own-endpoint", () => Adresse(s, null));
        app.MapPut(T + "peppol/own-endpoint", (JsonObject b) => Adresser(s, null, b));
        app.MapGet(T + "peppol/customers/{id:guid}/endpoint", (Guid id) => Adresse(s, id));
        app.MapPut(T + "peppol/customers/{id:guid}/endpoint", (Guid id, JsonObject b) =>
            s.Get("customers", id) is null ? Err("Client introuvable.", 404) : Adresser(s, id, b));
        app.MapGet(T + "peppol/invoices/{id:guid}/validate", (Guid id, string? buyerReference) =>
        {
            if (s.Get("invoices", id) is not { } f) return Err("Facture introuvable.", 404);
            var p = Controle(s, f, buyerReference);
            return Ok(new { valid = p.All(x => !x.Fatal), problems = p });
        });
        app.MapGet(T + "peppol/invoices/{id:guid}/xml", (Guid id, string? buyerReference) =>
            s.Get("invoices", id) is not { } f ? Err("Facture introuvable.", 404)
            : Controle(s, f, buyerReference).Any(x => x.Fatal) ? Err("La facture ne passe pas la validation structurelle : le fichier n'est pas produit.", 422)
            : Results.File(Encoding.UTF8.GetBytes(Ubl(s, f, Reference(f, buyerReference))), "application/xml", $"peppol-{S(f, "number")}.xml"));
    }

    private static PeppolEndpoint? Point(ResourceStore s, Guid? client) => All<PeppolEndpoint>(s, "peppol/endpoints").LastOrDefault(e => e.CustomerId == client);

    private static IResult Adresse(ResourceStore s, Guid? client) =>
        Point(s, client) is { } e ? Ok(new { e.SchemeId, value = e.EndpointValue }) : Ok(new { schemeId = "", value = "" });

    private static IResult Adresser(ResourceStore s, Guid? client, JsonObject b)
    {
        var e = Point(s, client) ?? new PeppolEndpoint { CustomerId = client };
        (e.SchemeId, e.EndpointValue, e.UpdatedAtUtc) = (S(b, "schemeId").Trim(), S(b, "value").Trim(), DateTime.UtcNow);
        Garder(s, "peppol/endpoints", e.Id, e, id => e.Id = id);
        return Ok(new { e.SchemeId, value = e.EndpointValue });
    }

    private static string Reference(JsonObject f, string? buyerReference) =>
        string.IsNullOrWhiteSpace(buyerReference) ? S(f, "customerPo").Trim() : buyerReference.Trim();

    private static List<JsonObject> Lignes(JsonObject f) =>
        (f["lines"] as JsonArray ?? []).OfType<JsonObject>().Where(l => Lire(l["kind"], DocLineKind.Item) != DocLineKind.Section).ToList();

    /// <summary>Structural checks of Peppol BIS Billing 3.0 the stored invoice and addresses can answer (no Schematron).</summary>
    private static List<Probleme> Controle(ResourceStore s, JsonObject f, string? buyerReference)
    {
        var p = new List<Probleme>();
        void Point_(PeppolEndpoint? e, string code, string qui)
        {
            if (e is null || e.EndpointValue == "") p.Add(new(code, $"Adresse Peppol {qui} manquante.", true));
            else if (e.SchemeId.Length != 4 || !e.SchemeId.All(char.IsAsciiDigit)) p.Add(new("BR-CL-25", $"Schéma de l'adresse {qui} : 4 chiffres de la liste EAS (ex. 0192).", true));
        }
        Point_(Point(s, null), "PEPPOL-EN16931-R020", "du vendeur (votre entreprise)");
        Point_(G(f, "customerId") is { } c ? Point(s, c) : null, "PEPPOL-EN16931-R010", "du client");
        if (Reference(f, buyerReference) == "") p.Add(new("PEPPOL-EN16931-R003", "Référence de l'acheteur ou numéro de bon de commande requis.", true));
        var lignes = Lignes(f);
        if (lignes.Count == 0) p.Add(new("BR-16", "La facture doit avoir au moins une ligne.", true));
        else if (Math.Abs(lignes.Sum(l => M(l, "lineSubtotal")) - M(f, "subtotal")) > 0.01m) p.Add(new("BR-CO-10", "La somme des lignes ne correspond pas au sous-total de la facture.", true));
        if (S(Items(s, "company").LastOrDefault(), "legalName") == "") p.Add(new("BR-06", "Nom légal absent du profil de l'entreprise : le nom du vendeur sera vide.", false));
        return p;
    }

    private static string Ubl(ResourceStore s, JsonObject f, string reference)
    {
        XNamespace inv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        var devise = S(f, "currency") is { Length: 3 } d ? d : "CAD";
        XElement Mt(string nom, decimal v) => new(cbc + nom, new XAttribute("currencyID", devise), v.ToString("0.00", Inv));
        XElement Partie(string role, PeppolEndpoint e, string nom) => new(cac + role, new XElement(cac + "Party",
            new XElement(cbc + "EndpointID", new XAttribute("schemeID", e.SchemeId), e.EndpointValue),
            new XElement(cac + "PartyLegalEntity", new XElement(cbc + "RegistrationName", nom))));
        var client = G(f, "customerId")!.Value;
        var facture = new XElement(inv + "Invoice", new XAttribute(XNamespace.Xmlns + "cac", cac), new XAttribute(XNamespace.Xmlns + "cbc", cbc),
            new XElement(cbc + "CustomizationID", "urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0"),
            new XElement(cbc + "ProfileID", "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0"),
            new XElement(cbc + "ID", S(f, "number")),
            new XElement(cbc + "IssueDate", $"{Dt(f, "issueDate") ?? DateTime.Today:yyyy-MM-dd}"),
            Dt(f, "dueDate") is { } echeance ? new XElement(cbc + "DueDate", $"{echeance:yyyy-MM-dd}") : null,
            new XElement(cbc + "InvoiceTypeCode", "380"),
            new XElement(cbc + "DocumentCurrencyCode", devise),
            new XElement(cbc + "BuyerReference", reference),
            Partie("AccountingSupplierParty", Point(s, null)!, S(Items(s, "company").LastOrDefault(), "legalName")),
            Partie("AccountingCustomerParty", Point(s, client)!, S(s.Get("customers", client), "name")),
            new XElement(cac + "TaxTotal", Mt("TaxAmount", M(f, "taxTotal"))),
            new XElement(cac + "LegalMonetaryTotal", Mt("LineExtensionAmount", M(f, "subtotal")), Mt("TaxExclusiveAmount", M(f, "subtotal")),
                Mt("TaxInclusiveAmount", M(f, "total")), Mt("PrepaidAmount", M(f, "amountPaid")), Mt("PayableAmount", M(f, "total") - M(f, "amountPaid"))),
            Lignes(f).Select((l, i) => new XElement(cac + "InvoiceLine", new XElement(cbc + "ID", i + 1),
                new XElement(cbc + "InvoicedQuantity", new XAttribute("unitCode", "C62"), M(l, "quantity").ToString("0.####", Inv)),
                Mt("LineExtensionAmount", M(l, "lineSubtotal")),
                new XElement(cac + "Item", new XElement(cbc + "Name", S(l, "description"))),
                new XElement(cac + "Price", Mt("PriceAmount", M(l, "price"))))));
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + facture;
    }

    // ------------------------------------------------------------------ store helpers

    private static IResult Err(string message, int status = 400) => Results.Json(new { error = message }, statusCode: status);
    private static IResult Ok(object? o) => Results.Json(o, Json);
    private static string S(JsonNode? o, string k) => o?[k] is JsonValue v ? v.ToString().Trim('"') : "";
    private static string Un(JsonNode? o, params string[] cles) => cles.Select(k => S(o, k).Trim()).FirstOrDefault(v => v != "") ?? "";
    private static decimal M(JsonNode? o, string k) => decimal.TryParse(S(o, k), NumberStyles.Float, Inv, out var d) ? d : 0m;
    private static DateTime? Dt(JsonNode? o, string k) => DateTime.TryParse(S(o, k), Inv, DateTimeStyles.None, out var d) ? d : null;
    private static Guid? G(JsonNode? o, string k) => Guid.TryParse(S(o, k), out var g) ? g : null;
    private static List<JsonObject> Items(ResourceStore s, string r) => s.List(r).OfType<JsonObject>().ToList();
    private static List<X> All<X>(ResourceStore s, string r) => s.List(r).Deserialize<List<X>>(Json) ?? [];
    private static X? Une<X>(ResourceStore s, string r, Guid id) where X : class => s.Get(r, id)?.Deserialize<X>(Json);
    private static JsonObject Node(object o) => JsonSerializer.SerializeToNode(o, Json)!.AsObject();
    private static string Clair(string? chiffre) => chiffre is null ? "" : Coffre.Unprotect(chiffre);

    private static T Lire<T>(JsonNode? n, T defaut) where T : struct, Enum
    {
        try { return n is null ? defaut : n.Deserialize<T>(Json); }
        catch (JsonException) { return defaut; }
    }

    /// <summary>Adds the object (its new id handed to <paramref name="nouveau"/>) or replaces the stored one.</summary>
    private static void Garder(ResourceStore s, string r, Guid id, object o, Action<Guid> nouveau)
    {
        if (id == Guid.Empty) nouveau(s.Add(r, Node(o)));
        else s.Replace(r, id, Node(o));
    }
}
