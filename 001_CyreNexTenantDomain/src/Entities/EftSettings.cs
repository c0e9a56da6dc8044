/*
 * Holds the originator header values for generated CPA Standard 005 files. The return account is
 * kept only in encrypted form.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Originator settings for generated CPA Standard 005 files.</summary>
public sealed class EftSettings
{
    public Guid Id { get; set; }
    /// <summary>
    /// The identifier fields are non-null strings that default to empty, so an unconfigured
    /// settings row carries empty values rather than nulls.
    /// </summary>
    public string OriginatorId { get; set; } = "";
    public string DestinationDataCentre { get; set; } = "";
    public string OriginatorDataCentre { get; set; } = "";
    public string ShortName { get; set; } = "";
    public string LongName { get; set; } = "";
    public string ReturnInstitutionId { get; set; } = "";
    public string? ReturnAccountEncrypted { get; set; }
    public string UserId { get; set; } = "";
    public string Currency { get; set; } = "CAD";
    /// <summary>Last File Creation Number issued.</summary>
    public int LastFileCreationNumber { get; set; }
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
