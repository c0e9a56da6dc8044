using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Compte courriel lu par Forgeron.IA pour créer des tickets de support à partir de courriels entrants.
/// Le mot de passe IMAP est conservé chiffré. Le compte peut être scanné manuellement ou périodiquement.
/// </summary>
public sealed class EmailScanAccount
{
    /// <summary>
    /// IMAP account read to create tickets; the password is stored only in its encrypted form.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string ImapHost { get; set; } = "";
    /// <summary>
    /// 993 is the standard IMAPS port and pairs with ImapUseSsl defaulting to true.
    /// </summary>
    public int ImapPort { get; set; } = 993;
    public bool ImapUseSsl { get; set; } = true;
    public string Username { get; set; } = "";
    public string EncryptedPassword { get; set; } = "";
    public string FolderName { get; set; } = "INBOX";
    public bool MarkAsReadAfterImport { get; set; } = true;
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// LastScanUtc, LastScanCount and LastScanError describe only the latest scan; a null error
    /// does not prove any scan has run.
    /// </summary>
    public DateTime? LastScanUtc { get; set; }
    public int? LastScanCount { get; set; }
    /// <summary>
    /// Kept nullable, unlike the string fields above, so that no error means null rather than an
    /// empty string.
    /// </summary>
    public string LastScanError { get; set; }

    /// <summary>
    /// Mots-clés à filtrer dans le corps du message. Si défini, seuls les courriels
    /// contenant au moins un des mots-clés sont traités par Forgeron.IA (les autres
    /// sont ignorés sans créer de ticket).
    /// </summary>
    public string KeywordsFilter { get; set; }

    /// <summary>
    /// Déplacer le courriel vers ProcessedFolderName après traitement (au lieu ou
    /// en plus de MarkAsReadAfterImport). Évite de retraiter les mêmes courriels.
    /// </summary>
    public bool MoveToProcessedFolder { get; set; } = false;

    /// <summary>
    /// Dossier IMAP de destination si MoveToProcessedFolder est activé.
    /// Ex: "Processed", "Archive/Forgeron", "INBOX/Traités".
    /// </summary>
    public string ProcessedFolderName { get; set; }
}
