namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Billet de service (intervention chez un client), assigné à un employé ou à une adresse courriel.</summary>
public sealed class ServiceTicket
{
    public Guid Id { get; set; }
    public string TicketNumber { get; set; } = "";
    public string Title { get; set; } = "";
    public Customer? Customer { get; set; }
    public Employee? AssignedEmployee { get; set; }
    public string? AssigneeEmail { get; set; }
    public ServiceTicketPriority Priority { get; set; } = ServiceTicketPriority.Normal;
    public DateTime? ScheduledDate { get; set; }
    public ServiceTicketStatus Status { get; set; }
}
