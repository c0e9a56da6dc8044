namespace CyreNex.Shared.Dtos.EmailScans;

/// <summary>Boîte IMAP scannée pour l'import des factures fournisseurs (entité EmailScanAccount côté serveur).</summary>
public sealed class EmailScanAccountDto
{
    public Guid? Id { get; set; }
    public string AccountLabel { get; set; } = "";
    public string ImapHost { get; set; } = "";
    public int ImapPort { get; set; } = 993;
    public bool UseSsl { get; set; } = true;
    public string Username { get; set; } = "";
    public string MailboxFolder { get; set; } = "INBOX";
    public int LookbackDays { get; set; }
    public int MaxMessagesPerRun { get; set; }
    public bool IsActive { get; set; }
}
