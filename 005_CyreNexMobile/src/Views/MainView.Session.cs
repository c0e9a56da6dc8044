using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CyreNex.Mobile.Services;
using CyreNex.Mobile.ViewModels;
using CyreNex.Shared;
using CyreNex.Shared.Auth;

namespace CyreNex.Mobile.Views;

/// <summary>Login, session start, the view's state and the shared UI helpers (toast, confirm, cards).</summary>
public partial class MainView
{
    private bool _searchSignatureAndSpinnerInitialized, _smartImportDropInitialized, _invoiceTemplatesSeeded;
    private bool _statsBannerShown, _mktLoading, _modulesPanelLoaded;
    private DispatcherTimer? _spinnerTimer;
    private int _spinnerTick;

    private List<MobileCustomer> _allCustomers = new();
    private List<MobileInvoice> _allInvoices = new();
    private List<MobileQuote> _allQuotes = new();
    private List<MobileVendor> _allVendors = new();
    private List<MobileVendorBill> _allVendorBills = new();
    private List<MobilePO> _allPOs = new();
    private List<MobileProduct> _allProducts = new();

    private readonly List<(TextBox, TextBox, TextBox)> _poLineFields = new();
    private readonly List<(TextBox, TextBox, TextBox)> _invLineFields = new();
    private readonly List<(TextBox, TextBox, TextBox)> _vbillLineFields = new();

    private string? _smartImportFilePath;

    private MainViewModel Vm => (MainViewModel)DataContext!;

    // ====== LOGIN ======
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        var saved = CredentialStore.Load();
        // The server setting comes from CYRENEX_API_URL when set, otherwise from the last login.
        LoginServerBox.Text = Environment.GetEnvironmentVariable("CYRENEX_API_URL") ?? saved?.Server ?? "";
        if (saved is not null)
        {
            LoginLicenseBox.Text = saved.LicenseKey;
            LoginEmailBox.Text = saved.Email;
        }
        LoginTenantsPanel.Children.Clear();
        foreach (var t in MultiTenantStore.LoadAll())
        {
            var btn = new Button { Content = $"{t.Label} — {t.Email}", Classes = { "menu" } };
            btn.Click += (_, _) =>
            {
                LoginServerBox.Text = t.Server;
                LoginLicenseBox.Text = t.LicenseKey;
                LoginEmailBox.Text = t.Email;
                LoginPasswordBox.Text = t.Password;
            };
            LoginTenantsPanel.Children.Add(btn);
        }
    }

    private async void OnLoginClick(object? sender, RoutedEventArgs e)
    {
        LoginBtn.IsEnabled = false;
        LoginStatusText.Foreground = Brush.Parse("#5A6675");
        LoginStatusText.Text = "Connexion…";
        try
        {
            string server = LoginServerBox.Text ?? "", license = LoginLicenseBox.Text ?? "",
                email = LoginEmailBox.Text ?? "", password = LoginPasswordBox.Text ?? "";
            var (response, error) = await MobileApiClient.LoginAsync(server, license, email, password);
            if (response is null)
            {
                LoginStatusText.Foreground = Brush.Parse("#C0392B");
                LoginStatusText.Text = error;
                return;
            }
            LoginStatusText.Text = "";
            CredentialStore.Save(MobileApiClient.BaseUrl!, license, email, password);
            MultiTenantStore.AddOrUpdate(response.TenantName, MobileApiClient.BaseUrl!, license, email, password);
            await EnterSessionAsync(response);
        }
        finally { LoginBtn.IsEnabled = true; }
    }

    /// <summary>
    /// Enters the session from a server's login response: the clients get their token, the tab bar
    /// and the set-up of each screen group run, and the dashboard opens.
    /// </summary>
    public async Task EnterSessionAsync(LoginResponse response)
    {
        MobileApiClient.StartSession(response);
        ApplyWhiteLabelTheme(response.TenantName);
        NavBarHost.Child ??= BuildNavBar();
        Vm.IsLoginActive = false;
        Vm.GoToDashboard();

        InitializeSearchSignatureAndSpinner();
        InitializeSmartImportDrop();
        SeedInvoiceTemplates();

        NotificationPoller.OnNewNotification -= OnNewNotification;
        NotificationPoller.OnNewNotification += OnNewNotification;
        NotificationPoller.Start();

        // Creations queued while offline are sent again now that a session is open.
        var (sent, failed) = await DraftQueueStore.ReplayAllAsync();
        if (sent + failed > 0)
            await ShowToastAsync($"Brouillons hors ligne : {sent} envoyé(s), {failed} en échec.", 3000);

        await LoadDynamicModulesAsync();
        await ShowDailyStatsBannerAsync();
        DashboardSpinner.IsVisible = false;
    }

    private void OnNewNotification(NotificationPoller.AppNotification n) =>
        Dispatcher.UIThread.Post(() => _ = ShowToastAsync(n.Icon + " " + n.Title + " — " + n.Subtitle, 3000));

    private void ApplyWhiteLabelTheme(string tenantName)
    {
        var theme = WhiteLabelTheme.Load();
        HeaderTitle.Text = theme.CompanyName + " · " + tenantName;
        DashboardTenantText.Text = "Entreprise : " + tenantName;
        try
        {
            HeaderBar.Background = Brush.Parse(theme.PrimaryColor);
            DailyStatsBanner.BorderBrush = Brush.Parse(theme.AccentColor);
            DailyStatsBanner.BorderThickness = new Thickness(1);
        }
        catch (FormatException ex) { CrashLogger.Log(ex, "theme_colors"); }
        if (!string.IsNullOrEmpty(theme.LogoPath) && File.Exists(theme.LogoPath))
        {
            try { HeaderLogo.Source = new Bitmap(theme.LogoPath); HeaderLogo.IsVisible = true; }
            catch (Exception ex) { CrashLogger.Log(ex, "theme_logo"); }
        }
    }

    // ====== UI HELPERS ======
    private DispatcherTimer? _toastTimer;

    /// <summary>Shows a message at the bottom for <paramref name="ms"/> milliseconds; returns at once.</summary>
    private Task ShowToastAsync(string message, int ms = 2000)
    {
        ToastText.Text = message;
        ToastBorder.IsVisible = true;
        _toastTimer?.Stop();
        _toastTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
        _toastTimer.Tick += (s, _) => { ((DispatcherTimer)s!).Stop(); ToastBorder.IsVisible = false; };
        _toastTimer.Start();
        return Task.CompletedTask;
    }

    /// <summary>Asks the question over the screen; true when the user confirms.</summary>
    private Task<bool> ConfirmAsync(string question)
    {
        var tcs = new TaskCompletionSource<bool>();
        EventHandler<RoutedEventArgs>? yes = null, no = null;
        void Done(bool answer)
        {
            ConfirmYesBtn.Click -= yes;
            ConfirmNoBtn.Click -= no;
            ConfirmOverlay.IsVisible = false;
            tcs.TrySetResult(answer);
        }
        yes = (_, _) => Done(true);
        no = (_, _) => Done(false);
        ConfirmYesBtn.Click += yes;
        ConfirmNoBtn.Click += no;
        ConfirmText.Text = question;
        ConfirmOverlay.IsVisible = true;
        return tcs.Task;
    }

    /// <summary>A white card of label / value rows.</summary>
    private static Control InfoCard(params (string Label, string Value)[] rows)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), RowSpacing = 4 };
        for (int i = 0; i < rows.Length; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var label = new TextBlock { Text = rows[i].Label, FontSize = 12, Foreground = Brush.Parse("#5A6675"), Margin = new Thickness(0, 0, 12, 0) };
            var value = new TextBlock { Text = rows[i].Value, FontSize = 13, Foreground = Brush.Parse("#0F2A47"), FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetRow(label, i); Grid.SetRow(value, i); Grid.SetColumn(value, 1);
            grid.Children.Add(label);
            grid.Children.Add(value);
        }
        return WrapCard(grid);
    }

    /// <summary>Adds a card with a bold title over a wrapped body text.</summary>
    private static void AppendInfoCard(Panel parent, string title, string body)
    {
        var stack = new StackPanel { Spacing = 4 };
        stack.Children.Add(new TextBlock { Text = title, FontWeight = FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#0F2A47"), TextWrapping = TextWrapping.Wrap });
        if (!string.IsNullOrEmpty(body))
            stack.Children.Add(new TextBlock { Text = body, FontSize = 12, Foreground = Brush.Parse("#5A6675"), TextWrapping = TextWrapping.Wrap });
        parent.Children.Add(WrapCard(stack));
    }

    private static Control WrapCard(Control content) => new Border
    {
        Background = Brushes.White,
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(14, 10),
        Child = content,
    };

    private static string? NullIfBlank(string? s) => s.EmNull();

    /// <summary>Writes one line to the tenant's mobile audit log; callers do not wait for it.</summary>
    private Task AuditAsync(string action, string? target, string? detail) =>
        MobileToolsClient.LogAuditAsync(action, target, detail);

    private void OnBackToMoreClick(object? sender, RoutedEventArgs e) => Vm.GoToMore();
}
