using System.Net.Http.Json;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

// =================================================================================
// DTO <-> entités du module carrosserie. Tenus ici plutôt que mélangés au
// TenantApiClient : ce fichier regroupe les contrats de ce flux.
//
// Leurs noms reprennent ceux du serveur. On mappe par nom de propriété EXACT,
// puisque les deux bords sérialisent en JSON : un DTO renommé d'un seul côté
// casse le flux à l'exécution, pas à la compilation.
// =================================================================================

/// <summary>
/// Mise à jour OPTIONNELLE des champs « saisissables » d'un devis carrosserie. Seuls
/// ces champs sont exposés : numéro, statut, taux horaires, remises et TPS/TVQ sont
/// gérés ailleurs (formulaire de devis classique) et ne donnent pas lieu à un appel
/// dédié ici.
/// </summary>
public sealed class UpdateBodyEstimateDto
{
    public Guid? CustomerId { get; set; }
    public string? InsurerName { get; set; }
    public string? ClaimNumber { get; set; }
    public string? PolicyNumber { get; set; }
    public decimal? Deductible { get; set; }
    public string? Vin { get; set; }
    public string? VehicleMake { get; set; }
    public string? VehicleModel { get; set; }
    public int? VehicleYear { get; set; }
    public string? VehicleTrim { get; set; }
    public string? VehicleColor { get; set; }
    public string? PaintCode { get; set; }
    public int? OdometerKm { get; set; }
}

/// <summary>Résultat d'un passage de l'analyse IA sur un devis.</summary>
public sealed class AnalysisOutcomeDto
{
    public bool Success { get; set; }
    public string? Error { get; set; }

    /// <summary>Nombre de lignes PROPOSÉES par cette analyse.</summary>
    public int LinesCreated { get; set; }
    public string? Summary { get; set; }
    public int? ConfidencePercent { get; set; }
    public string? Warnings { get; set; }
    public bool RequiresTeardown { get; set; }
    public string? ModelUsed { get; set; }
    public double? DurationSeconds { get; set; }

    /// <summary>Temps passé en file d'attente, en secondes.</summary>
    public double? QueueWaitSeconds { get; set; }
    public string? Disclaimer { get; set; }
}

/// <summary>
/// Réponse de l'upload multiple de photos. « Uploaded » = nombre de photos reçues ;
/// les fichiers ignorés sont listés dans « Skipped » plutôt que de faire échouer
/// tout le lot.
/// </summary>
public sealed class PhotoUploadResultDto
{
    public int Uploaded { get; set; }
    /// <summary>
    /// May be null as well as empty, because a response without this field leaves it null. Check
    /// both before listing skipped files.
    /// </summary>
    public List<string>? Skipped { get; set; }
}

/// <summary>Saisie d'une ligne, pour la création comme pour la modification.</summary>
public sealed class UpsertBodyLineDto
{
    public string Description { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, so the panel code is always serialized as a string.
    /// </summary>
    public string PanelCode { get; set; } = "";
    public BodyOperationType Operation { get; set; }
    /// <summary>
    /// A line built without an explicit severity is sent as Moderate rather than the enum's zero
    /// value.
    /// </summary>
    public DamageSeverity Severity { get; set; } = DamageSeverity.Moderate;
    public decimal LaborHours { get; set; }
    public decimal PaintHours { get; set; }
    public string? PartNumber { get; set; }
    public string? PartBrand { get; set; }
    public string? PartDescription { get; set; }
    /// <summary>
    /// Defaults to one so that a line with a part but no quantity still carries a single unit.
    /// </summary>
    public int PartQuantity { get; set; } = 1;
    public decimal? PartUnitPrice { get; set; }
    public bool IsAftermarketPart { get; set; }
    public bool IsUsedPart { get; set; }
    public bool IsExcluded { get; set; }
    public bool IsReviewed { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Totaux calculés côté serveur. Le client ne les recalcule JAMAIS : il risquerait
/// de s'écarter du montant réellement émis.
/// </summary>
public sealed class BodyTotalsDto
{
    public decimal TotalLaborHours { get; set; }
    public decimal TotalLaborCost { get; set; }
    public decimal TotalPartsCost { get; set; }
    public decimal TotalPaintMaterials { get; set; }
    public decimal Subtotal { get; set; }
    public decimal TaxGst { get; set; }
    public decimal TaxQst { get; set; }
    public decimal Total { get; set; }
}

/// <summary>Retour de l'accord d'assurance : le devis standard produit.</summary>
public sealed class GeneratedQuoteDto
{
    public Guid QuoteId { get; set; }

    public string Number { get; set; } = "";
    public decimal Subtotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal Total { get; set; }
    public int LineCount { get; set; }

    /// <summary>Lignes incluses mais jamais relues : affichées en avertissement.</summary>
    public int UnreviewedIncluded { get; set; }
}

/// <summary>
/// Une pièce candidate proposée par la recommandation catalogue. Le serveur transmet
/// Marque / Prix / NumeroPiece en plus du SKU.
/// </summary>
public sealed class PieceCandidateDto
{
    /// <summary>Pas d'élargissement : ligne exacte.</summary>
    public const string ElargissementAucun = "aucun";

    /// <summary>Après avoir levé le côté.</summary>
    public const string ElargissementCote = "cote";

    /// <summary>Année voisine : à valider à la main.</summary>
    public const string ElargissementAnnee = "annee";

    /// <summary>D'où vient l'enregistrement.</summary>
    public string Source { get; set; } = "";

    /// <summary>
    /// This is also the display fallback for NumeroLabel when NumeroPiece is null or blank.
    /// </summary>
    public string Sku { get; set; } = "";

    public string Nom { get; set; } = "";

    /// <summary>Devise de <see cref="Prix"/>.</summary>
    public string Devise { get; set; } = "CAD";

    /// <summary>
    /// Marque du FABRICANT de la pièce. Distinct de <see cref="Source"/>, qui décrit en
    /// revanche d'où vient l'enregistrement.
    /// </summary>
    public string? Marque { get; set; }

    /// <summary>Numéro de pièce fabricant.</summary>
    public string? NumeroPiece { get; set; }

    /// <summary>Prix connu, dans <see cref="Devise"/>. Absent tant que le catalogue n'en a pas.</summary>
    public decimal? Prix { get; set; }

    public string? PanelCode { get; set; }
    /// <summary>
    /// CoteLabel matches "gauche", "droite" and "paire" exactly and case-sensitively. Null or any
    /// other value shows as a dash.
    /// </summary>
    public string? Cote { get; set; }
    public string? Position { get; set; }
    public string? Url { get; set; }
    public string? ReleveLe { get; set; }
    public bool CorrespondanceExacte { get; set; }

    /// <summary>Fiche trouvée sans côté fiable : ne pas retenir comme choix automatique.</summary>
    public bool CoteIncertain { get; set; }

    /// <summary>
    /// Niveau d'élargissement de la compatibilité, en chaîne : <c>"aucun"</c>,
    /// <c>"cote"</c> ou <c>"annee"</c>.
    /// Comparer avec <c>StringComparison.OrdinalIgnoreCase</c>.
    /// </summary>
    public string Elargissement { get; set; } = ElargissementAucun;

    /// <summary>
    /// Vrai si l'accord repose sur une année VOISINE, faute de fiche pour
    /// l'année exacte.
    /// </summary>
    public bool AnneeVoisine =>
        string.Equals(Elargissement, ElargissementAnnee, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// NatureLabel matches only these exact lowercase values. Any other casing, an unknown value or
    /// null gives an empty label, unlike Elargissement, which is compared ignoring case.
    /// </summary>
    public string? Nature { get; set; }

    /// <summary>Libellé d'affichage du <see cref="Nature"/>.</summary>
    public string NatureLabel => Nature switch
    {
        "panneau" => "Tôlerie",
        "renfort" => "Renfort",
        "garniture" => "Garniture",
        "quincaillerie" => "Quincaillerie",
        _ => ""
    };

    /// <summary>Prix prêt à afficher (« 123,45 CAD »). « prix inconnu » si absent.</summary>
    public string PrixLabel =>
        Prix.HasValue ? $"{Prix:N2} {Devise}" : "prix inconnu";

    /// <summary>Marque du fabricant prête à afficher ; « — » si absente.</summary>
    public string MarqueLabel => string.IsNullOrWhiteSpace(Marque) ? "—" : Marque!;

    /// <summary>
    /// Référence fabricant à afficher — on retombe sur le SKU quand le numéro fabricant
    /// n'est pas connu.
    /// </summary>
    public string NumeroLabel =>
        !string.IsNullOrWhiteSpace(NumeroPiece) ? NumeroPiece! : Sku;

    /// <summary>Côté lisible : Gauche / Droite / Paire / —.</summary>
    public string CoteLabel => Cote switch
    {
        "gauche" => "Gauche",
        "droite" => "Droite",
        "paire" => "Paire",
        _ => "—"
    };

    /// <summary>
    /// Drapeau d'avertissement à afficher, ou vide s'il n'y a rien à signaler.
    /// </summary>
    public string FiabiliteLabel
    {
        get
        {
            // The side check comes first so that a candidate with both an uncertain side and a
            // neighbouring year gets the combined flag. Testing AnneeVoisine first would drop the
            // side warning.
            if (CoteIncertain)
                return AnneeVoisine ? "⚠ côté et année" : "⚠ côté à vérifier";
            // Empty means nothing to flag. A year-only match still gets its own warning even when
            // the side is certain.
            return AnneeVoisine ? "⚠ année voisine" : "";
        }
    }

    /// <summary>
    /// Détail du drapeau, pour l'expliquer sans que l'opérateur ait à le deviner
    /// sur l'icône seule. Vide s'il n'y a rien à signaler.
    /// </summary>
    public string FiabiliteDetail
    {
        get
        {
            // Same order and same four cases as FiabiliteLabel, so the detail text always matches
            // the flag shown; change both together.
            if (CoteIncertain)
                return AnneeVoisine
                    ? "Le fournisseur ne confirme pas le côté de cette pièce, et aucune pièce n'existe pour l'année exacte : celle-ci vient d'une année voisine (± 2 ans). Vérifier le côté ET la compatibilité avant de commander."
                    : "Le fournisseur ne confirme pas le côté : rien ne garantit que cette pièce va du bon bord. À vérifier avant de commander.";
            if (AnneeVoisine)
                return "Aucune pièce pour l'année exacte : celle-ci vient d'une année voisine (± 2 ans) de la même génération. Vérifier la compatibilité avant de commander.";
            return "";
        }
    }
}

public sealed class PartsSearchResultDto
{
    /// <summary>
    /// Starts as an empty list so a response without the field needs no null check. An explicit
    /// JSON null still replaces it with null.
    /// </summary>
    public List<PieceCandidateDto> Pieces { get; set; } = new();
    public int Total { get; set; }

    /// <summary>Vrai si le catalogue local a pu servir la requête.</summary>
    public bool CatalogueDisponible { get; set; }

    public string? Avertissement { get; set; }

    public string? Message { get; set; }
}

/// <summary>Résultat du décodage d'un VIN.</summary>
public sealed class VinInfoDto
{
    public string Vin { get; set; } = "";
    public string? Marque { get; set; }
    public string? Modele { get; set; }
    public int? Annee { get; set; }
    public string? Finition { get; set; }
    public string? Carrosserie { get; set; }
    public string? Erreur { get; set; }

    /// <summary>Vrai si le VIN a été décodé avec au moins une information utile.</summary>
    public bool EstValide => Erreur == null && (Marque != null || Modele != null);
}

public sealed class CatalogStatusDto
{
    public bool Disponible { get; set; }
    public string? Chemin { get; set; }
    public long TailleOctets { get; set; }
    public DateTime? ModifieLe { get; set; }
    public int Marques { get; set; }
    public int Modeles { get; set; }
    public int AnneeModeles { get; set; }
    public int Pieces { get; set; }
    public int Compatibilites { get; set; }

    /// <summary>Sous-total des pièces par panneau.</summary>
    public Dictionary<string, int> ParPanneau { get; set; } = new();

    /// <summary>Sous-total des fiches par source de catalogue.</summary>
    public Dictionary<string, int> ParSource { get; set; } = new();

    /// <summary>
    /// When the catalogue is not available the counts are ignored and only the fixed message is
    /// shown. The N0 format follows the current culture, so 12345 pieces shows with that culture's
    /// group separator and no decimals.
    /// </summary>
    public string Resume => Disponible
        ? $"{Pieces:N0} pièces · {Marques:N0} marques · {Modeles:N0} modèles · {AnneeModeles:N0} année-modèles"
        : "Catalogue de pièces non installé";
}

/// <summary>Pièce retenue pour une ligne — rien n'est commandé automatiquement.</summary>
public sealed class AttachPartDto
{
    public string? PartNumber { get; set; }
    public string? Brand { get; set; }
    public string? Description { get; set; }
    public decimal? UnitPrice { get; set; }
    /// <summary>
    /// Quantity defaults to one and IsAftermarket to true. A caller that sets neither sends a
    /// single aftermarket part, so an OEM part must set IsAftermarket to false explicitly.
    /// </summary>
    public int Quantity { get; set; } = 1;
    public bool IsAftermarket { get; set; } = true;
    public bool IsUsed { get; set; }
}

/// <summary>
/// Contrat d'import CSV : un seul champ texte (« csvContent » une fois sérialisé).
/// </summary>
public sealed record CsvImportPayload(string CsvContent);

/// <summary>
/// Résultat d'un import de masse : nombre de lignes importées, ignorées, et la liste
/// des erreurs.
/// </summary>
public sealed record BulkImportResult(int Imported, int Skipped, List<string> Errors);

/// <summary>
/// Dernière facture d'un client pour le tenant courant.
/// </summary>
public sealed record CustomerLastActivityDto(Guid CustomerId, DateTime? LastInvoiceDate);

/// <summary>
/// Dernière facture fournisseur d'un fournisseur pour le tenant courant. Distinct de
/// <see cref="CustomerLastActivityDto"/> : ici c'est une facture d'achat, pas une
/// facture client.
/// </summary>
public sealed record VendorLastActivityDto(Guid VendorId, DateTime? LastBillDate);
