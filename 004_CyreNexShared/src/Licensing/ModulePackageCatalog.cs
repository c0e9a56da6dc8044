/*
 * Holds a fixed catalog of seven commercial packages, each grouping a set of ModuleId values under
 * a slug, French and English names and descriptions, and an icon. The Packages array is built once
 * when the static class is first touched, and each entry is a PackageDefinition record. The class
 * has no lookup helpers, so callers enumerate Packages or search it by slug themselves. Across the
 * seven entries the slugs are distinct and no module appears in more than one package, 47 modules
 * in all. Because PackageDefinition is a record, two instances compare equal only when they share
 * the same Modules array reference, since arrays use reference equality.
 */
using CyreNex.Shared.Modules;

namespace CyreNex.Shared.Licensing;

/// <summary>
/// Package commercial groupant des modules sous un nom client.
/// </summary>
public static class ModulePackageCatalog
{
    /// <summary>
    /// The readonly modifier fixes only the array reference. Callers can still replace elements or
    /// change the values inside any Modules array, and that change would be seen process-wide, so
    /// treat the contents as read-only. Entries come out in declaration order, from communications
    /// first to pilotage-avance last, with module counts of 11, 7, 6, 2, 5, 6 and 10. The
    /// construction and production icons add U+FE0F, the Unicode variation selector that asks for
    /// emoji-style rendering of the preceding symbol.
    /// </summary>
    public static readonly PackageDefinition[] Packages = new[]
    {
        new PackageDefinition(
            Slug: "communications",
            NameFr: "Communications complètes",
            NameEn: "Full communications",
            DescriptionFr: "Boîte courriel intelligente, calendrier, tâches, contacts, réunions Teams, téléphonie VoIP, SMS, chat support, live chat web, signatures électroniques.",
            DescriptionEn: "Smart inbox, calendar, tasks, contacts, Teams meetings, VoIP phone, SMS, support chat, web live chat, e-signatures.",
            Icon: "💬",
            Modules: new[] {
                ModuleId.EmailClient, ModuleId.Calendar, ModuleId.Tasks, ModuleId.Contacts,
                ModuleId.TeamsMeetings, ModuleId.Voip, ModuleId.Sms, ModuleId.Helpdesk,
                ModuleId.LiveChat, ModuleId.SupportChat, ModuleId.DocumentSigning }),

        new PackageDefinition(
            Slug: "paie-rh-complete",
            NameFr: "Paie & RH complète",
            NameEn: "Full payroll & HR",
            DescriptionFr: "Paie québécoise 2026 (toutes retenues automatiques), T4/T5/RL-1 fin d'année, vacances et congés, suivi du temps, dossiers RH, évaluations, recrutement ATS.",
            DescriptionEn: "Quebec 2026 payroll (all auto deductions), year-end T4/T5/RL-1, vacations & leaves, time tracking, HR records, performance reviews, ATS recruitment.",
            Icon: "💰",
            Modules: new[] {
                ModuleId.PayrollComplete, ModuleId.YearEndSlips, ModuleId.VacationTracking,
                ModuleId.TimeTracking, ModuleId.Hr, ModuleId.PerformanceReviews, ModuleId.Recruitment }),

        new PackageDefinition(
            Slug: "ia-automatisation",
            NameFr: "IA & Automatisation",
            NameEn: "AI & Automation",
            DescriptionFr: "Forgeron IA (assistant), OCR factures fournisseurs, détection d'anomalies, prévision trésorerie 90 jours, marketing automation, réseaux sociaux.",
            DescriptionEn: "Forgeron AI (assistant), vendor invoice OCR, anomaly detection, 90-day cash flow forecast, marketing automation, social media.",
            Icon: "🤖",
            Modules: new[] {
                ModuleId.ForgeronIa, ModuleId.InvoiceOcr, ModuleId.AnomalyDetection,
                ModuleId.CashFlowForecast, ModuleId.MarketingAutomation, ModuleId.SocialMedia }),

        new PackageDefinition(
            Slug: "construction-ccq",
            NameFr: "Construction CCQ",
            NameEn: "CCQ Construction",
            DescriptionFr: "Module CCQ Québec : déclarations mensuelles auto, T1204 sous-traitants, cotisations syndicales, caisse sécurité, vacances 6%, régime retraite.",
            DescriptionEn: "Quebec CCQ module: monthly auto-filings, T1204 subcontractors, union dues, safety fund, 6% vacations, pension plan.",
            Icon: "🏗\uFE0F",
            Modules: new[] { ModuleId.ConstructionCcq, ModuleId.CcqAdvanced }),

        new PackageDefinition(
            Slug: "production-mrp",
            NameFr: "Production & MRP",
            NameEn: "Production & MRP",
            DescriptionFr: "Manufacture profonde : BOM hiérarchique, MRP avancé, ordres de fabrication, contrôle qualité ISO 9001, maintenance préventive, inventaire multi-entrepôts.",
            DescriptionEn: "Deep manufacturing: hierarchical BOM, advanced MRP, work orders, ISO 9001 quality control, preventive maintenance, multi-warehouse inventory.",
            Icon: "⚙\uFE0F",
            Modules: new[] {
                ModuleId.ManufacturingMrp, ModuleId.ManufacturingDeep, ModuleId.Maintenance,
                ModuleId.Inventory, ModuleId.PurchaseOrders }),

        new PackageDefinition(
            Slug: "verticales-sectorielles",
            NameFr: "Verticales sectorielles",
            NameEn: "Industry verticals",
            DescriptionFr: "Immobilier, point de vente, e-commerce, expédition, gestion de services, services terrain.",
            DescriptionEn: "Real estate, POS, e-commerce, shipping, service management, field service.",
            Icon: "🏪",
            Modules: new[] {
                ModuleId.RealEstate, ModuleId.PointOfSale, ModuleId.EcommerceIntegration,
                ModuleId.Shipping, ModuleId.ServiceManagement, ModuleId.FieldService }),

        new PackageDefinition(
            Slug: "pilotage-avance",
            NameFr: "Pilotage avancé",
            NameEn: "Advanced operations",
            DescriptionFr: "Tableau de bord BI temps réel, budgets/prévisions 3 ans, journal d'audit immuable, 2FA, backups & restauration, API publique + Webhooks, Marketplace apps, multi-entreprises.",
            DescriptionEn: "Real-time BI dashboard, 3-year budgets/forecasts, immutable audit log, 2FA, backups & restore, public API + Webhooks, Marketplace apps, multi-company.",
            Icon: "📊",
            Modules: new[] {
                ModuleId.BusinessIntelligence, ModuleId.Budgeting, ModuleId.Forecasting,
                ModuleId.AuditLogs, ModuleId.TwoFactorAuth, ModuleId.BackupsRestore,
                ModuleId.PublicApi, ModuleId.ApiWebhooks, ModuleId.Marketplace, ModuleId.MultiCompany }),
    };

    /// <summary>Définition d'un package commercial.</summary>
    public sealed record PackageDefinition(
        string Slug,
        string NameFr,
        string NameEn,
        string DescriptionFr,
        string DescriptionEn,
        string Icon,
        ModuleId[] Modules);
}
