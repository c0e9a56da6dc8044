/*
 * Holds a payroll employee's identity, hire date, hourly rate and pay frequency as settable
 * properties; the only computed member joins the two names.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Employé du module Paie (fiche simple : identité, taux horaire, fréquence de paie).</summary>
public sealed class Employee
{
    public Guid Id { get; set; }
    public string? EmployeeNumber { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    /// <summary>
    /// Trim drops the joining space when either name is empty, e.g. "Ana" and "" give "Ana".
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim();
    public string? Email { get; set; }
    public string? JobTitle { get; set; }
    public string? Country { get; set; }
    public DateTime HireDate { get; set; }
    public decimal HourlyRate { get; set; }
    public string? PaymentFrequency { get; set; }
    public bool IsActive { get; set; } = true;
}
