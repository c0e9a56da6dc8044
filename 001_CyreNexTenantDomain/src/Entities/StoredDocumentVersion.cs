/*
 * Records one numbered version of a stored document: its parent DocumentId, file name, SHA-256
 * hash, size, optional note and creator.
 */
using System.Text.Json.Serialization;

namespace CyreNex.Tenant.Domain.Entities;

public sealed class StoredDocumentVersion
{
    public Guid Id { get; set; }
    public Guid DocumentId { get; set; }
    public int VersionNo { get; set; }
    public string FileName { get; set; } = "";
    /// <summary>
    /// JsonIgnore leaves the storage key out of System.Text.Json payloads.
    /// </summary>
    [JsonIgnore] public string StorageKey { get; set; } = "";
    public string Sha256 { get; set; }
    public long SizeBytes { get; set; }
    public string? Note { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
