/*
 * Appends one UTC-timestamped line for each caught error to a crash log under the shared data
 * root, and swallows any failure of that write.
 */
namespace CyreNex.Mobile.Services;

/// <summary>Appends caught errors to ApplicationData/cyrenex-crash.log; never throws itself.</summary>
public static class CrashLogger
{
    public static void Log(Exception ex, string context)
    {
        try
        {
            File.AppendAllText(Path.Combine(LocalCacheStore.DataRoot, "cyrenex-crash.log"),
                $"{DateTime.UtcNow:o} [{context}] {ex.GetType().Name}: {ex.Message}{Environment.NewLine}");
        }
        catch { }
    }
}
