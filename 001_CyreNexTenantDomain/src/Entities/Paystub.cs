/*
 * Records one pay stub for an employee, keyed by EmployeeId with an optional loaded Employee,
 * holding gross pay, total deductions and net pay as stored amounts.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Bulletin de paie d'un employé du module Paie.</summary>
public sealed class Paystub
{
    public Guid Id { get; set; }
    public string? PaystubNumber { get; set; }
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public DateTime PayDate { get; set; }
    public decimal GrossPay { get; set; }
    public decimal TotalDeductions { get; set; }
    public decimal NetPay { get; set; }
}
