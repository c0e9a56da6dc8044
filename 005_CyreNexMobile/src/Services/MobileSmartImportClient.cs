/*
 * Uploads a local invoice file as multipart form data to the backend's vendor-bill import endpoint
 * and maps the JSON reply into a SmartImportResult. UploadAsync checks that the file exists and
 * has an accepted extension before any network work. It then builds a new client per call with a
 * 180-second timeout and a bearer header taken from MobileApiClient's shared login state. Error
 * replies are searched for an "error" text, and success replies are read leniently, leaving absent
 * optional fields null.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// Client minimaliste pour l'import intelligent de factures fournisseurs — mobile.
/// On envoie le fichier au backend /api/tenant/smart-import/vendor-bill via
/// multipart et on lit le résultat JSON.
public static class MobileSmartImportClient
{
    private static HttpClient Http() => SecureHttpFactory.Create(TimeSpan.FromSeconds(180));
    private static string Base() => MobileApiClient.BaseUrl ?? "https://api.tenant-backend.example";
    private static AuthenticationHeaderValue? AuthHeader()
    {
        // Returns null without a login or token, so assigning it to Authorization sends the
        // request with no auth header.
        if (!MobileApiClient.IsAuthenticated || MobileApiClient.Token == null) return null;
        return new AuthenticationHeaderValue("Bearer", MobileApiClient.Token);
    }

    public static async Task<SmartImportResult> UploadAsync(string filePath, bool autoApprove = false, CancellationToken ct = default)
    {
        if (!File.Exists(filePath))
            return new SmartImportResult(false, "Fichier introuvable.");
        var fileName = Path.GetFileName(filePath);
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        // The extension was lowercased, so "Bill.PDF" passes as ".pdf", while a file with no
        // extension gives "" and is rejected.
        if (ext != ".pdf" && ext != ".csv" && ext != ".txt")
            return new SmartImportResult(false, $"Format non supporté : {ext}. Utilisez PDF, CSV ou TXT.");

        using var http = Http();
        http.DefaultRequestHeaders.Authorization = AuthHeader();
        try
        {
            using var content = new MultipartFormDataContent();
            var fs = File.OpenRead(filePath);
            var sc = new StreamContent(fs);
            // The MIME type follows the extension, and ".txt" reaches the default branch as
            // text/plain.
            sc.Headers.ContentType = new MediaTypeHeaderValue(ext switch
            {
                ".pdf" => "application/pdf",
                ".csv" => "text/csv",
                _ => "text/plain"
            });
            content.Add(sc, "file", fileName);

            var url = Base() + "/api/tenant/smart-import/vendor-bill?autoApprove=" + (autoApprove ? "true" : "false");
            using var res = await http.PostAsync(url, content, ct);
            // Closes the file only after the whole response has arrived.
            fs.Close();
            if (!res.IsSuccessStatusCode)
            {
                using var stream = await res.Content.ReadAsStreamAsync(ct);
                try
                {
                    using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct);
                    if (doc.RootElement.TryGetProperty("error", out var err))
                        return new SmartImportResult(false, err.GetString());
                }
                catch { }
                // Reached when the error body is not JSON or has no "error" property, for example
                // "Import échoué (502)."
                return new SmartImportResult(false, $"Import échoué ({(int)res.StatusCode}).");
            }

            using var s = await res.Content.ReadAsStreamAsync(ct);
            using var d = await JsonDocument.ParseAsync(s, cancellationToken: ct);
            var root = d.RootElement;
            // Only a literal JSON true counts as success, so the string "true" or a missing field
            // gives false.
            var success = root.TryGetProperty("success", out var sucEl) && sucEl.ValueKind == JsonValueKind.True;
            var message = root.TryGetProperty("message", out var mEl) && mEl.ValueKind == JsonValueKind.String ? mEl.GetString() : null;

            Guid? billId = null;
            string? number = null;
            decimal? total = null;
            int? lines = null;
            if (root.TryGetProperty("vendorBill", out var bEl) && bEl.ValueKind == JsonValueKind.Object)
            {
                // "id" is required here, and a missing or non-GUID id throws into the catch below.
                billId = bEl.GetProperty("id").GetGuid();
                number = bEl.TryGetProperty("number", out var numEl) ? numEl.GetString() : null;
                if (bEl.TryGetProperty("total", out var totEl) && totEl.ValueKind == JsonValueKind.Number)
                    total = totEl.GetDecimal();
                if (bEl.TryGetProperty("lines", out var lEl) && lEl.ValueKind == JsonValueKind.Array)
                    lines = lEl.GetArrayLength();
            }
            string? vendorName = null;
            if (root.TryGetProperty("vendor", out var vEl) && vEl.ValueKind == JsonValueKind.Object
                && vEl.TryGetProperty("name", out var vnEl))
                vendorName = vnEl.GetString();

            return new SmartImportResult(success, message, billId, number, vendorName, total, lines);
        }
        catch (Exception ex)
        {
            // JSON parse errors and cancellation also land here, all reported with the same
            // network-error prefix.
            return new SmartImportResult(false, $"Erreur réseau : {ex.Message}");
        }
    }
}
