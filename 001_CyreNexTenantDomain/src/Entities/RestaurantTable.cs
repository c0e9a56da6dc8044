namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Table du plan de salle : code, section, places et état du service.</summary>
public sealed class RestaurantTable
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string? Zone { get; set; }
    public int Capacity { get; set; }
    public TableStatus Status { get; set; }
    public int? PartySize { get; set; }
    /// <summary>Faux une fois archivée (table supprimée qui a un historique de commandes).</summary>
    public bool IsActive { get; set; } = true;
}
