namespace CyreNex.Tenant.Domain.Entities;

/// <summary>One bank-detail record for a vendor. Account numbers live only as encrypted columns.
/// IsChange distinguishes an organic add-vendor record from a submitted change request.</summary>
public sealed class VendorBankDetails
{
    public Guid Id { get; set; }
    public Guid VendorId { get; set; }

    /// <summary>
    /// The three bank fields are stored only encrypted. Use Fingerprint to compare accounts without
    /// decrypting them.
    /// </summary>
    public string InstitutionEncrypted { get; set; } = "";
    public string TransitEncrypted { get; set; } = "";
    public string AccountEncrypted { get; set; } = "";
    /// <summary>Fingerprint over institution+transit+account.</summary>
    public string Fingerprint { get; set; } = "";
    /// <summary>Last 4 digits of the account number, kept in clear for screen-only display so a
    /// human can confirm at a glance which account the EFT will target.</summary>
    public string AccountLast4 { get; set; } = "";

    public BankChangeStatus Status { get; set; } = BankChangeStatus.Pending;
    /// <summary>
    /// IsCurrent marks the record in use. Nothing here limits a vendor to one current record.
    /// </summary>
    public bool IsCurrent { get; set; }
    public bool IsChange { get; set; }

    public string ProposedByEmail { get; set; } = "";
    public DateTime ProposedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Dual-control approval stamps.</summary>
    public string? Approver1Email { get; set; }
    /// <summary>
    /// Two approver stamps allow dual control. Nothing here prevents the same email from filling
    /// both slots or matching ProposedByEmail.
    /// </summary>
    public DateTime? Approver1AtUtc { get; set; }
    public string? Approver2Email { get; set; }
    public DateTime? Approver2AtUtc { get; set; }

    public DateTime? DecidedAtUtc { get; set; }
    public string? RejectReason { get; set; }
}
