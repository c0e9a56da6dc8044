/*
 * Records one salon appointment: customer, employee and service by id with copied names, a UTC
 * start and duration, and the price, tip and total charged.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class SalonAppointment
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public Guid EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public Guid ServiceId { get; set; }
    public string? ServiceName { get; set; }
    public DateTime ScheduledStartUtc { get; set; }
    public int DurationMinutes { get; set; }
    public decimal Price { get; set; }
    public decimal Tip { get; set; }
    public decimal TotalCharged { get; set; }
    /// <summary>
    /// New appointments start Scheduled.
    /// </summary>
    public SalonAppointmentStatus Status { get; set; } = SalonAppointmentStatus.Scheduled;
    public string? Notes { get; set; }
}
