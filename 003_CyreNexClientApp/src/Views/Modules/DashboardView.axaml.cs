/*
 * Builds the whole dashboard in code and fills it from a chain of loaders. InitializeComponent
 * creates every control and keeps the ones that change in fields. LoadAll runs all loaders at once
 * with Task.WhenAll. It is started by the refresh button or by RefreshAsync. After the loaders
 * finish, and only when PlausibilityFilter is enabled, it computes a health score for the banner,
 * then calls SaveDashboardCache. Loaders get data in one of two ways: they await _dataService, or
 * they open their own tenant DbContext and query invoices directly. Several of them take their
 * date window from PlausibilityFilter's effective range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.ViewModels;
using CyreNex.Client.App.Dialogs;
using CyreNex.Client.App.Services.Ui;
using CyreNex.Client.App.Validation;
using CyreNex.Client.App.Views.Components;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Client.App.Views.Domain;

namespace CyreNex.Client.App.Views.Modules;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// These fields are assigned in InitializeComponent; null! only silences nullable warnings. The
    /// loaders write to them without null checks, so InitializeComponent must have run before any
    /// load, which the constructor guarantees.
    /// </summary>
    private TextBlock WelcomeText = null!;
    private TextBlock StatusText = null!;
    private Border HealthBanner = null!;
    private TextBlock HealthEmoji = null!;
    private TextBlock HealthLevelText = null!;
    private TextBlock HealthSubtitleText = null!;
    private ItemsControl HealthConcernsList = null!;
    private TextBlock HealthConcernsEmpty = null!;
    private ItemsControl HealthPositivesList = null!;
    private TextBlock HealthPositivesEmpty = null!;
    private TextBlock RevenueYtdText = null!;
    private TextBlock RevenueMtdText = null!;
    private TextBlock ReceivableText = null!;
    private TextBlock OverdueRecvText = null!;
    private TextBlock PayableText = null!;
    private TextBlock OverduePayText = null!;
    private TextBlock UpcomingText = null!;
    private TextBlock CustomerCountText = null!;
    private TextBlock VendorCountText = null!;
    private TextBlock ProductCountText = null!;
    private TextBlock OpenInvoiceText = null!;
    private Border AnomalyCard = null!;
    private TextBlock AnomalyCountText = null!;
    private TextBlock AnomalyBreakdownText = null!;
    private TextBlock RevenueChartTitle = null!;
    private BarChart RevenueChart = null!;
    private TextBlock AgingCurrentText = null!;
    private TextBlock Aging1to30Text = null!;
    private TextBlock Aging31to60Text = null!;
    private TextBlock Aging61to90Text = null!;
    private TextBlock Aging90PlusText = null!;
    private ItemsControl TopCustomersList = null!;
    private TextBlock TopCustomersEmpty = null!;
    private ItemsControl TopProductsList = null!;
    private TextBlock TopProductsEmpty = null!;
    private ItemsControl RecentInvoicesList = null!;
    private TextBlock RecentInvoicesEmpty = null!;
    private TextBlock ActionItemsSummary = null!;
    private ItemsControl ActionItemsList = null!;
    private TextBlock ActionItemsEmpty = null!;
    private ItemsControl ActivityList = null!;
    private TextBlock ActivityEmpty = null!;

    /// <summary>
    /// Builds the visual tree only. Every value control starts at its placeholder ("—", "Aucun" or
    /// empty) until LoadAll runs.
    /// </summary>
    public DashboardView()
    {
        InitializeComponent();
        
    }

    /// <summary>
    /// Lays out nine sections in a root grid of nine Auto rows. Each section gets its row index (0
    /// to 9 minus one) explicitly through Grid.Row, so changing the order of the Children list does
    /// not move anything on screen. Value controls are stored in fields so the loaders can update
    /// them in place. Static labels and cards are local and never touched again. The Card helper
    /// gives the large cards padding 20 and the compact counter cards 16 by 12. The root is wrapped
    /// in a ScrollViewer because the nine stacked sections are taller than a typical window.
    /// </summary>
    private void InitializeComponent()
    {
        // ─── En-tête ───────────────────────────────────────────────────────
        WelcomeText = new TextBlock { Name = "WelcomeText", Text = "Tableau de bord", Classes = { "h1" } };
        StatusText = new TextBlock
        {
            Name = "StatusText",
            Foreground = AppBrush("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Avalonia.Thickness(0, 0, 0, 4),
        };
        var refreshButton = new Button { Content = "↻ Actualiser", Classes = { "ghost" }, [Grid.ColumnProperty] = 1 };
        refreshButton.Click += OnRefresh;

        var header = new Grid
        {
            [Grid.RowProperty] = 0,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Avalonia.Thickness(0, 0, 0, 16),
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 14,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { WelcomeText, StatusText },
                },
                refreshButton,
            },
        };

        // ─── Bannière santé ────────────────────────────────────────────────
        HealthEmoji = new TextBlock { Name = "HealthEmoji", Text = "✅", FontSize = 44, HorizontalAlignment = HorizontalAlignment.Center };
        HealthLevelText = new TextBlock
        {
            Name = "HealthLevelText",
            Text = "EN BONNE SANTÉ",
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        HealthSubtitleText = new TextBlock
        {
            Name = "HealthSubtitleText",
            Text = "Tout va bien",
            FontSize = 11,
            Foreground = AppBrush("TextSecondaryBrush"),
            HorizontalAlignment = HorizontalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
        };
        HealthConcernsList = new ItemsControl { Name = "HealthConcernsList" };
        HealthConcernsEmpty = new TextBlock
        {
            Name = "HealthConcernsEmpty",
            Text = "Aucun",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
            FontSize = 12,
        };
        HealthPositivesList = new ItemsControl { Name = "HealthPositivesList" };
        HealthPositivesEmpty = new TextBlock
        {
            Name = "HealthPositivesEmpty",
            Text = "Aucun",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
            FontSize = 12,
        };

        HealthBanner = new Border
        {
            Name = "HealthBanner",
            [Grid.RowProperty] = 1,
            CornerRadius = new Avalonia.CornerRadius(8),
            BorderThickness = new Avalonia.Thickness(1),
            Padding = new Avalonia.Thickness(20),
            Margin = new Avalonia.Thickness(0, 0, 0, 12),
            Background = Brush.Parse("#F0FAF4"),
            BorderBrush = Brush.Parse("#A9DFBF"),
            IsVisible = false,
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,*"),
                ColumnSpacing = 20,
                Children =
                {
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 0,
                        Width = 160,
                        Spacing = 6,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children = { HealthEmoji, HealthLevelText, HealthSubtitleText },
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Spacing = 6,
                        VerticalAlignment = VerticalAlignment.Top,
                        Children = { Label("⚠\uFE0F POINTS D'ATTENTION"), HealthConcernsList, HealthConcernsEmpty },
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 2,
                        Spacing = 6,
                        VerticalAlignment = VerticalAlignment.Top,
                        Children = { Label("✅ BONS POINTS"), HealthPositivesList, HealthPositivesEmpty },
                    },
                },
            },
        };

        // ─── Cartes financières ────────────────────────────────────────────
        RevenueYtdText = new TextBlock { Name = "RevenueYtdText", Text = "—", FontSize = 22, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#27AE60") };
        RevenueMtdText = new TextBlock { Name = "RevenueMtdText", Text = "—", FontSize = 11, Foreground = AppBrush("TextSecondaryBrush") };
        ReceivableText = new TextBlock { Name = "ReceivableText", Text = "—", FontSize = 22, FontWeight = FontWeight.Bold, Foreground = AppBrush("BrandPrimaryBrush") };
        OverdueRecvText = new TextBlock { Name = "OverdueRecvText", Text = "—", FontSize = 11, Foreground = Brush.Parse("#E74C3C") };
        PayableText = new TextBlock { Name = "PayableText", Text = "—", FontSize = 22, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#E67E22") };
        OverduePayText = new TextBlock { Name = "OverduePayText", Text = "—", FontSize = 11, Foreground = Brush.Parse("#E74C3C") };
        UpcomingText = new TextBlock { Name = "UpcomingText", Text = "—", FontSize = 22, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#5DADE2") };

        var revenueCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 6,
            Children = { Label("REVENUS YTD"), RevenueYtdText, RevenueMtdText },
        });
        revenueCard.Classes.Add("kpi");
        Grid.SetColumn(revenueCard, 0);

        var receivableCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 6,
            Children = { Label("À RECEVOIR"), ReceivableText, OverdueRecvText },
        });
        Grid.SetColumn(receivableCard, 1);

        var payableCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 6,
            Children = { Label("À PAYER"), PayableText, OverduePayText },
        });
        Grid.SetColumn(payableCard, 2);

        var upcomingCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 6,
            Children =
            {
                Label("ÉCHÉANCE 7 JOURS"),
                UpcomingText,
                new TextBlock { Text = "factures fournisseurs", FontSize = 11, Foreground = AppBrush("TextSecondaryBrush") },
            },
        });
        Grid.SetColumn(upcomingCard, 3);

        var financeRow = new Grid
        {
            [Grid.RowProperty] = 2,
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            Margin = new Avalonia.Thickness(0, 0, 0, 12),
            ColumnSpacing = 12,
            Children = { revenueCard, receivableCard, payableCard, upcomingCard },
        };

        // ─── Compteurs ─────────────────────────────────────────────────────
        CustomerCountText = new TextBlock { Name = "CustomerCountText", Text = "—", FontSize = 18, FontWeight = FontWeight.Bold };
        VendorCountText = new TextBlock { Name = "VendorCountText", Text = "—", FontSize = 18, FontWeight = FontWeight.Bold };
        ProductCountText = new TextBlock { Name = "ProductCountText", Text = "—", FontSize = 18, FontWeight = FontWeight.Bold };
        OpenInvoiceText = new TextBlock { Name = "OpenInvoiceText", Text = "—", FontSize = 18, FontWeight = FontWeight.Bold };
        AnomalyCountText = new TextBlock { Name = "AnomalyCountText", Text = "—", FontSize = 18, FontWeight = FontWeight.Bold };
        AnomalyBreakdownText = new TextBlock { Name = "AnomalyBreakdownText", Text = "", FontSize = 11, Foreground = AppBrush("TextSecondaryBrush") };

        var customerCard = Card(new Avalonia.Thickness(16, 12), new StackPanel { Spacing = 2, Children = { Label("CLIENTS ACTIFS"), CustomerCountText } });
        Grid.SetColumn(customerCard, 0);
        var vendorCard = Card(new Avalonia.Thickness(16, 12), new StackPanel { Spacing = 2, Children = { Label("FOURNISSEURS"), VendorCountText } });
        Grid.SetColumn(vendorCard, 1);
        var productCard = Card(new Avalonia.Thickness(16, 12), new StackPanel { Spacing = 2, Children = { Label("PRODUITS"), ProductCountText } });
        Grid.SetColumn(productCard, 2);
        var openInvoiceCard = Card(new Avalonia.Thickness(16, 12), new StackPanel { Spacing = 2, Children = { Label("FACTURES OUVERTES"), OpenInvoiceText } });
        Grid.SetColumn(openInvoiceCard, 3);

        AnomalyCard = Card(new Avalonia.Thickness(16, 12), new StackPanel
        {
            Spacing = 2,
            Children = { Label("🛡 ANOMALIES (90 J)"), AnomalyCountText, AnomalyBreakdownText },
        });
        AnomalyCard.Name = "AnomalyCard";
        AnomalyCard.Cursor = new Cursor(StandardCursorType.Hand);
        AnomalyCard.PointerPressed += OnAnomalyCardClick;
        Grid.SetColumn(AnomalyCard, 4);

        var countsRow = new Grid
        {
            [Grid.RowProperty] = 3,
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
            Margin = new Avalonia.Thickness(0, 0, 0, 12),
            ColumnSpacing = 12,
            Children = { customerCard, vendorCard, productCard, openInvoiceCard, AnomalyCard },
        };

        // ─── Graphe des revenus ────────────────────────────────────────────
        RevenueChartTitle = new TextBlock { Name = "RevenueChartTitle", Text = "REVENUS PAR MOIS — 12 DERNIERS MOIS", Classes = { "label" } };
        RevenueChart = new BarChart { Name = "RevenueChart", Height = 220 };

        var chartCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children = { RevenueChartTitle, RevenueChart },
        });
        chartCard.Margin = new Avalonia.Thickness(0, 0, 0, 12);
        Grid.SetRow(chartCard, 4);

        // ─── Vieillissement + Top 5 ────────────────────────────────────────
        var agingGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 6,
        };
        string[] agingHeaders = { "Courant", "1-30 j", "31-60 j", "61-90 j", "90+ j" };
        for (int i = 0; i < agingHeaders.Length; i++)
        {
            agingGrid.Children.Add(new TextBlock
            {
                [Grid.RowProperty] = 0,
                [Grid.ColumnProperty] = i,
                Text = agingHeaders[i],
                FontSize = 11,
                Foreground = AppBrush("TextSecondaryBrush"),
            });
        }
        AgingCurrentText = AgingValue("AgingCurrentText", 0, "#27AE60");
        Aging1to30Text = AgingValue("Aging1to30Text", 1, "#F4D03F");
        Aging31to60Text = AgingValue("Aging31to60Text", 2, "#E67E22");
        Aging61to90Text = AgingValue("Aging61to90Text", 3, "#E74C3C");
        Aging90PlusText = AgingValue("Aging90PlusText", 4, "#C0392B");
        agingGrid.Children.Add(AgingCurrentText);
        agingGrid.Children.Add(Aging1to30Text);
        agingGrid.Children.Add(Aging31to60Text);
        agingGrid.Children.Add(Aging61to90Text);
        agingGrid.Children.Add(Aging90PlusText);

        var agingCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children = { Label("VIEILLISSEMENT DES COMPTES CLIENTS"), agingGrid },
        });
        Grid.SetColumn(agingCard, 0);

        TopCustomersList = new ItemsControl { Name = "TopCustomersList" };
        TopCustomersEmpty = new TextBlock
        {
            Name = "TopCustomersEmpty",
            Text = "Aucune facture payée cette année.",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
        };
        var topCustomersCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children = { Label("TOP 5 CLIENTS — REVENUS YTD"), TopCustomersList, TopCustomersEmpty },
        });
        Grid.SetColumn(topCustomersCard, 1);

        TopProductsList = new ItemsControl { Name = "TopProductsList" };
        TopProductsEmpty = new TextBlock
        {
            Name = "TopProductsEmpty",
            Text = "Aucune vente de produits ce mois.",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
        };
        var topProductsCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children = { Label("📈 TOP 5 PRODUITS — CE MOIS"), TopProductsList, TopProductsEmpty },
        });
        Grid.SetColumn(topProductsCard, 2);

        var insightsRow = new Grid
        {
            [Grid.RowProperty] = 5,
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            ColumnSpacing = 12,
            Margin = new Avalonia.Thickness(0, 0, 0, 12),
            Children = { agingCard, topCustomersCard, topProductsCard },
        };

        // ─── Factures récentes ─────────────────────────────────────────────
        RecentInvoicesList = new ItemsControl { Name = "RecentInvoicesList" };
        RecentInvoicesEmpty = new TextBlock
        {
            Name = "RecentInvoicesEmpty",
            Text = "Aucune facture créée.",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
        };
        var invoicesHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("120,2*,*,*,*,80"),
            Margin = new Avalonia.Thickness(0, 8, 0, 0),
            Children =
            {
                new TextBlock { [Grid.ColumnProperty] = 0, Text = "N°", Classes = { "label" } },
                new TextBlock { [Grid.ColumnProperty] = 1, Text = "CLIENT", Classes = { "label" } },
                new TextBlock { [Grid.ColumnProperty] = 2, Text = "DATE", Classes = { "label" } },
                new TextBlock { [Grid.ColumnProperty] = 3, Text = "TOTAL", Classes = { "label" }, HorizontalAlignment = HorizontalAlignment.Right },
                new TextBlock { [Grid.ColumnProperty] = 4, Text = "SOLDE", Classes = { "label" }, HorizontalAlignment = HorizontalAlignment.Right },
                new TextBlock { [Grid.ColumnProperty] = 5, Text = "STATUT", Classes = { "label" }, HorizontalAlignment = HorizontalAlignment.Right },
            },
        };
        var recentInvoicesCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children = { Label("FACTURES RÉCENTES"), invoicesHeader, RecentInvoicesList, RecentInvoicesEmpty },
        });
        recentInvoicesCard.Margin = new Avalonia.Thickness(0, 0, 0, 12);
        Grid.SetRow(recentInvoicesCard, 6);

        // ─── Actions urgentes ──────────────────────────────────────────────
        ActionItemsSummary = new TextBlock
        {
            Name = "ActionItemsSummary",
            [Grid.ColumnProperty] = 1,
            Foreground = AppBrush("TextSecondaryBrush"),
            FontSize = 11,
        };
        ActionItemsList = new ItemsControl { Name = "ActionItemsList" };
        ActionItemsEmpty = new TextBlock
        {
            Name = "ActionItemsEmpty",
            Text = "✅ Aucune action urgente — tout est sous contrôle !",
            Foreground = Brush.Parse("#27AE60"),
            FontStyle = FontStyle.Italic,
        };
        var actionsCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new TextBlock { Text = "🚨 ACTIONS URGENTES", Classes = { "label" }, [Grid.ColumnProperty] = 0 },
                        ActionItemsSummary,
                    },
                },
                ActionItemsList,
                ActionItemsEmpty,
            },
        });
        actionsCard.Margin = new Avalonia.Thickness(0, 0, 0, 12);
        Grid.SetRow(actionsCard, 7);

        // ─── Activité récente ──────────────────────────────────────────────
        ActivityList = new ItemsControl { Name = "ActivityList" };
        ActivityEmpty = new TextBlock
        {
            Name = "ActivityEmpty",
            Text = "Aucune activité récente.",
            Foreground = AppBrush("TextSecondaryBrush"),
            FontStyle = FontStyle.Italic,
        };
        var activityCard = Card(new Avalonia.Thickness(20), new StackPanel
        {
            Spacing = 12,
            Children = { Label("ACTIVITÉ RÉCENTE"), ActivityList, ActivityEmpty },
        });
        Grid.SetRow(activityCard, 8);

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
            Margin = new Avalonia.Thickness(32, 24),
            Children =
            {
                header,
                HealthBanner,
                financeRow,
                countsRow,
                chartCard,
                insightsRow,
                recentInvoicesCard,
                actionsCard,
                activityCard,
            },
        };

        Content = new ScrollViewer { Content = root };
    }

    /// <summary>
    /// Looks the key up in the application's resources rather than this control's. It returns null
    /// when there is no current Application, the key is missing, or the resource is not an IBrush.
    /// </summary>
    private static IBrush? AppBrush(string key) =>
        Avalonia.Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// Styling comes entirely from the "label" style class defined in the application styles; the
    /// helper sets no font or colour itself.
    /// </summary>
    private static TextBlock Label(string text) => new TextBlock { Text = text, Classes = { "label" } };

    /// <summary>
    /// The background is fixed white, while the border colour comes from the "BorderBrush"
    /// application resource through AppBrush.
    /// </summary>
    private static Border Card(Avalonia.Thickness padding, Control child) => new Border
    {
        Background = Brushes.White,
        CornerRadius = new Avalonia.CornerRadius(8),
        BorderBrush = AppBrush("BorderBrush"),
        BorderThickness = new Avalonia.Thickness(1),
        Padding = padding,
        Child = child,
    };

    /// <summary>
    /// Puts the value in row 1 of the aging grid, directly under the header with the same column
    /// index. The header loop adds headers to row 0 with i as the column, so column 2 lands under
    /// "31-60 j". The colour string is parsed with Brush.Parse.
    /// </summary>
    private static TextBlock AgingValue(string name, int column, string color) => new TextBlock
    {
        Name = name,
        [Grid.RowProperty] = 1,
        [Grid.ColumnProperty] = column,
        Text = "—",
        FontSize = 13,
        FontWeight = FontWeight.SemiBold,
        TextWrapping = TextWrapping.Wrap,
        Foreground = Brush.Parse(color),
    };

    /// <summary>
    /// LoadAll catches its own exceptions and shows them in StatusText, so load failures show up
    /// there rather than escaping this async void handler.
    /// </summary>
    private async void OnRefresh(object? sender, RoutedEventArgs e) => await LoadAll();

    /// <summary>
    /// Opens the anomaly report as a modal dialog owned by the window hosting this view. The owner
    /// is found through the visual root.
    /// </summary>
    private async void OnAnomalyCardClick(object? sender, PointerPressedEventArgs e)
    {
        var root = new AnomalyReportView(); // self-contained (charge ses propres données)
        var dlg = new InfoDialog("🛡 Rapport des anomalies", root, "⤢ Agrandir")
        {
            Width = 1200,
            Height = 780,
        };
        // Execution resumes here only once the dialog closes; the dashboard is not reloaded
        // afterwards.
        await dlg.ShowDialog(this.GetVisualRoot() as Window);
    }

    /// <summary>
    /// Force un rafraîchissement complet du dashboard. Utilisé après un changement
    /// de BD pour supprimer les valeurs cachées de la BD précédente.
    /// </summary>
    public async System.Threading.Tasks.Task RefreshAsync() => await LoadAll();

    /// <summary>
    /// Runs every loader concurrently and waits for all of them. The health banner is computed
    /// afterwards because it depends on the filter state, not on the loaders' results. The cache is
    /// saved only if no loader threw.
    /// </summary>
    private async System.Threading.Tasks.Task LoadAll()
    {
        // Hiding the banner first keeps a banner from a previous load from staying visible while
        // loading. It also keeps it hidden if the filter is now off or the score computation
        // fails.
        StatusText.Text = "Chargement...";
        HealthBanner.IsVisible = false;

        try
        {
            // All loaders start on the calling thread. LoadHeader, LoadRevenue and
            // LoadMonthlyChart never await an unfinished task, so their database work runs to
            // completion while the argument list is being built. Only the loaders awaiting
            // _dataService actually interleave. If any loader throws, WhenAll rethrows after all
            // have ended, and control jumps to the outer catch. Values already written by the
            // loaders that succeeded stay on screen.
            await System.Threading.Tasks.Task.WhenAll(
                LoadHeader(),
                LoadKpis(),
                LoadRevenue(),
                LoadMonthlyChart(),
                LoadAging(),
                LoadActionItems(),
                LoadActivity(),
                LoadTopCards(),
                LoadRecentInvoices(),
                LoadAnomalyCard(),
                LoadAsking(),
                LoadStockAlert(),
                LoadPurchaseList());

            // When the filter is enabled this method sets no final status itself, so
            // "Chargement..." stays unless something else replaces it.
            if (!PlausibilityFilter.Instance.IsEnabled)
                StatusText.Text = "Prêt.";

            // Banner santé — seulement quand le cadenas est OUVERT
            if (PlausibilityFilter.Instance.IsEnabled)
            {
                // A fresh AnalyticsContext is opened for each refresh and disposed in the finally
                // block, whether the score succeeds or not.
                var ctx = new AnalyticsContext();
                try
                {
                    // The score year comes from the dossier date, not from the calendar.
                    var currentYear = PlausibilityFilter.Instance.CurrentDossierDate.Year;
                    var (periodStart, periodEnd) = PlausibilityFilter.Instance.GetEffectiveRange();
                    // A default periodEnd means no range is set, so the score is evaluated as of
                    // today instead.
                    var asOfDate = periodEnd != default ? periodEnd : DateTime.Today;
                    // The engine receives the context's sets and the same tolerance the loaders
                    // use for their plausibility filtering, so the banner and the figures judge
                    // invoices alike.
                    var engine = new HealthScoreEngine(
                        ctx.Invoices, ctx.Customers, ctx.Journals, ctx.CompanyYears, ctx.Produits,
                        PlausibilityFilter.Instance.Tolerance);
                    var score = engine.Compute(currentYear, asOfDate, periodStart, periodEnd);

                    // Any level other than Excellent, Good or Attention falls to the red marker.
                    HealthEmoji.Text = score.Level switch
                    {
                        HealthLevel.Excellent => "🏆",
                        HealthLevel.Good => "🟢",
                        HealthLevel.Attention => "🟡",
                        _ => "🔴",
                    };

                    // The banner is made visible before the lists are filled. If filling throws,
                    // the catch below hides it again, so a half-filled banner is not left showing.
                    HealthBanner.IsVisible = true;
                    HealthLevelText.Text = score.Label.ToUpperInvariant();
                    HealthSubtitleText.Text = score.Subtitle;

                    // Critical concerns use the red colour field and Warning the orange one. Every
                    // other kind falls back to green. Each concern becomes a coloured card with a
                    // white title and a semi-transparent white description (alpha 190 of 255).
                    HealthConcernsList.ItemTemplate = new FuncDataTemplate<HealthConcern>((concern, _) =>
                    {
                        var color = concern.Kind switch
                        {
                            HealthConcernKind.Critical => RedColor,
                            HealthConcernKind.Warning => OrangeColor,
                            _ => GreenColor,
                        };
                        return new Border
                        {
                            Background = new SolidColorBrush(color),
                            CornerRadius = new Avalonia.CornerRadius(7),
                            Padding = new Avalonia.Thickness(14, 10),
                            Margin = new Avalonia.Thickness(0),
                            Child = new StackPanel
                            {
                                Spacing = 3,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        Text = concern.Icon + " " + concern.Title,
                                        FontSize = 12,
                                        FontWeight = FontWeight.Bold,
                                        Foreground = new SolidColorBrush(Avalonia.Media.Colors.White),
                                        TextWrapping = TextWrapping.Wrap,
                                    },
                                    new TextBlock
                                    {
                                        Text = concern.Description,
                                        FontSize = 11,
                                        Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(190, 255, 255, 255)),
                                        TextWrapping = TextWrapping.Wrap,
                                    },
                                },
                            },
                        };
                    });
                    HealthConcernsList.ItemsSource = score.Concerns;
                    // The "Aucun" placeholder shows only when the list is empty. It sits under the
                    // ItemsControl, so exactly one of the two carries content.
                    HealthConcernsEmpty.IsVisible = score.Concerns.Count == 0;

                    // Positives use neutral themed surfaces looked up on this control, unlike
                    // concerns, whose colour depends on their kind.
                    HealthPositivesList.ItemTemplate = new FuncDataTemplate<HealthPositive>((positive, _) => new Border
                        {
                            Background = (SolidColorBrush)this.FindResource("SurfaceElevatedBrush")!,
                            CornerRadius = new Avalonia.CornerRadius(7),
                            Padding = new Avalonia.Thickness(14, 10),
                            Margin = new Avalonia.Thickness(0),
                            Child = new StackPanel
                            {
                                Spacing = 3,
                                Children =
                                        {
                                            new TextBlock
                                            {
                                                Text = positive.Icon + " " + positive.Title,
                                                FontSize = 12,
                                                FontWeight = FontWeight.Bold,
                                                TextWrapping = TextWrapping.Wrap,
                                            },
                                            new TextBlock
                                            {
                                                Text = positive.Description,
                                                FontSize = 11,
                                                Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")!,
                                                TextWrapping = TextWrapping.Wrap,
                                            },
                                        },
                            },
                        
                    });
                    HealthPositivesList.ItemsSource = score.Positives;
                    // Same placeholder rule as the concerns list.
                    HealthPositivesEmpty.IsVisible = score.Positives.Count == 0;
                }
                catch
                {
                    // Silencieux : banner santé en mode info ne doit jamais bloquer le dashboard
                    HealthBanner.IsVisible = false;
                }
                finally { ctx.Dispose(); }
            }
            else
            {
                HealthBanner.IsVisible = false;
            }

            // Reached only when WhenAll did not throw. Errors in the health banner are swallowed
            // above, so they never prevent the cache from being saved.
            SaveDashboardCache();
        }
        catch (Exception ex)
        {
            // Only the message is shown. The cache is not saved and controls keep whatever the
            // loaders wrote before the failure.
            StatusText.Text = $"❌ Erreur : {ex.Message}";
        }
    }

    /// <summary>
    /// Falls back to Username only when UserFullName is null; an empty full name is shown as is.
    /// The awaited CompletedTask finishes at once, so the method runs synchronously.
    /// </summary>
    private async System.Threading.Tasks.Task LoadHeader()
    {
        WelcomeText.Text = $"Tableau de bord — {AppSession.UserFullName ?? AppSession.Username}";
        await System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Counter cards. The customer, vendor and open-invoice counts come from the service. The
    /// product count is computed here: distinct products sold on plausible sales invoices in the
    /// current window. The empty catch means any failure, including a database error, leaves the
    /// counters at their previous values.
    /// </summary>
    private async System.Threading.Tasks.Task LoadKpis()
    {
        try
        {
            var kpis = await _dataService.GetDashboardKpisAsync();
            // A null KPI result with the filter enabled also falls into the else branch and resets
            // the counters to "—".
            if (kpis != null && PlausibilityFilter.Instance.IsEnabled)
            {
                // Clients actifs (post-filtre)
                CustomerCountText.Text = kpis.TotalCustomers.ToString("N0");

                // Article count + OpenInvoice count (DbContext)
                using var db = CyreNex.Shared.Data.TenantDbFactory.CreateContext();
                // The window is the filter's effective range, with each missing bound defaulting
                // to 1 January or 31 December of the dossier year. Dates become OLE Automation
                // numbers because Invoice.Date is compared as a double. The end is the day after
                // toDate and is used exclusively, so the whole last day is included. For example,
                // with toDate on 31 December, end is 1 January of the next year, and an invoice at
                // 31 December 14:00 still counts.
                var tol = PlausibilityFilter.Instance.Tolerance;
                var currentYear = PlausibilityFilter.Instance.CurrentDossierDate.Year;
                var (userFrom, userTo) = PlausibilityFilter.Instance.GetEffectiveRange();
                var fromDate = userFrom != default ? userFrom : new DateTime(currentYear, 1, 1);
                var toDate = userTo != default ? userTo : new DateTime(currentYear, 12, 31);
                double start = DateRanges.ToOaDate(fromDate);
                double end = DateRanges.ToOaDate(toDate.AddDays(1));

                // The database returns non-cancelled "VNT" invoices with a non-negative total. The
                // plausibility check needs the context and tolerance per invoice, so it runs in
                // memory after ToList.
                var invoicesYtd = db.Invoices
                    .Where(i => i.Date >= start && i.Date < end && !i.Annuler && i.OperationType == "VNT" && i.Total >= 0)
                    .ToList();
                // 🔒 FILTRE ANTI-BRUIT — exclut Invoice + JournalLine avec incohérence forte
                invoicesYtd = invoicesYtd
                    .Where(i => !CyreNex.Shared.Services.InvoicePlausibilityFilter.IsImplausible(db, i, tol))
                    .ToList();
                // Lines without a ProduitId are skipped, and Distinct counts each product once. If
                // two invoices both sell product 7, it counts as 1.
                var invoicedProductIds = invoicesYtd.SelectMany(i => i.Items.Where(it => it.ProduitId.HasValue)).Select(it => it.ProduitId!.Value).Distinct().ToList();
                // Only ids that still match a row in Products are counted.
                ProductCountText.Text = db.Products.Count(p => invoicedProductIds.Contains(p.Id)).ToString("N0");
                VendorCountText.Text = kpis.TotalVendors.ToString("N0");
                OpenInvoiceText.Text = kpis.OpenInvoiceCount.ToString("N0");
            }
            else
            {
                // OpenInvoiceText is not reset in this branch and keeps its last value.
                CustomerCountText.Text = "—";
                ProductCountText.Text = "—";
                VendorCountText.Text = "—";
            }
        }
        catch { }
    }

    /// <summary>
    /// Revenue and receivables in two modes. With the filter off, it covers all history without
    /// date or plausibility filtering and uses the calculated pre-tax totals. With the filter on,
    /// it covers the window with plausible invoices and the stored Total, plus a one-month figure
    /// and an overdue amount.
    /// </summary>
    private async System.Threading.Tasks.Task LoadRevenue()
    {
        // This completes immediately, so everything below, including database work, runs
        // synchronously on the caller.
        await System.Threading.Tasks.Task.CompletedTask;

        // Receivable here is the pre-tax total minus the calculated applied amount, summed over
        // every non-cancelled sale.
        if (!PlausibilityFilter.Instance.IsEnabled)
        {
            // Filtre off → tout l'historique via DbContext
            using var db0 = CyreNex.Shared.Data.TenantDbFactory.CreateContext();
            var allInvs = db0.Invoices.Where(i => !i.Annuler && i.OperationType == "VNT").ToList();
            double total = allInvs.Sum(i => i.CalculatedTotalHT);
            RevenueYtdText.Text = total.ToString("N2") + " MAD";
            ReceivableText.Text = RevenueFormatter.FormatNullable(allInvs.Sum(i => i.CalculatedTotalHT - i.CalculatedAmountApplied));
            RevenueMtdText.Text = "HT · toutes années";
            return;
        }

        // Same window rule as LoadKpis: effective range, defaulting to the dossier year, with an
        // exclusive end one day after toDate.
        var tol = PlausibilityFilter.Instance.Tolerance;
        var currentYear = PlausibilityFilter.Instance.CurrentDossierDate.Year;
        var (from, to) = PlausibilityFilter.Instance.GetEffectiveRange();
        var fromDate = from != default ? from : new DateTime(currentYear, 1, 1);
        var toDate = to != default ? to : new DateTime(currentYear, 12, 31);
        double start = DateRanges.ToOaDate(fromDate);
        double end = DateRanges.ToOaDate(toDate.AddDays(1));

        using var db = CyreNex.Shared.Data.TenantDbFactory.CreateContext();

        // LINQ direct sur les entités EF.
        var invoicesYtd = db.Invoices
            .Where(i => !i.Annuler && i.OperationType == "VNT" && i.Date >= start && i.Date < end)
            .ToList();
        // Every later figure except the December query is derived from this filtered list.
        invoicesYtd = invoicesYtd
            .Where(i => !CyreNex.Shared.Services.InvoicePlausibilityFilter.IsImplausible(db, i, tol))
            .ToList();
        // This branch sums Total, while the filter-off branch sums CalculatedTotalHT, so the two
        // modes can differ even over the same invoices.
        double revenueYtd = invoicesYtd.Sum(i => i.Total);
        RevenueYtdText.Text = revenueYtd.ToString("N2") + " MAD";

        // 📅 MTD — mois XXXX/12 si inclus sinon dernier mois dispo
        int lastYearWithRev = db.Invoices
            .Where(i => !i.Annuler && i.OperationType == "VNT" && i.Date < end)
            .AsEnumerable()
            .Select(i => PlausibilityFilter.Instance.FormatInvoiceDate(i.Date).Year)
            .OrderByDescending(y => y).FirstOrDefault();
        // This finds the latest year, as given by FormatInvoiceDate, among sales before the window
        // end. AsEnumerable pulls the matching invoices into memory because FormatInvoiceDate runs
        // client-side. FirstOrDefault yields 0 when there are no such sales, which is replaced by
        // the dossier year.
        if (lastYearWithRev == 0) lastYearWithRev = currentYear;
        var decEntry = PlausibilityFilter.Instance.GetDecemberEntryDate();

        // This loads sales with a raw Date in December of that year, without plausibility
        // filtering. It feeds both branches below.
        var invoicesDecember = db.Invoices
            .Where(i => !i.Annuler && i.OperationType == "VNT"
                && i.Date >= DateRanges.ToOaDate(new DateTime(lastYearWithRev, 12, 1))
                && i.Date < DateRanges.ToOaDate(new DateTime(lastYearWithRev + 1, 1, 1)))
            .ToList();
        double mtd;
        string month;
        // When the filter's December entry falls in the same year, the figure is the December
        // total of these invoices, from the 1st up to the OA value of the 31st.
        if (decEntry.HasValue && decEntry.Value.Year == lastYearWithRev)
        {
            double decStart = DateRanges.ToOaDate(new DateTime(decEntry.Value.Year, 12, 1));
            double decEnd = DateRanges.ToOaDate(new DateTime(decEntry.Value.Year, 12, 31));
            mtd = invoicesDecember.Where(i => i.Date >= decStart && i.Date <= decEnd).Sum(i => i.Total);
            month = new DateTime(lastYearWithRev, 12, 1).ToString("MMM yyyy");
            // The text is written only when the sum is positive. Otherwise RevenueMtdText keeps
            // whatever it showed before.
            if (mtd > 0) RevenueMtdText.Text = $"{mtd.ToString("N0")} MAD, {month}";
        }
        else
        {
            // Groups the December invoices by their formatted date, newest key first. The newest
            // key's month then defines a full calendar month in lastYearWithRev. For month 12 that
            // is the 1st to the 31st.
            var months = invoicesDecember.GroupBy(i => PlausibilityFilter.Instance.FormatInvoiceDate(i.Date)).OrderByDescending(g => g.Key).Select(g => g.Key).ToList();
            // With no December invoices at all, the one-month figure shows "—".
            if (months.Count == 0) { RevenueMtdText.Text = "—"; }
            else
            {
                int lastMonth = months[0].Month;
                double lmStart = DateRanges.ToOaDate(new DateTime(lastYearWithRev, lastMonth, 1));
                double lmEnd = DateRanges.ToOaDate(new DateTime(lastYearWithRev, lastMonth, DateTime.DaysInMonth(lastYearWithRev, lastMonth)));
                // This sum runs over the filtered window list, not over invoicesDecember, so it
                // only counts invoices that are both in that month and plausible.
                mtd = invoicesYtd.Where(i => i.Date >= lmStart && i.Date <= lmEnd).Sum(i => i.Total);
                month = months[0].ToString("MMM yyyy");
                RevenueMtdText.Text = $"{mtd.ToString("N0")} MAD, {month}";
            }
        }

        // Créances : factures non soldées sur la période
        double totalUnpaid = invoicesYtd.Sum(i => i.Total - i.AmountApplied);
        // Receivable is the total minus the applied amount, summed over the window's plausible
        // invoices.
        ReceivableText.Text = totalUnpaid.ToString("N2") + " MAD";

        // En retard (filtre implicite échéance)
        double totalOverdue = invoicesYtd.Where(i => i.Date < DateRanges.ToOaDate(DateTime.Today.AddDays(-30))).Sum(i => i.Total - i.AmountApplied);
        // An invoice counts as overdue only by its date. One dated 31 days ago is included; one
        // dated exactly 30 days ago sits on the boundary and is excluded.
        OverdueRecvText.Text = RevenueFormatter.FormatNullable(totalOverdue);
    }

    /// <summary>
    /// The chart window comes from DateRanges.LastFull(12), independent of the filter's range.
    /// Plausibility filtering with the current tolerance is applied whether or not the filter is
    /// enabled. There is no await, so it runs synchronously.
    /// </summary>
    private async System.Threading.Tasks.Task LoadMonthlyChart()
    {
        var tol = PlausibilityFilter.Instance.Tolerance;
        var (from, to) = DateRanges.LastFull(12);

        using var db = CyreNex.Shared.Data.TenantDbFactory.CreateContext();
        double start = DateRanges.ToOaDate(from);
        // The end is exclusive and one day past `to`, so invoices on the last day are charted.
        double end = DateRanges.ToOaDate(to.AddDays(1));

        // LINQ direct sur les entités EF.
        var invoicesYtd = db.Invoices
            .Where(i => !i.Annuler && i.OperationType == "VNT" && i.Date >= start && i.Date < end)
            .ToList();
        invoicesYtd = invoicesYtd
            .Where(i => !CyreNex.Shared.Services.InvoicePlausibilityFilter.IsImplausible(db, i, tol))
            .ToList();

        // One bar per distinct FormatInvoiceDate key, in ascending order. A month with no
        // plausible invoices produces no bar rather than a zero bar.
        var monthly = invoicesYtd
            .GroupBy(i => PlausibilityFilter.Instance.FormatInvoiceDate(i.Date))
            .OrderBy(g => g.Key);

        // Each bar's label uses the current culture's short month name. The double sum is
        // converted to decimal for the chart.
        var bars = new List<(string, decimal)>();
        foreach (var month in monthly)
            bars.Add((month.Key.ToString("MMM yyyy"), (decimal)month.Sum(i => i.Total)));

        RevenueChart.SetData(bars);
        // The title states the exact window charted, replacing the fixed "12 DERNIERS MOIS" text
        // set at construction.
        RevenueChartTitle.Text = $"REVENUS PAR MOIS — {from:dd/MM/yyyy} → {to:dd/MM/yyyy}";
    }

    /// <summary>
    /// A null summary leaves all five aging values unchanged.
    /// </summary>
    private async System.Threading.Tasks.Task LoadAging()
    {
        var aging = await _dataService.GetAgingSummaryAsync();
        if (aging != null)
        {
            AgingCurrentText.Text = aging.Current.ToString("N2");
            Aging1to30Text.Text = aging.Days1To30.ToString("N2");
            Aging31to60Text.Text = aging.Days31To60.ToString("N2");
            Aging61to90Text.Text = aging.Days61To90.ToString("N2");
            Aging90PlusText.Text = aging.Over90.ToString("N2");
        }
    }

    private async System.Threading.Tasks.Task LoadActionItems()
    {
        // The list is used without a null check; its Count drives both the summary text and the
        // empty message.
        var actions = await _dataService.GetActionItemsAsync();
        ActionItemsSummary.Text = $"{actions.Count} action(s) à traiter";
        ActionItemsList.ItemTemplate = new FuncDataTemplate<ActionItem>((a, _) =>
        {
            // Each action becomes a card with a priority badge, a title and description, and a
            // right-aligned amount. Medium and low priorities differ only in their label; both get
            // a black badge, while critical is red and high is orange.
            var prio = a.Priority switch
            {
                ActionPriority.Critical => " CRITIQUE",
                ActionPriority.High => " HAUTE",
                ActionPriority.Medium => " MOYENNE",
                _ => " BASSE"
            };
            var prioColor = a.Priority switch
            {
                ActionPriority.Critical => Colors.Red,
                ActionPriority.High => Colors.Orange,
                _ => Colors.Black
            };
            return new Border
            {
                Background = (SolidColorBrush)this.FindResource("SurfaceElevatedBrush")!,
                CornerRadius = new Avalonia.CornerRadius(6),
                Padding = new Avalonia.Thickness(12, 10),
                Margin = new Avalonia.Thickness(0, 8),
                Child = new Grid
                    {
                        ColumnDefinitions =
                                {
                                    new ColumnDefinition(GridLength.Auto),
                                    new ColumnDefinition(GridLength.Star),
                                    new ColumnDefinition(GridLength.Auto),
                                },
                        Children =
                                {
                                    new Border
                                    {
                                        // The badge text uses BackgroundLightestBrush so it
                                        // contrasts with the coloured badge.
                                        Background = new SolidColorBrush(prioColor),
                                        Padding = new Avalonia.Thickness(8, 4),
                                        Child = new TextBlock { Text = prio, FontSize = 9, FontWeight = FontWeight.Bold, Foreground = (SolidColorBrush)this.FindResource("BackgroundLightestBrush")!}
                                    },
                                    new StackPanel
                                    {
                                        Spacing = 2,
                                        Children =
                                        {
                                            new TextBlock { Text = a.Title, FontSize = 12, FontWeight = FontWeight.Bold },
                                            new TextBlock { Text = a.Description, FontSize = 11, Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")! }
                                        }
                                    }.Apply(g => Grid.SetColumn(g, 1)),
                                    new TextBlock { Text = $"€ {a.Amount:N2}", FontSize = 12, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right }.Apply(t => Grid.SetColumn(t, 2))
                                }
                    }
            };
        });
        ActionItemsList.ItemsSource = actions;
        // The empty message shows only when there are no actions; the summary still reads "0
        // action(s)".
        ActionItemsEmpty.IsVisible = actions.Count == 0;
    }

    /// <summary>
    /// Each activity row is a five-column grid: emoji, a fixed 139-pixel date column, label, amount
    /// and status. Date and Status are shown as the strings the service returns.
    /// </summary>
    private async System.Threading.Tasks.Task LoadActivity()
    {
        var activities = await _dataService.GetRecentActivityAsync();
        ActivityList.ItemTemplate = new FuncDataTemplate<ActivityRow>((a, _) => new Grid
            {
                ColumnDefinitions =
                        {
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(139, GridUnitType.Pixel),
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(GridLength.Star),
                        },
                Children =
                        {
                            new TextBlock { Text = a.Emoji, FontSize = 16, Margin = new Avalonia.Thickness(0, 0, 12, 0) },
                            new TextBlock { Text = a.Date, FontSize = 12, Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")! }.Apply(t => Grid.SetColumn(t, 1)),
                            new TextBlock { Text = a.Label, FontSize = 12, FontWeight = FontWeight.Bold }.Apply(t => Grid.SetColumn(t, 2)),
                            new TextBlock { Text = $"€ {a.Amount:N2}", FontSize = 12, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right }.Apply(t => Grid.SetColumn(t, 3)),
                            new TextBlock { Text = a.Status, FontSize = 11, Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")!, HorizontalAlignment = HorizontalAlignment.Right }.Apply(t => Grid.SetColumn(t, 4))
                        }
            });
        ActivityList.ItemsSource = activities;
        ActivityEmpty.IsVisible = activities.Count == 0;
    }

    // ─── Top 5 cards ───────────────────────────────────────────────────────

    private async System.Threading.Tasks.Task LoadTopCards()
    {
        // Both lists come from one service call. The customer-empty message names the filter's
        // range when enabled, and the whole database otherwise.
        var (topCustomers, topProducts) = await _dataService.GetTopCardsAsync();
        if (PlausibilityFilter.Instance.IsEnabled)
            TopCustomersEmpty.Text = $"Aucune facture dans la période {PlausibilityFilter.Instance.FormatRangeLabel()}.";
        else
            TopCustomersEmpty.Text = "Aucune facture trouvée dans cette base.";

        // Top 5 clients
        TopCustomersList.ItemTemplate = new FuncDataTemplate<TopCustomer>((tc, _) =>
        {
            // Rank is compared as text. Ranks 1 to 3 become medals, and any other rank shows its
            // number, so rank 4 renders as "→ 4".
            var rank = $"{tc.Rank}" switch
            {
                "1" => "🥇",
                "2" => "🥈",
                "3" => "🥉",
                _ => tc.Rank.ToString()
            };
            return new Grid
            {
                ColumnDefinitions =
                        {
                            new ColumnDefinition(40, GridUnitType.Pixel),
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Auto)
                        },
                Children =
                        {
                            new TextBlock
                            {
                                Text = $"→ {rank}",
                                FontSize = 16,
                                FontWeight = FontWeight.Bold,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Margin = new Avalonia.Thickness(0, 0, 12, 0),
                            },
                            new StackPanel
                            {
                                Spacing = 2,
                                Children =
                                        {
                                            new TextBlock { Text = tc.Name, FontSize = 13, FontWeight = FontWeight.Bold },
                                            new TextBlock { Text = $"{tc.Invoices} facture(s)", FontSize = 10, Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")! } }
                            }.Apply(sp => Grid.SetColumn(sp, 1)),
                            new TextBlock
                            {
                                Text = $"{tc.Revenue.ToString("N2")} MAD",
                                FontSize = 14,
                                FontWeight = FontWeight.Bold,
                                Foreground = (SolidColorBrush)this.FindResource("BrandPrimaryBrush")!,
                                HorizontalAlignment = HorizontalAlignment.Right,
                            }.Apply(t => Grid.SetColumn(t, 2))
                        }
            };
        });
        // ItemsSource is set after the template so every item is rendered with it.
        TopCustomersList.ItemsSource = topCustomers;
        TopCustomersEmpty.IsVisible = topCustomers.Count == 0;

        // Top 5 produits
        TopProductsList.ItemTemplate = new FuncDataTemplate<TopProduct>((tp, _) =>
        {
            // Same medal mapping as the customer list.
            var rank = $"{tp.Rank}" switch
            {
                "1" => "🥇",
                "2" => "🥈",
                "3" => "🥉",
                _ => tp.Rank.ToString()
            };
            // Only the first three columns receive children: rank, name with quantity, and amount.
            return new Grid
            {
                ColumnDefinitions =
                        {
                            new ColumnDefinition(40, GridUnitType.Pixel),
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(GridLength.Auto),
                        },
                Children =
                        {
                            new TextBlock
                            {
                                Text = $"→ {rank}",
                                FontSize = 16,
                                FontWeight = FontWeight.Bold,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Margin = new Avalonia.Thickness(0, 0, 12, 0),
                            },
                            new StackPanel
                            {
                                Spacing = 2,
                                Children =
                                        {
                                            new TextBlock { Text = tp.Name, FontSize = 13, FontWeight = FontWeight.Bold },
                                            new TextBlock { Text = $"{tp.Quantity.ToString("N0")} unités", FontSize = 10, Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")!} }
                            }.Apply(sp => Grid.SetColumn(sp, 1)),
                            new TextBlock
                            {
                                Text = $"{tp.Amount.ToString("N2")}",
                                FontSize = 14,
                                FontWeight = FontWeight.Bold,
                                Foreground = (SolidColorBrush)this.FindResource("BrandPrimaryBrush")!,
                                HorizontalAlignment = HorizontalAlignment.Right,
                            }.Apply(t => Grid.SetColumn(t, 2))
                        }
            };
        });
        TopProductsList.ItemsSource = topProducts;
        // The empty message's text is fixed at construction, unlike the customer one, which
        // changes with the filter.
        TopProductsEmpty.IsVisible = topProducts.Count == 0;

    }

    /// <summary>
    /// The list's column widths (120, 2*, *, *, *, 80) match invoicesHeader built in
    /// InitializeComponent, so values line up under the N°, CLIENT, DATE, TOTAL, SOLDE and STATUT
    /// headers. Changing one grid without the other misaligns them.
    /// </summary>
    private async System.Threading.Tasks.Task LoadRecentInvoices()
    {
        var invoices = await _dataService.GetRecentInvoicesAsync();

        // The status badge turns red when Status contains "attard" or "Overdue" (case-sensitive).
        // Any other status, or a null or empty one, gets the brand primary colour.
        RecentInvoicesList.ItemTemplate = new FuncDataTemplate<RecentInvoice>((inv, _) => new Grid
            {
                ColumnDefinitions =
                        {
                            new ColumnDefinition(120, GridUnitType.Pixel),
                            new ColumnDefinition(2, GridUnitType.Star),
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(80, GridUnitType.Pixel)
                        },
                Children =
                        {
                            new TextBlock { Text = inv.Number, FontSize = 12, FontWeight = FontWeight.Bold }.Apply(t => Grid.SetColumn(t, 0)),
                            new TextBlock { Text = inv.Customer, FontSize = 12 }.Apply(t => Grid.SetColumn(t, 1)),
                            new TextBlock { Text = inv.Date, FontSize = 11, Foreground = (SolidColorBrush)this.FindResource("TextSecondaryBrush")!}.Apply(t => Grid.SetColumn(t, 2)),
                            new TextBlock { Text = $"€ {inv.Total:N2}", FontSize = 12, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right }.Apply(t => Grid.SetColumn(t, 3)),
                            new TextBlock { Text = $"€ {inv.Balance:N2}", FontSize = 12, Foreground = Brushes.Black, HorizontalAlignment = HorizontalAlignment.Right }.Apply(t => Grid.SetColumn(t, 4)),
                            new Border
                            {
                                Background = !string.IsNullOrEmpty(inv.Status) && inv.Status.Contains("attard")
                                        || !string.IsNullOrEmpty(inv.Status) && inv.Status.Contains("Overdue")
                                        ? new SolidColorBrush(Colors.Red)
                                        : (SolidColorBrush)this.FindResource("BrandPrimaryBrush")!,
                                Padding = new Avalonia.Thickness(8, 4),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Child = new TextBlock { Text = inv.Status, FontSize = 9, FontWeight = FontWeight.Bold, Foreground = (SolidColorBrush)this.FindResource("BackgroundLightestBrush")!}
                            }.Apply(b => Grid.SetColumn(b, 5))
                        }
            });
        RecentInvoicesList.ItemsSource = invoices;
        // The empty message shows only when the service returned no invoices; the column header
        // stays visible either way.
        RecentInvoicesEmpty.IsVisible = invoices.Count == 0;
    }
}
