/*
 * Declares the clinic's patient, billable act code and visit records as plain data classes; a
 * visit refers to its patient and professional by id and keeps copies of their names alongside.
 */
namespace CyreNex.Tenant.Domain.Entities;

// ---------------------------------------------------------------------------
// Clinique médicale : patients (liés à un client), codes d'actes et visites.
// ---------------------------------------------------------------------------
public sealed class MedicalPatient
{
    public Guid Id { get; set; }
    /// <summary>Nom du client lié (fiche Customer), repris par le serveur.</summary>
    public string FullName { get; set; } = "";
    public string? RamqNumber { get; set; }
    /// <summary>
    /// Date-only values, so no time of day or time zone applies.
    /// </summary>
    public DateOnly? RamqExpiryDate { get; set; }
    public DateOnly? BirthDate { get; set; }
    public string? Sex { get; set; }
    public string? PrimaryDoctorName { get; set; }
}

public sealed class MedicalActCode
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Specialty { get; set; }
    /// <summary>
    /// Nullable: an act may carry no RAMQ rate, no private insurance rate, or neither.
    /// </summary>
    public decimal? RamqRate { get; set; }
    public decimal? PrivateInsuranceRate { get; set; }
    public int? DefaultDurationMinutes { get; set; }
}

public sealed class MedicalVisit
{
    public Guid Id { get; set; }
    public string VisitNumber { get; set; } = "";
    public DateOnly VisitDate { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = "";
    public Guid ProfessionalId { get; set; }
    public string ProfessionalName { get; set; } = "";
    /// <summary>
    /// New visits start Scheduled and are billed to the patient until these are set otherwise.
    /// </summary>
    public MedicalVisitStatus Status { get; set; } = MedicalVisitStatus.Scheduled;
    public MedicalPayerType PayerKind { get; set; } = MedicalPayerType.Patient;
    public string? ChiefComplaint { get; set; }
    public decimal TotalAmount { get; set; }
    /// <summary>Part reçue du payeur (RAMQ, assureur, CNESST, SAAQ).</summary>
    public decimal PaidByPayer { get; set; }
    /// <summary>
    /// Holds the patient's own share, kept apart from the payer's share of TotalAmount.
    /// </summary>
    public decimal PaidByPatient { get; set; }
}
