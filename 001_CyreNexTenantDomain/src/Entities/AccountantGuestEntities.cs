namespace CyreNex.Tenant.Domain.Entities;

/// <summary>An email-scoped invitation for an external accountant. Only a hash of the
/// invitation token is stored.</summary>
public sealed class AccountantInvitation
{
    public Guid Id { get; set; }

    /// <summary>
    /// The invitation is bound to this email address.
    /// </summary>
    public string Email { get; set; } = "";

    public string FullName { get; set; } = "";

    /// <summary>Hash of the raw invitation token.</summary>
    public string TokenHash { get; set; } = "";

    public GuestAccessLevel Level { get; set; } = GuestAccessLevel.ReadOnly;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// ExpiresAtUtc limits how long the invitation can be accepted. AccessUntilUtc limits how long
    /// access lasts once it is accepted.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }

    /// <summary>Cap on how long the accepted guest may keep access — independent of
    /// <see cref="ExpiresAtUtc"/>.</summary>
    public DateTime AccessUntilUtc { get; set; }

    /// <summary>
    /// AcceptedAtUtc and RevokedAtUtc are independent. A revoked invitation may already have been
    /// accepted.
    /// </summary>
    public DateTime? AcceptedAtUtc { get; set; }

    public DateTime? RevokedAtUtc { get; set; }

    public string? RevokedByEmail { get; set; }

    /// <summary>The guest's user once accepted.</summary>
    public Guid? UserId { get; set; }

    /// <summary>Audit: who issued the invitation (admin email).</summary>
    public string InvitedByEmail { get; set; } = "";
}

/// <summary>Guest audit row — one per accountant request, allowed or denied.</summary>
public sealed class AccountantAccessLog
{
    public Guid Id { get; set; }

    /// <summary>
    /// Nullable so that denied requests without a resolved user can still be logged.
    /// </summary>
    public Guid? UserId { get; set; }

    /// <summary>Redundant with UserId, kept as a flat column for cheap queries.</summary>
    public string Email { get; set; } = "";

    public DateTime AtUtc { get; set; } = DateTime.UtcNow;

    public string Method { get; set; } = "";

    public string Path { get; set; } = "";

    /// <summary>
    /// Denied requests are recorded too, with Allowed set to false.
    /// </summary>
    public bool Allowed { get; set; }

    public string? Ip { get; set; }

    public string? Detail { get; set; }
}
