namespace CyreNex.Mobile.Services;

/// <summary>Counts the screens opened during this session, on the device only (shown in the settings).</summary>
public static class AnalyticsLogger
{
    private static readonly Dictionary<string, int> Views = new();

    public static void TrackScreen(string screen)
    {
        lock (Views) Views[screen] = Views.GetValueOrDefault(screen) + 1;
    }

    public static string Summary()
    {
        lock (Views)
            return Views.Count == 0
                ? "Aucun écran suivi pour cette session."
                : "Écrans suivis : " + string.Join(", ", Views.OrderByDescending(v => v.Value).Select(v => $"{v.Key} ({v.Value})"));
    }
}
