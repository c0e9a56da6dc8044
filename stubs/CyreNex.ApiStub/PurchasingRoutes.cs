using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyreNex.Tenant.Domain.B4;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.N3;

namespace CyreNex.ApiStub;

/// <summary>
/// Achats et production : factures fournisseurs (doublon probable, approbation, paiements et crédits, vieillissement),
/// bons de commande (PDF, envoi consigné), flux d'approvisionnement (Approvisionnement : demandes, réception, rapprochement
/// trois voies et blocage du paiement), réapprovisionnement (Reapprovisionnement), qualité (Qualite), capacité (Capacite),
/// ordres de fabrication et calcul MRP à partir des nomenclatures et du stock.
/// </summary>
public static class PurchasingRoutes
{
    private static readonly JsonSerializerOptions Lecture = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public static void MapPurchasingRoutes(this WebApplication app, ResourceStore store)
    {
        List<JsonObject> Items(string r) => store.List(r).OfType<JsonObject>().ToList();

        // ── Factures fournisseurs ──
        app.MapPut("/api/tenant/vendor-bills/{id:guid}", (Guid id, JsonObject f, bool? acceptDuplicate) =>
        {
            if (store.Get("vendor-bills", id) is not { } ancien) return Introuvable("Facture fournisseur");
            if (acceptDuplicate != true && Doublon(store, f, id) is { } refus) return refus;
            if (string.IsNullOrWhiteSpace(S(f, "number"))) f["number"] = S(ancien, "number");
            if (MobileRoutes.ComputeDocument(store, f, "vendors", "vendor", "unitPrice", M(ancien, "amountPaid")) is { } erreur) return Erreur(erreur);
            store.Replace("vendor-bills", id, f);
            return Results.Ok(f);
        });
        app.MapPost("/api/tenant/vendor-bills/{id:guid}/approve", (Guid id) =>
        {
            if (store.Get("vendor-bills", id) is not { } f) return Introuvable("Facture fournisseur");
            if (E(f["status"], VendorBillStatus.Draft) == VendorBillStatus.Paid) return Erreur("Cette facture est déjà payée.");
            f["status"] = (int)VendorBillStatus.Approved;
            store.Replace("vendor-bills", id, f);
            return Results.Ok(f);
        });
        app.MapDelete("/api/tenant/vendor-bills/{id:guid}", (Guid id) =>
        {
            if (store.Get("vendor-bills", id) is not { } f) return Introuvable("Facture fournisseur");
            if (E(f["status"], VendorBillStatus.Draft) is VendorBillStatus.Approved or VendorBillStatus.Paid)
                return Results.Json(new { error = "Une facture comptabilisée ou payée ne se supprime pas : annulez-la d'abord." }, statusCode: StatusCodes.Status409Conflict);
            store.Remove("vendor-bills", id);
            return Results.NoContent();
        });
        app.MapGet("/api/tenant/vendor-bills/{id:guid}/payments", (Guid id) => Results.Ok(Items("vendor-payments").Where(p => G(p, "vendorBillId") == id)));
        app.MapGet("/api/tenant/vendor-bills/{id:guid}/credits", (Guid id) => Results.Ok(Items("vendor-credits").Where(c => G(c, "vendorBillId") == id)));
        app.MapPost("/api/tenant/vendor-bills/{id:guid}/credits", (Guid id, JsonObject c) =>
        {
            if (store.Get("vendor-bills", id) is not { } f) return Introuvable("Facture fournisseur");
            if (Montant(f, M(c, "amount")) is { } refus) return Erreur(refus);
            c["vendorId"] = S(f, "vendorId");
            c["vendorBillId"] = id.ToString();
            c["number"] = Numero(store, "vendor-credits", "CRF");
            c["issueDate"] ??= DateTime.Today;
            store.Add("vendor-credits", c);
            Regler(store, id, f, M(c, "amount"));
            return Results.Ok(c);
        });
        app.MapGet("/api/tenant/vendor-bills/aging", () => Results.Ok(Vieillissement(store, DateTime.Today)));

        // ── Factures récurrentes : chaque modèle dont la date est venue donne sa facture et avance d'une période ──
        app.MapGet("/api/tenant/recurring-vendor-bills", () => Results.Ok(Items("recurring-vendor-bills").Select(m =>
        {
            m["vendorName"] = S(G(m, "vendorId") is { } v ? store.Get("vendors", v) : null, "name");
            return m;
        })));
        app.MapPost("/api/tenant/recurring-vendor-bills/generate", () =>
        {
            var n = 0;
            foreach (var m in Items("recurring-vendor-bills"))
            {
                while (D(m, "nextDate") is { } date && date.Date <= DateTime.Today)
                {
                    var f = new JsonObject
                    {
                        ["vendorId"] = S(m, "vendorId"), ["issueDate"] = date.Date, ["dueDate"] = date.Date.AddDays(30), ["currency"] = "CAD",
                        ["status"] = (int)VendorBillStatus.Pending, ["notes"] = $"Facture récurrente : {S(m, "description")}",
                        ["lines"] = new JsonArray(new JsonObject { ["lineNumber"] = 1, ["description"] = S(m, "description"), ["quantity"] = 1, ["unitPrice"] = M(m, "amount") }),
                    };
                    MobileRoutes.ComputeDocument(store, f, "vendors", "vendor", "unitPrice", 0m);
                    f["number"] = Numero(store, "vendor-bills", "FF");
                    store.Add("vendor-bills", f);
                    m["nextDate"] = QuotesRoutes.Suivante(E(m["frequency"], RecurringFrequency.Monthly), date);
                    n++;
                }
                store.Replace("recurring-vendor-bills", G(m, "id")!.Value, m);
            }
            return Results.Ok(new { created = n });
        });

        // ── Bons de commande : PDF et envoi au fournisseur ──
        app.MapGet("/api/tenant/purchase-orders/{id:guid}/pdf", (Guid id) => store.Get("purchase-orders", id) is { } bc
            ? Results.File(InvoicingRoutes.Pdf(LignesPdf(bc)), "application/pdf", $"bon-{S(bc, "number")}.pdf")
            : Introuvable("Bon de commande"));
        app.MapPost("/api/tenant/purchase-orders/{id:guid}/send", (Guid id) =>
        {
            if (store.Get("purchase-orders", id) is not { } bc) return Introuvable("Bon de commande");
            var courriel = S(G(bc, "vendorId") is { } v ? store.Get("vendors", v) : null, "email");
            if (string.IsNullOrWhiteSpace(courriel)) return Erreur("Le fournisseur n'a pas d'adresse courriel : ajoutez-la à sa fiche avant l'envoi.");
            store.Add("sent-emails", new JsonObject
            {
                ["to"] = courriel, ["subject"] = $"Bon de commande {S(bc, "number")}",
                ["body"] = $"Bon de commande {S(bc, "number")} : total {Argent(M(bc, "total"))}, livraison prévue le {D(bc, "expectedDate"):yyyy-MM-dd}.",
                ["attachment"] = $"bon-{S(bc, "number")}.pdf", ["relatedId"] = id.ToString(), ["sentAtUtc"] = DateTime.UtcNow,
            });
            if (E(bc["status"], PurchaseOrderStatus.Draft) == PurchaseOrderStatus.Draft) { bc["status"] = (int)PurchaseOrderStatus.Sent; store.Replace("purchase-orders", id, bc); }
            return Results.Ok(new { sentTo = courriel });
        });

        // ── Demandes d'achat (Approvisionnement) ──
        app.MapGet("/api/tenant/procurement/requisitions", () => Results.Ok(Items("procurement/requisitions").OrderByDescending(r => S(r, "number"))));
        app.MapPost("/api/tenant/procurement/requisitions", (JsonObject corps) =>
        {
            var d = Lire<PurchaseRequisition>(corps);
            d.RequesterName = S(corps, "requesterName") ?? "Utilisateur connecté";
            var n = 1;
            foreach (var l in d.Lines) l.LineNumber = n++;
            if (Approvisionnement.ValiderDemande(d) is { } refus) return Erreur(refus);
            var r = Objet(d);
            r["number"] = Numero(store, "procurement/requisitions", "DA");
            r["total"] = Approvisionnement.TotalEstime(d);
            store.Add("procurement/requisitions", r);
            return Results.Ok(r);
        });
        foreach (var (action, vers) in new[] { ("submit", RequisitionStatus.Submitted), ("approve", RequisitionStatus.Approved), ("reject", RequisitionStatus.Rejected) })
            app.MapPost($"/api/tenant/procurement/requisitions/{{id:guid}}/{action}", async (Guid id, HttpRequest req) =>
            {
                // Soumettre n'a pas de corps ; approuver et refuser portent un commentaire.
                var corps = req.ContentLength > 0 ? await req.ReadFromJsonAsync<JsonObject>() : null;
                if (store.Get("procurement/requisitions", id) is not { } r) return Introuvable("Demande d'achat");
                var de = E(r["status"], RequisitionStatus.Draft);
                if (!Approvisionnement.TransitionPermise(de, vers)) return Erreur($"Transition refusée : la demande est « {de} ».");
                if (vers == RequisitionStatus.Submitted && Approvisionnement.ValiderDemande(Lire<PurchaseRequisition>(r)) is { } refus) return Erreur(refus);
                r["status"] = vers.ToString();
                if (vers != RequisitionStatus.Submitted) { r["decidedAtUtc"] = DateTime.UtcNow; r["decisionNote"] = S(corps, "comment"); }
                store.Replace("procurement/requisitions", id, r);
                return Results.Ok(r);
            });
        app.MapPost("/api/tenant/procurement/requisitions/{id:guid}/convert-to-po", (Guid id, JsonObject corps) =>
        {
            if (store.Get("procurement/requisitions", id) is not { } r) return Introuvable("Demande d'achat");
            if (!Approvisionnement.TransitionPermise(E(r["status"], RequisitionStatus.Draft), RequisitionStatus.Converted))
                return Erreur("Seule une demande approuvée devient un bon de commande.");
            if (G(corps, "vendorId") is not { } vendeur || store.Get("vendors", vendeur) is null) return Erreur("Choisissez le fournisseur du bon de commande.");
            var bc = new JsonObject
            {
                ["vendorId"] = vendeur.ToString(), ["issueDate"] = DateTime.Today, ["expectedDate"] = DateTime.Today.AddDays(14),
                ["currency"] = "CAD", ["status"] = (int)PurchaseOrderStatus.Draft, ["notes"] = $"Créé depuis la demande d'achat {S(r, "number")}.",
                ["lines"] = new JsonArray(Lire<PurchaseRequisition>(r).Lines.Select(l => (JsonNode?)new JsonObject
                {
                    ["lineNumber"] = l.LineNumber, ["productId"] = l.ProductId?.ToString(), ["description"] = l.Description,
                    ["quantity"] = l.Quantity, ["unitCost"] = l.EstimatedUnitCost,
                }).ToArray()),
            };
            var poId = NouveauBon(store, bc);
            r["status"] = RequisitionStatus.Converted.ToString();
            r["vendorId"] = vendeur.ToString();
            r["purchaseOrderId"] = poId.ToString();
            store.Replace("procurement/requisitions", id, r);
            return Results.Ok(bc);
        });

        // ── Réception : jamais plus que commandé ; le statut du bon suit ──
        app.MapGet("/api/tenant/procurement/orders/{id:guid}/receiving", (Guid id) =>
        {
            if (store.Get("purchase-orders", id) is not { } bc) return Introuvable("Bon de commande");
            return Results.Ok(new
            {
                id, number = S(bc, "number"),
                lines = LignesBon(bc).Where(l => l.Kind != DocLineKind.Section).Select(l => new
                {
                    id = l.Id, description = l.Description, ordered = l.Quantity, received = l.QuantityReceived,
                    outstanding = Math.Max(0m, l.Quantity - l.QuantityReceived),
                }),
            });
        });
        app.MapPost("/api/tenant/procurement/receipts", (JsonObject corps) =>
        {
            if (G(corps, "purchaseOrderId") is not { } poId || store.Get("purchase-orders", poId) is not { } bc) return Introuvable("Bon de commande");
            var lignes = LignesBon(bc);
            var recues = (corps["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Select(x => (Ligne: lignes.FirstOrDefault(l => l.Id == G(x, "purchaseOrderLineId")), Quantite: M(x, "quantity"))).ToList();
            if (recues.Any(x => x.Ligne is null)) return Erreur("Une ligne reçue n'appartient pas à ce bon de commande.");
            if (Approvisionnement.ValiderReception(recues!) is { } refus) return Erreur(refus);
            foreach (var (l, q) in recues)
            {
                l!.QuantityReceived += q;
                if (l.ProductId is { } p && store.Get("products", p) is { } produit)
                {
                    produit["quantityOnHand"] = M(produit, "quantityOnHand") + q;
                    store.Replace("products", p, produit);
                }
            }
            foreach (var n in (bc["lines"] as JsonArray)!.OfType<JsonObject>())
                n["quantityReceived"] = lignes.FirstOrDefault(l => l.Id == G(n, "id"))?.QuantityReceived ?? M(n, "quantityReceived");
            bc["status"] = (int)Approvisionnement.StatutApresReception(lignes);
            store.Replace("purchase-orders", poId, bc);
            var recu = new JsonObject
            {
                ["number"] = Numero(store, "goods-receipts", "REC"), ["purchaseOrderId"] = poId.ToString(), ["receivedAtUtc"] = DateTime.UtcNow,
                ["lines"] = new JsonArray(recues.Where(x => x.Quantite > 0).Select(x => (JsonNode?)new JsonObject
                    { ["purchaseOrderLineId"] = x.Ligne!.Id.ToString(), ["quantityReceived"] = x.Quantite }).ToArray()),
            };
            store.Add("goods-receipts", recu);
            return Results.Ok(recu);
        });

        // ── Rapprochement trois voies : commandé / reçu / facturé, avec tolérances ──
        app.MapPost("/api/tenant/procurement/matches/evaluate", (JsonObject corps) =>
        {
            if (G(corps, "purchaseOrderId") is not { } poId || store.Get("purchase-orders", poId) is not { } bc) return Introuvable("Bon de commande");
            if (G(corps, "vendorBillId") is not { } fId || store.Get("vendor-bills", fId) is not { } f) return Introuvable("Facture fournisseur");
            var commande = LignesBon(bc).Where(l => l.Kind != DocLineKind.Section)
                .Select(l => new Approvisionnement.LigneCommande(l.Id, l.LineNumber, l.Description, l.Quantity, l.UnitCost, l.QuantityReceived)).ToList();
            var facture = (f["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Select(l => new Approvisionnement.LigneFacture(S(l, "description") ?? "", M(l, "quantity"), M(l, "unitPrice"))).ToList();
            var res = Approvisionnement.Rapprocher(commande, facture, M(f, "subtotal"));
            var m = new JsonObject
            {
                ["purchaseOrderId"] = poId.ToString(), ["vendorBillId"] = fId.ToString(), ["status"] = res.Statut.ToString(),
                ["totalVariance"] = res.EcartTotal, ["evaluatedAtUtc"] = DateTime.UtcNow,
                ["variances"] = new JsonArray(res.Ecarts.Select(e => (JsonNode?)new JsonObject { ["code"] = e.Code, ["message"] = e.Message, ["amount"] = e.Montant }).ToArray()),
            };
            store.Add("procurement/matches", m);
            return Results.Ok(m);
        });
        app.MapPost("/api/tenant/procurement/matches/{id:guid}/override", (Guid id, JsonObject corps, HttpContext c) =>
        {
            if (!FinanceRoutes.Caller(c).Roles.Any(r => r is "Admin" or "Owner")) return Results.Json(new { error = "Réservé à l'administrateur." }, statusCode: 403);
            if (store.Get("procurement/matches", id) is not { } m) return Introuvable("Rapprochement");
            if (E(m["status"], MatchStatus.Matched) != MatchStatus.Variance) return Erreur("Seul un rapprochement en écart peut être accepté.");
            if (string.IsNullOrWhiteSpace(S(corps, "justification"))) return Erreur("Indiquez pourquoi l'écart est accepté.");
            m["status"] = MatchStatus.Overridden.ToString();
            m["reviewNote"] = S(corps, "justification");
            m["reviewedAtUtc"] = DateTime.UtcNow;
            store.Replace("procurement/matches", id, m);
            return Results.Ok(m);
        });

        // ── Réapprovisionnement (Reapprovisionnement) ──
        app.MapGet("/api/tenant/procurement/replenishment/rules", () => Results.Ok(Items("products").Select(p =>
        {
            var r = Items("replenishment-rules").FirstOrDefault(x => G(x, "productId") == G(p, "id"));
            return new
            {
                productId = G(p, "id"), sku = S(p, "sku"), name = S(p, "name"), onHand = M(p, "quantityOnHand"), reorderLevel = M(p, "reorderLevel"),
                reorderPoint = M(r, "reorderPoint"), safetyStock = M(r, "safetyStock"), targetStock = M(r, "targetStock"),
                suppliers = Items("product-suppliers").Count(s => G(s, "productId") == G(p, "id")),
            };
        })));
        app.MapGet("/api/tenant/procurement/replenishment/suggestions", () =>
        {
            var sug = Suggestions(store);
            var vendors = Items("vendors");
            return Results.Ok(new
            {
                autoDraftEnabled = Items("replenishment-settings").LastOrDefault()?["autoDraftEnabled"]?.GetValue<bool>() == true,
                groups = Reapprovisionnement.Regrouper(sug).Select(g => new
                {
                    vendorId = g.VendorId, vendorName = S(vendors.FirstOrDefault(v => G(v, "id") == g.VendorId), "name"),
                    leadTimeDays = g.DelaiJours, expectedDate = DateTime.Today.AddDays(g.DelaiJours), total = g.Montant,
                    lines = g.Lignes.Select(l => new
                    {
                        productId = l.ProductId, sku = l.Sku, name = l.Nom, quantity = l.Quantite, onHand = l.EnStock, onOrder = l.EnCommande,
                        threshold = l.Seuil, target = l.Cible, amount = l.Montant, method = l.Methode,
                    }),
                }),
                withoutSupplier = sug.Where(s => s.VendorId is null).Select(s => new { productId = s.ProductId, sku = s.Sku, name = s.Nom, onHand = s.EnStock, threshold = s.Seuil }),
            });
        });
        app.MapPost("/api/tenant/procurement/replenishment/create-drafts", (JsonObject corps) =>
        {
            var choisis = (corps["productIds"] as JsonArray)?.Select(n => Guid.TryParse(n?.ToString(), out var g) ? g : Guid.Empty).ToHashSet();
            var n = 0;
            foreach (var g in Reapprovisionnement.Regrouper(Suggestions(store).Where(s => choisis is null || choisis.Contains(s.ProductId))))
            {
                NouveauBon(store, new JsonObject
                {
                    ["vendorId"] = g.VendorId.ToString(), ["issueDate"] = DateTime.Today, ["expectedDate"] = DateTime.Today.AddDays(g.DelaiJours),
                    ["currency"] = "CAD", ["status"] = (int)PurchaseOrderStatus.Draft, ["notes"] = "Brouillon du réapprovisionnement : à réviser avant l'envoi.",
                    ["lines"] = new JsonArray(g.Lignes.Select((l, i) => (JsonNode?)new JsonObject
                    {
                        ["lineNumber"] = i + 1, ["productId"] = l.ProductId.ToString(), ["itemCode"] = l.Sku, ["description"] = l.Nom,
                        ["unit"] = l.Unite, ["quantity"] = l.Quantite, ["unitCost"] = l.CoutUnitaire,
                    }).ToArray()),
                });
                n++;
            }
            return Results.Ok(new { created = n });
        });
        app.MapPut("/api/tenant/procurement/replenishment/settings", (JsonObject corps) =>
        {
            var r = new JsonObject { ["autoDraftEnabled"] = corps["enabled"]?.GetValue<bool>() == true };
            store.Add("replenishment-settings", r);
            return Results.Ok(r);
        });
        app.MapPut("/api/tenant/procurement/replenishment/rules/{productId:guid}", (Guid productId, JsonObject corps) =>
        {
            var regle = new ReplenishmentRule
            {
                ProductId = store.Get("products", productId) is null ? Guid.Empty : productId,
                ReorderPoint = M(corps, "reorderPoint"), SafetyStock = M(corps, "safetyStock"), TargetStock = M(corps, "orderUpToLevel"),
                AnnualDemand = M(corps, "annualDemand"), OrderingCost = M(corps, "orderingCost"),
                IsActive = corps["replenishmentEnabled"]?.GetValue<bool>() != false,
            };
            if (corps["holdingCostPercent"] is not null) regle.HoldingCostPercent = M(corps, "holdingCostPercent");
            if (Reapprovisionnement.ValiderRegle(regle) is { } refus) return Erreur(refus);
            return Results.Ok(Remplacer(store, "replenishment-rules", Objet(regle), o => G(o, "productId") == productId));
        });
        app.MapPut("/api/tenant/procurement/replenishment/suppliers", (JsonObject corps) =>
        {
            var f = new ProductSupplier
            {
                ProductId = G(corps, "productId") ?? Guid.Empty, VendorId = G(corps, "vendorId") ?? Guid.Empty,
                IsPreferred = corps["isPreferred"]?.GetValue<bool>() == true, LeadTimeDays = (int)M(corps, "leadTimeDays"), UnitCost = M(corps, "unitCost"),
                MinOrderQty = M(corps, "minimumOrderQuantity"), OrderMultiple = M(corps, "orderMultiple"), VendorSku = S(corps, "vendorProductNumber"),
            };
            if (Reapprovisionnement.ValiderFournisseur(f) is { } refus) return Erreur(refus);
            return Results.Ok(Remplacer(store, "product-suppliers", Objet(f), o => G(o, "productId") == f.ProductId && G(o, "vendorId") == f.VendorId));
        });

        // ── Qualité (Qualite) ──
        app.MapPost("/api/tenant/quality/inspections", (JsonObject corps) =>
        {
            var i = new QualityInspection
            {
                Kind = (InspectionKind)(int)M(corps, "type"), InspectorName = S(corps, "inspector") ?? "", SampleSize = (int)M(corps, "sampleSize"),
                DefectCount = (int)M(corps, "defects"), AcceptanceNumber = (int)M(corps, "maxAllowed"), Notes = S(corps, "notes"),
            };
            if (Qualite.ValiderInspection(i) is { } refus) return Erreur(refus);
            i.Result = Qualite.Evaluer(i.SampleSize, i.DefectCount, i.AcceptanceNumber);
            i.Number = Numero(store, "quality/inspections", "INS");
            var r = Objet(i);
            var id = store.Add("quality/inspections", r);
            // Une inspection échouée ouvre une non-conformité, de la gravité que suggère le taux de défauts.
            if (i.Result == InspectionResult.Failed)
                r["nonConformityId"] = NouvelleNc(store, $"Inspection {i.Number} échouée : {i.DefectCount} défaut(s) sur {i.SampleSize}.",
                    Qualite.GraviteSuggeree(i.SampleSize, i.DefectCount), id).ToString();
            return Results.Ok(r);
        });
        app.MapGet("/api/tenant/quality/summary", () =>
        {
            var depuis = DateTime.UtcNow.AddDays(-90);
            var insp = Items("quality/inspections").Where(i => D(i, "inspectedAtUtc") >= depuis).ToList();
            var ouvertes = Items("quality/nonconformities").Select(Nc).Where(n => n.Status != NonConformityStatus.Fermee).ToList();
            return Results.Ok(new
            {
                passRatePercent = insp.Count == 0 ? (decimal?)null
                    : Math.Round(100m * insp.Count(i => E(i["result"], InspectionResult.Pending) == InspectionResult.Passed) / insp.Count, 1),
                openNonConformities = ouvertes.Count,
                openCritical = ouvertes.Count(n => n.Severity == NonConformitySeverity.Critique),
                overdueActions = ouvertes.SelectMany(n => n.Actions).Count(a => Qualite.EnRetard(a, DateTime.Today)),
            });
        });
        app.MapGet("/api/tenant/quality/nonconformities", (bool? open) => Results.Ok(Items("quality/nonconformities")
            .Where(o => open != true || Nc(o).Status != NonConformityStatus.Fermee)
            .Select(o =>
            {
                foreach (var a in (o["actions"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    a["late"] = Qualite.EnRetard(Lire<CorrectiveAction>(a), DateTime.Today);
                return o;
            })));
        app.MapPost("/api/tenant/quality/nonconformities", (JsonObject corps) =>
        {
            if (string.IsNullOrWhiteSpace(S(corps, "description"))) return Erreur("Décrivez la non-conformité.");
            var id = NouvelleNc(store, S(corps, "description")!, E(corps["severity"], NonConformitySeverity.Mineure), null);
            return Results.Ok(store.Get("quality/nonconformities", id));
        });
        app.MapPut("/api/tenant/quality/nonconformities/{id:guid}/analysis", (Guid id, JsonObject corps) => ChangerNc(store, id, nc =>
        {
            if (nc.Status == NonConformityStatus.Fermee) return "Cette non-conformité est déjà fermée.";
            nc.RootCause = S(corps, "rootCause");
            if (nc.Status == NonConformityStatus.Ouverte) nc.Status = NonConformityStatus.EnAnalyse;
            return null;
        }));
        app.MapPost("/api/tenant/quality/nonconformities/{id:guid}/actions", (Guid id, JsonObject corps) => ChangerNc(store, id, nc =>
        {
            if (nc.Status == NonConformityStatus.Fermee) return "Cette non-conformité est déjà fermée.";
            if (string.IsNullOrWhiteSpace(S(corps, "description")) || string.IsNullOrWhiteSpace(S(corps, "owner")))
                return "L'action demande une description et un responsable.";
            nc.Actions.Add(new CorrectiveAction
            {
                Id = Guid.NewGuid(), NonConformityId = id, Description = S(corps, "description")!, OwnerName = S(corps, "owner")!,
                Preventive = corps["preventive"]?.GetValue<bool>() == true,
            });
            nc.Status = NonConformityStatus.ActionEnCours;
            return null;
        }));
        app.MapPost("/api/tenant/quality/nonconformities/{id:guid}/close", (Guid id) => ChangerNc(store, id, nc =>
        {
            if (Qualite.RaisonDeNePasFermer(nc, nc.Actions.ToList()) is { } refus) return refus;
            nc.Status = NonConformityStatus.Fermee;
            nc.ClosedAtUtc = DateTime.UtcNow;
            return null;
        }));
        app.MapPost("/api/tenant/quality/actions/{id:guid}/status", (Guid id, JsonObject corps) =>
        {
            var o = Items("quality/nonconformities").FirstOrDefault(n => Nc(n).Actions.Any(a => a.Id == id));
            if (o is null) return Introuvable("Action");
            return ChangerNc(store, G(o, "id")!.Value, nc =>
            {
                var a = nc.Actions.First(x => x.Id == id);
                var statut = E(corps["status"], a.Status);
                if (statut == CorrectiveActionStatus.Verifiee)
                {
                    if (a.Status != CorrectiveActionStatus.Terminee) return "Seule une action terminée peut être vérifiée.";
                    if (string.IsNullOrWhiteSpace(S(corps, "verificationNotes"))) return "Indiquez comment l'efficacité a été vérifiée.";
                    a.VerificationNotes = S(corps, "verificationNotes");
                    a.VerifiedAtUtc = DateTime.UtcNow;
                }
                if (statut == CorrectiveActionStatus.Terminee) a.CompletedAtUtc = DateTime.UtcNow;
                a.Status = statut;
                return null;
            });
        });

        // ── Capacité des postes (Capacite) : minutes par unité des nomenclatures × quantité restante des ordres ouverts ──
        app.MapGet("/api/tenant/mfg/capacity", (int? weeks) =>
        {
            var postes = Items("mfg/work-centers").Where(w => w["isActive"]?.GetValue<bool>() != false)
                .Select(w => new Capacite.Poste(G(w, "id")!.Value, S(w, "code") ?? "", S(w, "name") ?? "",
                    M(w, "capacityMinutesPerDay") / (Capacite.HeuresParJourParDefaut * 60m))).ToList();
            var boms = Items("mfg/boms");
            var besoins = Items("mfg/orders").Where(Ouvert).Select(o => (Ordre: o, Bom: boms.FirstOrDefault(b => G(b, "id") == G(o, "bomId"))))
                .Where(x => G(x.Bom, "workCenterId") is not null)
                .Select(x => new Capacite.Besoin(G(x.Bom, "workCenterId")!.Value, S(x.Ordre, "number") ?? "", D(x.Ordre, "scheduledStartUtc") ?? default,
                    M(x.Bom, "minutesPerUnit"), Reste(x.Ordre)));
            return Results.Ok(new
            {
                workCenters = Capacite.Planifier(postes, besoins, DateTime.Today, weeks ?? 8),
                assumption = $"Capacité d'un poste : {Capacite.JoursOuvrablesParSemaine} jours de ses minutes par jour ; charge : minutes par unité de la nomenclature × quantité restante des ordres ouverts, à la semaine du début prévu.",
            });
        });

        // ── Production : nomenclatures, ordres de fabrication, calcul MRP ──
        app.MapGet("/api/tenant/mfg/boms", () => Results.Ok(Items("mfg/boms").Where(b => b["isActive"]?.GetValue<bool>() != false).Select(b =>
        {
            b["productName"] = S(G(b, "productId") is { } p ? store.Get("products", p) : null, "name");
            b["componentCount"] = (b["components"] as JsonArray)?.Count ?? 0;
            return b;
        })));
        app.MapPost("/api/tenant/mfg/orders", (JsonObject corps) =>
        {
            if (G(corps, "bomId") is not { } bomId || store.Get("mfg/boms", bomId) is not { } bom) return Erreur("Choisissez une nomenclature.");
            if (M(corps, "quantityToProduce") <= 0) return Erreur("La quantité à produire doit être plus grande que zéro.");
            return Results.Ok(NouvelOrdre(store, bom, M(corps, "quantityToProduce"), D(corps, "scheduledStartUtc"), D(corps, "scheduledEndUtc")));
        });
        foreach (var action in new[] { "confirm", "start", "complete", "cancel" })
            app.MapPost($"/api/tenant/mfg/orders/{{id:guid}}/{action}", (Guid id) =>
            {
                if (store.Get("mfg/orders", id) is not { } o) return Introuvable("Ordre de fabrication");
                var statut = E(o["status"], WorkOrderStatus.Draft);
                var permis = action switch
                {
                    "confirm" => statut == WorkOrderStatus.Draft,
                    "start" => statut is WorkOrderStatus.Draft or WorkOrderStatus.Confirmed,
                    "complete" => statut == WorkOrderStatus.InProgress,
                    _ => statut is not (WorkOrderStatus.Completed or WorkOrderStatus.Cancelled),
                };
                if (!permis) return Erreur($"Action impossible : l'ordre {S(o, "number")} est « {statut} ».");
                if (action == "start") o["actualStartUtc"] = DateTime.UtcNow;
                if (action == "complete")
                {
                    // Terminer : le produit fini entre en stock, ses composants en sortent.
                    var qte = M(o, "quantityToProduce");
                    o["quantityProduced"] = qte;
                    o["actualEndUtc"] = DateTime.UtcNow;
                    Stock(store, G(o, "productId"), qte);
                    foreach (var c in Composants(store, o)) Stock(store, G(c, "productId"), -M(c, "quantity") * qte);
                }
                o["status"] = (action switch { "confirm" => WorkOrderStatus.Confirmed, "start" => WorkOrderStatus.InProgress, "complete" => WorkOrderStatus.Completed, _ => WorkOrderStatus.Cancelled }).ToString();
                store.Replace("mfg/orders", id, o);
                return Results.Ok(o);
            });
        app.MapGet("/api/tenant/mfg/orders/{id:guid}/components", (Guid id) =>
        {
            if (store.Get("mfg/orders", id) is not { } o) return Introuvable("Ordre de fabrication");
            var qte = E(o["status"], WorkOrderStatus.Draft) == WorkOrderStatus.Completed ? M(o, "quantityProduced") : M(o, "quantityToProduce");
            return Results.Ok(Composants(store, o).Select(c => new
            {
                productId = G(c, "productId"), name = S(G(c, "productId") is { } p ? store.Get("products", p) : null, "name"), quantity = M(c, "quantity") * qte,
            }));
        });
        app.MapPost("/api/tenant/mfg/mrp/run", () =>
        {
            var propositions = Mrp(store);
            foreach (var p in Items("mfg/mrp/proposals").Where(p => S(p, "status") == "pending")) store.Remove("mfg/mrp/proposals", G(p, "id")!.Value);
            foreach (var p in propositions) store.Add("mfg/mrp/proposals", p);
            store.Add("mfg/mrp/runs", new JsonObject { ["runAtUtc"] = DateTime.UtcNow, ["generated"] = propositions.Count });
            return Results.Ok(Issue(store));
        });
        app.MapGet("/api/tenant/mfg/mrp/last", () => Results.Ok(Issue(store)));
        app.MapPost("/api/tenant/mfg/mrp/proposals/{id:guid}/convert", (Guid id) =>
        {
            if (store.Get("mfg/mrp/proposals", id) is not { } p) return Introuvable("Proposition");
            if (S(p, "proposalType") != "produce" || G(p, "bomId") is not { } bomId || store.Get("mfg/boms", bomId) is not { } bom)
                return Erreur("Seule une proposition de fabrication avec nomenclature devient un ordre.");
            if (S(p, "status") != "pending") return Erreur("Cette proposition est déjà traitée.");
            var o = NouvelOrdre(store, bom, M(p, "shortageQuantity"), DateTime.Today, null);
            p["status"] = "converted";
            p["notes"] = $"{S(p, "notes")} Ordre {S(o, "number")} créé.";
            store.Replace("mfg/mrp/proposals", id, p);
            return Results.Ok(o);
        });
    }

    // ── Factures fournisseurs ──

    /// <summary>Même fournisseur et même numéro (normalisé) qu'une autre facture : 409 DOUBLON_PROBABLE, sinon null.</summary>
    internal static IResult? Doublon(ResourceStore store, JsonObject f, Guid? id)
    {
        var numero = Approvisionnement.Normaliser(S(f, "number"));
        if (numero.Length == 0) return null;
        var autre = store.List("vendor-bills").OfType<JsonObject>().FirstOrDefault(b => G(b, "id") != id
            && G(b, "vendorId") == G(f, "vendorId") && Approvisionnement.Normaliser(S(b, "number")) == numero);
        return autre is null ? null : Results.Json(new
        {
            error = $"Doublon probable : la facture « {S(autre, "number")} » de ce fournisseur est déjà enregistrée (du {D(autre, "issueDate"):yyyy-MM-dd}, {Argent(M(autre, "total"))}).",
            code = "DOUBLON_PROBABLE",
        }, statusCode: StatusCodes.Status409Conflict);
    }

    /// <summary>
    /// Paiement d'une facture fournisseur, gardé dans vendor-payments : refusé tant que le dernier rapprochement trois voies
    /// de la facture est en écart (Approvisionnement.PaiementBloque), puis dans la limite du solde ; la facture soldée devient payée.
    /// </summary>
    internal static IResult Payer(ResourceStore store, Guid id, JsonObject p)
    {
        if (store.Get("vendor-bills", id) is not { } f) return Introuvable("Facture fournisseur");
        var dernier = store.List("procurement/matches").OfType<JsonObject>().Where(m => G(m, "vendorBillId") == id).MaxBy(m => D(m, "evaluatedAtUtc"));
        if (Approvisionnement.PaiementBloque(dernier is null ? null : E(dernier["status"], MatchStatus.Matched)))
            return Results.Json(new { error = $"Paiement bloqué : le rapprochement trois voies de la facture {S(f, "number")} est en écart ({Argent(M(dernier, "totalVariance"))}). Un administrateur doit accepter l'écart avant le paiement.", code = "RAPPROCHEMENT_EN_ECART" },
                statusCode: StatusCodes.Status409Conflict);
        if (Montant(f, M(p, "amount")) is { } refus) return Erreur(refus);
        p["vendorId"] = S(f, "vendorId");
        p["vendorBillId"] = id.ToString();
        p["paymentDate"] ??= DateTime.Today;
        store.Add("vendor-payments", p);
        Regler(store, id, f, M(p, "amount"));
        return Results.Created($"/api/tenant/vendor-payments/{p["id"]}", p);
    }

    private static string? Montant(JsonObject f, decimal montant) =>
        montant <= 0m ? "Le montant doit être supérieur à zéro."
        : montant > M(f, "total") - M(f, "amountPaid") + 0.01m ? "Le montant dépasse le solde de la facture." : null;

    /// <summary>Un paiement ou un crédit réduit le solde ; à zéro, la facture est payée.</summary>
    private static void Regler(ResourceStore store, Guid id, JsonObject f, decimal montant)
    {
        var regle = M(f, "amountPaid") + montant;
        f["amountPaid"] = regle;
        f["balance"] = Math.Max(0m, M(f, "total") - regle);
        if (M(f, "total") - regle <= 0.01m) f["status"] = (int)VendorBillStatus.Paid;
        store.Replace("vendor-bills", id, f);
    }

    /// <summary>Comptes à payer par fournisseur, par tranches de retard sur l'échéance.</summary>
    private static object Vieillissement(ResourceStore store, DateTime asOf)
    {
        var vendors = store.List("vendors").OfType<JsonObject>().ToList();
        var lignes = store.List("vendor-bills").OfType<JsonObject>()
            .Where(b => E(b["status"], VendorBillStatus.Draft) is not (VendorBillStatus.Draft or VendorBillStatus.Paid) && M(b, "balance") > 0m)
            .GroupBy(b => G(b, "vendorId") ?? Guid.Empty)
            .Select(g =>
            {
                var v = vendors.FirstOrDefault(x => G(x, "id") == g.Key);
                decimal Tranche(int de, int a) => g.Where(b => Retard(b) >= de && Retard(b) <= a).Sum(b => M(b, "balance"));
                var vieille = g.MinBy(b => D(b, "dueDate"))!;
                return new
                {
                    vendorId = g.Key, vendorName = S(v, "name") ?? "", email = S(v, "email") ?? "", phone = S(v, "phone") ?? "", openBillCount = g.Count(),
                    current = Tranche(int.MinValue, 0), aging1To30 = Tranche(1, 30), aging31To60 = Tranche(31, 60), aging61To90 = Tranche(61, 90),
                    aging90Plus = Tranche(91, int.MaxValue), totalDue = g.Sum(b => M(b, "balance")),
                    oldestBillNumber = S(vieille, "number") ?? "", oldestDueDate = D(vieille, "dueDate") ?? asOf, oldestDaysOverdue = Math.Max(0, Retard(vieille)),
                };
            }).OrderByDescending(l => l.totalDue).ToList();
        int Retard(JsonObject b) => (asOf.Date - (D(b, "dueDate") ?? asOf).Date).Days;
        return new
        {
            asOf, lines = lignes, totalCurrent = lignes.Sum(l => l.current), total1To30 = lignes.Sum(l => l.aging1To30), total31To60 = lignes.Sum(l => l.aging31To60),
            total61To90 = lignes.Sum(l => l.aging61To90), total90Plus = lignes.Sum(l => l.aging90Plus), grandTotal = lignes.Sum(l => l.totalDue),
        };
    }

    // ── Bons de commande ──

    private static IEnumerable<string> LignesPdf(JsonObject bc)
    {
        yield return $"BON DE COMMANDE {S(bc, "number")}";
        yield return $"Fournisseur : {S(bc["vendor"], "name")}";
        yield return $"Date : {D(bc, "issueDate"):yyyy-MM-dd}    Livraison : {D(bc, "expectedDate"):yyyy-MM-dd}";
        yield return "";
        foreach (var l in LignesBon(bc))
            yield return l.Kind == DocLineKind.Section ? l.Description.ToUpperInvariant()
                : $"{l.Description}    {l.Quantity:0.##} x {Argent(l.UnitCost)}    {Argent(l.LineSubtotal)}";
        yield return "";
        yield return $"Sous-total : {Argent(M(bc, "subtotal"))}    Taxes : {Argent(M(bc, "taxTotal"))}";
        yield return $"TOTAL : {Argent(M(bc, "total"))}";
    }

    private static List<PurchaseOrderLine> LignesBon(JsonObject bc) =>
        (bc["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(Lire<PurchaseOrderLine>).ToList();

    /// <summary>Nouveau bon (numéro, totaux et fournisseur par le calcul des documents), gardé dans purchase-orders.</summary>
    private static Guid NouveauBon(ResourceStore store, JsonObject bc)
    {
        MobileRoutes.ComputeDocument(store, bc, "vendors", "vendor", "unitCost", null);
        bc["number"] = MobileRoutes.NextNumber(store, "purchase-orders", "BC");
        return store.Add("purchase-orders", bc);
    }

    // ── Réapprovisionnement ──

    /// <summary>Une suggestion par produit sous son point de commande : stock, déjà commandé (bons ouverts), règle et fournisseurs.</summary>
    private static List<Reapprovisionnement.Suggestion> Suggestions(ResourceStore store)
    {
        var regles = store.List("replenishment-rules").OfType<JsonObject>().Select(Lire<ReplenishmentRule>).ToList();
        var fournisseurs = store.List("product-suppliers").OfType<JsonObject>().Select(Lire<ProductSupplier>).ToList();
        var enCommande = store.List("purchase-orders").OfType<JsonObject>()
            .Where(b => E(b["status"], PurchaseOrderStatus.Draft) is PurchaseOrderStatus.Draft or PurchaseOrderStatus.Sent or PurchaseOrderStatus.PartiallyReceived)
            .SelectMany(LignesBon).Where(l => l.ProductId is not null)
            .GroupBy(l => l.ProductId!.Value).ToDictionary(g => g.Key, g => g.Sum(l => Math.Max(0m, l.Quantity - l.QuantityReceived)));
        return store.List("products").OfType<JsonObject>().Select(p =>
        {
            var id = G(p, "id")!.Value;
            return Reapprovisionnement.Calculer(new Reapprovisionnement.EntreeProduit(id, S(p, "sku") ?? "", S(p, "name") ?? "", S(p, "unit"),
                M(p, "quantityOnHand"), enCommande.GetValueOrDefault(id), M(p, "reorderLevel"), M(p, "costPrice"),
                regles.FirstOrDefault(r => r.ProductId == id), fournisseurs.Where(f => f.ProductId == id).ToList()));
        }).OfType<Reapprovisionnement.Suggestion>().ToList();
    }

    private static JsonObject Remplacer(ResourceStore store, string resource, JsonObject o, Func<JsonObject, bool> meme)
    {
        if (store.List(resource).OfType<JsonObject>().FirstOrDefault(meme) is { } ancien) store.Replace(resource, G(ancien, "id")!.Value, o);
        else store.Add(resource, o);
        return o;
    }

    // ── Qualité ──

    private static NonConformity Nc(JsonObject o) => Lire<NonConformity>(o);

    private static Guid NouvelleNc(ResourceStore store, string description, NonConformitySeverity gravite, Guid? inspection) =>
        store.Add("quality/nonconformities", Objet(new NonConformity
        {
            Number = Numero(store, "quality/nonconformities", "NC"), Description = description, Severity = gravite, InspectionId = inspection,
        }));

    /// <summary>Lit la non-conformité et ses actions, applique le changement (ou rend son refus), puis la garde.</summary>
    private static IResult ChangerNc(ResourceStore store, Guid id, Func<NonConformity, string?> changer)
    {
        if (store.Get("quality/nonconformities", id) is not { } o) return Introuvable("Non-conformité");
        var nc = Nc(o);
        if (changer(nc) is { } refus) return Erreur(refus);
        var garde = Objet(nc);
        store.Replace("quality/nonconformities", id, garde);
        return Results.Ok(garde);
    }

    // ── Production ──

    private static bool Ouvert(JsonObject o) => E(o["status"], WorkOrderStatus.Draft) is WorkOrderStatus.Draft or WorkOrderStatus.Confirmed or WorkOrderStatus.InProgress;
    private static decimal Reste(JsonObject o) => Math.Max(0m, M(o, "quantityToProduce") - M(o, "quantityProduced"));

    private static IEnumerable<JsonObject> Composants(ResourceStore store, JsonObject ordre) =>
        (G(ordre, "bomId") is { } b ? store.Get("mfg/boms", b)?["components"] as JsonArray : null)?.OfType<JsonObject>() ?? [];

    private static void Stock(ResourceStore store, Guid? produit, decimal delta)
    {
        if (produit is not { } id || store.Get("products", id) is not { } p) return;
        p["quantityOnHand"] = M(p, "quantityOnHand") + delta;
        store.Replace("products", id, p);
    }

    private static JsonObject NouvelOrdre(ResourceStore store, JsonObject bom, decimal quantite, DateTime? debut, DateTime? fin)
    {
        var produit = G(bom, "productId");
        var o = new JsonObject
        {
            ["number"] = Numero(store, "mfg/orders", "OF"), ["bomId"] = S(bom, "id"), ["productId"] = produit?.ToString(),
            ["product"] = new JsonObject { ["id"] = produit?.ToString(), ["name"] = S(produit is { } p ? store.Get("products", p) : null, "name") },
            ["quantityToProduce"] = quantite, ["quantityProduced"] = 0m, ["scheduledStartUtc"] = debut, ["scheduledEndUtc"] = fin,
            ["status"] = WorkOrderStatus.Draft.ToString(),
        };
        store.Add("mfg/orders", o);
        return o;
    }

    /// <summary>
    /// Manques par produit : besoins des ordres ouverts (reste à produire × quantité du composant) plus le seuil de
    /// réapprovisionnement, contre le stock et la production déjà lancée. Un produit qui a sa nomenclature se fabrique, sinon s'achète.
    /// </summary>
    private static List<JsonObject> Mrp(ResourceStore store)
    {
        var ordres = store.List("mfg/orders").OfType<JsonObject>().Where(Ouvert).ToList();
        var boms = store.List("mfg/boms").OfType<JsonObject>().Where(b => b["isActive"]?.GetValue<bool>() != false).ToList();
        var besoins = ordres.SelectMany(o => Composants(store, o).Select(c => (Produit: G(c, "productId"), Qte: M(c, "quantity") * Reste(o), Ordre: S(o, "number"))))
            .Where(x => x.Produit is not null).GroupBy(x => x.Produit!.Value).ToDictionary(g => g.Key, g => g.ToList());
        var enProduction = ordres.Where(o => G(o, "productId") is not null).GroupBy(o => G(o, "productId")!.Value).ToDictionary(g => g.Key, g => g.Sum(Reste));
        var maintenant = DateTime.UtcNow;
        var resultat = new List<JsonObject>();
        foreach (var p in store.List("products").OfType<JsonObject>())
        {
            var id = G(p, "id")!.Value;
            var besoin = besoins.TryGetValue(id, out var l) ? l.Sum(x => x.Qte) : 0m;
            var manque = besoin + M(p, "reorderLevel") - M(p, "quantityOnHand") - enProduction.GetValueOrDefault(id);
            if (manque <= 0m || (besoin == 0m && M(p, "reorderLevel") == 0m)) continue;
            var bom = boms.FirstOrDefault(b => G(b, "productId") == id);
            resultat.Add(new JsonObject
            {
                ["runAtUtc"] = maintenant, ["productId"] = id.ToString(), ["sku"] = S(p, "sku") ?? "", ["productName"] = S(p, "name") ?? "", ["unit"] = S(p, "unit") ?? "",
                ["shortageQuantity"] = manque, ["proposalType"] = bom is null ? "buy" : "produce", ["status"] = "pending", ["bomId"] = S(bom, "id"),
                ["notes"] = $"Besoin {besoin:0.##}{(l is null ? "" : " (" + string.Join(", ", l.Select(x => x.Ordre).Distinct()) + ")")}, stock {M(p, "quantityOnHand"):0.##}, en production {enProduction.GetValueOrDefault(id):0.##}, seuil {M(p, "reorderLevel"):0.##}.",
            });
        }
        return resultat;
    }

    private static object Issue(ResourceStore store)
    {
        var dernier = store.List("mfg/mrp/runs").OfType<JsonObject>().LastOrDefault();
        return new
        {
            runAtUtc = D(dernier, "runAtUtc"), generated = (int)M(dernier, "generated"),
            openOrders = store.List("mfg/orders").OfType<JsonObject>().Count(Ouvert),
            proposals = store.List("mfg/mrp/proposals").OfType<JsonObject>(),
        };
    }

    // ── Lecture des objets JSON ──

    private static T Lire<T>(JsonObject o) => o.Deserialize<T>(Lecture)!;
    private static JsonObject Objet<T>(T o) => JsonSerializer.SerializeToNode(o, Lecture)!.AsObject();
    private static string Numero(ResourceStore store, string resource, string prefix) => MobileRoutes.NextNumber(store, resource, prefix);
    private static string Argent(decimal v) => v.ToString("#,##0.00", Fr) + " $";
    private static string? S(JsonNode? o, string k) => o?[k] is JsonValue v ? (v.TryGetValue(out string? t) ? t : v.ToJsonString().Trim('"')) : null;
    private static Guid? G(JsonNode? o, string k) => Guid.TryParse(S(o, k), out var g) ? g : null;
    private static decimal M(JsonNode? o, string k) => decimal.TryParse(S(o, k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0m;
    private static DateTime? D(JsonNode? o, string k) => DateTime.TryParse(S(o, k), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : null;
    /// <summary>Une énumération gardée par son nom ou par sa valeur.</summary>
    private static T E<T>(JsonNode? n, T defaut) where T : struct, Enum => Enum.TryParse<T>(n?.ToString(), true, out var v) ? v : defaut;
    private static IResult Erreur(string message) => Results.Json(new { error = message }, statusCode: StatusCodes.Status400BadRequest);
    private static IResult Introuvable(string quoi) => Results.Json(new { error = $"{quoi} introuvable." }, statusCode: StatusCodes.Status404NotFound);
}
