namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// A controlled, auditable backup of the tenant's database: a minimum viable operational
/// layer, not a replacement for managed-provider backups.
/// </summary>
public sealed class BackupRecord
{
    /// <summary>
    /// Each backup is tracked from start to purge.
    /// </summary>
    public Guid Id { get; set; }
    public string FileName { get; set; } = "";
    /// <summary>Path relative to the files root.</summary>
    public string StoragePath { get; set; } = "";
    public BackupKind Kind { get; set; }
    public BackupStatus Status { get; set; }
    /// <summary>
    /// Size in bytes of the final backup file.
    /// </summary>
    public long FileSizeBytes { get; set; }
    /// <summary>SHA-256 hash, hex-encoded, of the final backup file.</summary>
    public string Sha256Hash { get; set; } = "";
    /// <summary>
    /// True when the stored file is encrypted.
    /// </summary>
    public bool Encrypted { get; set; }
    public DateTime StartedAtUtc { get; set; } = DateTime.UtcNow;
    public TimeSpan? Duration { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    /// <summary>
    /// RestoreTestPassed only means something once RestoreTestedAtUtc is set; before that it reads
    /// false.
    /// </summary>
    public DateTime? RestoreTestedAtUtc { get; set; }
    public bool RestoreTestPassed { get; set; }
    /// <summary>
    /// Set only when a real restore happens, apart from restore tests.
    /// </summary>
    public DateTime? RestoredAtUtc { get; set; }
    public string? RestoredByEmail { get; set; }
    /// <summary>UTC date the file itself was deleted (null while it is kept).</summary>
    public DateTime? PurgedAtUtc { get; set; }
}
