namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — media library: tracks each image and document uploaded by the editors.</summary>
public sealed class MediaAsset
{
    public Guid Id { get; set; }
    public string FileName { get; set; } = "";
    /// <summary>
    /// Defaults to JPEG; documents and other image types must set it explicitly.
    /// </summary>
    public string ContentType { get; set; } = "image/jpeg";
    /// <summary>
    /// Size in bytes, held as long so files over 2 GB fit.
    /// </summary>
    public long FileSize { get; set; }
    /// <summary>Public URL of the file.</summary>
    public string Url { get; set; } = "";
    public string? AltTextFr { get; set; }
    public string? AltTextEn { get; set; }
    public string? Description { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? UploadedByEmail { get; set; }
}
