using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// The last login of this device, in ApplicationData/cyrenex-credentials.json. On Linux and macOS the
/// file is readable by the current user only (mode 600).
/// </summary>
public static class SecureCredentialStore
{
    public sealed record StoredCredentials(string Server, string LicenseKey, string Email, string Password);

    private static string FilePath => Path.Combine(LocalCacheStore.DataRoot, "cyrenex-credentials.json");

    public static StoredCredentials? Load()
    {
        try { return File.Exists(FilePath) ? JsonSerializer.Deserialize<StoredCredentials>(File.ReadAllText(FilePath)) : null; }
        catch { return null; }
    }

    public static void Save(string server, string licenseKey, string email, string password)
    {
        try
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new StoredCredentials(server, licenseKey, email, password)));
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch { }
    }

    public static void Clear()
    {
        try { if (File.Exists(FilePath)) File.Delete(FilePath); } catch { }
    }
}
