/*
 * Stores an employee's commission for one period, alongside the period's appointment count,
 * service revenue and tips, and a paid flag.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Commission d'un(e) employé(e) du salon sur une période, telle qu'enregistrée.</summary>
public sealed class SalonCommission
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public int AppointmentCount { get; set; }
    public decimal ServicesRevenue { get; set; }
    public decimal TipsTotal { get; set; }
    public decimal CommissionAmount { get; set; }
    public bool IsPaid { get; set; }
}
