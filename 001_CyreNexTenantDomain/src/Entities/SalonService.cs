/*
 * Describes a bookable salon service with its code, category, duration, price and commission rate,
 * and an active flag that defaults to true.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed class SalonService
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Category { get; set; }
    public int DurationMinutes { get; set; }
    public decimal Price { get; set; }
    /// <summary>Commission de l'employé(e) sur ce service, en pourcentage (40 = 40 %).</summary>
    public decimal CommissionRate { get; set; }
    public bool IsActive { get; set; } = true;
}
