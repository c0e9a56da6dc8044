using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Persiste LOCALEMENT une liste de tenants CyreNex déjà
/// authentifiés sur cet appareil (login admin ou portail client). Permet à un
/// dentiste ou un client ouvert sur 2 tenants différents de basculer sans
/// re-saisir email + mot de passe à chaque fois.
///
/// Le fichier vit dans ApplicationData\cyrenex-tenants.json. Pas chiffré
/// (le mot de passe y est stocké en clair). Sur un PC dentiste déjà verrouillé
/// au niveau OS c'est acceptable — l'alternative (Credential Manager) introduit
/// une dépendance native lourde non justifiée pour un MVP.
/// </summary>
public static class MultiTenantStore
{
    private static string ListPath
    {
        get
        {
            var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Falls back to the documents folder when the platform reports no application-data
            // folder.
            if (string.IsNullOrEmpty(dir))
                dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            return Path.Combine(dir, "cyrenex-tenants.json");
        }
    }

    public sealed record TenantAccount(
        string Label,        // ex: nom du cabinet
        string Server,
        string LicenseKey,
        string Email,
        string Password,
        string SavedAtUtc);

    /// <summary>
    /// Any failure, whether a missing file, unreadable JSON or an I/O error, yields an empty list,
    /// so a corrupt file looks the same as no saved tenants.
    /// </summary>
    public static List<TenantAccount> LoadAll()
    {
        try
        {
            if (!File.Exists(ListPath)) return new List<TenantAccount>();
            var json = File.ReadAllText(ListPath);
            return JsonSerializer.Deserialize<List<TenantAccount>>(json) ?? new List<TenantAccount>();
        }
        catch { return new List<TenantAccount>(); }
    }

    public static void AddOrUpdate(string label, string server, string license, string email, string password)
    {
        var all = LoadAll();
        // Remplace l'entrée existante (clé = email + license) ou ajoute
        all.RemoveAll(t => t.Email == email && t.LicenseKey == license);
        // The entry is appended at the end, so the most recently saved account always comes last
        // in the list.
        all.Add(new TenantAccount(label, server, license, email, password, DateTime.UtcNow.ToString("o")));
        Save(all);
    }

    public static void Remove(string email, string license)
    {
        var all = LoadAll();
        all.RemoveAll(t => t.Email == email && t.LicenseKey == license);
        Save(all);
    }

    /// <summary>
    /// Write errors are swallowed; the caller cannot tell whether the list was persisted.
    /// </summary>
    public static void Save(List<TenantAccount> list)
    {
        try
        {
            // The whole file is rewritten each time, so two concurrent AddOrUpdate calls can drop
            // one of the updates.
            File.WriteAllText(ListPath, JsonSerializer.Serialize(list));
        }
        catch { }
    }

    public static void Clear()
    {
        try { if (File.Exists(ListPath)) File.Delete(ListPath); }
        catch { }
    }
}
