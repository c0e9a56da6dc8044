using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Offline cache of the last list fetched per tag (ApplicationData/cyrenex-cache/{tag}.json), read back
/// when the server cannot be reached.
/// </summary>
public static class LocalCacheStore
{
    public sealed record CacheEntry<T>(T Data, DateTime SavedAtUtc);

    /// <summary>ApplicationData, or MyDocuments where the platform has none (as the other stores).</summary>
    internal static string DataRoot
    {
        get
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(root)) root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return root;
        }
    }

    private static string PathFor(string tag) => Path.Combine(DataRoot, "cyrenex-cache", tag + ".json");

    public static async Task SaveAsync<T>(string tag, T data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PathFor(tag))!);
        await File.WriteAllTextAsync(PathFor(tag), JsonSerializer.Serialize(new CacheEntry<T>(data, DateTime.UtcNow)));
    }

    /// <summary>Null when nothing is cached under the tag or the file cannot be read.</summary>
    public static async Task<CacheEntry<T>?> LoadAsync<T>(string tag)
    {
        try
        {
            if (!File.Exists(PathFor(tag))) return null;
            return JsonSerializer.Deserialize<CacheEntry<T>>(await File.ReadAllTextAsync(PathFor(tag)));
        }
        catch { return null; }
    }

    /// <summary>"à l'instant", "il y a 5 min", "il y a 3 h" or "il y a 2 j".</summary>
    public static string FormatAge(DateTime savedAtUtc)
    {
        var age = DateTime.UtcNow - savedAtUtc;
        if (age.TotalMinutes < 1) return "à l'instant";
        if (age.TotalHours < 1) return $"il y a {(int)age.TotalMinutes} min";
        if (age.TotalDays < 1) return $"il y a {(int)age.TotalHours} h";
        return $"il y a {(int)age.TotalDays} j";
    }
}
