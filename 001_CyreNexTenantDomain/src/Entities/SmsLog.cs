namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Un texto envoyé (ou tenté) : chaque envoi et chaque réessai passent par ce journal.</summary>
public sealed class SmsLog
{
    public Guid Id { get; set; }
    public Guid? CustomerId { get; set; }
    public string ToNumber { get; set; } = "";
    public SmsCarrier Carrier { get; set; }
    public string Body { get; set; } = "";
    public SmsStatus Status { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>Nombre de remises à la passerelle (1 au premier envoi, +1 par réessai).</summary>
    public int Attempts { get; set; }
    public DateTime SentAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Vrai quand la dernière tentative n'a pas échoué.</summary>
    public bool Success => Status != SmsStatus.Failed;
}

/// <summary>Gabarit de texto réutilisable (variables {{customerName}}, {{invoiceNumber}}…).</summary>
public sealed class SmsTemplate
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Body { get; set; } = "";
}
