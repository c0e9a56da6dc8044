namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — practitioner or company listed in the public website's directory.</summary>
public sealed class WebsitePractitioner
{
    public Guid Id { get; set; }
    /// <summary>"practitioner" or "company". Determines display format in the site directory.</summary>
    public string Kind { get; set; } = "practitioner";
    public string Slug { get; set; } = "";
    public string FullName { get; set; } = "";
    public string? CompanyName { get; set; }
    /// <summary>Contact email (from the account), used for confirmations and notifications.</summary>
    public string Email { get; set; } = "";
    /// <summary>Comma-separated list of discipline IDs.</summary>
    public string DisciplineIds { get; set; } = "";
    public string? Phone { get; set; }
    public string City { get; set; } = "";
    public string? Province { get; set; }
    /// <summary>
    /// Country defaults to "CA".
    /// </summary>
    public string Country { get; set; } = "CA";
    /// <summary>
    /// Languages defaults to French only.
    /// </summary>
    public string Languages { get; set; } = "fr";
    public string? WebsiteUrl { get; set; }
    /// <summary>
    /// Both coordinates are null when the location is unknown; set them together.
    /// </summary>
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string BioShortFr { get; set; } = "";
    public string BioShortEn { get; set; } = "";
    public string BioLongFr { get; set; } = "";
    public string BioLongEn { get; set; } = "";
    public string? Training { get; set; }
    public int? YearsOfExperience { get; set; }
    public string? PriceRange { get; set; }
    public string? PhotoUrl { get; set; }
    /// <summary>Membership number with the professional order.</summary>
    public string? OrderMembershipNumber { get; set; }
    /// <summary>
    /// New listings start as Pending; ApprovedAtUtc stays null until approved.
    /// </summary>
    public PractitionerStatus Status { get; set; } = PractitionerStatus.Pending;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ApprovedAtUtc { get; set; }
    public string? UpdatedByEmail { get; set; }
    /// <summary>
    /// Running count of views, starting at zero.
    /// </summary>
    public int ViewCount { get; set; }
    public bool IsFeatured { get; set; }
}
