namespace CyreNex.Mobile.Services;

public static class MobileUpdateChecker
{
    /// <summary>The version of the installed app (its assembly version, e.g. "1.0.0").</summary>
    public static string LocalVersion =>
        typeof(MobileUpdateChecker).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
}
