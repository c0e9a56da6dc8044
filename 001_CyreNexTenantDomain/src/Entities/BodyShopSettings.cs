namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Taux horaires de référence de l'atelier (spec 3.A / ADR-0042), par type de main-d'oeuvre.
/// Les estimations en copient les taux au moment de la création.</summary>
public sealed class BodyShopSettings
{
    public Guid Id { get; set; }
    public decimal BodyLaborRate { get; set; } = 95m;      // carrosserie
    public decimal PaintLaborRate { get; set; } = 95m;     // peinture
    public decimal MechanicalLaborRate { get; set; } = 110m; // mécanique
    public decimal FrameLaborRate { get; set; } = 120m;    // châssis
    /// <summary>Matériaux de peinture et produits, facturés à l'heure.</summary>
    public decimal PaintMaterialsRatePerHour { get; set; } = 42m;
    /// <summary>Marge ajoutée sur le coût d'achat des pièces.</summary>
    public decimal PartsMarkupPercent { get; set; } = 25m;
    /// <summary>
    /// This is the default vision model used for the analysis.
    /// </summary>
    public string PreferredAiModel { get; set; } = "gemma4:26b";
    /// <summary>Numérotation des estimations (prefix + '-' + compteur à 4 chiffres :"EST-0001", "EST-0002").</summary>
    public string EstimateNumberPrefix { get; set; } = "EST";
    /// <summary>
    /// Each estimate number consumes the current value and then increments it. Two creations
    /// running at the same time could read the same value.
    /// </summary>
    public int NextEstimateSequence { get; set; } = 1;
    /// <summary>Frais divers forfaitaires sur toute l'estimation. 0 = exclus.</summary>
    public decimal ShopSuppliesFlat { get; set; }
    /// <summary>Utilise un modèle de vision local.</summary>
    public bool UseLocalVisionModel { get; set; }
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
