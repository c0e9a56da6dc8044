namespace CyreNex.Tenant.Domain.Entities;

// ---------------------------------------------------------------------------
// Garderie en milieu familial (RSG) : enfants inscrits et présences quotidiennes.
// ---------------------------------------------------------------------------
public sealed class DaycareChild
{
    public Guid Id { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public DateTime BirthDate { get; set; }
    /// <summary>Parent payeur : un client (Customer), requis à l'inscription.</summary>
    public Guid? ParentCustomerId { get; set; }
    public string? ParentName { get; set; }
    /// <summary>NAS du parent payeur, requis pour le Relevé 24.</summary>
    public string? ParentSin { get; set; }
    public decimal DailyRate { get; set; }
    /// <summary>Place à contribution réduite : non déductible, hors du Relevé 24.</summary>
    public bool Subsidized { get; set; }
    public bool ExcludedFromSubsidy { get; set; }
    public string? BirthCertificateNumber { get; set; }
    public string? Allergies { get; set; }
    public string? MedicalConditions { get; set; }

    public string DisplayName => $"{FirstName} {LastName}".Trim();
}

/// <summary>Présence d'un enfant pour une date : arrivée et départ, ou motif d'absence.</summary>
public sealed class DaycareAttendance
{
    public Guid Id { get; set; }
    public Guid ChildId { get; set; }
    public string DisplayName { get; set; } = "";
    public DateTime Date { get; set; }
    public TimeSpan? TimeIn { get; set; }
    public TimeSpan? TimeOut { get; set; }
    public bool HasMeal { get; set; }
    public string? AbsenceReason { get; set; }
}
