namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Réglages de l'entreprise connus de l'application.</summary>
public sealed class TenantSettings
{
    public static TenantSettings Current { get; set; } = new();

    /// <summary>Les factures créées automatiquement attendent une approbation (brouillon) au lieu de partir.</summary>
    public bool RequireAutoInvoiceApproval { get; set; }
}
