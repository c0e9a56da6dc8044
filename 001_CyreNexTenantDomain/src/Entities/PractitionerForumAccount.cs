using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Compte forum lié 1:1 à un Practitioner.
/// </summary>
public sealed class PractitionerForumAccount
{
    public Guid Id { get; set; }
    /// <summary>
    /// PractitionerId links this account to exactly one practitioner.
    /// </summary>
    public Guid PractitionerId { get; set; }
    public string Email { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string AvatarUrl { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? LastSignInAtUtc { get; set; }

    /// <summary>True : peut masquer/éditer les posts, verrouiller, épingler.</summary>
    public bool IsModerator { get; set; }

    /// <summary>
    /// BanReason is only meaningful when IsBanned is true.
    /// </summary>
    public bool IsBanned { get; set; }
    public string BanReason { get; set; }
}
