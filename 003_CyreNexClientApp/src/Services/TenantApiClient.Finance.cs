/*
 * Wraps the tenant API endpoints behind the finance screens. List calls turn a null reply into an
 * empty collection, while single reports and tax codes stay nullable for the caller to check. The
 * loan calls read named properties from raw JsonElement replies rather than typed DTOs, so a reply
 * without an expected property throws from GetProperty. The project dashboard is the one call
 * handed to a separate service, ProjectDashboardService, built on the same Http client.
 */
using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Appels nommés des écrans de finance : plan comptable, vieillissement, amortissement, banque, projets.</summary>
public partial class TenantApiClient
{
    /// <summary>
    /// The empty collection expression gives callers an empty list instead of null when nothing
    /// comes back.
    /// </summary>
    public async Task<List<Account>> ListAccountsAsync() => await GetTenantAsync<List<Account>>("accounts") ?? [];

    public Task<AgingReport?> GetAgingReportAsync() => GetTenantAsync<AgingReport>("reports/aging");
    /// <summary>
    /// Returns the raw file bytes; writing them to disk is left to the caller.
    /// </summary>
    public Task<byte[]> DownloadAgingReportPdfAsync() => DownloadTenantAsync("reports/aging/pdf");
    public Task<byte[]> DownloadAgingReportExcelAsync() => DownloadTenantAsync("reports/aging/excel");

    /// <summary>Amortissement d'un mois : <paramref name="apercu"/> calcule sans rien passer.</summary>
    public Task<DepreciationResult> RunDepreciationAsync(int annee, int mois, bool apercu) =>
        SendTenantAsync<DepreciationResult>(HttpMethod.Post, "depreciation/run", new { year = annee, month = mois, dryRun = apercu });
    public async Task<List<DepreciationRunSummary>> ListDepreciationRunsAsync() => await GetTenantAsync<List<DepreciationRunSummary>>("depreciation/runs") ?? [];
    public async Task<List<FixedAsset>> ListFixedAssetsAsync() => await GetTenantAsync<List<FixedAsset>>("fixed-assets") ?? [];
    /// <summary>Tableau mois par mois d'une immobilisation : period, opening, amount, accumulated, closing, journalNumber.</summary>
    public async Task<List<JsonElement>> GetDepreciationScheduleAsync(Guid id) => await GetTenantAsync<List<JsonElement>>($"fixed-assets/{id}/schedule") ?? [];

    public async Task<List<BankAccount>> ListBankAccountsAsync() => await GetTenantAsync<List<BankAccount>>("bank-accounts") ?? [];
    /// <summary>
    /// Unlike the other lists here, a null reply is passed through, so callers must handle null.
    /// </summary>
    public Task<List<TaxCodeInfo>?> ListTaxCodesAsync() => GetTenantAsync<List<TaxCodeInfo>>("tax-codes");

    /// <summary>Fractionne une transaction ; un doublon probable revient en ApiRefusException 409 tant qu'il n'est pas confirmé.</summary>
    public Task<SplitMessage> FractionnerTransactionAsync(Guid transaction, List<SplitLineRequest> lignes, bool memoriser, bool confirmerDoublon) =>
        SendTenantAsync<SplitMessage>(HttpMethod.Post, $"bank-transactions/{transaction}/split", new { lines = lignes, memorize = memoriser, confirmDuplicate = confirmerDoublon });

    public async Task<List<LoanSummary>> ListerPretsBancairesAsync() => await GetTenantAsync<List<LoanSummary>>("bank-loans") ?? [];

    /// <summary>Apparie les versements échus aux sorties de banque ; <paramref name="essai"/> ne comptabilise rien.</summary>
    public async Task<string> ApparierPretAsync(Guid pret, bool essai) =>
        (await SendTenantAsync<JsonElement>(HttpMethod.Post, $"bank-loans/{pret}/match?dryRun={(essai ? "true" : "false")}")).GetProperty("message").GetString() ?? "";

    /// <summary>Versement, intérêts totaux et tableau d'amortissement d'un prêt, sans le créer.</summary>
    public async Task<(decimal Versement, decimal Interets, IEnumerable<LoanRow> Lignes)> ApercuPretAsync(decimal capital, decimal taux, int parAn,
        int nombre, DateTime premier, Guid comptePassif, Guid compteInterets)
    {
        // The preview sends the same loan terms as CreerPretBancaireAsync, minus name, lender and
        // statement text, so the schedule shown matches what creation would use.
        var r = await SendTenantAsync<JsonElement>(HttpMethod.Post, "bank-loans/preview",
            new { principal = capital, annualRate = taux, paymentsPerYear = parAn, termPeriods = nombre, firstPaymentDate = premier, loanAccountId = comptePassif, interestAccountId = compteInterets });
        // Rows are deserialized with the class's shared Json options so LoanRow property names
        // match the reply; GetDecimal throws if payment or totalInterest is not a number.
        return (r.GetProperty("payment").GetDecimal(), r.GetProperty("totalInterest").GetDecimal(), r.GetProperty("rows").Deserialize<List<LoanRow>>(Json)!);
    }

    /// <summary>
    /// The reply is awaited only to surface failures; nothing from it reaches the caller.
    /// </summary>
    public Task CreerPretBancaireAsync(string nom, string? preteur, decimal capital, decimal taux, int parAn, int nombre, DateTime premier,
        Guid comptePassif, Guid compteInterets, string? texteReleve) =>
        SendTenantAsync<JsonElement>(HttpMethod.Post, "bank-loans", new
        {
            name = nom, lender = preteur, principal = capital, annualRate = taux, paymentsPerYear = parAn, termPeriods = nombre,
            firstPaymentDate = premier, loanAccountId = comptePassif, interestAccountId = compteInterets, matchText = texteReleve,
        });

    public async Task<List<ProjectCosting>> ListProjectCostingAsync() => await GetTenantAsync<List<ProjectCosting>>("projects/costing") ?? [];
    /// <summary>
    /// A new ProjectDashboardService is created on each call, sharing this client's Http.
    /// </summary>
    public Task<ProjectDashboard?> GetProjectDashboardAsync() => new ProjectDashboardService(Http).GetAsync();
    public async Task<List<Project>> ListProjectsAsync() => await GetTenantAsync<List<Project>>("projects") ?? [];
    /// <summary>Enregistre le budget (dollars et heures) du projet.</summary>
    public Task SaveProjectAsync(Project projet) =>
        SendTenantAsync<JsonElement?>(HttpMethod.Put, $"projects/{projet.Id}/budget", new { budget = projet.Budget, budgetHours = projet.BudgetHours });
}
