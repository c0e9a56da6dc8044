using System.Security.Cryptography;
using System.Text.Json.Nodes;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

// Estimation carrosserie : dossiers, photos, lignes et soumission. Le décodage VIN et l'analyse des photos remplacent
// les services de données véhicule et d'IA : ils répondent à partir de ce qui est envoyé. Les montants passent par
// DocumentMath (main-d'œuvre, peinture, matériaux et pièces en lignes de document, TPS et TVQ par ligne).
public static partial class VerticalsRoutes
{
    private const string Dossiers = "body-estimates", ReglagesAtelier = "body-shop/settings", CataloguePieces = "body-shop/parts";
    private const string D = "/api/tenant/" + Dossiers;

    private static void MapBodyShop(WebApplication app, ResourceStore store)
    {
        app.MapGet("/api/tenant/" + ReglagesAtelier, () => Results.Ok(Reglages(store)));
        app.MapPut("/api/tenant/" + ReglagesAtelier, (JsonObject corps) =>
        {
            foreach (var ancien in store.List(ReglagesAtelier)) store.Remove(ReglagesAtelier, Guid.Parse(Texte(ancien!.AsObject(), "id")!));
            store.Add(ReglagesAtelier, corps);
            return Results.Ok(corps);
        });

        app.MapGet(D, () => Results.Ok(Tous<BodyShopEstimate>(store, Dossiers).OrderByDescending(e => e.CreatedAtUtc).Select(e => new
        {
            e.Id, e.EstimateNumber, e.Status, e.VehicleMake, e.VehicleModel, e.VehicleYear, e.Vin, e.InsurerName, e.ClaimNumber,
            e.TotalLaborHours, e.Total, e.AiConfidencePercent, e.RequiresTeardownInspection, e.CreatedAtUtc,
            PhotoCount = e.Photos.Count, LineCount = e.Lines.Count, UnreviewedCount = e.Lines.Count(l => !l.IsReviewed && !l.IsExcluded)
        })));
        // Création : numéro {préfixe}-{séquence}, taux de l'atelier copiés dans le dossier.
        app.MapPost(D, (JsonObject corps) =>
        {
            var e = Lire<BodyShopEstimate>(corps);
            if (string.IsNullOrWhiteSpace(e.VehicleMake) || string.IsNullOrWhiteSpace(e.VehicleModel) || e.VehicleYear < 1900)
                return Erreur("La marque, le modèle et l'année du véhicule sont requis.");
            var r = Reglages(store);
            e.EstimateNumber = $"{r.EstimateNumberPrefix}-{r.NextEstimateSequence:0000}";
            r.NextEstimateSequence++;
            EcrireReglages(store, r);
            (e.BodyLaborRate, e.PaintLaborRate, e.MechanicalLaborRate, e.FrameLaborRate, e.PaintMaterialsRatePerHour, e.PartsMarkupPercent) =
                (r.BodyLaborRate, r.PaintLaborRate, r.MechanicalLaborRate, r.FrameLaborRate, r.PaintMaterialsRatePerHour, r.PartsMarkupPercent);
            e.Status = BodyEstimateStatus.Draft;
            e.CreatedAtUtc = DateTime.UtcNow;
            return Creer(store, Dossiers, e);
        });
        app.MapPut(D + "/{id:guid}/header", (Guid id, JsonObject c) => Dossier(store, id, e =>
        {
            if (e.Status is BodyEstimateStatus.Quoted or BodyEstimateStatus.Approved) return "L'entête n'est plus modifiable une fois la soumission produite.";
            e.CustomerId = Guid.TryParse(Texte(c, "customerId"), out var client) ? client : null;
            (e.InsurerName, e.ClaimNumber, e.PolicyNumber, e.Vin) = (Texte(c, "insurerName"), Texte(c, "claimNumber"), Texte(c, "policyNumber"), Texte(c, "vin"));
            (e.VehicleMake, e.VehicleModel) = (Texte(c, "vehicleMake") ?? "", Texte(c, "vehicleModel") ?? "");
            (e.VehicleTrim, e.VehicleColor, e.PaintCode) = (Texte(c, "vehicleTrim"), Texte(c, "vehicleColor"), Texte(c, "paintCode"));
            e.VehicleYear = c["vehicleYear"]?.GetValue<int>() ?? 0;
            e.OdometerKm = c["odometerKm"]?.GetValue<int>();
            e.Deductible = c["deductible"]?.GetValue<decimal>();
            return null;
        }));

        app.MapGet(D + "/vin/{vin}", (string vin) => Results.Ok(DecoderVin(vin.Trim().ToUpperInvariant())));

        // Photos : un lot multipart ; les fichiers qui ne sont pas des images et les doublons sont écartés.
        app.MapPost(D + "/{id:guid}/photos", async (Guid id, HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            var ecartees = new List<string>();
            var recues = 0;
            var r = Dossier(store, id, e =>
            {
                foreach (var f in form.Files)
                {
                    using var flux = new MemoryStream();
                    f.CopyTo(flux);
                    var empreinte = Convert.ToHexString(SHA256.HashData(flux.ToArray()));
                    var ext = Path.GetExtension(f.FileName).ToLowerInvariant();
                    if (ext is not (".jpg" or ".jpeg" or ".png" or ".webp")) { ecartees.Add($"{f.FileName} : ce n'est pas une photo (JPEG, PNG ou WebP)."); continue; }
                    if (e.Photos.Any(p => p.Sha256 == empreinte)) { ecartees.Add($"{f.FileName} : photo déjà au dossier."); continue; }
                    e.Photos.Add(new EstimatePhoto
                    {
                        Id = Guid.NewGuid(), EstimateId = id, FileName = f.FileName, StoragePath = $"{Dossiers}/{id}/{f.FileName}",
                        MediaType = ext == ".png" ? "image/png" : ext == ".webp" ? "image/webp" : "image/jpeg", SizeBytes = f.Length,
                        Sha256 = empreinte, SortOrder = e.Photos.Count + 1
                    });
                    recues++;
                }
                return null;
            });
            return r is IStatusCodeHttpResult { StatusCode: 200 } ? Results.Ok(new { uploaded = recues, skipped = ecartees }) : r;
        });
        app.MapDelete(D + "/{id:guid}/photos/{photo:guid}", (Guid id, Guid photo) =>
            Dossier(store, id, e => e.Photos.RemoveAll(p => p.Id == photo) > 0 ? null : "Photo introuvable."));

        // Analyse (remplacement de l'IA) : une ligne de réparation à valider par photo pas encore analysée.
        app.MapPost(D + "/{id:guid}/analyze", (Guid id) =>
        {
            if (store.Get(Dossiers, id) is not { } json) return Introuvable("Dossier");
            var e = Lire<BodyShopEstimate>(json);
            var nouvelles = e.Photos.Where(p => p.AiObservations is null).OrderBy(p => p.SortOrder).ToList();
            if (nouvelles.Count == 0)
                return Results.Ok(new { success = false, error = e.Photos.Count == 0 ? "Ajoutez des photos avant l'analyse." : "Toutes les photos sont déjà analysées." });
            var modele = Reglages(store).PreferredAiModel;
            foreach (var p in nouvelles)
            {
                var panneau = Path.GetFileNameWithoutExtension(p.FileName).ToUpperInvariant();
                e.Lines.Add(new EstimateLine
                {
                    Id = Guid.NewGuid(), EstimateId = id, SortOrder = e.Lines.Count + 1, PanelCode = panneau[..Math.Min(panneau.Length, 20)],
                    Description = $"Dommage à vérifier — photo {p.FileName}", Operation = BodyOperationType.Repair, Severity = DamageSeverity.Moderate,
                    LaborHours = 1m, Source = EstimateLineSource.Ai, AiConfidencePercent = 50, AiRationale = $"Proposé d'après la photo {p.FileName}."
                });
                p.AiObservations = $"Analysée : une ligne de réparation proposée ({p.FileName}).";
            }
            e.Status = BodyEstimateStatus.AwaitingReview;
            (e.AiModel, e.AiAnalyzedAtUtc, e.AiConfidencePercent) = (modele, DateTime.UtcNow, 50);
            e.AiSummary = $"{e.Photos.Count} photo(s) au dossier, {nouvelles.Count} analysée(s) : {nouvelles.Count} ligne(s) proposée(s) à valider.";
            e.AiWarnings = e.Photos.Count < 4 ? "Moins de 4 photos : peu d'angles du véhicule sont couverts." : null;
            Recalculer(e);
            store.Replace(Dossiers, id, Objet(e));
            return Results.Ok(new
            {
                success = true, linesCreated = nouvelles.Count, summary = e.AiSummary, confidencePercent = 50, warnings = e.AiWarnings,
                modelUsed = modele, durationSeconds = 0.0, disclaimer = "Estimation indicative : chaque ligne est à valider par l'estimateur."
            });
        });

        app.MapPost(D + "/{id:guid}/lines", (Guid id, JsonObject c) => Dossier(store, id, e =>
        {
            var l = new EstimateLine { Id = Guid.NewGuid(), EstimateId = id, SortOrder = e.Lines.Count + 1, Source = EstimateLineSource.Manual };
            AppliquerLigne(l, c);
            e.Lines.Add(l);
            return null;
        }));
        app.MapPut(D + "/{id:guid}/lines/{ligne:guid}", (Guid id, Guid ligne, JsonObject c) => Dossier(store, id, e =>
        {
            if (e.Lines.FirstOrDefault(l => l.Id == ligne) is not { } l) return "Ligne introuvable.";
            var heures = (l.LaborHours, l.PaintHours);
            AppliquerLigne(l, c);
            if (l.Source == EstimateLineSource.Ai && heures != (l.LaborHours, l.PaintHours)) l.Source = EstimateLineSource.AiEditedByUser;
            return null;
        }));
        app.MapDelete(D + "/{id:guid}/lines/{ligne:guid}", (Guid id, Guid ligne) =>
            Dossier(store, id, e => e.Lines.RemoveAll(l => l.Id == ligne) > 0 ? null : "Ligne introuvable."));
        app.MapPost(D + "/{id:guid}/lines/review-all", (Guid id) => Dossier(store, id, e =>
        {
            foreach (var l in e.Lines.Where(l => !l.IsExcluded)) l.IsReviewed = true;
            if (e.Status is BodyEstimateStatus.Draft or BodyEstimateStatus.AwaitingReview) e.Status = BodyEstimateStatus.Reviewed;
            return null;
        }));
        app.MapPost(D + "/{id:guid}/lines/{ligne:guid}/part", (Guid id, Guid ligne, JsonObject c) => Dossier(store, id, e =>
        {
            if (e.Lines.FirstOrDefault(l => l.Id == ligne) is not { } l) return "Ligne introuvable.";
            (l.PartNumber, l.PartBrand, l.PartDescription) = (Texte(c, "partNumber"), Texte(c, "brand"), Texte(c, "description"));
            l.PartUnitPrice = c["unitPrice"]?.GetValue<decimal>();
            l.PartQuantity = c["quantity"]?.GetValue<int>() ?? 1;
            (l.IsAftermarketPart, l.IsUsedPart) = (c["isAftermarket"]?.GetValue<bool>() ?? true, c["isUsed"]?.GetValue<bool>() == true);
            return null;
        }));
        app.MapPost(D + "/{id:guid}/recalculate", (Guid id) =>
        {
            var r = Dossier(store, id, _ => null);
            if (store.Get(Dossiers, id) is not { } json) return r;
            var e = Lire<BodyShopEstimate>(json);
            return Results.Ok(new { e.TotalLaborHours, e.TotalLaborCost, e.TotalPartsCost, e.TotalPaintMaterials, e.Subtotal, e.TaxGst, e.TaxQst, e.Total });
        });

        // Soumission : les lignes retenues du dossier deviennent les lignes d'un devis client (module Soumissions).
        app.MapPost(D + "/{id:guid}/quote", (Guid id, JsonObject c) =>
        {
            if (store.Get(Dossiers, id) is not { } json) return Introuvable("Dossier");
            var e = Lire<BodyShopEstimate>(json);
            var retenues = e.Lines.Where(l => !l.IsExcluded).OrderBy(l => l.SortOrder).ToList();
            var nonValidees = retenues.Count(l => !l.IsReviewed);
            if (e.QuoteId is not null) return Erreur("La soumission de ce dossier est déjà produite.");
            if (e.CustomerId is null) return Erreur("Rattachez un client au dossier avant de produire la soumission.");
            if (retenues.Count == 0) return Erreur("Aucune ligne retenue : la soumission ne peut pas être vide.");
            if (nonValidees > 0 && c["acceptUnreviewed"]?.GetValue<bool>() != true)
                return Erreur($"{nonValidees} ligne(s) retenue(s) ne sont pas validées : validez-les ou acceptez-les explicitement.");
            Recalculer(e);
            var lignes = retenues.SelectMany(l => LignesDocument(e, l)).ToList();
            var totaux = DocumentMath.Totals(lignes);
            var soumission = Objet(new
            {
                number = $"SOU-{store.List("quotes").Count + 1:00000}", customerId = e.CustomerId, status = "Draft", issueDate = DateTime.Today,
                bodyEstimateId = id, subtotal = totaux.Subtotal, gstAmount = e.TaxGst, qstAmount = e.TaxQst, taxTotal = totaux.Tax, total = totaux.Total,
                lines = lignes.Select(l => new { description = l.Description, quantity = l.Quantity, unitPrice = l.Price, l.LineSubtotal, l.LineTax, l.LineTotal })
            });
            var quoteId = store.Add("quotes", soumission);
            (e.QuoteId, e.Status, e.UpdatedAtUtc) = (quoteId, BodyEstimateStatus.Quoted, DateTime.UtcNow);
            store.Replace(Dossiers, id, Objet(e));
            return Results.Ok(new
            {
                quoteId, number = Texte(soumission, "number"), subtotal = totaux.Subtotal, taxTotal = totaux.Tax, total = totaux.Total,
                lineCount = lignes.Count, unreviewedIncluded = nonValidees
            });
        });

        // Catalogue de pièces (remplacement du catalogue de l'atelier) : les fiches du véhicule et du panneau.
        app.MapGet(D + "/parts", (int year, string make, string model, string panel) =>
        {
            var catalogue = store.List(CataloguePieces).Select(p => p!.AsObject()).ToList();
            if (catalogue.Count == 0) return Results.Ok(new { pieces = Array.Empty<object>(), total = 0, catalogueDisponible = false, message = "Catalogue de pièces non installé : saisis la pièce à la main." });
            var pieces = catalogue.Where(p => string.Equals(Texte(p, "make"), make, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Texte(p, "model"), model, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Texte(p, "panelCode"), panel, StringComparison.OrdinalIgnoreCase))
                .Select(p => (p, ecart: Math.Max((p["yearFrom"]?.GetValue<int>() ?? year) - year, year - (p["yearTo"]?.GetValue<int>() ?? year))))
                .Where(x => x.ecart <= 2).OrderBy(x => x.ecart).Select(x =>
                {
                    var fiche = x.p.DeepClone().AsObject();
                    fiche["correspondanceExacte"] = x.ecart <= 0;
                    fiche["elargissement"] = x.ecart <= 0 ? "aucun" : "annee";
                    return fiche;
                }).ToList();
            return Results.Ok(new
            {
                pieces, total = pieces.Count, catalogueDisponible = true,
                avertissement = pieces.Any(p => Texte(p, "elargissement") == "annee") ? "Certaines pièces viennent d'une année voisine." : null
            });
        });
    }

    private static BodyShopSettings Reglages(ResourceStore store) =>
        store.List(ReglagesAtelier).FirstOrDefault() is { } n ? Lire<BodyShopSettings>(n) : new BodyShopSettings();

    private static void EcrireReglages(ResourceStore store, BodyShopSettings r)
    {
        foreach (var ancien in store.List(ReglagesAtelier)) store.Remove(ReglagesAtelier, Guid.Parse(Texte(ancien!.AsObject(), "id")!));
        store.Add(ReglagesAtelier, Objet(r));
    }

    /// <summary>Modifie le dossier (un texte rendu est le refus), recalcule ses totaux, l'enregistre et le renvoie.</summary>
    private static IResult Dossier(ResourceStore store, Guid id, Func<BodyShopEstimate, string?> modifier)
    {
        if (store.Get(Dossiers, id) is not { } json) return Introuvable("Dossier");
        var e = Lire<BodyShopEstimate>(json);
        if (modifier(e) is { } refus) return Erreur(refus);
        Recalculer(e);
        e.UpdatedAtUtc = DateTime.UtcNow;
        var nouveau = Objet(e);
        store.Replace(Dossiers, id, nouveau);
        return Results.Ok(nouveau);
    }

    private static void AppliquerLigne(EstimateLine l, JsonObject c)
    {
        l.Description = Texte(c, "description") ?? "";
        l.PanelCode = Texte(c, "panelCode") ?? "";
        l.Operation = Enum.Parse<BodyOperationType>(Texte(c, "operation") ?? nameof(BodyOperationType.Repair));
        l.Severity = Enum.Parse<DamageSeverity>(Texte(c, "severity") ?? nameof(DamageSeverity.Moderate));
        l.LaborHours = c["laborHours"]?.GetValue<decimal>() ?? 0m;
        l.PaintHours = c["paintHours"]?.GetValue<decimal>() ?? 0m;
        (l.PartNumber, l.PartBrand, l.PartDescription, l.Notes) = (Texte(c, "partNumber"), Texte(c, "partBrand"), Texte(c, "partDescription"), Texte(c, "notes"));
        l.PartQuantity = c["partQuantity"]?.GetValue<int>() ?? 1;
        l.PartUnitPrice = c["partUnitPrice"]?.GetValue<decimal>();
        l.IsAftermarketPart = c["isAftermarketPart"]?.GetValue<bool>() == true;
        l.IsUsedPart = c["isUsedPart"]?.GetValue<bool>() == true;
        l.IsExcluded = c["isExcluded"]?.GetValue<bool>() == true;
        l.IsReviewed = c["isReviewed"]?.GetValue<bool>() == true;
    }

    /// <summary>Taux horaire de l'opération : peinture, mécanique, châssis, sinon carrosserie.</summary>
    private static decimal Taux(BodyShopEstimate e, BodyOperationType op) => op switch
    {
        BodyOperationType.Paint or BodyOperationType.Blend => e.PaintLaborRate,
        BodyOperationType.Mechanical => e.MechanicalLaborRate,
        BodyOperationType.FrameStructural => e.FrameLaborRate,
        _ => e.BodyLaborRate
    };

    /// <summary>
    /// Une ligne d'estimation en lignes de document : main-d'œuvre (heures × taux de l'opération), peinture (heures
    /// × taux peinture), matériaux de peinture (heures × taux matériaux), pièce (quantité × prix majoré).
    /// </summary>
    private static List<LigneDoc> LignesDocument(BodyShopEstimate e, EstimateLine l)
    {
        var lignes = new List<LigneDoc>
        {
            new() { Description = $"{l.Description} — {BodyShopLabels.OperationFr(l.Operation)}", Unit = "h", Quantity = l.LaborHours, Price = Taux(e, l.Operation) },
            new() { Description = $"{l.Description} — peinture", Unit = "h", Quantity = l.PaintHours, Price = e.PaintLaborRate },
            new() { Description = $"{l.Description} — matériaux de peinture", Unit = "h", Quantity = l.PaintHours, Price = e.PaintMaterialsRatePerHour, Matieres = true },
            new() { Description = $"{l.Description} — pièce {l.PartNumber}".TrimEnd(), Quantity = l.PartQuantity, Piece = true,
                    Price = Math.Round((l.PartUnitPrice ?? 0m) * (1 + e.PartsMarkupPercent / 100m), 2, MidpointRounding.AwayFromZero) }
        };
        lignes.RemoveAll(d => d.Quantity == 0m || d.Price == 0m);
        foreach (var d in lignes)
        {
            var brut = DocumentMath.Gross(d);
            d.Tps = DocumentMath.TaxFor(brut, true, InvoicingRoutes.TauxTps, InvoicingRoutes.TauxTvq, true, false);
            d.Tvq = DocumentMath.TaxFor(brut, true, InvoicingRoutes.TauxTps, InvoicingRoutes.TauxTvq, false, true);
            d.LineTax = d.Tps + d.Tvq;
            DocumentMath.Compute(d);
        }
        return lignes;
    }

    /// <summary>Totaux de chaque ligne, puis du dossier sur les lignes retenues.</summary>
    private static void Recalculer(BodyShopEstimate e)
    {
        var retenues = new List<LigneDoc>();
        foreach (var l in e.Lines)
        {
            var docs = LignesDocument(e, l);
            l.LaborRate = Taux(e, l.Operation);
            l.LaborCost = docs.Where(d => !d.Piece && !d.Matieres).Sum(d => d.LineSubtotal);
            l.PaintMaterialsCost = docs.Where(d => d.Matieres).Sum(d => d.LineSubtotal);
            l.PartsCost = docs.Where(d => d.Piece).Sum(d => d.LineSubtotal);
            l.LineTotal = docs.Sum(d => d.LineSubtotal);
            if (!l.IsExcluded) retenues.AddRange(docs);
        }
        var totaux = DocumentMath.Totals(retenues);
        e.TotalLaborHours = e.Lines.Where(l => !l.IsExcluded).Sum(l => l.LaborHours + l.PaintHours);
        e.TotalLaborCost = e.Lines.Where(l => !l.IsExcluded).Sum(l => l.LaborCost);
        e.TotalPartsCost = e.Lines.Where(l => !l.IsExcluded).Sum(l => l.PartsCost);
        e.TotalPaintMaterials = e.Lines.Where(l => !l.IsExcluded).Sum(l => l.PaintMaterialsCost);
        (e.Subtotal, e.TaxGst, e.TaxQst, e.Total) = (totaux.Subtotal, retenues.Sum(d => d.Tps), retenues.Sum(d => d.Tvq), totaux.Total);
    }

    private sealed class LigneDoc : IDocumentLine
    {
        public DocLineKind Kind => DocLineKind.Item;
        public Guid? TaxCodeId => null;
        public string Description { get; init; } = "";
        public string? ItemCode => null;
        public string? Unit { get; init; }
        public string? Details => null;
        public decimal Quantity { get; init; }
        public DocPriceMode PriceMode => DocPriceMode.PerUnit;
        public decimal Price { get; init; }
        public decimal? DiscountPercent => null;
        public decimal Discount { get; set; }
        public bool IsTaxExempt => false;
        public decimal LineSubtotal { get; set; }
        public decimal LineTax { get; set; }
        public decimal LineTotal { get; set; }
        public decimal Tps { get; set; }
        public decimal Tvq { get; set; }
        public bool Piece { get; init; }
        public bool Matieres { get; init; }
    }

    private const string CodesAnnee = "ABCDEFGHJKLMNPRSTVWXY123456789";

    private static readonly (string Prefixe, string Marque)[] Constructeurs =
    [
        ("1HG", "Honda"), ("2HG", "Honda"), ("JHM", "Honda"), ("JT", "Toyota"), ("2T", "Toyota"), ("4T", "Toyota"), ("5YJ", "Tesla"),
        ("1F", "Ford"), ("2F", "Ford"), ("1G", "Chevrolet"), ("2G", "Chevrolet"), ("1C", "Chrysler"), ("2C", "Chrysler"),
        ("JN", "Nissan"), ("1N", "Nissan"), ("KM", "Hyundai"), ("KN", "Kia"), ("JM", "Mazda"), ("JF", "Subaru"),
        ("WVW", "Volkswagen"), ("WBA", "BMW"), ("WDD", "Mercedes-Benz")
    ];

    /// <summary>
    /// Remplacement du service de données véhicule : constructeur d'après l'identifiant mondial (3 premiers
    /// caractères) et année-modèle d'après le 10e caractère ; le modèle reste à saisir.
    /// </summary>
    private static object DecoderVin(string vin)
    {
        if (vin.Length != 17 || vin.Any(c => !char.IsAsciiLetterOrDigit(c) || c is 'I' or 'O' or 'Q'))
            return new { vin, erreur = "VIN invalide : 17 lettres et chiffres, sans I, O ni Q." };
        var marque = Constructeurs.FirstOrDefault(c => vin.StartsWith(c.Prefixe, StringComparison.Ordinal)).Marque;
        if (marque is null) return new { vin, erreur = $"Constructeur inconnu pour l'identifiant {vin[..3]}." };
        var rang = CodesAnnee.IndexOf(vin[9]);
        int? annee = rang < 0 ? null : 2010 + rang > DateTime.Today.Year + 1 ? 1980 + rang : 2010 + rang;
        return new { vin, marque, annee };
    }
}
