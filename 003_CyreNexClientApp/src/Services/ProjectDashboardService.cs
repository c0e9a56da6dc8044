/*
 * Fetches the server-computed profitability dashboard and maps its JSON into a ProjectDashboard
 * record. GetAsync posts an empty JSON object to the app_get_rentabilite RPC, parses the reply
 * with JsonDocument, and reads each KPI through the GetD, GetI and GetS helpers, which substitute
 * 0 or null for absent or wrongly typed fields. ParseRow turns the watch list into ProjectCosting
 * rows, and the list may arrive either as a JSON array or as a string holding one. Any failure
 * yields null instead of an exception.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

/// <summary>Vue KPI globale de la rentabilité.</summary>
public sealed record ProjectDashboard(
    int ProjetsActifs, decimal BudgetTotal, decimal BudgetHeuresTotal, decimal HeuresSaisies,
    decimal CoutTotal, decimal RevenuFacture, decimal TravauxEnCours,
    decimal Profit, decimal? MargePct,
    int ProjetsA80, int ProjetsDepasses, int ProjetsEnPerte,
    List<ProjectCosting> ASurveiller);

/// <summary>Lecture seule du dashboard de rentabilité — données calculées par le serveur.</summary>
public sealed class ProjectDashboardService
{
    private readonly HttpClient http;

    /// <summary>
    /// Uses the injected client when one is given; otherwise this service creates its own
    /// HttpClient.
    /// </summary>
    public ProjectDashboardService(HttpClient? http = null) => this.http = http ?? new HttpClient();

    public async Task<ProjectDashboard?> GetAsync()
    {
        try
        {
            // TrimEnd avoids a double slash, so a base ending in "/api/" gives
            // "/api/rpc/app_get_rentabilite".
            var url = SessionEndpoints.BaseUrl.TrimEnd('/') + "/rpc/app_get_rentabilite";
            using var req = new HttpRequestMessage(HttpMethod.Post, url);
            SessionEndpoints.ApplyJsonAuth(req, "{}", "application/json");
            using var resp = await http.SendAsync(req).ConfigureAwait(false);
            // A non-success status returns null, just like an exception does, so callers cannot
            // tell the two apart.
            if (!resp.IsSuccessStatusCode) return null;

            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;

            List<ProjectCosting> top = new();
            // A missing a_surveiller leaves the list empty rather than null. Enumeration runs
            // inside the try, so a malformed embedded array string turns the whole dashboard into
            // null.
            if (root.TryGetProperty("a_surveiller", out var arr))
                foreach (var it in EnumerateArrayOrRec(arr))
                    top.Add(ParseRow(it));

            // Absent or non-numeric fields become 0, so MargePct is 0, not null, when marge_pct is
            // missing. A fractional or out-of-range count such as 3.5 makes GetInt32 throw, and
            // the catch below turns that into null.
            return new ProjectDashboard(
                ProjetsActifs:    GetI(root, "projets_actifs"),
                BudgetTotal:      GetD(root, "budget_total"),
                BudgetHeuresTotal:GetD(root, "budget_heures_total"),
                HeuresSaisies:    GetD(root, "heures_saisies"),
                CoutTotal:        GetD(root, "cout_total"),
                RevenuFacture:    GetD(root, "revenu_facture"),
                TravauxEnCours:   GetD(root, "travaux_en_cours"),
                Profit:           GetD(root, "profit"),
                MargePct:         GetD(root, "marge_pct"),
                ProjetsA80:       GetI(root, "projets_a_80"),
                ProjetsDepasses:  GetI(root, "projets_depasses"),
                ProjetsEnPerte:   GetI(root, "projets_en_perte"),
                ASurveiller:      top);
        }
        catch { return null; }
    }

    /// <summary>
    /// Maps one watch-list row: missing strings become empty, missing numbers become 0, and
    /// RemupParHeure is always left null.
    /// </summary>
    private static ProjectCosting ParseRow(JsonElement it)
    {
        return new ProjectCosting(
            ProjetId:        GetS(it, "projet_id") ?? "",
            Code:            GetS(it, "code") ?? "",
            NomProjet:       GetS(it, "nom_projet") ?? "",
            Statut:          GetS(it, "statut") ?? "",
            Profil:          GetS(it, "profil") ?? "",
            RemupParHeure:   null,
            TotalEntrees:    GetD(it, "total_entrees"),
            HeuresTravaillees: GetD(it, "heures_travaillees"),
            HeuresMateriaux: GetD(it, "heures_materiaux"),
            HeuresMENO:      GetD(it, "heures_meno"),
            HeuresTotales:   GetD(it, "heures_totales"),
            CoutEntrees:     GetD(it, "cout_entrees"),
            CoutTravail:     GetD(it, "cout_travail"),
            ImpactTheorique: GetD(it, "impact_theorique"),
            CoutSortiesReel: GetD(it, "cout_sorties_reel"),
            CoutTotal:       GetD(it, "cout_total"),
            BudgetMontant:   GetD(it, "budget_montant"),
            BudgetHeures:    GetD(it, "budget_heures"),
            RemainingBudgetMontant: GetD(it, "remaining_budget_montant"),
            RemainingBudgetHeures:  GetD(it, "remaining_budget_heures"),
            ConsommationMontantPct: GetD(it, "consommation_montant_pct"),
            ConsommationHeuresPct:  GetD(it, "consommation_heures_pct"),
            ConsommationGlobalePct: GetD(it, "consommation_globale_pct"),
            MontantFacture:  GetD(it, "montant_facture"),
            ValeurContrat:   GetD(it, "valeur_contrat"),
            TravauxEnCours:  GetD(it, "travaux_en_cours"),
            Profit:          GetD(it, "profit"),
            MargePct:        GetD(it, "marge_pct"));
    }

    private static IEnumerable<JsonElement> EnumerateArrayOrRec(JsonElement el)
    {
        if (el.ValueKind == JsonValueKind.Array)
        {
            foreach (var e in el.EnumerateArray()) yield return e;
            // yield break stops an array from also being checked as a string.
            yield break;
        }
        // The list may come as JSON text. A string that does not start with '[' after leading
        // whitespace yields nothing, and so does any other value kind.
        if (el.ValueKind == JsonValueKind.String)
        {
            var s = el.GetString();
            if (!string.IsNullOrWhiteSpace(s) && s!.TrimStart().StartsWith("["))
            {
                using var d = JsonDocument.Parse(s!);
                // Clone keeps each element usable after d is disposed at the end of the iteration.
                foreach (var e in d.RootElement.EnumerateArray())
                    yield return e.Clone();
            }
        }
    }
    private static string? GetS(JsonElement o, string k) => o.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    /// <summary>
    /// GetDecimal can still throw for a number beyond decimal's range, and GetAsync turns that into
    /// null.
    /// </summary>
    private static decimal GetD(JsonElement o, string k) => o.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
    private static int GetI(JsonElement o, string k) => o.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
}
