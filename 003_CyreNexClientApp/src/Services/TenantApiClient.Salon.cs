using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Salon / spa : rendez-vous, catalogue des services et commissions des employé(e)s.</summary>
public partial class TenantApiClient
{
    public Task<SalonAppointment> UpdateSalonAppointmentAsync(SalonAppointment a) =>
        SendTenantAsync<SalonAppointment>(HttpMethod.Put, $"salon/appointments/{a.Id}", a);

    public Task DeleteSalonAppointmentAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"salon/appointments/{id}");

    public Task DeleteSalonServiceAsync(Guid id) => SendTenantAsync<object?>(HttpMethod.Delete, $"salon/services/{id}");

    /// <summary>Commission de l'employé(e) sur ses rendez-vous terminés entre les deux instants (heure locale).</summary>
    public Task<SalonCommissionPreviewDto?> ComputeSalonCommissionAsync(Guid employeeId, DateTime from, DateTime to) =>
        GetTenantAsync<SalonCommissionPreviewDto>(FormattableString.Invariant(
            $"salon/commissions/preview?employeeId={employeeId}&from={from:yyyy-MM-ddTHH:mm:ss}&to={to:yyyy-MM-ddTHH:mm:ss}"));

    public Task<SalonCommission> RecordSalonCommissionAsync(SalonCommission c) =>
        SendTenantAsync<SalonCommission>(HttpMethod.Post, "salon/commissions", c);
}
