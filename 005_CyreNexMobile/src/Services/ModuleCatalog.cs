/*
 * Holds a fixed catalogue of business modules as ModuleInfo records and offers helpers to narrow
 * and group it for display. FilterByActiveServerIds keeps the catalogue entries whose ServerId
 * appears in a given id list, and GroupByCategory buckets any module sequence by category using
 * the fixed rank table in CategoryOrder. GetEnabledAsync fetches the tenant's enabled module ids
 * over HTTP with the MobileApiClient token and base address. It keeps the parsed response in two
 * static fields for five minutes and falls back to every catalogue id when the request or parsing
 * fails. ClearCache forces the next GetEnabledAsync call to fetch again.
 */
using System.Text.Json;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Catalogue des modules métier de la plateforme.
/// </summary>
public static class ModuleCatalog
{
    /// <summary>Liste canonique des modules serveur.</summary>
    public static readonly ModuleInfo[] All = new[]
    {
        // ===== COMPTABILITÉ =====
        new ModuleInfo("Customers", "👥", "Clients", "Comptabilité", true, "customers"),
        new ModuleInfo("Vendors", "🏢", "Fournisseurs", "Comptabilité", true, "vendors"),
        new ModuleInfo("Invoicing", "🧾", "Facturation", "Comptabilité", true, "invoices"),
        new ModuleInfo("Quotes", "📄", "Soumissions", "Ventes", true, "quotes"),
        new ModuleInfo("PurchaseOrders", "📋", "Bons d'achat", "Achats", true, "purchase-orders"),
        new ModuleInfo("Inventory", "📦", "Inventaire", "Stock", true, "products"),
        new ModuleInfo("AccountsReceivable", "📊", "Comptes clients", "Comptabilité", true, "ar"),
        new ModuleInfo("AccountsPayable", "📊", "Comptes fournisseurs", "Comptabilité", true, "ap"),
        new ModuleInfo("SalesTax", "🧮", "Taxes TPS/TVQ", "Fiscalité", true, "tax"),
        new ModuleInfo("FinancialReports", "📈", "Rapports financiers", "Rapports", true, "reports"),
        new ModuleInfo("CashFlow", "💰", "Cashflow", "Rapports", true, "cashflow"),
        new ModuleInfo("AuditTrail", "📜", "Piste de vérification", "Sécurité", true, "audit-log"),
        new ModuleInfo("ReceiptOcr", "📸", "Import facture IA", "Productivité", true, "smart-import"),
        new ModuleInfo("ForgeronIa", "🔨", "Forgeron IA", "IA", true, "forgeron"),
        new ModuleInfo("DocumentSigning", "✍", "Signature électronique", "Productivité", true, "signature"),
        new ModuleInfo("Calendar", "📅", "Calendrier", "Productivité", true, "calendar"),
        new ModuleInfo("GeneralLedger", "📒", "Grand livre", "Comptabilité"),
        new ModuleInfo("ChartOfAccounts", "🗂", "Plan comptable", "Comptabilité"),

        // ===== BANCAIRE & PAIEMENTS =====
        new ModuleInfo("BankReconciliation", "🏦", "Rapprochement bancaire", "Bancaire", true, "banking"),
        new ModuleInfo("BankFeeds", "🔗", "Flux bancaires", "Bancaire", true, "banking"),
        new ModuleInfo("BankingAuto", "🏦", "Bancaire auto (Plaid/Flinks)", "Bancaire", true, "banking"),

        // ===== PAIE =====
        new ModuleInfo("Payroll", "👷", "Paie québécoise", "RH", true, "payroll"),
        new ModuleInfo("PayrollComplete", "👷", "Paie complète + T4/RL-1", "RH", true, "payroll"),
        new ModuleInfo("Hr", "👥", "Ressources humaines", "RH"),
        new ModuleInfo("VacationTracking", "🏖", "Vacances", "RH"),
        new ModuleInfo("PerformanceReviews", "📝", "Évaluations RH", "RH"),
        new ModuleInfo("Recruitment", "🎯", "Recrutement (ATS)", "RH"),

        // ===== PROJETS =====
        new ModuleInfo("ProjectAccounting", "📁", "Comptabilité projet", "Projets", true, "projects"),
        new ModuleInfo("JobCosting", "🔨", "Coût de revient", "Projets", true, "projects"),
        new ModuleInfo("TimeTracking", "⏱", "Suivi du temps", "Productivité", true, "projects"),
        new ModuleInfo("ExpenseManagement", "💸", "Gestion dépenses", "Productivité"),

        // ===== COMPTABILITÉ AVANCÉE =====
        new ModuleInfo("MultiCurrency", "💱", "Multi-devises", "Comptabilité"),
        new ModuleInfo("MultiCompany", "🏢", "Multi-sociétés", "Comptabilité"),
        new ModuleInfo("Budgeting", "🎯", "Budgets", "Rapports"),
        new ModuleInfo("Forecasting", "🔮", "Prévisions", "Rapports"),
        new ModuleInfo("CashFlowForecast", "📈", "Prévision cashflow ML", "Rapports", true, "cashflow-forecast"),
        new ModuleInfo("TaxReports", "🧾", "Rapports fiscaux", "Fiscalité"),
        new ModuleInfo("TaxFilingsQc", "🏛", "Déclarations Revenu QC", "Fiscalité"),
        new ModuleInfo("YearEndSlips", "📑", "T4 / RL-1 / T5", "Fiscalité"),
        new ModuleInfo("FixedAssets", "🏭", "Immobilisations", "Comptabilité"),
        new ModuleInfo("Depreciation", "📉", "Amortissements", "Comptabilité"),
        new ModuleInfo("DocumentManagement", "📂", "Documents", "Productivité"),

        // ===== FACTURATION =====
        new ModuleInfo("EInvoicing", "📧", "Facturation électronique", "Comptabilité"),
        new ModuleInfo("RecurringInvoices", "🔁", "Factures récurrentes", "Comptabilité"),
        new ModuleInfo("SubscriptionBilling", "💳", "Abonnements", "Comptabilité"),

        // ===== COMMERCE =====
        new ModuleInfo("PointOfSale", "🏪", "Point de vente (POS)", "Commerce"),
        new ModuleInfo("EcommerceIntegration", "🛒", "E-commerce sync", "Commerce"),
        new ModuleInfo("Shipping", "📦", "Expédition", "Commerce"),

        // ===== PRODUCTION =====
        new ModuleInfo("Manufacturing", "🏭", "Fabrication", "Production"),
        new ModuleInfo("ManufacturingMrp", "⚙", "Fabrication MRP", "Production"),
        new ModuleInfo("ManufacturingDeep", "🔧", "Fabrication avancée", "Production"),
        new ModuleInfo("ServiceManagement", "🛠", "Services", "Production"),
        new ModuleInfo("FieldService", "🚐", "Service sur place", "Production"),
        new ModuleInfo("Maintenance", "🔧", "Maintenance préventive", "Production"),

        // ===== VENTES & MARKETING =====
        new ModuleInfo("Crm", "🎯", "CRM", "Ventes"),
        new ModuleInfo("CustomerSegmentation", "📊", "Segmentation clients", "Ventes"),
        new ModuleInfo("VendorSegmentation", "📊", "Segmentation fournisseurs", "Achats"),
        new ModuleInfo("Marketing", "📢", "Marketing", "Marketing"),
        new ModuleInfo("MarketingAutomation", "🤖", "Marketing automation", "Marketing"),
        new ModuleInfo("SocialMedia", "📱", "Réseaux sociaux", "Marketing"),

        // ===== COMMUNICATION =====
        new ModuleInfo("EmailClient", "📧", "Email client", "Communication"),
        new ModuleInfo("Tasks", "✅", "Tâches", "Productivité"),
        new ModuleInfo("Contacts", "📇", "Contacts unifiés", "Communication"),
        new ModuleInfo("Voip", "📞", "Téléphonie VoIP", "Communication"),
        new ModuleInfo("Sms", "💬", "SMS", "Communication"),
        new ModuleInfo("LiveChat", "💬", "Live chat", "Communication"),
        new ModuleInfo("Helpdesk", "🎟", "Helpdesk", "Support"),
        new ModuleInfo("TeamsMeetings", "🎥", "Réunions Teams", "Communication"),

        // ===== VERTICAUX MÉTIER =====
        new ModuleInfo("RealEstate", "🏠", "Immobilier", "Verticaux", true, "real-estate"),
        new ModuleInfo("RentalAdvanced", "🏘", "Immobilier locatif avancé", "Verticaux", true, "real-estate"),
        new ModuleInfo("ConstructionCcq", "🏗", "Construction CCQ", "Verticaux", true, "ccq"),
        new ModuleInfo("CcqAdvanced", "🏗", "CCQ avancé", "Verticaux", true, "ccq"),
        new ModuleInfo("Booking", "📆", "Réservations", "Verticaux", true, "booking"),
        new ModuleInfo("Restaurant", "🍽", "Restaurant", "Verticaux", true, "restaurant"),
        new ModuleInfo("Salon", "💇", "Salon de coiffure", "Verticaux", true, "salon"),
        new ModuleInfo("Daycare", "👶", "Garderie", "Verticaux", true, "daycare"),
        new ModuleInfo("Medical", "🏥", "Clinique médicale", "Verticaux", true, "medical"),

        // ===== INTÉGRATIONS =====
        new ModuleInfo("BusinessIntelligence", "📊", "Business Intelligence", "Rapports"),
        new ModuleInfo("ApiWebhooks", "🔌", "API & Webhooks", "Intégrations"),
        new ModuleInfo("PublicApi", "🔌", "API publique", "Intégrations"),
        new ModuleInfo("Marketplace", "🛍", "Marketplace modules", "Intégrations", true, "marketplace"),
        new ModuleInfo("DataMigration", "📥", "Migration QB/Sage", "Outils", true, "migration"),

        // ===== SÉCURITÉ =====
        new ModuleInfo("BackupsRestore", "💾", "Backups automatiques", "Sécurité"),
        new ModuleInfo("TwoFactorAuth", "🔐", "Authentification 2FA", "Sécurité"),
        new ModuleInfo("AuditLogs", "📜", "Journaux d'audit avancés", "Sécurité"),
        new ModuleInfo("AnomalyDetection", "⚠", "Détection d'anomalies", "Sécurité"),
        new ModuleInfo("InvoiceOcr", "📸", "OCR factures avancé", "IA"),
        new ModuleInfo("CompanyInsights", "💡", "Insights entreprise", "IA"),

        // ===== RAPPORTS =====
        new ModuleInfo("SalesByProduct", "🏆", "Top produits", "Rapports", true, "reports"),
        new ModuleInfo("InventoryTurnover", "🔄", "Rotation stock", "Stock"),

        // ===== PERSONNALISATION =====
        new ModuleInfo("CustomFields", "🔧", "Champs personnalisés", "Personnalisation"),

        // ===== PAIEMENTS =====
        new ModuleInfo("StripeWebhook", "💳", "Stripe (paiements)", "Paiements", true, "stripe")
    };

    /// <summary>Filtre les modules statiques par les Ids actifs côté serveur (case-insensitive).</summary>
    public static ModuleInfo[] FilterByActiveServerIds(IEnumerable<string> activeServerIds)
    {
        // The set compares ids case-insensitively and collapses duplicates, so the order and
        // repetition of the input do not matter. For example, ["crm", "CRM", "invoicing"] becomes
        // two entries that match ServerId "Crm" and "Invoicing".
        var set = new HashSet<string>(activeServerIds, StringComparer.OrdinalIgnoreCase);
        // Filtering walks All rather than the input, so the result keeps catalogue order. Ids that
        // match no catalogue entry are silently dropped, and an empty input gives an empty array.
        return All.Where(m => set.Contains(m.ServerId)).ToArray();
    }

    /// <summary>Les modules groupés par catégorie, ordre canonique des catégories FR (Comptabilité en premier).</summary>
    public static Dictionary<string, ModuleInfo[]> GroupByCategory(IEnumerable<ModuleInfo> modules) =>
        modules.GroupBy(m => m.Category)
               .OrderBy(g => CategoryOrder(g.Key))
               .ToDictionary(g => g.Key, g => g.OrderBy(m => m.Label).ToArray());

    /// <summary>
    /// Ranks the categories for GroupByCategory, with lower numbers first. Every category used in
    /// All has a rank from 1 to 22. Any other category gets 99, and LINQ's stable OrderBy keeps
    /// such groups in the order GroupBy first met them.
    /// </summary>
    private static int CategoryOrder(string cat) => cat switch
    {
        "Comptabilité" => 1,
        "Ventes" => 2,
        "Achats" => 3,
        "Stock" => 4,
        "Commerce" => 5,
        "Production" => 6,
        "Projets" => 7,
        "RH" => 8,
        "Fiscalité" => 9,
        "Rapports" => 10,
        "Marketing" => 11,
        "Communication" => 12,
        "Support" => 13,
        "IA" => 14,
        "Verticaux" => 15,
        "Bancaire" => 16,
        "Paiements" => 17,
        "Productivité" => 18,
        "Intégrations" => 19,
        "Outils" => 20,
        "Sécurité" => 21,
        "Personnalisation" => 22,
        _ => 99
    };

    /// <summary>Cached parsed response from /tenant/me/modules.</summary>
    private static EnabledModulesResponse? _cached;
    /// <summary>
    /// Time of the last successful parse, compared with DateTime.UtcNow. It stays at the DateTime
    /// default until a fetch succeeds, and it is written nowhere else.
    /// </summary>
    private static DateTime _cachedAt;

    /// <summary>Récupère la liste autoritative des modules activés pour le tenant courant (cache 5 min).</summary>
    public static async Task<EnabledModulesResponse> GetEnabledAsync(CancellationToken ct = default)
    {
        // A cached response is reused while it is younger than five minutes. For example, a
        // response fetched at time t is returned at t plus 4 min 59 s, but at t plus 5 min
        // TotalMinutes equals 5, the check fails, and a new request is sent.
        if (_cached is not null && (DateTime.UtcNow - _cachedAt).TotalMinutes < 5)
            return _cached;

        // The bare catch below also traps cancellation through ct, network errors and malformed
        // JSON, so callers get the full-catalogue fallback instead of an exception.
        try
        {
            // A new client is created and disposed on every uncached call, with a 15-second span
            // passed to SecureHttpFactory.
            using var http = SecureHttpFactory.Create(TimeSpan.FromSeconds(15));
            // The bearer token is attached only when the client reports it is authenticated and
            // holds a token. Otherwise the request is sent without an Authorization header, and a
            // rejected request falls into the non-success branch.
            if (MobileApiClient.IsAuthenticated && MobileApiClient.Token is not null)
            {
                http.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", MobileApiClient.Token);
            }
            // If MobileApiClient.BaseUrl is null, a built-in default base address is used. The
            // endpoint path is appended directly, so a BaseUrl ending in a slash yields a double
            // slash.
            var url = (MobileApiClient.BaseUrl ?? "https://api.ledgerhub.example") + "/api/tenant/me/modules";
            using var resp = await http.GetAsync(url, ct);
            // Any non-2xx status returns every catalogue ServerId, with both counts set to
            // All.Length. This branch assigns _cached but leaves _cachedAt unchanged, so the age
            // check still measures from the last successful parse. After a first-ever failure, the
            // next call requests again.
            if (!resp.IsSuccessStatusCode)
            {
                // fallback : tous les modules du catalogue
                return _cached = new EnabledModulesResponse(
                    All.Select(m => m.ServerId).ToArray(), All.Length, All.Length);
            }
            // The body is parsed as a stream. The JsonDocument is disposed when the method leaves
            // the try block, so only strings and ints copied out of it survive.
            using var doc = await JsonDocument.ParseAsync(await resp.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
            var root = doc.RootElement;
            var enabled = new List<string>();
            // A missing property, or one that is not an array, leaves the list empty instead of
            // failing.
            if (root.TryGetProperty("enabledModules", out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                // A JSON null entry is stored as an empty string, which no catalogue ServerId
                // equals, so FilterByActiveServerIds ignores it. A non-string entry makes
                // GetString throw, which leads to the catch fallback.
                foreach (var m in arr.EnumerateArray()) enabled.Add(m.GetString() ?? "");
            }
            // Without a totalAvailable property, the catalogue size is reported. A present but
            // non-numeric value makes GetInt32 throw and triggers the catch fallback.
            var total = root.TryGetProperty("totalAvailable", out var t) ? t.GetInt32() : All.Length;
            // Count falls back to the number of ids actually read, so a response without
            // enabledModules and without count reports 0.
            var cnt = root.TryGetProperty("count", out var c) ? c.GetInt32() : enabled.Count;
            _cached = new EnabledModulesResponse(enabled.ToArray(), total, cnt);
            // The timestamp is set only on this successful path, which is the only way to start a
            // new five-minute window.
            _cachedAt = DateTime.UtcNow;
            return _cached;
        }
        catch
        {
            // Any exception, including cancellation, yields the same full-catalogue response as a
            // non-success status. It is assigned to _cached without refreshing _cachedAt.
            return _cached = new EnabledModulesResponse(
                All.Select(m => m.ServerId).ToArray(), All.Length, All.Length);
        }
    }

    /// <summary>
    /// Only _cached is reset. Its null check alone makes the next GetEnabledAsync call fetch again,
    /// whatever _cachedAt holds.
    /// </summary>
    public static void ClearCache() => _cached = null;

    /// <summary>Record d'un module, identifié côté serveur par <see cref="ServerId"/>.</summary>
    public sealed record ModuleInfo(
        string ServerId,
        string Icon,
        string Label,
        string Category,
        bool IsImplementedInMobile = false,
        string? PlannedScreen = null);

    /// <summary>Réponse de l'endpoint GET /api/tenant/me/modules.</summary>
    public sealed record EnabledModulesResponse(
        string[] EnabledModules,
        int TotalAvailable,
        int Count);
}
