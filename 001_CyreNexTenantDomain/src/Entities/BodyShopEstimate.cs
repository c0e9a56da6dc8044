namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Estimation carrosserie : photos → postes d'opération issus de l'analyse IA ou
/// composés à la main → devis (spec 3.A / ADR-0042).
/// </summary>
public sealed class BodyShopEstimate
{
    public Guid Id { get; set; }
    /// <summary>Numéro interne : prefix de BodyShopSettings + séquence ({Prefix}-{seq:0000}).</summary>
    public string EstimateNumber { get; set; } = "";
    public Guid? CustomerId { get; set; }
    public Customer? Customer { get; set; }

    // ---- Véhicule / sinistre ----
    public string? InsurerName { get; set; }
    public string? ClaimNumber { get; set; }
    public string? PolicyNumber { get; set; }
    public decimal? Deductible { get; set; }
    public string? Vin { get; set; }
    public int VehicleYear { get; set; }
    public string VehicleMake { get; set; } = "";
    public string VehicleModel { get; set; } = "";
    public string? VehicleTrim { get; set; }
    public string? VehicleColor { get; set; }
    /// <summary>Code couleur peinture fabricant.</summary>
    public string? PaintCode { get; set; }
    public int? OdometerKm { get; set; }

    public BodyEstimateStatus Status { get; set; } = BodyEstimateStatus.Draft;

    // ---- Taux appliqués au devis (copiés depuis BodyShopSettings à la création, modifiables) ----
    public decimal BodyLaborRate { get; set; }
    public decimal PaintLaborRate { get; set; }
    public decimal MechanicalLaborRate { get; set; }
    public decimal FrameLaborRate { get; set; }
    public decimal PaintMaterialsRatePerHour { get; set; }
    /// <summary>
    /// This is a percentage, not a fraction: 25 means 25 %. Parts costing 200 become 250.
    /// </summary>
    public decimal PartsMarkupPercent { get; set; }

    // ---- Totaux dérivés ----
    public decimal TotalLaborHours { get; set; }
    public decimal TotalLaborCost { get; set; }
    public decimal TotalPartsCost { get; set; }
    public decimal TotalPaintMaterials { get; set; }
    public decimal Subtotal { get; set; }
    /// <summary>
    /// GST and QST are stored separately, and Total is meant to be Subtotal plus both taxes.
    /// </summary>
    public decimal TaxGst { get; set; }
    public decimal TaxQst { get; set; }
    public decimal Total { get; set; }

    // ---- Analyse IA ----
    public string? AiModel { get; set; }
    public DateTime? AiAnalyzedAtUtc { get; set; }
    /// <summary>JSON brut renvoyé par le modèle, conservé pour audit.</summary>
    public string? AiRawResponse { get; set; }
    public string? AiSummary { get; set; }
    public int? AiConfidencePercent { get; set; }
    /// <summary>Drapeaux d'attention séparés par "|".</summary>
    public string? AiWarnings { get; set; }
    public bool RequiresTeardownInspection { get; set; }

    public string? Notes { get; set; }
    public string? CreatedByEmail { get; set; }
    public string? ReviewedByEmail { get; set; }
    public DateTime? ReviewedAtUtc { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>Devis client (Quote) généré depuis cette estimation, null tant qu'on ne l'a pas fait.</summary>
    public Guid? QuoteId { get; set; }

    public List<EstimatePhoto> Photos { get; set; } = new();
    public List<EstimateLine> Lines { get; set; } = new();
}

/// <summary>Photo d'un véhicule pour une estimation.</summary>
public sealed class EstimatePhoto
{
    public Guid Id { get; set; }
    public Guid EstimateId { get; set; }
    public BodyShopEstimate Estimate { get; set; } = null!;

    public string FileName { get; set; } = "";
    /// <summary>Chemin de stockage relatif de la photo.</summary>
    public string StoragePath { get; set; } = "";
    public string MediaType { get; set; } = "image/jpeg";
    public long SizeBytes { get; set; }
    /// <summary>SHA-256 du fichier original pour détecter un upload doublon.</summary>
    public string? Sha256 { get; set; }
    public PhotoView View { get; set; } = PhotoView.Other;
    public bool IsInterior { get; set; }
    /// <summary>
    /// SortOrder sets the display order of photos within an estimate.
    /// </summary>
    public int SortOrder { get; set; }

    /// <summary>Description concise renvoyée par l'IA pour cette photo.</summary>
    public string? AiObservations { get; set; }
    public DateTime UploadedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>Ligne du devis/estimation : un remplacement, une réparation ou une peinture.</summary>
public sealed class EstimateLine
{
    public Guid Id { get; set; }
    public Guid EstimateId { get; set; }
    public BodyShopEstimate Estimate { get; set; } = null!;
    public int SortOrder { get; set; }

    public string PanelCode { get; set; } = "";
    public string Description { get; set; } = "";
    public DamageSeverity Severity { get; set; } = DamageSeverity.Minor;
    public BodyOperationType Operation { get; set; }

    public decimal LaborHours { get; set; }
    /// <summary>Taux horaire appliqué (copie du BodyShopSettings du moment).</summary>
    public decimal LaborRate { get; set; }
    public decimal LaborCost { get; set; }

    public string? PartNumber { get; set; }
    /// <summary>Fabricant / marque de la pièce.</summary>
    public string? PartBrand { get; set; }
    public string? PartDescription { get; set; }
    /// <summary>Quantité posée séparément du prix unitaire.</summary>
    public int PartQuantity { get; set; } = 1;
    public decimal? PartUnitPrice { get; set; }
    /// <summary>
    /// PartsCost is PartQuantity × PartUnitPrice, with the markup applied. Example: 2 × 100 at 25 %
    /// gives 250.
    /// </summary>
    public decimal PartsCost { get; set; }
    public bool IsAftermarketPart { get; set; }
    /// <summary>Pièce d'occasion.</summary>
    public bool IsUsedPart { get; set; }

    /// <summary>Heures de peinture comptabilisées pour ce poste (taux séparé).</summary>
    public decimal PaintHours { get; set; }
    /// <summary>
    /// At the default of 42 per hour, 1.5 paint hours gives 63 for paint materials.
    /// </summary>
    public decimal PaintMaterialsCost { get; set; }

    public decimal LineTotal { get; set; }

    public EstimateLineSource Source { get; set; } = EstimateLineSource.Ai;
    public int? AiConfidencePercent { get; set; }
    public string? AiRationale { get; set; }
    public bool IsReviewed { get; set; }
    /// <summary>
    /// An excluded line stays on the estimate but is meant to be left out of the totals.
    /// </summary>
    public bool IsExcluded { get; set; }
    public string? Notes { get; set; }
}
