namespace CyreNex.Tenant.Domain.Entities;

public sealed class SalonAppointment
{
}
