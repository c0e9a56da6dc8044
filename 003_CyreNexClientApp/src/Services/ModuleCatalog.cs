/*
 * Keeps a fixed catalog of client modules. Each entry pairs a shared ModuleId with French and
 * English labels, a category label, an icon glyph and a sort number. A second list gives the fixed
 * order of the category labels. Both lists are built once, when the class is first used, and are
 * exposed only through read-only interfaces. The only link between the two lists is plain text: an
 * entry's Category string has to be spelled exactly like one of the labels in Categories. Every
 * category used by an entry here does appear in that list.
 */
using System.Collections.Generic;
using CyreNex.Shared.Modules;

namespace CyreNex.Client.App.Services;

// ═══════════════════════════════════════════════════════════════
// ModuleCatalog — Centralized module definitions with display names.
//
// Each module in the client maps to a ModuleId (from Shared).
// ═══════════════════════════════════════════════════════════════

public static class ModuleCatalog
{
    /// <summary>
    /// Entries keep their declaration order, not SortOrder order. The Category field decides where
    /// an entry belongs, not the banner comment above it. Customers, Vendors and EmailClient sit
    /// under sales, purchasing and communications banners, yet they carry "★ Quotidien". SortOrder
    /// numbers start again in each category and leave gaps, for example 1 to 10 in Fiscalité, 998
    /// and 999 for the last two "★ Quotidien" entries, and 90 to 95 for some Pilotage entries. The
    /// numbers can also repeat within a category: Depreciation and BankingAuto both use 8 in
    /// Comptabilité.
    /// </summary>
    public static readonly IReadOnlyList<ModuleEntry> All = new ModuleEntry[]
    {
        // ═══ Comptabilité ═══
        new() { Id = ModuleId.GeneralLedger,       DisplayFr = "Comptabilité générale",  DisplayEn = "General ledger",       Category = "Comptabilité", Icon = "▤", SortOrder = 1 },
        new() { Id = ModuleId.ChartOfAccounts,     DisplayFr = "Plan comptable",         DisplayEn = "Chart of accounts",    Category = "Comptabilité", Icon = "≣", SortOrder = 2 },
        new() { Id = ModuleId.BankReconciliation,      DisplayFr = "Conciliation bancaire",  DisplayEn = "Bank reconciliation",  Category = "Comptabilité", Icon = "⚖", SortOrder = 3 },
        new() { Id = ModuleId.CashFlow,            DisplayFr = "Trésorerie",             DisplayEn = "Cash flow",            Category = "Comptabilité", Icon = "◈", SortOrder = 4 },
        new() { Id = ModuleId.AccountsReceivable,  DisplayFr = "Comptes clients",        DisplayEn = "Accounts receivable",  Category = "Comptabilité", Icon = "↘", SortOrder = 5 },
        new() { Id = ModuleId.AccountsPayable,     DisplayFr = "Comptes fournisseurs",   DisplayEn = "Accounts payable",     Category = "Comptabilité", Icon = "↗", SortOrder = 6 },
        new() { Id = ModuleId.FixedAssets,         DisplayFr = "Immobilisations",        DisplayEn = "Fixed assets",         Category = "Comptabilité", Icon = "▦", SortOrder = 7 },
        new() { Id = ModuleId.Depreciation,        DisplayFr = "Amortissement",          DisplayEn = "Depreciation",         Category = "Comptabilité", Icon = "▼", SortOrder = 8 },
        new() { Id = ModuleId.BankFeeds,           DisplayFr = "Flux bancaires",         DisplayEn = "Bank feeds",           Category = "Comptabilité", Icon = "↺", SortOrder = 9 },
        new() { Id = ModuleId.AuditTrail,          DisplayFr = "Piste de vérification",  DisplayEn = "Audit trail",          Category = "Comptabilité", Icon = "🔍", SortOrder = 10 },

        // ═══ Ventes & Clients ═══
        new() { Id = ModuleId.Customers,           DisplayFr = "Clients",                DisplayEn = "Customers",            Category = "★ Quotidien",   Icon = "👥", SortOrder = 2 },
        new() { Id = ModuleId.Invoicing,           DisplayFr = "Facturation",            DisplayEn = "Invoicing",            Category = "Ventes",       Icon = "🧾", SortOrder = 2 },
        new() { Id = ModuleId.Quotes,              DisplayFr = "Soumissions",            DisplayEn = "Quotes",               Category = "Ventes",       Icon = "📝", SortOrder = 3 },
        new() { Id = ModuleId.RecurringInvoices,   DisplayFr = "Facturation récurrente", DisplayEn = "Recurring invoices",   Category = "Ventes",       Icon = "↻", SortOrder = 4 },
        new() { Id = ModuleId.SubscriptionBilling,       DisplayFr = "Abonnements",            DisplayEn = "Subscriptions",        Category = "Ventes",       Icon = "🔄", SortOrder = 5 },
        new() { Id = ModuleId.PointOfSale,         DisplayFr = "Point de vente",         DisplayEn = "Point of sale",        Category = "Ventes",       Icon = "🏪", SortOrder = 6 },
        new() { Id = ModuleId.EcommerceIntegration,           DisplayFr = "E-commerce",             DisplayEn = "E-commerce",           Category = "Ventes",       Icon = "🛒", SortOrder = 7 },
        new() { Id = ModuleId.Shipping,   DisplayFr = "Expédition",             DisplayEn = "Shipping",             Category = "Ventes",       Icon = "📦", SortOrder = 8 },
        new() { Id = ModuleId.EInvoicing,          DisplayFr = "Facturation électronique", DisplayEn = "E-invoicing",        Category = "Ventes",       Icon = "⚡", SortOrder = 9 },

        // ═══ Achats & Inventaire ═══
        new() { Id = ModuleId.Vendors,             DisplayFr = "Fournisseurs",           DisplayEn = "Vendors",              Category = "★ Quotidien",   Icon = "🏢", SortOrder = 3 },
        new() { Id = ModuleId.PurchaseOrders,      DisplayFr = "Bons de commande",       DisplayEn = "Purchase orders",      Category = "Achats",       Icon = "📋", SortOrder = 2 },
        new() { Id = ModuleId.Inventory,           DisplayFr = "Inventaire",             DisplayEn = "Inventory",            Category = "Achats",       Icon = "📦", SortOrder = 3 },
        new() { Id = ModuleId.Manufacturing,    DisplayFr = "Fabrication (BOM)",      DisplayEn = "Manufacturing (BOM)",  Category = "Achats",       Icon = "🏭", SortOrder = 4 },

        // ═══ Fiscalité & International ═══
        new() { Id = ModuleId.SalesTax,            DisplayFr = "Taxes de vente",         DisplayEn = "Sales tax",            Category = "Fiscalité",    Icon = "%", SortOrder = 1 },
        new() { Id = ModuleId.TaxReports,          DisplayFr = "Rapports fiscaux",       DisplayEn = "Tax reports",          Category = "Fiscalité",    Icon = "📊", SortOrder = 2 },
        new() { Id = ModuleId.MultiCurrency,       DisplayFr = "Multi-devises",          DisplayEn = "Multi-currency",       Category = "Fiscalité",    Icon = "$", SortOrder = 3 },
        new() { Id = ModuleId.MultiCompany,        DisplayFr = "Multi-entreprises",      DisplayEn = "Multi-company",        Category = "Fiscalité",    Icon = "🏛", SortOrder = 4 },

        // ═══ Paie & RH ═══
        new() { Id = ModuleId.Payroll,             DisplayFr = "Paie",                   DisplayEn = "Payroll",              Category = "Paie & RH",    Icon = "💵", SortOrder = 1 },
        new() { Id = ModuleId.TimeTracking,        DisplayFr = "Suivi du temps",         DisplayEn = "Time tracking",        Category = "Paie & RH",    Icon = "⏱", SortOrder = 2 },
        new() { Id = ModuleId.Hr,      DisplayFr = "Ressources humaines",    DisplayEn = "HR",                   Category = "Paie & RH",    Icon = "👤", SortOrder = 3 },
        new() { Id = ModuleId.VacationTracking,    DisplayFr = "Vacances et congés",     DisplayEn = "Vacation tracking",    Category = "Paie & RH",    Icon = "🏖", SortOrder = 4 },
        new() { Id = ModuleId.PerformanceReviews,  DisplayFr = "Évaluations",            DisplayEn = "Performance reviews",  Category = "Paie & RH",    Icon = "⭐", SortOrder = 5 },
        new() { Id = ModuleId.ConstructionCcq,        DisplayFr = "CCQ — Construction Québec", DisplayEn = "CCQ — Quebec Construction", Category = "Paie & RH", Icon = "🏗", SortOrder = 6 },

        // ═══ Projets ═══
        new() { Id = ModuleId.ProjectAccounting,   DisplayFr = "Comptabilité par projet", DisplayEn = "Project accounting",   Category = "Projets",      Icon = "📁", SortOrder = 1 },
        new() { Id = ModuleId.JobCosting,          DisplayFr = "Coût par projet",        DisplayEn = "Job costing",          Category = "Projets",      Icon = "🎯", SortOrder = 2 },
        new() { Id = ModuleId.ExpenseManagement,   DisplayFr = "Gestion des dépenses",   DisplayEn = "Expense management",   Category = "Projets",      Icon = "💳", SortOrder = 3 },

        // ═══ Communications ═══
        new() { Id = ModuleId.EmailClient,      DisplayFr = "Communications",         DisplayEn = "Communications",       Category = "★ Quotidien",   Icon = "📬", SortOrder = 1 },
        new() { Id = ModuleId.Calendar,            DisplayFr = "Calendrier",             DisplayEn = "Calendar",             Category = "Communications", Icon = "📅", SortOrder = 2 },
        new() { Id = ModuleId.Tasks,               DisplayFr = "Tâches",                 DisplayEn = "Tasks",                Category = "Communications", Icon = "✓", SortOrder = 3 },
        new() { Id = ModuleId.Contacts,            DisplayFr = "Contacts",               DisplayEn = "Contacts",             Category = "Communications", Icon = "📇", SortOrder = 4 },
        new() { Id = ModuleId.Voip,                DisplayFr = "Téléphonie VoIP",        DisplayEn = "VoIP",                 Category = "Communications", Icon = "📞", SortOrder = 5 },
        new() { Id = ModuleId.Sms,                 DisplayFr = "SMS",                    DisplayEn = "SMS",                  Category = "Communications", Icon = "💬", SortOrder = 6 },

        // ═══ CRM & Marketing ═══
        new() { Id = ModuleId.Crm,                 DisplayFr = "CRM",                    DisplayEn = "CRM",                  Category = "CRM & Marketing", Icon = "♥", SortOrder = 1 },
        new() { Id = ModuleId.Marketing,      DisplayFr = "Marketing courriel",     DisplayEn = "Email marketing",      Category = "CRM & Marketing", Icon = "📣", SortOrder = 2 },
        new() { Id = ModuleId.DocumentSigning,         DisplayFr = "Signatures électroniques", DisplayEn = "E-signatures",       Category = "CRM & Marketing", Icon = "✍", SortOrder = 3 },

        // ═══ Analyse & Rapports ═══
        new() { Id = ModuleId.Budgeting,           DisplayFr = "Budgets",                DisplayEn = "Budgeting",            Category = "Pilotage",     Icon = "📈", SortOrder = 1 },
        new() { Id = ModuleId.Forecasting,         DisplayFr = "Prévisions",             DisplayEn = "Forecasting",          Category = "Pilotage",     Icon = "🔮", SortOrder = 2 },
        new() { Id = ModuleId.FinancialReports,    DisplayFr = "Rapports financiers",    DisplayEn = "Financial reports",    Category = "Pilotage",     Icon = "📑", SortOrder = 3 },
        new() { Id = ModuleId.BusinessIntelligence,         DisplayFr = "Tableau de bord BI",     DisplayEn = "BI",                   Category = "Pilotage",     Icon = "🎛", SortOrder = 4 },
        new() { Id = ModuleId.ApiWebhooks,         DisplayFr = "API & Webhooks",         DisplayEn = "API & Webhooks",       Category = "Pilotage",     Icon = "🔌", SortOrder = 5 },

        // ═══ Services & Construction ═══
        new() { Id = ModuleId.ServiceManagement,   DisplayFr = "Gestion des services",   DisplayEn = "Service management",   Category = "Services terrain", Icon = "🔧", SortOrder = 1 },
        new() { Id = ModuleId.FieldService,        DisplayFr = "Services terrain",       DisplayEn = "Field service",        Category = "Services terrain", Icon = "🚚", SortOrder = 2 },
        new() { Id = ModuleId.DocumentManagement,  DisplayFr = "Gestion documentaire",   DisplayEn = "Document management", Category = "Services terrain", Icon = "📂", SortOrder = 3 },
        new() { Id = ModuleId.RealEstate,          DisplayFr = "Immobilier",             DisplayEn = "Real Estate",          Category = "Modules sectoriels", Icon = "🏘", SortOrder = 1 },
        new() { Id = ModuleId.ReceiptOcr,          DisplayFr = "Lecture des reçus (OCR)", DisplayEn = "Receipt OCR",         Category = "Modules sectoriels", Icon = "📸", SortOrder = 2 },
        new() { Id = ModuleId.CustomFields,        DisplayFr = "Champs personnalisés",   DisplayEn = "Custom fields",        Category = "Pilotage",     Icon = "🎨", SortOrder = 6 },
        new() { Id = ModuleId.StripeWebhook, DisplayFr = "Auto-réconciliation Stripe", DisplayEn = "Stripe auto-reconcile", Category = "Pilotage", Icon = "💳", SortOrder = 7 },
        new() { Id = ModuleId.CustomerSegmentation, DisplayFr = "Segmentation clients",  DisplayEn = "Customer segmentation", Category = "Pilotage", Icon = "🎯", SortOrder = 8 },
        new() { Id = ModuleId.VendorSegmentation,  DisplayFr = "Segmentation fournisseurs", DisplayEn = "Vendor segmentation", Category = "Pilotage", Icon = "🏢", SortOrder = 9 },
        new() { Id = ModuleId.InventoryTurnover,   DisplayFr = "Rotation des stocks",    DisplayEn = "Inventory turnover",   Category = "Pilotage",     Icon = "📊", SortOrder = 10 },
        new() { Id = ModuleId.CompanyInsights,  DisplayFr = "Santé de l'entreprise",  DisplayEn = "Company health",       Category = "Pilotage",     Icon = "🩺", SortOrder = 11 },
        new() { Id = ModuleId.SalesByProduct, DisplayFr = "Ventes par produit",     DisplayEn = "Sales by product",     Category = "Pilotage",     Icon = "📈", SortOrder = 12 },
        new() { Id = ModuleId.ForgeronIa,             DisplayFr = "Forgeron IA",            DisplayEn = "AI Smith",             Category = "Forgeron IA",  Icon = "🔨", SortOrder = 1 },
        new() { Id = ModuleId.SocialMedia,         DisplayFr = "Réseaux sociaux",        DisplayEn = "Social media",         Category = "CRM & Marketing", Icon = "📱", SortOrder = 99 },
        new() { Id = ModuleId.Helpdesk,            DisplayFr = "Billets de soutien",     DisplayEn = "Helpdesk",             Category = "Communications", Icon = "🎫", SortOrder = 50 },
        new() { Id = ModuleId.ManufacturingMrp,    DisplayFr = "Production / MRP",       DisplayEn = "Manufacturing",        Category = "Production",   Icon = "🏭", SortOrder = 1 },
        new() { Id = ModuleId.Maintenance, DisplayFr = "Maintenance équipements", DisplayEn = "Maintenance",            Category = "Production",   Icon = "🔧", SortOrder = 2 },
        new() { Id = ModuleId.MarketingAutomation, DisplayFr = "Automatisation marketing", DisplayEn = "Marketing automation", Category = "CRM & Marketing", Icon = "⚙", SortOrder = 50 },
        new() { Id = ModuleId.LiveChat,            DisplayFr = "Clavardage du site web", DisplayEn = "Live Chat",          Category = "Communications", Icon = "💬", SortOrder = 51 },
        new() { Id = ModuleId.PublicApi,          DisplayFr = "API publique & Webhooks", DisplayEn = "Public API",       Category = "Pilotage",     Icon = "🔌", SortOrder = 50 },
        new() { Id = ModuleId.Marketplace,      DisplayFr = "Boutique d'applications", DisplayEn = "App marketplace",  Category = "Pilotage",     Icon = "🧩", SortOrder = 51 },
        new() { Id = ModuleId.Recruitment,         DisplayFr = "Recrutement / ATS",      DisplayEn = "Recruitment",      Category = "Paie & RH",    Icon = "👔", SortOrder = 20 },
        new() { Id = ModuleId.TwoFactorAuth,       DisplayFr = "Sécurité 2FA",           DisplayEn = "Two-factor auth",  Category = "Pilotage",     Icon = "🔐", SortOrder = 90 },
        new() { Id = ModuleId.AuditLogs,        DisplayFr = "Journaux de sécurité",   DisplayEn = "Security logs",    Category = "Pilotage",     Icon = "📋", SortOrder = 91 },
        new() { Id = ModuleId.TaxFilingsQc,       DisplayFr = "Déclarations TPS/TVQ",   DisplayEn = "GST/QST filings",  Category = "Fiscalité",    Icon = "🇨🇦", SortOrder = 10 },
        new() { Id = ModuleId.YearEndSlips,         DisplayFr = "T4/T5/RL-1 fin d'année", DisplayEn = "T4/T5 year-end",   Category = "Paie & RH",    Icon = "📑", SortOrder = 21 },
        new() { Id = ModuleId.DataMigration,       DisplayFr = "Migration de données",   DisplayEn = "Data migration",   Category = "Pilotage",     Icon = "📦", SortOrder = 95 },
        new() { Id = ModuleId.InvoiceOcr,        DisplayFr = "OCR factures IA",        DisplayEn = "AI invoice OCR",   Category = "Achats",       Icon = "🤖", SortOrder = 30 },
        new() { Id = ModuleId.AnomalyDetection,    DisplayFr = "Détection anomalies",    DisplayEn = "Anomaly detection", Category = "Pilotage",    Icon = "🚨", SortOrder = 13 },
        new() { Id = ModuleId.CashFlowForecast,        DisplayFr = "Prévision trésorerie 90j", DisplayEn = "Cash flow forecast", Category = "Pilotage", Icon = "📉", SortOrder = 14 },
        new() { Id = ModuleId.BackupsRestore,       DisplayFr = "Sauvegardes et restauration", DisplayEn = "Backups & restore", Category = "Pilotage", Icon = "💾", SortOrder = 92 },
        new() { Id = ModuleId.TeamsMeetings,       DisplayFr = "Réunions vidéo",         DisplayEn = "Video meetings",   Category = "Communications", Icon = "🎥", SortOrder = 52 },
        new() { Id = ModuleId.PayrollComplete,     DisplayFr = "Paie complète 2026",     DisplayEn = "Full payroll 2026", Category = "Paie & RH",   Icon = "💰", SortOrder = 5 },
        new() { Id = ModuleId.BankingAuto,    DisplayFr = "Banque connectée (Flinks)", DisplayEn = "Connected banking", Category = "Comptabilité", Icon = "🏦", SortOrder = 8 },
        new() { Id = ModuleId.CcqAdvanced,      DisplayFr = "CCQ déclarations auto",  DisplayEn = "CCQ auto-filings", Category = "Modules sectoriels", Icon = "🏗️", SortOrder = 1 },
        new() { Id = ModuleId.ManufacturingDeep,   DisplayFr = "Production profonde + QC", DisplayEn = "Deep manufacturing", Category = "Production", Icon = "⚙", SortOrder = 5 },
        new() { Id = ModuleId.SupportChat,     DisplayFr = "Aide & support",          DisplayEn = "Help & support",   Category = "★ Quotidien",  Icon = "💬", SortOrder = 999 },
        new() { Id = ModuleId.ModulesMarketplace,   DisplayFr = "Modules complémentaires",    DisplayEn = "Add-on modules",    Category = "★ Quotidien",  Icon = "🛒", SortOrder = 998 },
        new() { Id = ModuleId.BodyShopEstimating,  DisplayFr = "Carrosserie — estimation IA", DisplayEn = "Body shop — AI estimating", Category = "Modules sectoriels", Icon = "🚗", SortOrder = 20 },
        new() { Id = ModuleId.Restaurant,       DisplayFr = "Restaurant",              DisplayEn = "Restaurant",        Category = "Modules sectoriels", Icon = "🍽", SortOrder = 21 },
        new() { Id = ModuleId.Salon,            DisplayFr = "Salon / Spa",             DisplayEn = "Salon / Spa",       Category = "Modules sectoriels", Icon = "💅", SortOrder = 22 },
        new() { Id = ModuleId.Daycare,             DisplayFr = "Garderie",                DisplayEn = "Daycare",           Category = "Modules sectoriels", Icon = "🧸", SortOrder = 23 },
        new() { Id = ModuleId.MedicalClinic,       DisplayFr = "Clinique médicale",       DisplayEn = "Medical clinic",    Category = "Modules sectoriels", Icon = "🩺", SortOrder = 24 },
        new() { Id = ModuleId.PrivacyCompliance,     DisplayFr = "Conformité Loi 25",       DisplayEn = "Law 25 compliance", Category = "Administration", Icon = "🛡", SortOrder = 30 },
        new() { Id = ModuleId.PayEquity,           DisplayFr = "Équité salariale",        DisplayEn = "Pay equity",        Category = "Paie & RH",    Icon = "⚖", SortOrder = 31 },
        new() { Id = ModuleId.MonthEndClose,         DisplayFr = "Clôture de période",      DisplayEn = "Period close",      Category = "Comptabilité", Icon = "🔒", SortOrder = 32 },
        new() { Id = ModuleId.ApprovalWorkflow,    DisplayFr = "Flux d'approbation",      DisplayEn = "Approval workflow", Category = "Administration", Icon = "✅", SortOrder = 33 },
        new() { Id = ModuleId.AccountantAccess,    DisplayFr = "Accès comptable",         DisplayEn = "Accountant access", Category = "Administration", Icon = "🧾", SortOrder = 34 },
        new() { Id = ModuleId.EftPayments,          DisplayFr = "Paiements EFT",           DisplayEn = "EFT payments",      Category = "Comptabilité", Icon = "🏦", SortOrder = 35 },
        new() { Id = ModuleId.OnlinePayments,      DisplayFr = "Paiement en ligne",       DisplayEn = "Online payments",   Category = "Comptabilité", Icon = "💳", SortOrder = 36 },
        new() { Id = ModuleId.RevenueRecognition,  DisplayFr = "Reconnaissance des revenus", DisplayEn = "Revenue recognition", Category = "Comptabilité", Icon = "📆", SortOrder = 37 },
        new() { Id = ModuleId.Consolidation,       DisplayFr = "Consolidation",           DisplayEn = "Consolidation",     Category = "Comptabilité", Icon = "🏢", SortOrder = 38 },
        new() { Id = ModuleId.PeppolInvoice,       DisplayFr = "Facture Peppol",          DisplayEn = "Peppol invoice",    Category = "Comptabilité", Icon = "🧾", SortOrder = 39 },
        new() { Id = ModuleId.McpServer,        DisplayFr = "Assistants IA (MCP)",     DisplayEn = "AI assistants (MCP)", Category = "Administration", Icon = "🔌", SortOrder = 40 },
        new() { Id = ModuleId.QualityManagement,     DisplayFr = "Qualité et capacité",     DisplayEn = "Quality and capacity", Category = "Production", Icon = "✅", SortOrder = 41 },
        new() { Id = ModuleId.ProcurementFlow,     DisplayFr = "Flux d'approvisionnement", DisplayEn = "Procurement flow", Category = "Achats",    Icon = "📦", SortOrder = 42 },
        new() { Id = ModuleId.AgentStudio,         DisplayFr = "Studio d'agents",         DisplayEn = "Agent studio",      Category = "Administration", Icon = "🤖", SortOrder = 43 },
        new() { Id = ModuleId.ScheduledReports,    DisplayFr = "Rapports planifiés",      DisplayEn = "Scheduled reports", Category = "Comptabilité",  Icon = "📬", SortOrder = 34 },
    };

    /// <summary>
    /// Gives the order of the 15 category labels. The list is separate from the entries, so a new
    /// category used in an entry must also be added here. Matching is by exact string, so the "★ "
    /// prefix, the accents and the spaces around "&amp;" all count. For example, "Paie &amp; RH"
    /// matches only an entry whose Category is spelled exactly "Paie &amp; RH".
    /// </summary>
    public static readonly IReadOnlyList<string> Categories = new[]
    {
        "★ Quotidien", "Forgeron IA", "Comptabilité", "Ventes", "Achats", "Fiscalité", "Paie & RH", "Production", "Projets", "Communications",
        "CRM & Marketing", "Pilotage", "Services terrain", "Modules sectoriels", "Administration"
    };
}
