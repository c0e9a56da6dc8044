using System.ComponentModel.DataAnnotations;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Per-company SMS settings; the limits here are plain values, and nothing in this class enforces
/// them.
/// </summary>
public sealed class SmsConfig
{
    public Guid Id { get; set; }

    /// <summary>Gateway utilisée pour envoyer les SMS.</summary>
    public SmsProvider Provider { get; set; } = SmsProvider.EmailGateway;

    /// <summary>Préfixe ajouté devant la liste (ex: "Code: 123456"). Peut être vide.</summary>
    public string Prefix { get; set; }

    /// <summary>true = retirer les accents (SMS 7-bit), false = conserver accents (encodage UCS-2, compter les caractères).</summary>
    public bool StripAccents { get; set; }

    /// <summary>Quota quotidien par utilisateur. 0 = illimité.</summary>
    public int DailyLimit { get; set; } = 100;

    /// <summary>Nombre max de destinataires par envoi.</summary>
    public int MaxRecipientsPerBatch { get; set; } = 50;

    /// <summary>Longueur maximale du message (après sanitation, avant envoi).</summary>
    public int MaxBodyLength { get; set; } = 140;

    /// <summary>DID VoIP.ms.</summary>
    public string? VoipMsDid { get; set; }

    /// <summary>Email de l'admin qui a fait la dernière modif (audit).</summary>
    public string? UpdatedByEmail { get; set; }
    /// <summary>
    /// Defaults to the moment the object is built, so it must be reassigned on each edit to stay
    /// true.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
