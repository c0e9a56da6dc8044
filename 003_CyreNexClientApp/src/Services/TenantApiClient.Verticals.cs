using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Ligne du relevé annuel de la garderie (base du Relevé 24) : jours de présence et frais d'un enfant en place
/// non subventionnée, calculés par le serveur.
/// </summary>
public sealed class DaycareChildSummaryDto
{
    public Guid ChildId { get; set; }
    public string DisplayName { get; set; } = "";
    public DateTime BirthDate { get; set; }
    public string? ParentName { get; set; }
    public string? ParentSin { get; set; }
    /// <summary>Frais admissibles au crédit d'impôt (place non subventionnée).</summary>
    public bool SubsidizedForCredit { get; set; }
    public bool MissingSin { get; set; }
    /// <summary>NAS manquant accepté : l'enfant reste au relevé, sans crédit d'impôt.</summary>
    public bool ParentSinIgnored { get; set; }
    public int Days { get; set; }
    public decimal DailyRate { get; set; }
    public decimal Total { get; set; }
    public string RateLabel => $"{DailyRate:0.00} $";
    public string TotalLabel => $"{Total:0.00} $";
}

/// <summary>Client proposé comme patient (route /api/Parties).</summary>
public sealed record PartyLite(Guid Id, string FullName, string? Email);

/// <summary>Professionnel de la clinique (route /api/Staff).</summary>
public sealed record StaffLite(Guid Id, string FirstName, string LastName, string? SpecialtyTitle, bool IsActive);

public partial class TenantApiClient
{
    // ── Clinique médicale : routes /api/Medical*, /api/Parties et /api/Staff, à la racine du serveur ──

    /// <summary>Envoie sans corps ; un refus lève ApiRefusException avec le message du serveur.</summary>
    public Task<HttpResponseMessage> SendAsync(HttpMethod methode, string chemin) => EnvoyerAsync(Requete(methode, chemin));

    public async Task<T?> GetJsonAsync<T>(string chemin)
    {
        using var resp = await SendAsync(HttpMethod.Get, chemin);
        return await resp.Content.ReadFromJsonAsync<T>(Json);
    }

    /// <summary>Envoie le JSON tel quel ; la réponse revient telle quelle, refus compris.</summary>
    public async Task<HttpResponseMessage?> SendJsonAsync(HttpMethod methode, string chemin, string json)
    {
        using var req = Requete(methode, chemin, new StringContent(json, Encoding.UTF8, "application/json"));
        return await Http.SendAsync(req);
    }

    public DateTime CurrentLocalNow() => DateTime.Now;

    // ── Carrosserie : dossiers d'estimation, photos, lignes, soumission et réglages ──

    public async Task<List<BodyEstimateSummary>> ListBodyEstimatesAsync() =>
        await GetTenantAsync<List<BodyEstimateSummary>>("body-estimates") ?? new();

    public Task<BodyShopEstimate> GetBodyEstimateAsync(Guid id) => GetTenantAsync<BodyShopEstimate>($"body-estimates/{id}")!;

    public Task<BodyShopEstimate> CreateBodyEstimateAsync(CreateBodyEstimateDto dto) =>
        SendTenantAsync<BodyShopEstimate>(HttpMethod.Post, "body-estimates", dto);

    public Task<BodyShopEstimate> UpdateBodyEstimateAsync(Guid id, UpdateBodyEstimateDto dto) =>
        SendTenantAsync<BodyShopEstimate>(HttpMethod.Put, $"body-estimates/{id}/header", dto);

    public Task DeleteBodyEstimateAsync(Guid id) => SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"body-estimates/{id}");

    public Task<VinInfoDto?> DecodeVinAsync(string vin) => GetTenantAsync<VinInfoDto>($"body-estimates/vin/{Uri.EscapeDataString(vin)}");

    /// <summary>Envoie les photos en un seul lot (multipart) ; le serveur liste celles qu'il écarte.</summary>
    public async Task<PhotoUploadResultDto?> UploadBodyPhotosAsync(Guid id, IEnumerable<(string Nom, byte[] Octets)> photos)
    {
        using var lot = new MultipartFormDataContent();
        foreach (var (nom, octets) in photos) lot.Add(new ByteArrayContent(octets), "files", nom);
        using var resp = await EnvoyerAsync(Requete(HttpMethod.Post, $"/api/tenant/body-estimates/{id}/photos", lot));
        return await resp.Content.ReadFromJsonAsync<PhotoUploadResultDto>(Json);
    }

    public Task DeleteBodyPhotoAsync(Guid id, Guid photoId) => SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"body-estimates/{id}/photos/{photoId}");

    public Task<AnalysisOutcomeDto> AnalyzeBodyEstimateAsync(Guid id) =>
        SendTenantAsync<AnalysisOutcomeDto>(HttpMethod.Post, $"body-estimates/{id}/analyze");

    public Task AddBodyLineAsync(Guid id, UpsertBodyLineDto dto) => SendTenantAsync<JsonElement>(HttpMethod.Post, $"body-estimates/{id}/lines", dto);

    public Task UpdateBodyLineAsync(Guid id, Guid lineId, UpsertBodyLineDto dto) =>
        SendTenantAsync<JsonElement>(HttpMethod.Put, $"body-estimates/{id}/lines/{lineId}", dto);

    public Task DeleteBodyLineAsync(Guid id, Guid lineId) => SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"body-estimates/{id}/lines/{lineId}");

    public Task ReviewAllBodyLinesAsync(Guid id) => SendTenantAsync<JsonElement>(HttpMethod.Post, $"body-estimates/{id}/lines/review-all");

    public Task AttachPartToLineAsync(Guid id, Guid lineId, AttachPartDto part) =>
        SendTenantAsync<JsonElement>(HttpMethod.Post, $"body-estimates/{id}/lines/{lineId}/part", part);

    public Task<BodyTotalsDto> RecalculateBodyEstimateAsync(Guid id) =>
        SendTenantAsync<BodyTotalsDto>(HttpMethod.Post, $"body-estimates/{id}/recalculate");

    /// <summary>Produit la soumission ; <paramref name="acceptUnreviewed"/> porte l'accord donné pour les lignes non validées.</summary>
    public Task<GeneratedQuoteDto?> GenerateBodyQuoteAsync(Guid id, bool acceptUnreviewed) =>
        SendTenantAsync<GeneratedQuoteDto?>(HttpMethod.Post, $"body-estimates/{id}/quote", new { acceptUnreviewed });

    public Task<PartsSearchResultDto?> SearchPartsAsync(int year, string make, string model, string panelCode) =>
        GetTenantAsync<PartsSearchResultDto>($"body-estimates/parts?year={year}&make={Uri.EscapeDataString(make)}" +
                                         $"&model={Uri.EscapeDataString(model)}&panel={Uri.EscapeDataString(panelCode)}");

    public Task<BodyShopSettings?> GetBodyShopSettingsAsync() => GetTenantAsync<BodyShopSettings>("body-shop/settings");

    public Task SaveBodyShopSettingsAsync(BodyShopSettings s) => SendTenantAsync<JsonElement>(HttpMethod.Put, "body-shop/settings", s);
}
