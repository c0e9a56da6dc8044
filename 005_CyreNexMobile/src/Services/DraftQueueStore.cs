/*
 * Keeps an offline queue of pending create operations as a JSON array in one file, and replays
 * them through the mobile API clients. EnqueueAsync, RemoveAsync and MarkErrorAsync each hold
 * _updateLock across a load, a change to the list and a save, while the load and the save each
 * take _lock only for their own file access. ReplayAllAsync works from one snapshot:
 * ReplayOneAsync maps each draft's payload onto a client call by Kind, then the draft is removed
 * on success or has its error recorded. A read failure yields null so updaters skip saving, and
 * write failures are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Queue hors-ligne pour mutations en attente d'envoi. Persiste dans le dossier
/// ApplicationData (ou MyDocuments a defaut), sous forme d'un tableau JSON. Les erreurs
/// de lecture/ecriture sont ignorees silencieusement.
/// </summary>
public static class DraftQueueStore
{
    /// <summary>
    /// Stored inside DraftItem with default JsonSerializer options, which write enums as numbers.
    /// Reordering or inserting members would therefore change the meaning of drafts already on
    /// disk.
    /// </summary>
    public enum DraftKind
    {
        CreateCustomer,
        CreateInvoice,
        CreateVendor,
        CreateProduct,
        CreatePayment
    }

    /// <summary>
    /// Immutable, so MarkErrorAsync builds a replacement with a with-expression. CreatedAtUtc holds
    /// the round-trip "o" format written by EnqueueAsync.
    /// </summary>
    public sealed record DraftItem(
        string Id,            // guid
        DraftKind Kind,
        string PayloadJson,   // serialise local type
        string CreatedAtUtc,  // ISO
        int RetryCount,
        string? LastError);

    /// <summary>
    /// One slot, so only one file read or write runs at a time. Load-modify-save sequences are
    /// serialized by _updateLock, so two enqueues running together cannot drop each other's item.
    /// </summary>
    private static readonly SemaphoreSlim _lock = new(1, 1);

    /// <summary>
    /// Always taken before _lock, never inside it. ClearAsync takes only _lock.
    /// </summary>
    private static readonly SemaphoreSlim _updateLock = new(1, 1);

    /// <summary>
    /// Recomputed on every access. Falls back to MyDocuments when ApplicationData resolves to an
    /// empty path.
    /// </summary>
    private static string QueuePath
    {
        get
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(root))
                root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(root, "cyrenex-drafts-queue.json");
        }
    }

    /// <summary>
    /// Turns the unreadable-file null into an empty list, so callers cannot tell an unreadable
    /// queue from an empty one.
    /// </summary>
    public static async Task<List<DraftItem>> LoadAllAsync(CancellationToken ct = default) =>
        await LoadForUpdateAsync(ct) ?? new List<DraftItem>();

    /// <summary>
    /// The id is a GUID in "N" format, 32 hex digits with no hyphens. The payload is serialized
    /// with default options, and ReplayOneAsync later reads it back by property name.
    /// </summary>
    public static async Task EnqueueAsync(DraftKind kind, object payload, CancellationToken ct = default)
    {
        await _updateLock.WaitAsync(ct);
        try
        {
            var items = await LoadForUpdateAsync(ct);
            // When the file exists but cannot be read, the method returns without saving, so the
            // existing file is kept and the new draft is not stored.
            if (items is null) return;
            var item = new DraftItem(
                Id: Guid.NewGuid().ToString("N"),
                Kind: kind,
                PayloadJson: JsonSerializer.Serialize(payload),
                CreatedAtUtc: DateTime.UtcNow.ToString("o"),
                RetryCount: 0,
                LastError: null);
            items.Add(item);
            await SaveAllAsync(items, ct);
        }
        finally { _updateLock.Release(); }
    }

    public static async Task RemoveAsync(string id, CancellationToken ct = default)
    {
        await _updateLock.WaitAsync(ct);
        try
        {
            var items = await LoadForUpdateAsync(ct);
            if (items is null) return;
            // Removes every entry with that id. An unknown id still rewrites the file unchanged.
            items.RemoveAll(x => x.Id == id);
            await SaveAllAsync(items, ct);
        }
        finally { _updateLock.Release(); }
    }

    public static async Task MarkErrorAsync(string id, string error, CancellationToken ct = default)
    {
        await _updateLock.WaitAsync(ct);
        try
        {
            var items = await LoadForUpdateAsync(ct);
            if (items is null) return;
            var item = items.Find(x => x.Id == id);
            if (item is null) return;
            // Removing and then appending moves the failed draft to the end of the queue.
            // RetryCount goes up by one, for example from 2 to 3.
            items.RemoveAll(x => x.Id == id);
            items.Add(item with { RetryCount = item.RetryCount + 1, LastError = error });
            await SaveAllAsync(items, ct);
        }
        finally { _updateLock.Release(); }
    }

    public static async Task ClearAsync(CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);
        // Errors from the existence check or the delete are ignored.
        try { if (File.Exists(QueuePath)) File.Delete(QueuePath); }
        catch { }
        finally { _lock.Release(); }
    }

    /// <summary>
    /// Replay le queue : essaye d'envoyer chaque draft vers sa route specifique.
    /// Retourne (success, failed). Les drafts qui echouent restent dans le queue avec MarkError.
    /// </summary>
    public static async Task<(int success, int failed)> ReplayAllAsync(CancellationToken ct = default)
    {
        // Loaded once. Each draft is then removed or marked through its own load-and-save cycle,
        // so drafts enqueued during the replay are not sent in this pass.
        var items = await LoadAllAsync(ct);
        int success = 0, failed = 0;
        foreach (var d in items)
        {
            try
            {
                var ok = await ReplayOneAsync(d, ct);
                // A draft counts as a success only after RemoveAsync returns. An exception from
                // RemoveAsync falls to the catch and counts as a failure.
                if (ok) { await RemoveAsync(d.Id, ct); success++; }
                else { await MarkErrorAsync(d.Id, "Échec replay (status ko)", ct); failed++; }
            }
            catch (Exception e)
            {
                await MarkErrorAsync(d.Id, e.Message, ct);
                failed++;
            }
        }
        return (success, failed);
    }

    private static async Task<bool> ReplayOneAsync(DraftItem d, CancellationToken ct)
    {
        // A malformed payload throws here, and ReplayAllAsync records the message through
        // MarkErrorAsync.
        using var doc = JsonDocument.Parse(d.PayloadJson);
        var root = doc.RootElement;
        switch (d.Kind)
        {
            case DraftKind.CreateCustomer:
                // A missing name becomes "", and blank optional strings become null. The credit
                // limit is fixed at 0 and the payment terms at 30 days, whatever the payload
                // holds.
                var cr = await MobileCrudClient.CreateCustomerAsync(
                    name: Cs(root, "name") ?? "",
                    email: NullOrStr(Cs(root, "email")),
                    phone: NullOrStr(Cs(root, "phone")),
                    mobile: NullOrStr(Cs(root, "mobile")),
                    city: NullOrStr(Cs(root, "city")),
                    creditLimit: 0m,
                    paymentTermsDays: 30,
                    ct: ct);
                return cr.Success;

            case DraftKind.CreateVendor:
                var vr = await MobileVendorClient.CreateOrUpdateVendorAsync(
                    id: null,
                    name: Cs(root, "name") ?? "",
                    email: NullOrStr(Cs(root, "email")),
                    phone: NullOrStr(Cs(root, "phone")),
                    mobile: NullOrStr(Cs(root, "mobile")),
                    city: NullOrStr(Cs(root, "city")),
                    paymentTermsDays: Ci(root, "paymentTermsDays", 30),
                    ct: ct);
                return vr.Success;

            case DraftKind.CreateProduct:
                var pr = await MobileSalesDocClient.CreateOrUpdateProductAsync(
                    existingId: null,
                    sku: Cs(root, "sku") ?? "",
                    name: Cs(root, "name") ?? "",
                    description: NullOrStr(Cs(root, "description")),
                    salePrice: Cn(root, "salePrice"),
                    costPrice: Cn(root, "costPrice"),
                    trackInventory: false,
                    quantityOnHand: 0m,
                    reorderLevel: 0m,
                    unit: NullOrStr(Cs(root, "unit")),
                    ct: ct);
                return pr.Success;

            case DraftKind.CreateInvoice:
                // Guid.Empty when customerId is missing or not a string. A malformed string makes
                // Guid.Parse throw, and that is recorded as a failure.
                var customerIdStr = root.TryGetProperty("customerId", out var cidP) && cidP.ValueKind == JsonValueKind.String
                    ? Guid.Parse(cidP.GetString()!) : Guid.Empty;
                // Lines parse
                var lines = new List<(string, decimal, decimal)>();
                if (root.TryGetProperty("lines", out var linesArr) && linesArr.ValueKind == JsonValueKind.Array)
                {
                    // Missing line fields default to desc "", qty 1 and price 0. For example,
                    // {"desc":"X","price":5} becomes ("X", 1, 5).
                    foreach (var l in linesArr.EnumerateArray())
                        lines.Add((
                            l.TryGetProperty("desc", out var s) ? (s.GetString() ?? "") : "",
                            l.TryGetProperty("qty", out var q) ? q.GetDecimal() : 1m,
                            l.TryGetProperty("price", out var p) ? p.GetDecimal() : 0m));
                }
                var ir = await MobileCrudClient.CreateInvoiceAsync(
                    customerId: customerIdStr,
                    issueDate: DateTime.Today,
                    dueDate: DateTime.Today.AddDays(30),
                    lines: lines,
                    status: MobileInvoiceStatusInt.Sent,
                    ct: ct);
                return ir.Success;

            case DraftKind.CreatePayment:
                // The property is parsed when present, with no check on its kind.
                var invIdStr = root.TryGetProperty("invoiceId", out var invP) ? Guid.Parse(invP.GetString()!) : Guid.Empty;
                var amt = Cn(root, "amount");
                // Reads the payment method as an integer and casts it to the enum, using 2 when it
                // is absent or not a number.
                var method = (MobilePaymentMethodInt)Ci(root, "method", 2);
                var pr2 = await MobileCrudClient.RecordInvoicePaymentAsync(
                    invoiceId: invIdStr,
                    amount: amt,
                    method: method,
                    paymentDate: DateTime.Today,
                    reference: NullOrStr(Cs(root, "reference")),
                    notes: NullOrStr(Cs(root, "notes")),
                    ct: ct);
                return pr2.Success;
        }
        // Any unmatched Kind counts as a failure, so the draft stays queued with a higher
        // RetryCount.
        return false;
    }

    /// <summary>
    /// Returns null both for a missing property and for a non-string property, such as a number.
    /// </summary>
    private static string? Cs(System.Text.Json.JsonElement root, string key)
    {
        if (!root.TryGetProperty(key, out var el)) return null;
        if (el.ValueKind != JsonValueKind.String) return null;
        return el.GetString();
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null. For example, "  " gives null and "a" gives "a".
    /// </summary>
    private static string? NullOrStr(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;

    /// <summary>
    /// Returns 0 for a missing or non-number property. GetDecimal throws if the number does not fit
    /// a decimal.
    /// </summary>
    private static decimal Cn(System.Text.Json.JsonElement root, string key)
    {
        if (!root.TryGetProperty(key, out var el)) return 0m;
        if (el.ValueKind != JsonValueKind.Number) return 0m;
        return el.GetDecimal();
    }

    /// <summary>
    /// Returns def for a missing or non-number property. GetInt32 throws for values such as 2.5 or
    /// numbers beyond the int range.
    /// </summary>
    private static int Ci(System.Text.Json.JsonElement root, string key, int def = 0)
    {
        if (!root.TryGetProperty(key, out var el)) return def;
        if (el.ValueKind != JsonValueKind.Number) return def;
        return el.GetInt32();
    }

    /// <summary>Null when the file exists but cannot be read, so an update never saves over it.</summary>
    private static async Task<List<DraftItem>?> LoadForUpdateAsync(CancellationToken ct)
    {
        await _lock.WaitAsync(ct);
        try
        {
            // A missing file means an empty queue rather than an error, so the first enqueue
            // creates the file.
            if (!File.Exists(QueuePath)) return new List<DraftItem>();
            var json = await File.ReadAllTextAsync(QueuePath, ct);
            // A JSON null literal in the file also yields an empty list.
            return JsonSerializer.Deserialize<List<DraftItem>>(json) ?? new List<DraftItem>();
        }
        catch { return null; }
        finally { _lock.Release(); }
    }

    private static async Task SaveAllAsync(List<DraftItem> list, CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);
        try
        {
            // The whole list is rewritten on every save. A failed write is swallowed, so the
            // caller gets no signal that the change was not persisted.
            var json = JsonSerializer.Serialize(list);
            await File.WriteAllTextAsync(QueuePath, json, ct);
        }
        catch { }
        finally { _lock.Release(); }
    }
}
