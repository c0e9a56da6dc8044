/*
 * Handlers and builders for several screens of the main view: settings status text, a freehand
 * signature pad that saves to PNG, invoice templates, saved invoice filter presets, bank accounts,
 * several business-vertical panels, an audit log, a Forgeron chat and a blog editor. Most loaders
 * follow one pattern: clear the target panel, await one or more client calls, then add cards built
 * with Lines and WrapCard. Action buttons made by SmallAction call a client method and then rerun
 * the same loader, so the panel is rebuilt from the server's current data. The banking and
 * vertical loaders catch exceptions and show them as a warning card inside their panel. The
 * handlers share four pieces of state: the stroke being drawn, the Forgeron session id, the blog
 * post being edited and the blog assistant's conversation id.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.Views;

/// <summary>Settings, signature, templates, presets, banking, the vertical screens, audit log, Forgeron and blog.</summary>
public partial class MainView
{
    // ====== SETTINGS ======
    private void UpdatePinningStatusText() =>
        SettingsPinningText.Text = SecureHttpFactory.PinningActive
            ? "🔒 Épinglage du certificat : actif"
            : "🔓 Épinglage du certificat : inactif (validation standard du système)";

    private void UpdateSettingsAnalyticsInfo() => SettingsAnalyticsText.Text = AnalyticsLogger.Summary();

    /// <summary>
    /// Shows a short progress toast first, then a longer toast with the export result once it
    /// completes.
    /// </summary>
    private async void OnExportAllClick(object? sender, RoutedEventArgs e)
    {
        await ShowToastAsync("Export en cours…", 2000);
        var res = await ExportService.ExportAllAsync();
        // The size is converted from bytes to Ko with at most one decimal, e.g. 1536 bytes gives
        // "1.5 Ko".
        await ShowToastAsync(res.Success ? $"✓ Export : {res.Path} ({res.Bytes / 1024.0:0.#} Ko)" : "Export échoué : " + res.Error, 4000);
    }

    // ====== SIGNATURE ======
    private Polyline? _signatureStroke;

    /// <summary>
    /// Each press starts a new polyline with one point, so a signature can be made of several
    /// separate strokes. Capturing the pointer keeps move and release events going to the canvas
    /// even if the finger or mouse leaves it.
    /// </summary>
    private void OnSignaturePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _signatureStroke = new Polyline { Stroke = Brush.Parse("#0F2A47"), StrokeThickness = 2.5, Points = new List<Point> { e.GetPosition(SignatureCanvas) } };
        SignatureCanvas.Children.Add(_signatureStroke);
        e.Pointer.Capture(SignatureCanvas);
    }

    private void OnSignaturePointerMoved(object? sender, PointerEventArgs e)
    {
        // A move with no stroke in progress, such as hovering without a press, is ignored.
        if (_signatureStroke is null) return;
        // A new list is set so the line redraws with the added point.
        _signatureStroke.Points = new List<Point>(_signatureStroke.Points) { e.GetPosition(SignatureCanvas) };
    }

    /// <summary>
    /// Ending the stroke here means later moves are ignored until the next press.
    /// </summary>
    private void OnSignaturePointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _signatureStroke = null;
        e.Pointer.Capture(null);
    }

    /// <summary>
    /// The stroke reference is reset as well, so a drag still in progress cannot add points to a
    /// line that was removed.
    /// </summary>
    private void ClearSignature()
    {
        SignatureCanvas.Children.Clear();
        _signatureStroke = null;
    }

    private void OnClearSignatureClick(object? sender, RoutedEventArgs e)
    {
        ClearSignature();
        SignatureSaveStatus.Text = "";
    }

    /// <summary>Saves the drawing as a PNG under ApplicationData/cyrenex-signatures.</summary>
    private void OnSaveSignatureClick(object? sender, RoutedEventArgs e)
    {
        // The check counts strokes, not drawn pixels, so a single tap that creates a one-point
        // stroke is enough to allow saving.
        if (SignatureCanvas.Children.Count == 0) { SignatureSaveStatus.Text = "Signez d'abord dans le cadre."; return; }
        try
        {
            // The folder is created on demand and sits under LocalCacheStore.DataRoot.
            var dir = System.IO.Path.Combine(LocalCacheStore.DataRoot, "cyrenex-signatures");
            Directory.CreateDirectory(dir);
            // The file name carries the local date and time down to the second.
            var path = System.IO.Path.Combine(dir, $"signature-{DateTime.Now:yyyyMMdd-HHmmss}.png");
            // Canvas bounds are truncated to whole pixels and kept at least 1, so a canvas with no
            // size yet still gives a valid bitmap, e.g. 300.7 × 0 becomes 300 × 1.
            var size = new PixelSize(Math.Max(1, (int)SignatureCanvas.Bounds.Width), Math.Max(1, (int)SignatureCanvas.Bounds.Height));
            // The bitmap renders the canvas with its strokes as they are on screen and is disposed
            // once the PNG is written.
            using (var bmp = new RenderTargetBitmap(size))
            {
                bmp.Render(SignatureCanvas);
                bmp.Save(path, PngBitmapEncoderOptions.Default);
            }
            SignatureSaveStatus.Text = "✓ Signature enregistrée : " + path;
            // Only the file name goes to the audit entry, while the status line shows the full
            // path.
            AuditAsync("signature_saved", System.IO.Path.GetFileName(path), null);
        }
        catch (Exception ex)
        {
            // Any failure while creating the folder, rendering or writing is logged and shown in
            // the status line instead of propagating.
            CrashLogger.Log(ex, "signature_save");
            SignatureSaveStatus.Text = "Enregistrement impossible : " + ex.Message;
        }
    }

    // ====== TEMPLATES ======
    private void RenderTemplatesList()
    {
        // The list is rebuilt from scratch on every call, so repeated calls do not duplicate
        // cards.
        TemplatesListPanel.Children.Clear();
        var all = InvoiceTemplatesStore.LoadAll();
        if (all.Count == 0) { TemplatesListPanel.Children.Add(EmptyText("Aucun modèle.")); return; }
        foreach (var t in all)
        {
            // The total before taxes is the sum of quantity × unit price, e.g. 2 × 50 plus 1 × 25
            // gives 125.
            var total = t.Lines.Sum(l => l.Quantity * l.UnitPrice);
            var stack = new StackPanel { Spacing = 4 };
            stack.Children.Add(new TextBlock { Text = t.Name, FontWeight = FontWeight.Bold, FontSize = 14, Foreground = Brush.Parse("#0F2A47") });
            stack.Children.Add(new TextBlock { Text = t.Description, FontSize = 11, Foreground = Brush.Parse("#5A6675"), TextWrapping = TextWrapping.Wrap });
            stack.Children.Add(new TextBlock { Text = $"{t.Lines.Count} ligne(s) · {total.ToString("C2", FR)} avant taxes" + (t.ApplyQcTaxes ? " · taxes QC" : ""), FontSize = 11, Foreground = Brush.Parse("#9AA5B1") });
            var use = new Button { Content = "Utiliser ce modèle", Classes = { "primary" } };
            // Each button's handler opens the new-invoice form pre-filled from the template it was
            // built for.
            var template = t;
            use.Click += async (_, _) => await OpenNewInvoiceFormAsync(template);
            stack.Children.Add(use);
            TemplatesListPanel.Children.Add(WrapCard(stack));
        }
    }

    // ====== FILTER PRESETS (invoices) ======
    private void OnSaveInvoicePresetClick(object? sender, RoutedEventArgs e)
    {
        // The labels are indexed by the status filter value 0 to 5; any other value, such as -1,
        // is named "Toutes".
        string[] labels = { "Brouillon", "Envoyée", "Partielle", "Payée", "En retard", "Annulée" };
        var status = Vm.InvoiceStatusFilter is >= 0 and < 6 ? labels[Vm.InvoiceStatusFilter] : "Toutes";
        // The preset name combines the search text and status label, e.g. search "Dupont" with
        // filter 3 gives "Dupont · Payée". With an empty search it is just "Payée".
        var name = string.IsNullOrWhiteSpace(Vm.InvoiceSearch) ? status : $"{Vm.InvoiceSearch} · {status}";
        // A null search is stored as an empty string.
        FilterPresetsStore.Save("invoices", name, Vm.InvoiceSearch ?? "", Vm.InvoiceStatusFilter);
        // Re-rendering makes the new chip appear immediately.
        RenderInvoicePresets();
    }

    private void RenderInvoicePresets()
    {
        InvoicePresetsPanel.Children.Clear();
        foreach (var p in FilterPresetsStore.LoadForScreen("invoices"))
        {
            // One chip is shown per preset saved for the "invoices" screen.
            var btn = new Button { Content = "★ " + p.Name, Classes = { "chip" } };
            var preset = p;
            // A click restores both the status filter and the search text, then reapplies
            // filtering to the invoice list.
            btn.Click += (_, _) =>
            {
                Vm.InvoiceStatusFilter = preset.StatusFilter;
                Vm.InvoiceSearch = preset.SearchQuery;
                ApplyFilterInvoices();
            };
            InvoicePresetsPanel.Children.Add(btn);
        }
    }

    // ====== BANKING ======
    private async Task LoadBankingAsync()
    {
        BankingPanel.Children.Clear();
        // A loading card is shown first. On success it is replaced; on error it stays and the
        // error card is added below it.
        AppendInfoCard(BankingPanel, "🏦 Comptes bancaires", "Chargement…");
        try
        {
            var accounts = await MobileFinanceClient.GetBankAccountsAsync();
            // Clearing again removes the loading card before the real content is added.
            BankingPanel.Children.Clear();
            AppendInfoCard(BankingPanel, "🏦 Comptes bancaires", $"{accounts.Count} compte(s)");
            foreach (var a in accounts)
            {
                var btn = new Button { Classes = { "menu" }, Content = $"{a.Name} · {a.Number}\n{a.Balance.ToString("C2", FR)} {a.Currency}" };
                // The account's id and name are captured for the transactions view opened by its
                // button.
                var (id, name) = (a.Id, a.Name);
                btn.Click += async (_, _) => await ShowBankTransactionsAsync(id, name);
                BankingPanel.Children.Add(btn);
            }
        }
        catch (Exception ex) { AppendInfoCard(BankingPanel, "⚠ Erreur", ex.Message); }
    }

    // ====== VERTICALS ======
    private static Button SmallAction(string text, Func<Task> onClick)
    {
        // Wraps an async callback in a compact, left-aligned button whose click awaits that
        // callback.
        var btn = new Button { Content = text, FontSize = 12, Padding = new Thickness(10, 4), HorizontalAlignment = HorizontalAlignment.Left };
        btn.Click += async (_, _) => await onClick();
        return btn;
    }

    /// <summary>
    /// The first text becomes a bold 14-point title in dark blue, and every following text becomes
    /// a 12-point grey detail line, all wrapping. The panel is returned so callers can append
    /// action buttons under the text.
    /// </summary>
    private static StackPanel Lines(params string[] texts)
    {
        var stack = new StackPanel { Spacing = 4 };
        for (int i = 0; i < texts.Length; i++)
            stack.Children.Add(new TextBlock { Text = texts[i], FontSize = i == 0 ? 14 : 12, FontWeight = i == 0 ? FontWeight.Bold : FontWeight.Normal, Foreground = Brush.Parse(i == 0 ? "#0F2A47" : "#5A6675"), TextWrapping = TextWrapping.Wrap });
        return stack;
    }

    private async Task LoadBookingInboxAsync()
    {
        BookingPanel.Children.Clear();
        try
        {
            // Inbox and history are fetched one after the other. If either call throws, the panel
            // ends up showing only the error card.
            var inbox = await MobileVerticalsClient.GetBookingInboxAsync();
            var history = await MobileVerticalsClient.GetBookingHistoryAsync();
            AppendInfoCard(BookingPanel, "📥 À confirmer", $"{inbox.Count} réservation(s)");
            foreach (var b in inbox)
            {
                var card = Lines($"{b.Code} — {b.CustomerName}", $"{b.StartUtc.ToLocalTime():dd MMM yyyy HH:mm} · {b.Amount.ToString("C2", FR)} · {b.Status}");
                var code = b.Code;
                card.Children.Add(SmallAction("✓ Confirmer", async () =>
                {
                    // The inbox is reloaded whether confirmation succeeded or failed.
                    await ShowToastAsync(await MobileVerticalsClient.ConfirmBookingAsync(code) ? $"✓ Réservation {code} confirmée." : "Confirmation échouée.", 2000);
                    await LoadBookingInboxAsync();
                }));
                BookingPanel.Children.Add(WrapCard(card));
            }
            AppendInfoCard(BookingPanel, "🕘 Historique", $"{history.Count} réservation(s)");
            // History shows at most the first 10 bookings in the order the client returns them.
            foreach (var b in history.Take(10))
                BookingPanel.Children.Add(WrapCard(Lines($"{b.Code} — {b.CustomerName}", $"{b.StartUtc.ToLocalTime():dd MMM yyyy HH:mm} · {b.Status}")));
        }
        catch (Exception ex) { AppendInfoCard(BookingPanel, "⚠ Erreur", ex.Message); }
    }

    private async Task LoadRealEstateAsync()
    {
        RealEstatePanel.Children.Clear();
        try
        {
            var props = await MobileVerticalsClient.GetPropertiesAsync();
            var leases = await MobileVerticalsClient.GetLeasesAsync();
            // The summary adds up units across all properties and the monthly rent of all leases.
            AppendInfoCard(RealEstatePanel, "📊 Parc", $"{props.Count} immeuble(s) · {props.Sum(p => p.Units)} logement(s)\nLoyers des baux : {leases.Sum(l => l.Rent).ToString("C2", FR)}/mois");
            foreach (var p in props)
                RealEstatePanel.Children.Add(WrapCard(Lines("🏠 " + p.Address, $"{p.City} · {p.Units} logement(s) · {p.MonthlyRent.ToString("C2", FR)}/mois")));
            // A lease with no end date shows "…" in place of the end.
            foreach (var l in leases)
                RealEstatePanel.Children.Add(WrapCard(Lines("📄 " + l.TenantName, $"{l.PropertyAddress} · {l.Rent.ToString("C2", FR)}/mois · {l.Start:yyyy-MM-dd} → {(l.End?.ToString("yyyy-MM-dd") ?? "…")} · {l.Status}")));
        }
        catch (Exception ex) { AppendInfoCard(RealEstatePanel, "⚠ Erreur", ex.Message); }
    }

    private async Task LoadRestaurantAsync()
    {
        RestaurantPanel.Children.Clear();
        try
        {
            var tables = await MobileVerticalsClient.GetTablesAsync();
            var orders = await MobileVerticalsClient.GetOrdersAsync();
            // The second summary line lists every table as "Name (Status)" joined by " · ".
            AppendInfoCard(RestaurantPanel, "🍽 Salle", $"{tables.Count} table(s) · {tables.Sum(t => t.Seats)} place(s)\n" + string.Join(" · ", tables.Select(t => $"{t.Name} ({t.Status})")));
            foreach (var o in orders)
            {
                var card = Lines($"{o.TableName} — {o.Total.ToString("C2", FR)}", $"Ouverte {o.OpenedAt.ToLocalTime():HH:mm} · {o.Status}");
                var id = o.Id;
                card.Children.Add(SmallAction("💳 Fermer (comptant)", async () =>
                {
                    // The order is closed with the payment method "Comptant", and the list is
                    // reloaded afterwards whatever the outcome.
                    await ShowToastAsync(await MobileVerticalsClient.CloseRestaurantOrderAsync(id, "Comptant", 0m) ? "✓ Commande fermée." : "Fermeture échouée.", 2000);
                    await LoadRestaurantAsync();
                }));
                RestaurantPanel.Children.Add(WrapCard(card));
            }
        }
        catch (Exception ex) { AppendInfoCard(RestaurantPanel, "⚠ Erreur", ex.Message); }
    }

    private async Task LoadSalonAsync()
    {
        SalonPanel.Children.Clear();
        try
        {
            var appts = await MobileVerticalsClient.GetSalonAppointmentsAsync();
            AppendInfoCard(SalonPanel, "💇 Rendez-vous", $"{appts.Count} rendez-vous");
            // Appointments are listed by start time, earliest first.
            foreach (var a in appts.OrderBy(a => a.StartUtc))
            {
                var card = Lines($"{a.StartUtc.ToLocalTime():dd MMM HH:mm} — {a.CustomerName}", $"{a.ServiceName} · {a.Price.ToString("C2", FR)} · {a.Status}");
                var id = a.Id;
                card.Children.Add(SmallAction("✕ Annuler", async () =>
                {
                    // If the user declines, nothing is sent and the panel is not reloaded.
                    if (!await ConfirmAsync($"Annuler le rendez-vous de {a.CustomerName} ?")) return;
                    await ShowToastAsync(await MobileVerticalsClient.CancelSalonAppointmentAsync(id) ? "✓ Rendez-vous annulé." : "Annulation échouée.", 2000);
                    await LoadSalonAsync();
                }));
                SalonPanel.Children.Add(WrapCard(card));
            }
        }
        catch (Exception ex) { AppendInfoCard(SalonPanel, "⚠ Erreur", ex.Message); }
    }

    private async Task LoadDaycareAsync()
    {
        DaycarePanel.Children.Clear();
        try
        {
            var children = await MobileVerticalsClient.GetDaycareChildrenAsync();
            AppendInfoCard(DaycarePanel, "👶 Enfants inscrits", $"{children.Count} enfant(s)");
            foreach (var c in children)
                DaycarePanel.Children.Add(WrapCard(Lines(c.FullName, $"Né(e) le {c.BirthDate:yyyy-MM-dd} · Parent : {c.ParentName ?? "—"}")));
        }
        catch (Exception ex) { AppendInfoCard(DaycarePanel, "⚠ Erreur", ex.Message); }
    }

    private async Task LoadMedicalAsync()
    {
        MedicalPanel.Children.Clear();
        try
        {
            var patients = await MobileVerticalsClient.GetMedicalPatientsAsync();
            AppendInfoCard(MedicalPanel, "🏥 Patients", $"{patients.Count} patient(s)");
            foreach (var p in patients)
                MedicalPanel.Children.Add(WrapCard(Lines(p.FullName, $"Assureur : {p.Insurer ?? "—"} · Dernière visite : {p.LastVisit?.ToString("yyyy-MM-dd") ?? "—"}")));
        }
        catch (Exception ex) { AppendInfoCard(MedicalPanel, "⚠ Erreur", ex.Message); }
    }

    private async Task LoadCcqAsync()
    {
        CcqPanel.Children.Clear();
        try
        {
            var trades = await MobileVerticalsClient.GetCcqTradesAsync();
            var entries = await MobileVerticalsClient.GetCcqEntriesAsync();
            // The summary totals hours to one decimal and gross pay across all entries.
            AppendInfoCard(CcqPanel, "🏗 Heures CCQ", $"{entries.Count} entrée(s) · {entries.Sum(x => x.Hours):0.0} h · {entries.Sum(x => x.GrossPay).ToString("C2", FR)} brut");

            // Entry form: trade, hours and hourly rate for the current week.
            var picker = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, PlaceholderText = "Métier…",
                ItemsSource = trades.Select(t => new ComboBoxItem { Content = t.Name, Tag = t.Id }).ToList() };
            var hours = new TextBox { PlaceholderText = "Heures" };
            var rate = new TextBox { PlaceholderText = "Taux horaire" };
            var form = new StackPanel { Spacing = 6, Children = { picker, hours, rate } };
            form.Children.Add(SmallAction("+ Ajouter l'entrée", async () =>
            {
                // Only an item whose Tag holds a Guid trade id is accepted; otherwise a toast asks
                // for a trade and nothing is sent.
                if (picker.SelectedItem is not ComboBoxItem { Tag: Guid tradeId }) { await ShowToastAsync("Sélectionner un métier.", 2000); return; }
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, so (day + 6) % 7 is the number
                // of days since Monday: Monday gives 0, Wednesday 2, and Sunday 6, which maps
                // Sunday back to the previous Monday.
                var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
                // Hours and rate come from the text boxes through ParseDecimal, and the entry is
                // dated to the Monday just computed.
                var ok = await MobileVerticalsClient.CreateCcqEntryAsync(tradeId, monday, ParseDecimal(hours.Text), ParseDecimal(rate.Text));
                await ShowToastAsync(ok ? "✓ Entrée ajoutée." : "Ajout échoué.", 2000);
                await LoadCcqAsync();
            }));
            CcqPanel.Children.Add(WrapCard(form));
            // Entries are listed newest week first.
            foreach (var x in entries.OrderByDescending(x => x.WeekOf))
                CcqPanel.Children.Add(WrapCard(Lines($"{x.TradeName} — semaine du {x.WeekOf:yyyy-MM-dd}", $"{x.Hours:0.0} h · {x.GrossPay.ToString("C2", FR)}")));
        }
        catch (Exception ex) { AppendInfoCard(CcqPanel, "⚠ Erreur", ex.Message); }
    }

    // ====== AUDIT LOG ======
    private async Task RefreshAuditLogAsync()
    {
        AuditLogPanel.Children.Clear();
        // 50 entries are requested, and a card is added for each one returned.
        var entries = await MobileToolsClient.GetAuditLogAsync(50);
        if (entries.Count == 0) { AuditLogPanel.Children.Add(EmptyText("Aucune entrée.")); return; }
        foreach (var a in entries)
            AuditLogPanel.Children.Add(WrapCard(Lines(a.Action + (string.IsNullOrEmpty(a.Target) ? "" : " · " + a.Target),
                $"{a.AtUtc.ToLocalTime():yyyy-MM-dd HH:mm}" + (string.IsNullOrEmpty(a.Detail) ? "" : " — " + a.Detail))));
    }

    /// <summary>
    /// async void is needed to match the event handler signature.
    /// </summary>
    private async void OnRefreshAuditLogClick(object? sender, RoutedEventArgs e) => await RefreshAuditLogAsync();

    // ====== COACH ======
    private void OnOpenCoachClick(object? sender, RoutedEventArgs e) => Vm.ShowCoachScreen();

    // ====== FORGERON ======
    private string _forgeronSessionId = Guid.NewGuid().ToString("N");

    /// <summary>
    /// User messages are dark bubbles aligned right, and replies are white bubbles stretched across
    /// the panel, both capped at 320 wide.
    /// </summary>
    private void AppendForgeronMessage(string text, bool isUser) =>
        ForgeronChatPanel.Children.Add(new Border
        {
            Background = Brush.Parse(isUser ? "#0F2A47" : "#FFFFFF"),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12, 8),
            HorizontalAlignment = isUser ? HorizontalAlignment.Right : HorizontalAlignment.Stretch,
            MaxWidth = 320,
            Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = Brush.Parse(isUser ? "#FFFFFF" : "#0F2A47") }
        });

    private async void OnForgeronSendClick(object? sender, RoutedEventArgs e)
    {
        // The input is trimmed, so empty or whitespace-only text sends nothing.
        var msg = ForgeronChatInput.Text?.Trim();
        if (string.IsNullOrEmpty(msg)) return;
        // The message is shown and the input cleared before the request. The send button stays
        // disabled until the reply arrives, and the finally block re-enables it even if ChatAsync
        // throws.
        AppendForgeronMessage(msg, isUser: true);
        ForgeronChatInput.Text = "";
        ForgeronSendBtn.IsEnabled = false;
        try
        {
            var reply = await MobileForgeronV2Client.ChatAsync(_forgeronSessionId, msg);
            // A null response or a null Reply both show the connection warning.
            AppendForgeronMessage(reply?.Reply ?? "⚠ Forgeron indisponible. Vérifiez votre connexion.", isUser: false);
        }
        finally { ForgeronSendBtn.IsEnabled = true; }
    }

    private async void OnForgeronNewClick(object? sender, RoutedEventArgs e)
    {
        // The server session for the old id is cleared before a new id is generated, so later
        // messages start a fresh conversation.
        await MobileForgeronV2Client.ClearSessionAsync(_forgeronSessionId);
        _forgeronSessionId = Guid.NewGuid().ToString("N");
        ForgeronChatPanel.Children.Clear();
    }

    // ====== BLOG (CMS) ======
    private CmsBlogPost? _cmsEditing;
    /// <summary>
    /// Null until the first assistant reply; the returned id is passed back on each later call to
    /// continue the same conversation.
    /// </summary>
    private Guid? _cmsConversationId;

    /// <summary>
    /// The screen is switched first, then its posts are loaded.
    /// </summary>
    private async void OnOpenCmsClick(object? sender, RoutedEventArgs e)
    {
        Vm.ShowCmsScreen();
        await LoadCmsPostsAsync();
    }

    private async Task LoadCmsPostsAsync()
    {
        CmsPostsPanel.Children.Clear();
        var posts = await CmsClient.ListPostsAsync();
        if (posts.Count == 0) { CmsPostsPanel.Children.Add(EmptyText("Aucun article.")); return; }
        foreach (var p in posts)
        {
            // Status 2 shows as Publié, 3 as Archivé, and any other value as Brouillon.
            var card = Lines($"{p.Emoji} {p.TitleFr}", $"{p.CategoryFr} · {(p.Status == 2 ? "Publié" : p.Status == 3 ? "Archivé" : "Brouillon")} · {p.Author}");
            var post = p;
            // Editing only copies the post into the form and remembers it; nothing is sent until
            // save, so the callback returns a completed task.
            card.Children.Add(SmallAction("✏ Modifier", () =>
            {
                _cmsEditing = post;
                // The slug is upper-cased only for display; the save uses the stored post's slug
                // unchanged.
                CmsEditSlugText.Text = post.Slug.ToUpperInvariant();
                CmsTitleBox.Text = post.TitleFr;
                CmsExcerptBox.Text = post.ExcerptFr;
                CmsContentBox.Text = post.ContentFr;
                CmsEditCard.IsVisible = true;
                return Task.CompletedTask;
            }));
            CmsPostsPanel.Children.Add(WrapCard(card));
        }
    }

    private async void OnSaveCmsPostClick(object? sender, RoutedEventArgs e)
    {
        // Saving does nothing until a post has been chosen with its edit button.
        if (_cmsEditing is null) return;
        // The record copy replaces only the three French text fields and keeps every other field
        // from the loaded post; a null box becomes an empty string.
        var updated = _cmsEditing with { TitleFr = CmsTitleBox.Text ?? "", ExcerptFr = CmsExcerptBox.Text ?? "", ContentFr = CmsContentBox.Text ?? "" };
        // The post is identified by the slug of the loaded post.
        var ok = await CmsClient.UpdatePostAsync(updated.Slug, updated);
        CmsStatusText.Text = ok ? "✓ Article enregistré." : "Enregistrement échoué.";
        // On failure the edit card stays open with the typed text, so the user can retry.
        if (ok) { CmsEditCard.IsVisible = false; await LoadCmsPostsAsync(); }
    }

    private async void OnCmsAiSendClick(object? sender, RoutedEventArgs e)
    {
        var msg = CmsAiInput.Text?.Trim();
        if (string.IsNullOrEmpty(msg)) return;
        // A placeholder is shown while the assistant replies.
        CmsAiReplyText.Text = "Réflexion…";
        var reply = await CmsClient.AiChatAsync(_cmsConversationId, msg);
        // When there is no reply, the input and conversation id are left as they were, so the same
        // message can be sent again.
        if (reply is null) { CmsAiReplyText.Text = "⚠ Assistant indisponible."; return; }
        _cmsConversationId = reply.ConversationId;
        CmsAiInput.Text = "";
        CmsAiReplyText.Text = reply.Reply;
        // The post list is reloaded only when the assistant reports that it created a post.
        if (reply.CreatedPostId is not null) await LoadCmsPostsAsync();
    }

    private async void OnCmsPublishClick(object? sender, RoutedEventArgs e)
    {
        // The summary is trimmed, and a null box is sent as an empty string.
        var ok = await CmsClient.PublishAsync(CmsPublishSummaryBox.Text?.Trim() ?? "");
        CmsStatusText.Text = ok ? "✓ Site publié." : "Publication échouée.";
        if (ok) await LoadCmsPostsAsync();
    }
}
