using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CyreNex.Client.App.Services;

/// <summary>Représentant (Apporteur d'affaires) — réponse de l'API.</summary>
public sealed class RepDto
{
    public Guid Id { get; set; }
    public Guid VendorId { get; set; }
    public string FullName { get; set; } = "";
    public string? Email { get; set; }
    /// <summary>Taux phase 1 en pourcentage (25 % par défaut).</summary>
    public decimal RatePhase1Percent { get; set; } = 25m;
    /// <summary>Taux phase 2 en pourcentage (15 % par défaut).</summary>
    public decimal RatePhase2Percent { get; set; } = 15m;
    /// <summary>Durée de la phase 1, en mois (12 par défaut).</summary>
    public int Phase1Months { get; set; } = 12;
    public string? Neq { get; set; }
    public string? GstNumber { get; set; }
    public string? QstNumber { get; set; }
    public DateTime EffectiveDate { get; set; }
    public bool IsActive { get; set; } = true;
    public string? ExpenseAccountNumber { get; set; }
    /// <summary>Mots-clés de facture.</summary>
    public string? OneTimeKeywords { get; set; }
}

/// <summary>Prospect/contact référé — réponse de l'API.</summary>
public sealed class ProspectDto
{
    public Guid Id { get; set; }
    public Guid RepresentanteId { get; set; }
    public string CompanyName { get; set; } = "";
    public string? ContactName { get; set; }
    public DateTime RegisteredAtUtc { get; set; }
    public string Status { get; set; } = "";
    public Guid? CustomerId { get; set; }
    public DateTime? FirstBillingDate { get; set; }
    public DateTime? End25Date { get; set; }
}

/// <summary>Une ligne du relevé de commissions du mois — réponse de l'API.</summary>
public sealed class LigneCommissionDto
{
    public DateTime Date { get; set; }
    public string Client { get; set; } = "";
    public string Facture { get; set; } = "";
    public decimal Montant { get; set; }
    public decimal Base { get; set; }
    public decimal Taux { get; set; }
    public decimal Commission { get; set; }
    public string Type { get; set; } = "";
}

/// <summary>Relevé de commissions du mois — réponse de l'API.</summary>
public sealed class CommissionMoisDto
{
    public string Representante { get; set; } = "";
    public string Mois { get; set; } = "";
    public decimal Base { get; set; }
    /// <summary>Commission du mois.</summary>
    public decimal Commission { get; set; }
    public decimal Deductions { get; set; }
    /// <summary>Report reçu du mois précédent.</summary>
    public decimal ReportEntrant { get; set; }
    /// <summary>Net à payer ce mois.</summary>
    public decimal NetAPayer { get; set; }
    /// <summary>Excédent reporté au mois suivant.</summary>
    public decimal ReportSortant { get; set; }

    /// <summary>Avertissement éventuel. Null s'il n'y en a pas.</summary>
    public string? Alerte { get; set; }

    /// <summary>Rappel Annexe B, le cas échéant.</summary>
    public string? RappelAnnexeB { get; set; }

    /// <summary>Échéance, en texte.</summary>
    public string Echeance { get; set; } = "";

    public List<LigneCommissionDto> Lignes { get; set; } = new();
}

/// <summary>Relevé de commissions figé — réponse de l'API.</summary>
public sealed class ReleveDto
{
    public Guid Id { get; set; }
    public Guid RepresentanteId { get; set; }
    public DateTime Month { get; set; }
    public decimal NetPayable { get; set; }
    /// <summary>Facture fournisseur liée au relevé, le cas échéant.</summary>
    public Guid? VendorBillId { get; set; }
}

/// <summary>Gabarit de courriel — réponse de l'API.</summary>
public sealed class GabaritDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
    public string Category { get; set; } = "";
    public bool IsHtml { get; set; } = true;
}

/// <summary>Signature du locataire — réponse de l'API.</summary>
public sealed class SignatureDto
{
    public string? Html { get; set; }
    public string? Text { get; set; }
}

/// <summary>Appels HTTP du client de bureau vers les endpoints Représentants et Commissions. La réponse d'erreur est lue comme objet, jamais castée en string.</summary>
public sealed class RepresentanteApi
{
    private readonly HttpClient _http;

    public RepresentanteApi(HttpMessageHandler? handler = null)
    {
        // Both branches set the same 30 second timeout; the handler parameter lets callers
        // substitute the message handler.
        _http = handler is null ? new HttpClient { Timeout = TimeSpan.FromSeconds(30) } : new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        // The base address always ends with one slash so relative paths such as "api/tenant/..."
        // are appended after the last segment instead of replacing it.
        var baseUrl = (AppState.Current.ApiBaseUrl ?? "http://localhost").TrimEnd('/') + "/";
        _http.BaseAddress = new Uri(baseUrl);
        // The token is read once at construction; a token obtained later is not picked up by an
        // existing instance.
        if (!string.IsNullOrEmpty(AppState.Current.AccessToken))
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AppState.Current.AccessToken);
    }

    /// <summary>Fournisseur minimal pour choisir le représentant à l'inscription.</summary>
    public sealed class FournisseurDto { public Guid Id { get; set; } public string Name { get; set; } = ""; }

    /// <summary>Liste des fournisseurs pour choisir sa propre entreprise à l'inscription d'un client.</summary>
    public async Task<List<FournisseurDto>> FournisseursAsync()
    {
        return await Lire<List<FournisseurDto>>(await _http.GetAsync("api/tenant/vendors"));
    }

    /// <summary>Lit la réponse ou convertit l'erreur HTTP en InvalidOperationException avec le message du serveur ; une réponse vide donne une nouvelle instance de T.</summary>
    private static async Task<T> Lire<T>(HttpResponseMessage r) where T : new()
    {
        // Every non-success status becomes an InvalidOperationException carrying the server text,
        // so callers handle one exception type.
        if (!r.IsSuccessStatusCode)
            throw new InvalidOperationException(await Erreur(r));
        // A JSON null body yields a fresh default T, so a list call returns an empty list rather
        // than null.
        return await r.Content.ReadFromJsonAsync<T>() ?? new T();
    }

    /// <summary>Lit un éventuel message d'erreur du serveur, sinon un repli HTTP ou le message 403 réservé aux administrateurs.</summary>
    private static async Task<string> Erreur(HttpResponseMessage r)
    {
        try
        {
            // The error body is read as a dictionary so an "error" value of any JSON type can be
            // turned into text with ToString.
            var e = await r.Content.ReadFromJsonAsync<Dictionary<string, object?>>();
            if (e is not null && e.TryGetValue("error", out var msg))
                return msg?.ToString() ?? $"HTTP {(int)r.StatusCode}";
        }
        catch { }
        // A 403 without a server message gets the administrators-only text; any other status gives
        // "HTTP " plus its code.
        return r.StatusCode == HttpStatusCode.Forbidden ? "Réservé aux administrateurs." : $"HTTP {(int)r.StatusCode}";
    }

    /// <summary>Liste les représentants du locataire courant.</summary>
    public async Task<List<RepDto>> ListerAsync()
    {
        var r = await _http.GetAsync("api/tenant/representantes");
        return await Lire<List<RepDto>>(r);
    }

    /// <summary>Crée ou met à jour un représentant.</summary>
    public async Task<RepDto> EnregistrerAsync(RepDto r)
    {
        // Creation and update share one PUT; the server tells them apart from the sent object.
        var rep = await _http.PutAsJsonAsync("api/tenant/representantes", r);
        return await Lire<RepDto>(rep);
    }

    // ---------- Prospects & contacts référés ----------

    /// <summary>Liste les prospects référés du locataire courant.</summary>
    public async Task<List<ProspectDto>> ProspectsAsync()
    {
        var r = await _http.GetAsync("api/tenant/prospects-representant");
        return await Lire<List<ProspectDto>>(r);
    }

    /// <summary>Inscrit un prospect ou contact référé pour un représentant.</summary>
    public async Task<ProspectDto> InscrireAsync(Guid repId, string entreprise, string? contact, string? courriel, string? tel)
    {
        // The anonymous object's property names become the JSON field names, so renaming these
        // parameters changes the request.
        var r = await _http.PostAsJsonAsync("api/tenant/prospects-representant", new { repId, entreprise, contact, courriel, tel });
        return await Lire<ProspectDto>(r);
    }

    /// <summary>Export CSV du registre des prospects (corps binaire, pas de désérialisation JSON).</summary>
    public async Task<byte[]> CsvRegistreAsync()
    {
        var r = await _http.GetAsync("api/tenant/prospects-representant/csv");
        // Binary responses bypass Lire because it would try to read the body as JSON.
        if (!r.IsSuccessStatusCode) throw new InvalidOperationException(await Erreur(r));
        return await r.Content.ReadAsByteArrayAsync();
    }

    // ---------- Commissions & relevés ----------

    /// <summary>Calcule le relevé de commissions d'un mois.</summary>
    public async Task<CommissionMoisDto> CommissionsAsync(Guid repId, int annee, int mois)
    {
        var r = await _http.GetAsync($"api/tenant/representantes/{repId}/commissions?annee={annee}&mois={mois}");
        return await Lire<CommissionMoisDto>(r);
    }

    /// <summary>Télécharge le PDF du relevé du mois (corps binaire).</summary>
    public async Task<byte[]> PdfAsync(Guid repId, int annee, int mois)
    {
        var r = await _http.GetAsync($"api/tenant/representantes/{repId}/commissions/pdf?annee={annee}&mois={mois}");
        if (!r.IsSuccessStatusCode) throw new InvalidOperationException(await Erreur(r));
        return await r.Content.ReadAsByteArrayAsync();
    }

    /// <summary>Fige le relevé du mois du représentant.</summary>
    public async Task<ReleveDto> FigerAsync(Guid repId, int annee, int mois)
    {
        var r = await _http.PostAsJsonAsync("api/tenant/commission-releves", new { repId, annee, mois });
        return await Lire<ReleveDto>(r);
    }

    /// <summary>Historique de tous les relevés figés du locataire.</summary>
    public async Task<List<ReleveDto>> RelevesAsync()
    {
        var r = await _http.GetAsync("api/tenant/commission-releves");
        return await Lire<List<ReleveDto>>(r);
    }

    /// <summary>Crée la facture fournisseur d'un relevé ; renvoie son numéro (vide s'il est absent).</summary>
    public async Task<string> FactureFournisseurAsync(Guid releveId)
    {
        // The POST sends no body; the release id in the path is enough.
        var r = await _http.PostAsync($"api/tenant/commission-releves/{releveId}/facture-fournisseur", null);
        if (!r.IsSuccessStatusCode) throw new InvalidOperationException(await Erreur(r));
        var res = await r.Content.ReadFromJsonAsync<Dictionary<string, object?>>();
        // A missing body, missing "number" key or null value all give an empty string instead of
        // an error.
        return res is not null && res.TryGetValue("number", out var n) ? n?.ToString() ?? "" : "";
    }

    /// <summary>Gabarits de courriel du locataire courant.</summary>
    public async Task<List<GabaritDto>> GabaritsAsync()
    {
        var r = await _http.GetAsync("api/tenant/email-gabarits");
        return await Lire<List<GabaritDto>>(r);
    }

    /// <summary>Signature par défaut du locataire.</summary>
    public async Task<SignatureDto> SignatureAsync()
    {
        var r = await _http.GetAsync("api/tenant/email-signature");
        return await Lire<SignatureDto>(r);
    }

    /// <summary>Détecte les marqueurs [à confirmer] et les variables {prenom}/{entreprise}/{{...}} dans l'objet et le corps, sans doublon (confirmations d'abord, variables ensuite).</summary>
    public static List<string> ChampsAComplete(string objet, string corps)
    {
        // A line break is placed between subject and body so a marker cannot match across their
        // join.
        var texte = objet + "\n" + corps;
        // Confirmation markers come before variables, and Distinct keeps the first occurrence, so
        // a placeholder appearing several times is listed once.
        return AConfirmer.Matches(texte).Select(m => m.Value)
            .Concat(Variable.Matches(texte).Select(m => m.Value))
            .Distinct().ToList();
    }

    /// <summary>
    /// Matches a bracketed span containing "à confirmer" anywhere inside, such as "[date à
    /// confirmer]"; brackets do not nest.
    /// </summary>
    private static readonly Regex AConfirmer = new(@"\[[^\]]*à confirmer[^\]]*\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Only {prenom} and {entreprise} count as single-brace variables; any non-empty double-brace
    /// name like {{date}} matches.
    /// </summary>
    private static readonly Regex Variable = new(@"\{(prenom|entreprise)\}|\{\{[^}]+\}\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>Convertit le HTML du gabarit en texte simple pour l'aperçu ou le mailto (remplace <p>/<br> par sauts de ligne, retire les balises, décode les entités HTML).</summary>
    public static string HtmlEnTexte(string html)
    {
        // Paragraph boundaries become a blank line before tags are stripped; doing it after would
        // lose them.
        var t = Regex.Replace(html ?? "", "</p>\\s*<p[^>]*>", "\n\n", RegexOptions.IgnoreCase);
        t = Regex.Replace(t, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
        t = Regex.Replace(t, "<[^>]+>", "");
        // Entities are decoded only after tags are removed, so a decoded "&lt;b&gt;" stays as
        // visible text.
        return WebUtility.HtmlDecode(t).Trim();
    }
}
