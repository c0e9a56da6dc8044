/*
 * Keeps the user's invoice templates as a JSON list in a single file under the shared data root,
 * and supplies three built-in suggestions. Every change goes through the whole list: Add loads all
 * templates, appends one and rewrites the file.
 */
using System.Text.Json;
using CyreNex.Mobile.Models;

namespace CyreNex.Mobile.Services;

/// <summary>Invoice templates kept on the device (ApplicationData/cyrenex-invoice-templates.json).</summary>
public static class InvoiceTemplatesStore
{
    private static string FilePath => Path.Combine(LocalCacheStore.DataRoot, "cyrenex-invoice-templates.json");

    public static List<InvoiceTemplate> LoadAll()
    {
        try
        {
            if (!File.Exists(FilePath)) return new();
            // A missing file, a JSON null or a file that cannot be read all give an empty list, so
            // callers never get null or an exception.
            return JsonSerializer.Deserialize<List<InvoiceTemplate>>(File.ReadAllText(FilePath)) ?? new();
        }
        catch { return new(); }
    }

    public static void Add(string name, string description, List<InvoiceTemplateLine> lines, bool applyQcTaxes)
    {
        var all = LoadAll();
        all.Add(new InvoiceTemplate(Guid.NewGuid(), name, description, lines, applyQcTaxes));
        // If the write fails, the exception is swallowed and the file keeps its previous content.
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(all)); } catch { }
    }

    /// <summary>The models offered on first run.</summary>
    public static List<InvoiceTemplate> GetDefaultSuggestions() => new()
    {
        new(Guid.Empty, "Consultation horaire", "Services professionnels facturés à l'heure",
            new() { new("Consultation (heure)", 1m, 95m) }, true),
        new(Guid.Empty, "Forfait mensuel", "Entretien ou abonnement mensuel",
            new() { new("Forfait mensuel d'entretien", 1m, 250m) }, true),
        new(Guid.Empty, "Main-d'œuvre et déplacement", "Intervention sur place",
            new() { new("Main-d'œuvre (heure)", 2m, 75m), new("Frais de déplacement", 1m, 40m) }, true),
    };
}
