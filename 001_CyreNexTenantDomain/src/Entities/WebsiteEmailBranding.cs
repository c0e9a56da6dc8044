/*
 * Holds email appearance and auto-reply settings in one EmailBranding record, grouped into wrapper
 * design, signature, social and footer links, and auto-reply. EmailAutoReplyLog is kept alongside
 * it and holds a recipient and send time for each auto-reply. Neither class enforces the throttle
 * itself.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Email wrapper design, signature, footer and auto-reply configuration.
/// </summary>
public sealed class EmailBranding
{
    public Guid Id { get; set; }

    // ---- Wrapper design
    public bool WrapperEnabled { get; set; } = true;
    /// <summary>
    /// CompanyName and LogoUrl default to empty strings rather than null, so a test for a missing
    /// value must check for empty.
    /// </summary>
    public string CompanyName { get; set; } = "";
    public string LogoUrl { get; set; } = "";
    /// <summary>
    /// Colors are stored as hex strings with no format check; the primary and text colors share the
    /// same default.
    /// </summary>
    public string PrimaryColorHex { get; set; } = "#0F2A47";
    public string AccentColorHex { get; set; } = "#D17B3F";
    public string TextColorHex { get; set; } = "#0F2A47";
    public string BackgroundColorHex { get; set; } = "#F4F6F8";

    // ---- Signature
    public string SignerName { get; set; } = "";
    public string? SignerTitle { get; set; }
    public string? SignerPhone { get; set; }
    public string? SignerEmail { get; set; }
    public string? SignerPhotoUrl { get; set; }
    public string? Tagline { get; set; }

    // ---- Social links + footer
    public string? WebsiteUrl { get; set; }
    public string? SupportEmail { get; set; }
    public string? PostalAddress { get; set; }
    public string? FacebookUrl { get; set; }
    public string? LinkedInUrl { get; set; }
    public string? InstagramUrl { get; set; }
    public string? YouTubeUrl { get; set; }
    public string? TwitterUrl { get; set; }
    public string? TikTokUrl { get; set; }
    public string? ThreadsUrl { get; set; }
    public string? LegalFooter { get; set; }
    public string? UnsubscribeUrl { get; set; }

    // ---- Auto-reply
    public bool AutoReplyEnabled { get; set; }
    public bool AutoReplyOnlyOutsideBusinessHours { get; set; }
    /// <summary>
    /// The trailing space is part of the default prefix, so prepending it to "Order" gives "Re:
    /// Order".
    /// </summary>
    public string AutoReplySubjectPrefix { get; set; } = "Re: ";
    public string AutoReplyBodyHtml { get; set; } = "";
    /// <summary>
    /// Throttle length in days, defaulting to 7; it is a plain int with no range check here.
    /// </summary>
    public int AutoReplyThrottleDays { get; set; } = 7;

    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? UpdatedByEmail { get; set; }
}

/// <summary>One auto-reply emitted, for the per-contact throttle window.</summary>
public sealed class EmailAutoReplyLog
{
    public Guid Id { get; set; }
    public string RecipientEmail { get; set; } = "";
    /// <summary>
    /// SentAtUtc records construction time unless it is set explicitly.
    /// </summary>
    public DateTime SentAtUtc { get; set; } = DateTime.UtcNow;
    public string? OriginalSubject { get; set; }
    public string? FromAccountEmail { get; set; }
}
