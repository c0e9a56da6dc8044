using System.ComponentModel.DataAnnotations;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Record of Employment (RoE) — Service Canada's form that an employer has to
/// submit within 5 calendar days of an employee's separation. Covers the e-filing portion of
/// the separation workflow. The Service Canada e-filing xml is structured (Section A
/// employer, Section B employee, Section C separation reason, Section D insurable
/// earnings/contributions); this entity stores the user-editable fields and a separate
/// <see cref="Periods"/> collection for the up-to-18 pay periods Section D needs.
///
/// Quebec-only RL-2 + CSST + CNESST + Revenu Québec remittance is intentionally NOT in this
/// phase. This entity covers the federal/ROC RoE only.
/// </summary>
public sealed class RecordOfEmployment
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// Navigation to the employee. EmployeeId is the stored key, so this can be null when the
    /// employee row was not loaded.
    /// </summary>
    public PayrollEmployee? Employee { get; set; }

    /// <summary>Draft / Ready / Transmitted / Cancelled.</summary>
    public RoeStatus Status { get; set; }

    /// <summary>
    /// Service Canada pay period code. "Q" (weekly), "B" (biweekly), "M" (semimonthly),
    /// "F" (monthly), "T" (four-week). Drives Section B(d).
    /// </summary>
    public RoePayPeriodType PayPeriodType { get; set; }

    /// <summary>
    /// Section C reason code: "A" Shortage of Work / End of Contract, "B" Strike or Lockout,
    /// "D" Illness or Injury, "E" Quit, "F" Maternity / Parental, "G" Retirement, "H" Work Sharing,
    /// "J" Apprentice on Wave-Off, "K" Other Than Label.
    /// </summary>
    public string ReasonCode { get; set; } = "";

    /// <summary>
    /// Section C expected-recall status. Defaults to "NotReturning".
    /// </summary>
    public string RecallKind { get; set; } = "NotReturning";

    /// <summary>Section A.1 'who completes the form' contact.</summary>
    public string ContactName { get; set; } = "";
    public string ContactPhone { get; set; } = "";

    /// <summary>"F" French or "E" English for printed output.</summary>
    public string Language { get; set; } = "F";

    /// <summary>
    /// These dates are plain DateTime values with no time-zone marker, unlike the *Utc fields
    /// below. Nothing here checks that FirstDayWorked comes before LastDayPaid.
    /// </summary>
    public DateTime FirstDayWorked { get; set; }
    public DateTime LastDayPaid { get; set; }
    public DateTime FinalPayPeriodEnd { get; set; }
    /// <summary>
    /// Nullable because an employee who is not returning has no recall date. Nothing here ties it
    /// to RecallKind.
    /// </summary>
    public DateTime? ExpectedRecallDate { get; set; }

    public string? Occupation { get; set; }

    /// <summary>Section D.1 — total insurable hours across the entry's periods.</summary>
    public decimal InsurableHours { get; set; }
    /// <summary>Section D.1 — total insurable earnings across the entry's periods.</summary>
    public decimal InsurableEarnings { get; set; }
    /// <summary>Section D.2 — vacation accrual paid on separation (basic). Defaults to 0.</summary>
    public decimal VacationPayOnSeparation { get; set; }
    /// <summary>Section D.3 — other monies (exceptional wages, severance to be REPORTED separately when > 2 weeks).</summary>
    public decimal OtherSeparationMonies { get; set; }

    public string? Comments { get; set; }

    /// <summary>Service Canada's 5-calendar-day filing deadline.</summary>
    public DateTime DueDate { get; set; }

    /// <summary>
    /// Set when the form has been delivered to Service Canada's e-filing service. The string is
    /// the ESDC-issued submission serial.
    /// </summary>
    public string? ServiceCanadaSerial { get; set; }
    /// <summary>
    /// Stays null until something sets it. Nothing here requires it to be set together with
    /// ServiceCanadaSerial.
    /// </summary>
    public DateTime? TransmittedAtUtc { get; set; }
    public string? CreatedByEmail { get; set; }
    /// <summary>
    /// Stamped when the object is constructed. A value loaded from storage replaces it.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Starts as an empty list so callers can add periods without a null check. The 18-period limit
    /// is not enforced here.
    /// </summary>
    public List<RecordOfEmploymentPeriod> Periods { get; set; } = new();
}

/// <summary>
/// One pay period's worth of Section D insurable earnings. Service Canada
/// allows up to 18 (Section D is "PP1"–"PP18").
/// </summary>
public sealed class RecordOfEmploymentPeriod
{
    public Guid Id { get; set; }
    public Guid RecordOfEmploymentId { get; set; }
    public RecordOfEmployment? RecordOfEmployment { get; set; }
    /// <summary>
    /// The 1..18 range is a convention only. Any int is accepted and nothing here checks for
    /// duplicate indexes.
    /// </summary>
    public int PeriodIndex { get; set; }            // 1..18
    public DateTime PeriodEnd { get; set; }
    /// <summary>
    /// These are per-period figures. The parent's InsurableEarnings and InsurableHours totals are
    /// stored separately, and nothing here keeps them equal to the sum of the periods.
    /// </summary>
    public decimal InsurableEarnings { get; set; }
    public decimal InsurableHours { get; set; }
}

/// <summary>
/// Co-tenant on a real-estate lease, for leases with multiple co-tenants on the
/// same form. Child of <see cref="RealEstateLease"/>.
/// </summary>
public sealed class RealEstateLeaseCoTenant
{
    public Guid Id { get; set; }
    public Guid LeaseId { get; set; }
    /// <summary>
    /// Navigation to the lease. LeaseId is the stored key, so this can be null when the lease was
    /// not loaded.
    /// </summary>
    public RealEstateLease? Lease { get; set; }

    /// <summary>
    /// Names default to "" rather than null, so a co-tenant saved without names has empty strings.
    /// </summary>
    public string LastName { get; set; } = "";
    public string FirstName { get; set; } = "";

    /// <summary>
    /// Address parts are all optional and are stored independently, so a partial address is
    /// possible.
    /// </summary>
    public string? AddressLine1 { get; set; }
    public string? City { get; set; }
    public string? Province { get; set; }
    public string? PostalCode { get; set; }
}
