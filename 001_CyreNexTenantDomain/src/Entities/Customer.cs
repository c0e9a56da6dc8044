namespace CyreNex.Tenant.Domain.Entities;

public sealed class Customer : Party
{
    public string? ContactName { get; set; }
    public string? AddressLine1 { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string Currency { get; set; } = "CAD";
    public int PaymentTermsDays { get; set; } = 30;
    public string? Notes { get; set; }
    /// <summary>Solde des factures échues et impayées, calculé par le serveur.</summary>
    public decimal Overdue { get; set; }
    public decimal CreditLimit { get; set; }
    /// <summary>Cote de crédit saisie (« Bon risque », « Contentieux »…) ; vide, la fiche la calcule.</summary>
    public string? CreditStatus { get; set; }
    public List<CreditRefund> CreditNotes { get; set; } = new();
    /// <summary>Opérateur du cellulaire (Mobile), pour la passerelle courriel→texto.</summary>
    public SmsCarrier SmsCarrier { get; set; }
    /// <summary>Le client a demandé à ne plus recevoir de textos.</summary>
    public bool SmsOptOut { get; set; }
}
