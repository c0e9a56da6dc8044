/*
 * Passes load, save and clear calls through to SecureCredentialStore, copying a loaded entry field
 * by field into this class's own Credentials record.
 */
namespace CyreNex.Mobile.Services;

/// <summary>
/// Tiny facade over the secure credential store.
/// </summary>
public static class CredentialStore
{
    public sealed record Credentials(
        string Server,
        string LicenseKey,
        string Email,
        string Password);

    public static Credentials? Load()
    {
        var c = SecureCredentialStore.Load();
        // When nothing is loaded, null passes straight through, so callers must check before
        // reading fields.
        if (c is null) return null;
        return new Credentials(c.Server, c.LicenseKey, c.Email, c.Password);
    }

    public static void Save(string server, string licenseKey, string email, string password) =>
        SecureCredentialStore.Save(server, licenseKey, email, password);

    public static void Clear() => SecureCredentialStore.Clear();
}
