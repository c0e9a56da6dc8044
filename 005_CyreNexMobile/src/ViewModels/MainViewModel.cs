/*
 * Holds the navigation and screen state of the mobile shell as observable properties generated by
 * the MVVM toolkit. Each navigation method only assigns CurrentScreen. The detail and edit
 * variants first store the document they open. The four tab flags are computed from CurrentScreen
 * and are notified whenever it changes. This class loads no data; callers fetch documents and pass
 * them in.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.ViewModels;

/// <summary>
/// State of the mobile shell: which screen shows (MainView.axaml keys each panel on CurrentScreen),
/// the tab highlighted, the list filters and the document each detail/edit screen works on.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The generator turns this field into the CurrentScreen property. NotifyPropertyChangedFor
    /// makes each change also raise notifications for the four computed tab flags, without which
    /// the tab highlights would not refresh. The shell starts on the login screen.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDashboardActive), nameof(IsCustomersActive), nameof(IsInvoicesActive), nameof(IsMoreActive))]
    private string _currentScreen = "login";

    [ObservableProperty] private bool _isLoginActive = true;
    /// <summary>
    /// The offline flag, the sync text and the daily stats banner text with its visibility flag are
    /// plain state for bindings; nothing in this class sets them.
    /// </summary>
    [ObservableProperty] private bool _isOfflineMode;
    [ObservableProperty] private string _offlineSyncInfo = "";
    [ObservableProperty] private string _dailyStatsBannerText = "";
    [ObservableProperty] private bool _dailyStatsBannerVisible;

    // -1 shows every status.
    [ObservableProperty] private int _invoiceStatusFilter = -1;
    [ObservableProperty] private int _quoteStatusFilter = -1;
    [ObservableProperty] private int _poStatusFilter = -1;
    [ObservableProperty] private int _vendorBillStatusFilter = -1;

    [ObservableProperty] private string _customerSearch = "";
    [ObservableProperty] private string _invoiceSearch = "";
    [ObservableProperty] private string _quoteSearch = "";
    [ObservableProperty] private string _vendorSearch = "";
    [ObservableProperty] private string _vendorBillSearch = "";
    [ObservableProperty] private string _poSearch = "";
    [ObservableProperty] private string _productSearch = "";

    /// <summary>
    /// The document that each detail or edit screen shows; null on an edit screen means a new
    /// document. Nothing here clears these when their screen is left.
    /// </summary>
    [ObservableProperty] private MobileInvoiceFull? _selectedInvoice;
    [ObservableProperty] private MobilePOFull? _selectedPO;
    [ObservableProperty] private MobileProduct? _selectedProduct;
    [ObservableProperty] private MobileVendorBillFull? _selectedVendorBill;
    [ObservableProperty] private MobileVendorFull? _selectedVendor;

    /// <summary>
    /// The tab flags are computed, never stored; e.g. "invoice-edit" highlights the invoices tab.
    /// </summary>
    public bool IsDashboardActive => CurrentScreen == "dashboard";
    public bool IsCustomersActive => CurrentScreen == "customers";
    public bool IsInvoicesActive => CurrentScreen is "invoices" or "invoice-detail" or "invoice-edit";
    /// <summary>
    /// Every screen other than login that the other three tabs do not claim highlights More; e.g.
    /// "vendor-bills" and "settings" both give true.
    /// </summary>
    public bool IsMoreActive => !IsDashboardActive && !IsCustomersActive && !IsInvoicesActive && CurrentScreen != "login";

    // ── Tabs ──
    public void GoToDashboard() => CurrentScreen = "dashboard";
    /// <summary>
    /// GoToCustomers and ShowCustomersScreen set the same key, as do GoToInvoices and
    /// ShowInvoicesScreen.
    /// </summary>
    public void GoToCustomers() => CurrentScreen = "customers";
    public void GoToInvoices() => CurrentScreen = "invoices";
    public void GoToMore() => CurrentScreen = "more";

    // ── Screens ──
    public void ShowSettingsScreen() => CurrentScreen = "settings";
    /// <summary>
    /// Plain screen switches: each one only assigns a key string, which has to match the key the
    /// view uses for that panel.
    /// </summary>
    public void ShowSignaturePadScreen() => CurrentScreen = "signature";
    public void ShowTemplatesScreen() => CurrentScreen = "templates";
    public void ShowCustomersScreen() => CurrentScreen = "customers";
    public void ShowVendorsScreen() => CurrentScreen = "vendors";
    public void ShowQuotesScreen() => CurrentScreen = "quotes";
    public void ShowInvoicesScreen() => CurrentScreen = "invoices";
    public void ShowVendorBillsScreen() => CurrentScreen = "vendor-bills";
    public void ShowPOsScreen() => CurrentScreen = "pos";
    public void ShowProductsScreen() => CurrentScreen = "products";
    public void ShowReportsScreen() => CurrentScreen = "reports";
    public void ShowAuditLogScreen() => CurrentScreen = "audit-log";
    public void ShowSmartImportScreen() => CurrentScreen = "smart-import";
    public void ShowForgeronChatScreen() => CurrentScreen = "forgeron";
    public void ShowCalendarScreen() => CurrentScreen = "calendar";
    public void ShowMarketplaceScreen() => CurrentScreen = "marketplace";
    public void ShowMigrationScreen() => CurrentScreen = "migration";
    public void ShowWalletPayScreen() => CurrentScreen = "wallet";
    public void ShowBookingScreen() => CurrentScreen = "booking";
    public void ShowRealEstateScreen() => CurrentScreen = "real-estate";
    public void ShowRestaurantScreen() => CurrentScreen = "restaurant";
    public void ShowSalonScreen() => CurrentScreen = "salon";
    public void ShowDaycareScreen() => CurrentScreen = "daycare";
    public void ShowMedicalScreen() => CurrentScreen = "medical";
    public void ShowCcqScreen() => CurrentScreen = "ccq";
    public void ShowBankingScreen() => CurrentScreen = "banking";
    public void ShowPayrollScreen() => CurrentScreen = "payroll";
    public void ShowProjectsScreen() => CurrentScreen = "projects";
    public void ShowCoachScreen() => CurrentScreen = "coach";
    public void ShowCmsScreen() => CurrentScreen = "cms";

    /// <summary>
    /// SelectedInvoice is set before CurrentScreen, so the panel revealed by the screen change
    /// already sees the invoice.
    /// </summary>
    public void ShowInvoiceDetailScreen(MobileInvoiceFull invoice) { SelectedInvoice = invoice; CurrentScreen = "invoice-detail"; }
    /// <summary>Null opens the form for a new invoice.</summary>
    public void ShowInvoiceEditScreen(MobileInvoiceFull? invoice) { SelectedInvoice = invoice; CurrentScreen = "invoice-edit"; }
    /// <summary>
    /// The PO detail and edit screens share the SelectedPO slot, so opening the edit form from the
    /// detail keeps the same order.
    /// </summary>
    public void ShowPODetailScreen(MobilePOFull po) { SelectedPO = po; CurrentScreen = "po-detail"; }
    /// <summary>Null opens the form for a new purchase order.</summary>
    public void ShowPOEditScreen(MobilePOFull? po) { SelectedPO = po; CurrentScreen = "po-edit"; }
    /// <summary>
    /// A null product opens the product form empty, as with the invoice and PO edit screens.
    /// </summary>
    public void ShowProductEditScreen(MobileProduct? product) { SelectedProduct = product; CurrentScreen = "product-edit"; }
    public void ShowVendorDetailScreen(MobileVendorFull vendor) { SelectedVendor = vendor; CurrentScreen = "vendor-detail"; }
    public void ShowVendorBillDetailScreen(MobileVendorBillFull bill) { SelectedVendorBill = bill; CurrentScreen = "vendor-bill-detail"; }
    /// <summary>
    /// Unlike the other edit screens, this one stores no bill, so SelectedVendorBill keeps whatever
    /// was last set.
    /// </summary>
    public void ShowVendorBillEditScreen() => CurrentScreen = "vendor-bill-edit";
    /// <summary>
    /// The payment screen uses the same SelectedVendorBill slot as the bill detail screen.
    /// </summary>
    public void ShowVendorBillPaymentScreen(MobileVendorBillFull bill) { SelectedVendorBill = bill; CurrentScreen = "vendor-bill-payment"; }
}
