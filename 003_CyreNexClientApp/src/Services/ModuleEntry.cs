/*
 * Describes one catalogue module for the shell. It holds fixed identity and display fields, which
 * can be set only through an object initializer. It exposes them under the names IModule expects
 * and gives the view type to open. MainViewType looks the Id up in a static table and falls back
 * to GenericModuleView for any id absent from it, so a module without its own screen still opens.
 * The shell either passes the entry to the view's constructor or uses the parameterless one, so
 * every view type in the table needs one of those two constructors.
 */
using System;
using System.Collections.Generic;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Modules.Abstractions;
using CyreNex.Shared.Modules;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Un module du catalogue (ModuleCatalog), tel que le registre (ModuleRegistry) le tient pour la coquille.
/// </summary>
public sealed class ModuleEntry : IModule
{
    /// <summary>
    /// The Id is also the key into the view table, so entries that share an Id open the same view
    /// type.
    /// </summary>
    public ModuleId Id { get; init; }
    /// <summary>
    /// Empty-string defaults keep these text fields non-null when an initializer leaves them out.
    /// </summary>
    public string DisplayFr { get; init; } = "";
    public string DisplayEn { get; init; } = "";
    public string Category { get; init; } = "";
    public string Icon { get; init; } = "";
    /// <summary>
    /// Defaults to 0 when the initializer leaves it out.
    /// </summary>
    public int SortOrder { get; init; }

    /// <summary>
    /// These forward to DisplayFr and DisplayEn, so the IModule names and the stored fields can
    /// never disagree.
    /// </summary>
    public string DisplayName => DisplayFr;
    public string DisplayNameEn => DisplayEn;
    /// <summary>
    /// Icon is forwarded unchanged, so an entry with no icon gives an empty key.
    /// </summary>
    public string IconKey => Icon;

    /// <summary>La vue qui s'ouvre pour ce module ; GenericModuleView tant qu'il n'en a pas.</summary>
    public Type MainViewType => Vues.TryGetValue(Id, out var vue) ? vue : typeof(GenericModuleView);

    /// <summary>
    /// Vue principale de chaque module qui en a une : une ligne par module, dans l'ordre de ModuleId.
    /// La coquille passe l'entrée au constructeur de la vue s'il en prend une, sinon elle prend le constructeur sans argument.
    /// </summary>
    private static readonly Dictionary<ModuleId, Type> Vues = new()
    {
        [ModuleId.ChartOfAccounts] = typeof(ChartOfAccountsView),
        [ModuleId.Customers] = typeof(CustomersView),
        [ModuleId.Vendors] = typeof(VendorsView),
        [ModuleId.Invoicing] = typeof(InvoicesView),
        [ModuleId.Quotes] = typeof(QuotesView),
        [ModuleId.RecurringInvoices] = typeof(RecurringInvoicesView),
        [ModuleId.SubscriptionBilling] = typeof(SubscriptionsView),
        [ModuleId.PurchaseOrders] = typeof(PurchaseOrdersView),
        [ModuleId.AccountsReceivable] = typeof(AgingReportView),
        [ModuleId.AccountsPayable] = typeof(VendorBillsView),
        [ModuleId.ProjectAccounting] = typeof(ProjectCostingView),
        [ModuleId.ExpenseManagement] = typeof(ExpensesView),
        [ModuleId.Depreciation] = typeof(DepreciationView),
        [ModuleId.BankFeeds] = typeof(BankFeedsView),
        [ModuleId.BusinessIntelligence] = typeof(DashboardView),
        [ModuleId.TwoFactorAuth] = typeof(UtilisateursAccesView),
        [ModuleId.BackupsRestore] = typeof(BackupsView),
        [ModuleId.PrivacyCompliance] = typeof(PrivacyComplianceView),
        [ModuleId.MonthEndClose] = typeof(PeriodCloseView),
        [ModuleId.ApprovalWorkflow] = typeof(ApprovalWorkflowView),
        [ModuleId.AccountantAccess] = typeof(AccountantAccessView),
        [ModuleId.RevenueRecognition] = typeof(RevenueRecognitionView),
        [ModuleId.Consolidation] = typeof(ConsolidationView),
        [ModuleId.ManufacturingMrp] = typeof(ManufacturingMrpView),
        [ModuleId.QualityManagement] = typeof(QualiteCapaciteView),
        [ModuleId.ProcurementFlow] = typeof(ApprovisionnementView),
        [ModuleId.ScheduledReports] = typeof(ScheduledReportsView),
        [ModuleId.Restaurant] = typeof(RestaurantView),
        [ModuleId.Salon] = typeof(SalonView),
        [ModuleId.EftPayments] = typeof(EftPaymentsView),
        [ModuleId.OnlinePayments] = typeof(OnlinePaymentsView),
        [ModuleId.PeppolInvoice] = typeof(PeppolInvoiceView),
        [ModuleId.EcommerceIntegration] = typeof(EcommerceView),
        [ModuleId.ServiceManagement] = typeof(ServiceTicketsView),
        [ModuleId.Crm] = typeof(CrmView),
        [ModuleId.Marketing] = typeof(CampaignsView),
        [ModuleId.Sms] = typeof(SmsView),
        [ModuleId.SocialMedia] = typeof(SocialMediaView),
        [ModuleId.RealEstate] = typeof(RealEstateView),
        [ModuleId.BodyShopEstimating] = typeof(BodyShopEstimateView),
        [ModuleId.Daycare] = typeof(DaycareView),
        [ModuleId.MedicalClinic] = typeof(MedicalClinicView),
        [ModuleId.Payroll] = typeof(PayrollView),
        [ModuleId.Hr] = typeof(HrView),
        [ModuleId.ConstructionCcq] = typeof(CcqView),
        [ModuleId.PayrollComplete] = typeof(PayrollCompleteView),
        [ModuleId.PayEquity] = typeof(PayEquityView),
        [ModuleId.ForgeronIa] = typeof(ForgeronIaView),
        [ModuleId.SupportChat] = typeof(HelpView),
        [ModuleId.McpServer] = typeof(McpAssistantsView),
        [ModuleId.AgentStudio] = typeof(AgentsStudioView),
    };
}
