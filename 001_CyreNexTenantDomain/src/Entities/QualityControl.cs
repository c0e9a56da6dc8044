/*
 * Models quality control: inspections record sample size, defect count, acceptance number and a
 * result; non-conformities can point to an inspection, manufacturing order, product or vendor; and
 * each non-conformity owns its corrective actions. Statuses start as open or in progress, and
 * closing or verifying is recorded in nullable timestamps.
 */
namespace CyreNex.Tenant.Domain.Entities;

// Brique 13 : contrôle qualité (plan d'échantillonnage) + NC/CAPA.

public sealed class QualityInspection
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public InspectionKind Kind { get; set; } = InspectionKind.EnCours;
    public Guid? ManufacturingOrderId { get; set; }
    public Guid? WorkOrderId { get; set; }
    public Guid? ProductId { get; set; }
    public DateTime InspectedAtUtc { get; set; } = DateTime.UtcNow;
    public string InspectorName { get; set; } = "";
    public int SampleSize { get; set; }
    public int DefectCount { get; set; }
    /// <summary>
    /// In acceptance sampling, a lot passes when defects are at most this number: with 50 samples
    /// and an acceptance number of 2, 2 defects pass and 3 fail. Result is stored separately and is
    /// not derived from these counts here.
    /// </summary>
    public int AcceptanceNumber { get; set; }
    public InspectionResult Result { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class NonConformity
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public Guid? InspectionId { get; set; }
    public Guid? ManufacturingOrderId { get; set; }
    public Guid? ProductId { get; set; }
    /// <summary>Fournisseur fautif (NC d'achat, brique 13).</summary>
    public Guid? VendorId { get; set; }
    public string Description { get; set; } = "";
    public NonConformitySeverity Severity { get; set; }
    public NonConformityStatus Status { get; set; } = NonConformityStatus.Ouverte;
    public string? RootCause { get; set; }
    public DateTime DetectedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ClosedAtUtc { get; set; }
    public string? ClosedByEmail { get; set; }
    public ICollection<CorrectiveAction> Actions { get; set; } = new List<CorrectiveAction>();
}

public sealed class CorrectiveAction
{
    public Guid Id { get; set; }
    public Guid NonConformityId { get; set; }
    public NonConformity NonConformity { get; set; } = null!;
    public string Description { get; set; } = "";
    public string OwnerName { get; set; } = "";
    /// <summary>
    /// Defaults to 14 days after the local date at construction, with no time part.
    /// </summary>
    public DateTime DueDate { get; set; } = DateTime.Today.AddDays(14);
    /// <summary>
    /// Separates preventive actions from corrective ones within the same Actions collection of a
    /// non-conformity.
    /// </summary>
    public bool Preventive { get; set; }
    public CorrectiveActionStatus Status { get; set; } = CorrectiveActionStatus.EnCours;
    public DateTime? CompletedAtUtc { get; set; }
    public DateTime? VerifiedAtUtc { get; set; }
    public string? VerificationNotes { get; set; }
}
