/*
 * Builds the marketplace catalog, the coach chat, the smart-import drop target and the dynamic
 * modules menu as Avalonia controls created in code. The catalog comes from
 * MobileModuleCatalogClient and is rendered as cards. A card's subscribe button carries the entry
 * slug in its Tag; its click handler subscribes, clears the ModuleCatalog cache and reloads the
 * catalog. The modules panel reads enabled modules from ModuleCatalog, groups them by category and
 * sends each button through NavigateToModuleAsync, which maps a screen key to a view-model screen
 * switch plus that screen's loader. Guard fields such as _mktLoading and
 * _smartImportDropInitialized stop repeated calls from duplicating work.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.Views;

public partial class MainView
{
    // ============================================================
    // 🚀 Marketplace + Coach IA + Smart Import + Dynamic modules
    // ============================================================

    public async System.Threading.Tasks.Task LoadMarketplaceCatalogAsync()
    {
        // A call made while a load is already running returns at once. This stops two overlapping
        // fetches from appending cards to the same panel twice.
        if (_mktLoading) return;
        _mktLoading = true;
        try
        {
            // Returning here still runs the finally block, so _mktLoading is reset even when the
            // panel is not available.
            if (MarketplaceCatalogPanel == null) return;
            // Old cards are cleared and the summary card is hidden before the fetch, so only the
            // status text shows while waiting.
            MarketplaceCatalogPanel.Children.Clear();
            MktSummaryCard.IsVisible = false;
            MktStatusText.IsVisible = true;
            MktStatusText.Text = "Chargement du catalogue…";

            var result = await MobileModuleCatalogClient.GetCatalogAsync();
            // A failed call or a missing payload keeps the status line visible. It shows the
            // server's error text, or the generic message when Error is null.
            if (!result.Success || result.Data == null)
            {
                MktStatusText.Text = result.Error ?? "Catalogue indisponible. Réessayez plus tard.";
                return;
            }
            var catalog = result.Data;
            MktStatusText.IsVisible = false;
            // Money renders amounts in fr-CA currency format, for example 49.99 becomes roughly
            // "49,99 $".
            MktTierText.Text = $"Forfait actuel : {catalog.CurrentTier} — {Money(catalog.CurrentTierPriceCad)}/mois";
            MktCommitText.Text = "Engagement mensuel total (forfait + ajouts) : " + Money(catalog.TotalMonthlyCommitmentCad) + "/mois";
            MktSummaryCard.IsVisible = true;

            // A section header is added only when its list has entries, so an empty list leaves no
            // orphan heading.
            if (catalog.Packages.Count > 0)
            {
                MarketplaceCatalogPanel.Children.Add(SectionLabel("PACKAGES — 49,99 $/MOIS CHACUN"));
                foreach (var pkg in catalog.Packages)
                    MarketplaceCatalogPanel.Children.Add(BuildEntryCard(pkg));
            }
            if (catalog.IndividualModules.Count > 0)
            {
                MarketplaceCatalogPanel.Children.Add(SectionLabel("MODULES À LA CARTE — 19,99 $/MOIS"));
                foreach (var m in catalog.IndividualModules)
                    MarketplaceCatalogPanel.Children.Add(BuildEntryCard(m));
            }
        }
        catch (Exception ex)
        {
            // The null check matters because an exception could come from the very first steps,
            // before the named controls can be relied on.
            if (MktStatusText != null)
            {
                MktStatusText.IsVisible = true;
                MktStatusText.Text = "Erreur : " + ex.Message;
            }
        }
        finally { _mktLoading = false; }
    }

    /// <summary>
    /// "C2" in the fr-CA culture gives two decimals, a comma as decimal separator and the dollar
    /// sign after the number.
    /// </summary>
    private static string Money(decimal v) => v.ToString("C2", System.Globalization.CultureInfo.GetCultureInfo("fr-CA"));

    /// <summary>
    /// Shared style for the uppercase section headings placed between groups of catalog cards.
    /// </summary>
    private static Avalonia.Controls.TextBlock SectionLabel(string text) => new()
    {
        Text = text,
        FontSize = 11,
        FontWeight = Avalonia.Media.FontWeight.Bold,
        Foreground = Avalonia.Media.Brush.Parse("#5A6675"),
        Margin = new Avalonia.Thickness(0, 10, 0, 0)
    };

    /// <summary>
    /// Builds one catalog card: a header row with name and price, an optional description, then
    /// exactly one status element. The status is checked in order: subscribed shows an "Actif"
    /// badge, included-in-tier shows a text line, and anything else gets a subscribe button. An
    /// entry that is both subscribed and included therefore shows the badge.
    /// </summary>
    private Avalonia.Controls.Border BuildEntryCard(MobileModuleCatalogClient.CatalogEntry e)
    {
        // Header: icon + name (left) + price (right)
        var topRow = new Avalonia.Controls.Grid
        {
            ColumnDefinitions = new Avalonia.Controls.ColumnDefinitions("*,Auto")
        };
        // Column 0 is "*", so the name takes the remaining width and wraps. The price in the Auto
        // column keeps its natural width on the right.
        var nameText = new Avalonia.Controls.TextBlock
        {
            Text = e.Icon + "  " + e.NameFr,
            FontWeight = Avalonia.Media.FontWeight.SemiBold,
            Foreground = Avalonia.Media.Brush.Parse("#0F2A47"),
            FontSize = 14,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        };
        Avalonia.Controls.Grid.SetColumn(nameText, 0);
        var priceText = new Avalonia.Controls.TextBlock
        {
            Text = Money(e.MonthlyPriceCad),
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Foreground = Avalonia.Media.Brush.Parse("#D17B3F"),
            FontSize = 14,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
        };
        Avalonia.Controls.Grid.SetColumn(priceText, 1);
        topRow.Children.Add(nameText);
        topRow.Children.Add(priceText);

        var stack = new Avalonia.Controls.StackPanel { Spacing = 6 };
        stack.Children.Add(topRow);
        // The whole description block, module count included, is skipped when the description is
        // blank or whitespace.
        if (!string.IsNullOrWhiteSpace(e.DescriptionFr))
        {
            // The module count is appended only when it is positive. For example, description
            // "Ventes" with 5 modules shows "Ventes  ·  5 module(s)".
            stack.Children.Add(new Avalonia.Controls.TextBlock
            {
                Text = e.ModuleCount > 0 ? $"{e.DescriptionFr}  ·  {e.ModuleCount} module(s)" : e.DescriptionFr,
                FontSize = 11,
                Foreground = Avalonia.Media.Brush.Parse("#5A6675"),
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            });
        }

        if (e.IsSubscribed)
        {
            stack.Children.Add(new Avalonia.Controls.Border
            {
                Background = Avalonia.Media.Brush.Parse("#E8F5E9"),
                CornerRadius = new Avalonia.CornerRadius(6),
                Padding = new Avalonia.Thickness(10, 5),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                Child = new Avalonia.Controls.TextBlock
                {
                    Text = "✓ Actif",
                    FontSize = 11,
                    FontWeight = Avalonia.Media.FontWeight.Bold,
                    Foreground = Avalonia.Media.Brush.Parse("#1B7A33")
                }
            });
        }
        else if (e.IsIncludedInTier)
        {
            stack.Children.Add(new Avalonia.Controls.TextBlock
            {
                Text = "Inclus dans votre forfait",
                FontSize = 11,
                Foreground = Avalonia.Media.Brush.Parse("#1B7A33")
            });
        }
        else
        {
            // The slug is stored in Tag so the shared click handler knows which entry to subscribe
            // to without a closure per card.
            var btn = new Avalonia.Controls.Button
            {
                Content = "Souscrire",
                Background = Avalonia.Media.Brush.Parse("#2E86DE"),
                Foreground = Avalonia.Media.Brushes.White,
                Padding = new Avalonia.Thickness(12, 7),
                FontSize = 12,
                CornerRadius = new Avalonia.CornerRadius(6),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Tag = e.Slug
            };
            btn.Click += OnSubscribeModuleClick;
            stack.Children.Add(btn);
        }

        // Subscribed cards get a green tint, a green border and a thicker 1.5 border so they stand
        // out from unsubscribed white cards.
        return new Avalonia.Controls.Border
        {
            Background = e.IsSubscribed
                ? Avalonia.Media.Brush.Parse("#F4FBF5")
                : Avalonia.Media.Brushes.White,
            BorderBrush = e.IsSubscribed
                ? Avalonia.Media.Brush.Parse("#9BD7A8")
                : Avalonia.Media.Brush.Parse("#E1E6EC"),
            BorderThickness = new Avalonia.Thickness(e.IsSubscribed ? 1.5 : 1),
            CornerRadius = new Avalonia.CornerRadius(8),
            Padding = new Avalonia.Thickness(14),
            Child = stack
        };
    }

    /// <summary>
    /// The button is disabled and relabelled while the request runs, which blocks double
    /// subscriptions. On success it is not restored, because the catalog reload rebuilds every
    /// card. On a failed result or an exception, the original content and the enabled state are put
    /// back before the toast.
    /// </summary>
    private async void OnSubscribeModuleClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is not Avalonia.Controls.Button btn) return;
        // Without a string slug in Tag there is nothing to subscribe to, so the click is ignored.
        if (btn.Tag is not string slug) return;
        btn.IsEnabled = false;
        var original = btn.Content;
        btn.Content = "Souscription…";
        try
        {
            var result = await MobileModuleCatalogClient.SubscribeAsync(slug);
            if (result.Success)
            {
                await ShowToastAsync("✓ Module activé. Disponible dans le menu « Plus ».", 2000);
                ModuleCatalog.ClearCache();     // Re-fetch the sidebar list next time
                // Reloading shows the new state: the entry now renders with the "Actif" badge
                // instead of the button, and the commitment total is refreshed.
                await LoadMarketplaceCatalogAsync();
            }
            else
            {
                btn.Content = original;
                btn.IsEnabled = true;
                await ShowToastAsync(result.Error ?? "Souscription échouée.", 2000);
            }
        }
        catch (Exception ex)
        {
            btn.Content = original;
            btn.IsEnabled = true;
            await ShowToastAsync("Erreur : " + ex.Message, 2000);
        }
    }

    // ============================================================
    // 📄 Smart Import — drag-drop
    // ============================================================
    internal void InitializeSmartImportDrop()
    {
        // The flag makes this run once per view, so the handlers are never attached twice and one
        // drop does not fire twice.
        if (_smartImportDropInitialized) return;
        _smartImportDropInitialized = true;
        var importScreen = this.FindControl<Avalonia.Controls.Grid>("SmartImportScreen");
        if (importScreen != null)
        {
            DragDrop.SetAllowDrop(importScreen, true);
            // Direct plus Bubble lets the grid receive drag events raised on its child controls,
            // not only on the grid itself.
            importScreen.AddHandler(DragDrop.DragOverEvent, OnSmartImportDragOver,
                Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble);
            importScreen.AddHandler(DragDrop.DropEvent, OnSmartImportDrop,
                Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble);
        }
    }

    private void OnSmartImportDragOver(object? sender, DragEventArgs e)
    {
        // Copy is offered only when the drag carries files. None makes the platform refuse the
        // drop for text or other formats.
        e.DragEffects = e.DataTransfer.Contains(DataFormat.File)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
    }

    private async void OnSmartImportDrop(object? sender, DragEventArgs e)
    {
        try
        {
            // Each step returns quietly when there is no usable file, local path or first item.
            // Only the first dropped file is used and any others are ignored.
            if (!e.DataTransfer.Contains(DataFormat.File)) return;
            var files = e.DataTransfer.TryGetFiles();
            if (files == null) return;
            var first = files.FirstOrDefault();
            if (first == null) return;
            var path = first.Path.LocalPath;
            if (string.IsNullOrEmpty(path)) return;
            // The path is kept for the later import action, and enabling the import button lets
            // the user start it.
            _smartImportFilePath = path;
            SmartFileNameText.Text = "📄 " + Path.GetFileName(path) + " (déposé)";
            SmartImportBtn.IsEnabled = true;
            await ShowToastAsync("✓ Fichier déposé, prêt à importer", 2000);
        }
        catch (Exception ex) { CrashLogger.Log(ex, "smartimport_drop"); }
    }

    // ============================================================
    // 🤖 Coach IA — chat handler
    // ============================================================
    private async void OnCoachChatSendClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Input that is blank after trimming is ignored, so an empty bubble is never posted.
        var msg = CoachChatInput.Text?.Trim();
        if (string.IsNullOrEmpty(msg)) return;
        AppendCoachMessage(msg, isUser: true);
        CoachChatInput.Text = "";
        // The send button stays disabled until the reply is handled, so a second question cannot
        // be sent while one is pending. The finally block re-enables it on every path.
        CoachChatSendBtn.IsEnabled = false;

        try
        {
            // "Thinking" placeholder
            var thinking = AppendCoachMessage("🎓 Réflexion…", isUser: false, italic: true);

            // The placeholder bubble is kept so this exact bubble can be removed once the call
            // returns.
            var reply = await MobileToolsClient.AskFinancialCoachAsync(msg);

            // Remove the thinking placeholder
            CoachChatPanel.Children.Remove(thinking);

            // A null reply means the coach could not answer. A fixed warning is shown and the
            // audit call is skipped.
            if (reply == null)
            {
                AppendCoachMessage("⚠ Coach IA indisponible. Vérifiez votre connexion et que le serveur a redémarré avec les endpoints Vague 8.", isUser: false);
                return;
            }

            // The summary comes first, then each recommendation as its own italic bubble with a
            // bullet prefix, in the order returned.
            AppendCoachMessage(reply.Summary, isUser: false);
            // Show recommendations as a separate stacked block
            foreach (var rec in reply.Recommendations)
            {
                AppendCoachMessage("• " + rec, isUser: false, italic: true);
            }
            AuditAsync("coach_ia_chat", null, msg);
        }
        finally
        {
            CoachChatSendBtn.IsEnabled = true;
        }
    }

    /// <summary>Append a coach chat message bubble; returns the bubble for later removal.</summary>
    private Avalonia.Controls.Border AppendCoachMessage(string text, bool isUser, bool italic = false)
    {
        // User bubbles are orange with white text and aligned right. Coach bubbles are white with
        // dark text and stretched across the panel. MaxWidth 320 caps both.
        var bubbleColor = isUser ? "#D17B3F" : "#FFFFFF";
        var textColor = isUser ? "#FFFFFF" : "#0F2A47";
        var bubble = new Avalonia.Controls.Border
        {
            Background = Avalonia.Media.Brush.Parse(bubbleColor),
            CornerRadius = new Avalonia.CornerRadius(12),
            Padding = new Avalonia.Thickness(12, 8),
            HorizontalAlignment = isUser ? Avalonia.Layout.HorizontalAlignment.Right : Avalonia.Layout.HorizontalAlignment.Stretch,
            MaxWidth = 320,
            Child = new Avalonia.Controls.TextBlock
            {
                Text = text,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                FontSize = 12,
                FontStyle = italic ? Avalonia.Media.FontStyle.Italic : Avalonia.Media.FontStyle.Normal,
                Foreground = Avalonia.Media.Brush.Parse(textColor)
            }
        };
        CoachChatPanel.Children.Add(bubble);
        return bubble;
    }

    // ============================================================
    // 📦 Dynamic modules panel
    // ============================================================
    internal async System.Threading.Tasks.Task LoadDynamicModulesAsync()
    {
        // Nothing is loaded when no session exists. The panel keeps whatever it held and
        // _modulesPanelLoaded is not set.
        if (!MobileApiClient.IsAuthenticated) return;
        try
        {
            var data = await ModuleCatalog.GetEnabledAsync();
            // The count line uses the server's data.Count, while the buttons and the audit use the
            // filtered list. For example, with 12 enabled, 10 left after filtering and 40
            // available, the text reads "12 … sur 40" and the audit records "10/40".
            var visible = ModuleCatalog.FilterByActiveServerIds(data.EnabledModules);
            ModulesCountText.Text = $"📦 {data.Count} modules activés sur {data.TotalAvailable} disponibles";

            // Group by category
            var grouped = ModuleCatalog.GroupByCategory(visible);
            // The panel is cleared only after the fetch succeeds, so a failed load leaves the
            // previous buttons in place.
            DynamicModulesPanel.Children.Clear();
            foreach (var (category, modules) in grouped)
            {
                DynamicModulesPanel.Children.Add(new Avalonia.Controls.TextBlock
                {
                    Text = category.ToUpperInvariant(),
                    FontSize = 10,
                    FontWeight = Avalonia.Media.FontWeight.Bold,
                    Foreground = Avalonia.Media.Brush.Parse("#5A6675"),
                    Margin = new Avalonia.Thickness(0, 8, 0, 0)
                });
                foreach (var m in modules)
                {
                    // Modules with no mobile screen still get a button, but greyed and marked 🚧.
                    // Tapping it shows a toast instead of navigating.
                    var btn = new Avalonia.Controls.Button
                    {
                        Content = m.Icon + " " + m.Label + (m.IsImplementedInMobile ? "" : " 🚧"),
                        Background = m.IsImplementedInMobile ? Avalonia.Media.Brushes.White : Avalonia.Media.Brush.Parse("#F4F6F8"),
                        Foreground = m.IsImplementedInMobile ? Avalonia.Media.Brush.Parse("#0F2A47") : Avalonia.Media.Brush.Parse("#9AA5B1"),
                        Padding = new Avalonia.Thickness(16, 12),
                        FontSize = 13,
                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                        CornerRadius = new Avalonia.CornerRadius(8)
                    };
                    // The screen key and the label are copied into locals that the click lambda
                    // captures for this button.
                    var screen = m.PlannedScreen;
                    var label = m.Label;
                    btn.Click += async (_, _) =>
                    {
                        if (!m.IsImplementedInMobile)
                        {
                            await ShowToastAsync("🚧 " + label + " — UI mobile à venir. Disponible sur le logiciel desktop.", 2000);
                            return;
                        }
                        await NavigateToModuleAsync(screen);
                    };
                    DynamicModulesPanel.Children.Add(btn);
                }
            }
            // The flag is set only after every button is built. An exception skips it and is
            // logged under "load_modules".
            _modulesPanelLoaded = true;
            AuditAsync("modules_loaded", null, $"{visible.Length}/{data.TotalAvailable}");
        }
        catch (Exception ex) { CrashLogger.Log(ex, "load_modules"); }
    }

    /// <summary>
    /// Maps a module's screen key to a view-model screen switch, followed by that screen's data
    /// loader where one is called. Several report keys share the reports screen. "tax" only shows a
    /// hint toast, and any unknown key falls to the default toast.
    /// </summary>
    private async System.Threading.Tasks.Task NavigateToModuleAsync(string screen)
    {
        switch (screen)
        {
            case "customers": Vm.ShowCustomersScreen(); await LoadCustomersAsync(); break;
            case "vendors": Vm.ShowVendorsScreen(); await LoadVendorsAsync(); break;
            case "invoices": Vm.ShowInvoicesScreen(); await LoadInvoicesAsync(); break;
            case "quotes": Vm.ShowQuotesScreen(); await LoadQuotesAsync(); break;
            case "purchase-orders": Vm.ShowPOsScreen(); await LoadPOsAsync(); break;
            case "products": Vm.ShowProductsScreen(); await LoadProductsAsync(); break;
            case "reports":
            case "cashflow":
            case "ar":
            case "ap":
            case "cashflow-forecast": Vm.ShowReportsScreen(); await LoadReportsAsync(); break;
            case "audit-log": Vm.ShowAuditLogScreen(); await RefreshAuditLogAsync(); break;
            case "smart-import": Vm.ShowSmartImportScreen(); break;
            case "forgeron": Vm.ShowForgeronChatScreen(); break;
            case "signature": Vm.ShowSignaturePadScreen(); break;
            case "calendar": Vm.ShowCalendarScreen(); break;
            case "marketplace": Vm.ShowMarketplaceScreen(); await LoadMarketplaceCatalogAsync(); break;
            case "migration": Vm.ShowMigrationScreen(); break;
            case "stripe": Vm.ShowWalletPayScreen(); break;
            case "tax": await ShowToastAsync("Configurez les taxes TPS/TVQ sur le formulaire facture (checkbox).", 2000); break;
            case "booking": Vm.ShowBookingScreen(); await LoadBookingInboxAsync(); break;
            case "real-estate": Vm.ShowRealEstateScreen(); await LoadRealEstateAsync(); break;
            case "restaurant": Vm.ShowRestaurantScreen(); await LoadRestaurantAsync(); break;
            case "salon": Vm.ShowSalonScreen(); await LoadSalonAsync(); break;
            case "daycare": Vm.ShowDaycareScreen(); await LoadDaycareAsync(); break;
            case "medical": Vm.ShowMedicalScreen(); await LoadMedicalAsync(); break;
            case "ccq": Vm.ShowCcqScreen(); await LoadCcqAsync(); break;
            case "banking": Vm.ShowBankingScreen(); await LoadBankingAsync(); break;
            case "payroll": Vm.ShowPayrollScreen(); await LoadPayrollAsync(); break;
            case "projects": Vm.ShowProjectsScreen(); await LoadProjectsAsync(); break;
            default: await ShowToastAsync("Module " + screen + " — UI à venir.", 2000); break;
        }
    }
}
