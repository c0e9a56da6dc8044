/*
 * Builds a timestamped zip of CSV tables pulled from the mobile API clients, and keeps named
 * per-screen filter presets in one local JSON file. ExportAllAsync fetches each list and passes
 * it, with a header row and a row-mapping function, to AddCsvAsync, which writes one escaped CSV
 * entry. It then adds a README entry and reports the zip path and size, or the exception message.
 * The preset store keeps nothing in memory: Save and Delete each reload the whole file, change the
 * list and rewrite it, and file errors are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyreNex.Mobile.Models;

namespace CyreNex.Mobile.Services;

/// <summary>
/// CSV export «tout» (customers, invoices, vendors, vendor-bills, purchase-orders,
/// quotes, products). Packages produit CSV zipped pour partage par email/
/// cloud.
/// </summary>
public static class ExportService
{
    /// <summary>
    /// The seven lists are fetched one at a time, each awaited just before its entry is written.
    /// The token is only checked between rows inside AddCsvAsync. Any exception, cancellation
    /// included, ends in the catch and becomes a failed result rather than propagating.
    /// </summary>
    public static async Task<ExportResult> ExportAllAsync(CancellationToken ct = default)
    {
        try
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // If the documents folder path comes back empty, the app data folder is used instead.
            if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var dir = Path.Combine(home, "cyrenex-exports");
            Directory.CreateDirectory(dir);
            // The stamp has one-second resolution, so two exports in the same second get the same
            // name. ZipFile.Open in Create mode then throws because the file exists, and the catch
            // reports that as a failure.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var zipPath = Path.Combine(dir, $"cyrenex-export-{stamp}.zip");

            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // The customer mapping always writes an empty Number cell, so the column exists
                // only to match the vendors layout.
                await AddCsvAsync(archive, "customers.csv", await MobileExtClient.ListCustomersAsync(),
                    new[] { "Id", "Number", "Name", "Email", "Phone", "City" },
                    c => new[] { c.Id.ToString(), "", c.Name, c.Email ?? "", c.Phone ?? "", c.City ?? "" }, ct);

                // The "0.00" format follows the current culture. Where the decimal separator is a
                // comma, 12.5 becomes 12,50, which AddCsvAsync then wraps in quotes.
                await AddCsvAsync(archive, "invoices.csv", await MobileExtClient.ListInvoicesAsync(),
                    new[] { "Id", "Number", "CustomerName", "Total", "Balance", "Status", "IssueDate" },
                    i => new[] { i.Id.ToString(), i.Number, i.CustomerName, i.Total.ToString("0.00"), i.Balance.ToString("0.00"), i.Status, i.IssueDate.ToString("yyyy-MM-dd") }, ct);

                await AddCsvAsync(archive, "vendors.csv", await MobileVendorClient.ListVendorsAsync(null, default),
                    new[] { "Id", "Number", "Name", "Email", "Phone", "City" },
                    v => new[] { v.Id.ToString(), v.Number, v.Name, v.Email ?? "", v.Phone ?? "", v.City ?? "" }, ct);

                await AddCsvAsync(archive, "vendor-bills.csv", await MobileVendorClient.ListVendorBillsAsync(default),
                    new[] { "Id", "Number", "VendorName", "Total", "Balance", "Status", "DueDate" },
                    b => new[] { b.Id.ToString(), b.Number, b.VendorName, b.Total.ToString("0.00"), b.Balance.ToString("0.00"), b.StatusLabel, b.DueDate.ToString("yyyy-MM-dd") }, ct);

                await AddCsvAsync(archive, "quotes.csv", await MobileSalesDocClient.ListQuotesAsync(default),
                    new[] { "Id", "Number", "CustomerName", "Total", "Status", "IssueDate", "ExpiryDate" },
                    q => new[] { q.Id.ToString(), q.Number, q.CustomerName, q.Total.ToString("0.00"), q.StatusLabel, q.IssueDate.ToString("yyyy-MM-dd"), q.ExpiryDate.ToString("yyyy-MM-dd") }, ct);

                await AddCsvAsync(archive, "purchase-orders.csv", await MobileSalesDocClient.ListPOsAsync(default),
                    new[] { "Id", "Number", "VendorName", "Total", "Status", "IssueDate", "ExpectedDate" },
                    p => new[] { p.Id.ToString(), p.Number, p.VendorName, p.Total.ToString("0.00"), p.StatusLabel, p.IssueDate.ToString("yyyy-MM-dd"), p.ExpectedDate.ToString("yyyy-MM-dd") }, ct);

                await AddCsvAsync(archive, "products.csv", await MobileSalesDocClient.ListProductsAsync(default),
                    new[] { "Id", "Sku", "Name", "SalePrice", "CostPrice", "QuantityOnHand", "Unit" },
                    p => new[] { p.Id.ToString(), p.Sku, p.Name, p.SalePrice.ToString("0.00"), p.CostPrice.ToString("0.00"), p.QuantityOnHand.ToString("0.00"), p.Unit ?? "" }, ct);

                // README.
                var readme = archive.CreateEntry("README.txt");
                await using (var sw = new StreamWriter(readme.Open()))
                {
                    await sw.WriteLineAsync("CyreNex — Export des données");
                    await sw.WriteLineAsync($"Date : {DateTime.Now:yyyy-MM-dd HH:mm}");
                    // A missing tenant name is written as a dash.
                    await sw.WriteLineAsync("Tenant : " + (MobileApiClient.TenantName ?? "—"));
                    await sw.WriteLineAsync("Version mobile : " + MobileUpdateChecker.LocalVersion);
                    await sw.WriteLineAsync();
                    await sw.WriteLineAsync("Format : CSV UTF-8 séparé par virgule. Encoding : Excel-compatible.");
                }
            }

            // The archive has been disposed by this point, so Length is the final size on disk.
            var info = new FileInfo(zipPath);
            return new ExportResult(true, zipPath, info.Length, null);
        }
        catch (Exception ex)
        {
            return new ExportResult(false, null, 0, ex.Message);
        }
    }

    /// <summary>
    /// Headers are joined as they are, without escaping. Every cell the mapping returns must be
    /// non-null, which is why the optional fields use ?? "".
    /// </summary>
    private static async Task AddCsvAsync<T>(
        ZipArchive zip, string name, IEnumerable<T> items, string[] headers,
        Func<T, string[]> row, CancellationToken ct)
    {
        var entry = zip.CreateEntry(name);
        // Encoding.UTF8 writes a byte-order mark at the start of each CSV entry, which lets
        // spreadsheet tools detect UTF-8. The README writer uses the default encoding, which
        // writes no mark.
        await using var sw = new StreamWriter(entry.Open(), Encoding.UTF8);
        await sw.WriteLineAsync(string.Join(",", headers));
        foreach (var item in items)
        {
            ct.ThrowIfCancellationRequested();
            var cells = row(item);
            // Quote ce que contient des commas/newlines.
            for (var i = 0; i < cells.Length; i++)
            {
                // A cell containing a comma, quote or line feed is wrapped in quotes, with inner
                // quotes doubled. For example, a,"b" becomes "a,""b""". A cell holding only a
                // carriage return is left unquoted.
                if (cells[i].Contains(',') || cells[i].Contains('"') || cells[i].Contains('\n'))
                    cells[i] = "\"" + cells[i].Replace("\"", "\"\"") + "\"";
            }
            await sw.WriteLineAsync(string.Join(",", cells));
        }
    }

    /// <summary>
    /// On failure, Path is null and Bytes is 0.
    /// </summary>
    public sealed record ExportResult(bool Success, string? Path, long Bytes, string? Error);
}

/// <summary>
/// Filter presets sauvegardés localement — un preset = combinaison
/// (search query + status filter) nommée + associée a un écran (par ex
/// "Invoices > December overdue"). Restauré en un tap dans la liste
/// correspondante.
/// </summary>
public static class FilterPresetsStore
{
    /// <summary>
    /// Id is a 32-character hex GUID without dashes. CreatedAtUtc is a round-trip "o" timestamp
    /// string.
    /// </summary>
    public sealed record FilterPreset(
        string Id,
        string Screen,
        string Name,            // user-defined
        string SearchQuery,
        int StatusFilter,
        string CreatedAtUtc);

    /// <summary>
    /// The path is recomputed on each access. It prefers app data and falls back to documents, the
    /// reverse of the export folder order.
    /// </summary>
    private static string FilePath
    {
        get
        {
            var baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(baseDir)) baseDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(baseDir, "cyrenex-filter-presets.json");
        }
    }

    public static List<FilterPreset> LoadAll()
    {
        try
        {
            if (!File.Exists(FilePath)) return new();
            var json = File.ReadAllText(FilePath);
            // A missing file, a literal null, an unreadable file or malformed JSON all yield an
            // empty list. A corrupt file therefore looks empty, and the next Save replaces it.
            return JsonSerializer.Deserialize<List<FilterPreset>>(json) ?? new();
        }
        catch { return new(); }
    }

    /// <summary>
    /// The screen must match exactly, including case.
    /// </summary>
    public static List<FilterPreset> LoadForScreen(string screen)
        => LoadAll().FindAll(p => p.Screen == screen);

    /// <summary>
    /// There is no duplicate check, so saving the same name twice stores two presets with different
    /// Ids.
    /// </summary>
    public static void Save(string screen, string name, string searchQuery, int statusFilter)
    {
        var all = LoadAll();
        all.Add(new FilterPreset(
            Guid.NewGuid().ToString("N"),
            screen,
            name,
            searchQuery,
            statusFilter,
            DateTime.UtcNow.ToString("o")));
        // If the write fails, the new preset is silently lost on the next load.
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(all)); }
        catch { }
    }

    public static void Delete(string id)
    {
        var all = LoadAll();
        // An unknown id leaves the list unchanged, but the file is still rewritten.
        all.RemoveAll(p => p.Id == id);
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(all)); }
        catch { }
    }

    public static void ClearAll()
    {
        // Once the file is gone, LoadAll returns an empty list until the next Save recreates it.
        try { if (File.Exists(FilePath)) File.Delete(FilePath); }
        catch { }
    }
}
