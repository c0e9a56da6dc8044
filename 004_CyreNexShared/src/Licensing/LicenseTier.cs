namespace CyreNex.Shared.Licensing;

/// <summary>
/// Palier de licence proposé.
/// </summary>
public enum LicenseTier
{
    /// <summary>
    /// Tier de base.
    /// </summary>
    Base29 = 0,

    /// <summary>
    /// Tier Starter.
    /// </summary>
    Starter = 1,

    /// <summary>
    /// Tier Pro.
    /// </summary>
    Pro = 2,

    /// <summary>
    /// Tier Enterprise.
    /// </summary>
    Enterprise = 3
}
