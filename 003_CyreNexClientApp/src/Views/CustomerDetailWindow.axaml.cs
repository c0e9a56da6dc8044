/*
 * Shows one customer's file in a window whose control tree is built in code: InitializeComponent
 * registers every named control in a NameScope, and the Load methods later look them up with
 * FindControl, so construction must finish before any Load call. LoadCustomer turns the customer,
 * invoices and payments into the header, the lists, the statistics and a credit-usage bar with a
 * status badge. The header and action buttons set a public request flag or id and close the
 * window, so the caller reads the result after closing. Two async handlers reach the server: one
 * builds a PDF account statement from freshly fetched history and opens it in a viewer, and the
 * other issues a new portal link and either mails it or copies it to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

public partial class CustomerDetailWindow : Window
{
    /// <summary>
    /// Set only by OnEdit, from the DataContext rather than from LoadCustomer's argument, so it
    /// stays null unless DataContext holds a Customer when Edit is clicked.
    /// </summary>
    public Guid? EditCustomerId { get; private set; }
    /// <summary>
    /// Each of these four flags is set to true by exactly one button handler just before Close, and
    /// none is ever reset here, so the caller checks them once the window has closed.
    /// </summary>
    public bool CallRequested { get; private set; }
    public bool EmailRequested { get; private set; }
    public bool NewInvoiceRequested { get; private set; }
    public bool NewQuoteRequested { get; private set; }

    /// <summary>
    /// Fournit les infos de l'entreprise tenant (nom, SIREN, TVA, adresse, téléphone, courriel)
    /// utilisées pour le relevé de compte PDF. Injecté par le caller au moment de montrer la fenêtre.
    /// </summary>
    public Func<CyreNex.Shared.Dtos.CompanyProfileDto?>? TenantProfileProvider { get; set; }

    /// <summary>
    /// Every FindControl in this class depends on the names registered during InitializeComponent,
    /// so it must run first.
    /// </summary>
    public CustomerDetailWindow()
    {
        InitializeComponent();
        // Tunnel routing lets the window see Escape before a focused child such as the TabControl
        // can handle it.
        AddHandler(KeyDownEvent, OnWindowKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    private void OnWindowKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        if (e.Key == Avalonia.Input.Key.Escape) { Close(); e.Handled = true; }
    }

    /// <summary>
    /// Every FindControl followed by ! assumes the name was registered in InitializeComponent, and
    /// a missing name throws NullReferenceException.
    /// </summary>
    public void LoadCustomer(Customer c, IEnumerable<Invoice> invoices, IEnumerable<PaymentReceived> payments)
    {
        // Takes the first letter of at most two space-separated words, so "le petit atelier" gives
        // "LP", a one-word name gives a single letter, and a name made only of spaces gives an
        // empty string.
        var initials = string.Join("", c.Name.Split(' ',
            StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => w[0])).ToUpperInvariant();
        this.FindControl<TextBlock>("InitialsText")!.Text = initials;
        this.FindControl<TextBlock>("NameText")!.Text = c.Name;
        // A blank number leaves the line empty instead of showing a bare "N°".
        this.FindControl<TextBlock>("NumberText")!.Text = string.IsNullOrWhiteSpace(c.Number) ? "" : $"N° {c.Number}";

        var contact = new List<string>();
        // Only non-blank fields are kept, joined by three spaces, so with none of the three the
        // contact line is empty.
        if (!string.IsNullOrWhiteSpace(c.Email))  contact.Add("✉ " + c.Email);
        if (!string.IsNullOrWhiteSpace(c.Phone)) contact.Add("📞 " + c.Phone);
        if (!string.IsNullOrWhiteSpace(c.ContactName)) contact.Add("· " + c.ContactName);
        this.FindControl<TextBlock>("ContactInfoText")!.Text = string.Join("   ", contact);

        var btnCall = this.FindControl<Button>("CallBtn")!;
        var btnEmail = this.FindControl<Button>("EmailBtn")!;
        // Call can be clicked only when a phone is present and Email only when an address is
        // present, so those request flags can only be set when there is something to act on.
        btnCall.IsEnabled = !string.IsNullOrWhiteSpace(c.Phone);
        btnEmail.IsEnabled = !string.IsNullOrWhiteSpace(c.Email);

        // Null collections are treated as empty so the Sum, Count and Select calls below never
        // receive null.
        var invList = (invoices ?? Enumerable.Empty<Invoice>()).ToList();
        var paymentList = (payments ?? Enumerable.Empty<PaymentReceived>()).ToList();
        // The member is bound at run time through dynamic, not checked by the compiler, and a null
        // value or one of another type leaves the list empty.
        var creditNotes = (c as dynamic).CreditNotes as IEnumerable<CreditRefund>
            ?? Enumerable.Empty<CreditRefund>();
        var credits = creditNotes is null ? new List<CreditRefund>() : creditNotes.ToList();

        // This list shows every invoice, drafts and cancelled ones included. The custom-fields
        // load just after it is started without being awaited, so LoadCustomer returns before that
        // panel is filled.
        this.FindControl<ItemsControl>("InvoicesList")!.ItemsSource = invList;
        // Champs personnalisés applicables aux clients (EntityType 1)
        _ = this.FindControl<CyreNex.Client.App.Views.Controls.CustomFieldsPanel>("CustomFieldsPanelCtl")!.LoadForAsync(1, c.Id);

        // Factures AVEC méthode de remise : affiche "Espèces" maintenant au lieu d'attendre
        // qu'on saisisse manuellement la réception. Fonctionne rétroactivement aussi.
        var paidInvoices = invList
            .Where(i => (i.Status == InvoiceStatus.Paid
                         || (i.Total > 0 && i.BalanceDue <= 0))
                     && !string.IsNullOrWhiteSpace(i.CashReceivedMethod))
            .OrderByDescending(i => i.CashReceivedAt ?? i.IssueDate)
            .Select(i => new Customer360PaymentDto
            {
                Id = i.Id,
                PaymentDate = i.CashReceivedAt ?? i.IssueDate,
                Method = MethodToLabel(i.CashReceivedMethod),
                InvoiceNumber = i.Number,
                Amount = i.Total,
                InvoiceId = i.Id,
            });

        // Explicitly recorded payments, with their own date, amount and transaction reference. An
        // invoice-derived row instead uses CashReceivedAt or the issue date and the invoice's full
        // Total.
        var livePayments = paymentList.Select(p => new Customer360PaymentDto
        {
            Id = p.Id, PaymentDate = p.Date, Method = p.Method.ToQuoteString(),
            InvoiceNumber = p.Invoice?.Number ?? "—",
            Amount = p.Amount, Reference = p.TransactionId ?? "", Notes = p.Notes,
            InvoiceId = p.InvoiceId,
        });

        // Coller les deux : paiements saisis explicitement + factures payées avec méthode
        // (on évite les doublons si un paiement explicite existe déjà pour la même facture).
        var livePaymentInvoiceIds = paymentList
            .Where(p => p.InvoiceId != null)
            .Select(p => ((Guid?)p.InvoiceId!.Value))
            .ToHashSet();
        // Example: if invoice A has a cash method and a recorded payment points at A, A's derived
        // row is dropped and only the explicit payment remains. When no payment carries an invoice
        // id, the filter is skipped. The merged list is newest first.
        var combined = (livePaymentInvoiceIds.Count > 0
                ? paidInvoices.Where(d => !livePaymentInvoiceIds.Contains(d.InvoiceId))
                : paidInvoices)
            .Concat(livePayments)
            .OrderByDescending(p => p.PaymentDate)
            .ToList();

        // Notes de crédit
        this.FindControl<ItemsControl>("CreditsList")!.ItemsSource = credits
            .OrderByDescending(r => r.Date)
            .Select(r => new Customer360CreditNoteDto
            {
                Id = r.Id, IssueDate = r.Date, Number = r.DisplayNumber,
                InvoiceNumber = r.Invoice?.Number ?? "—",
                Amount = r.Amount, Reason = r.Reason,
            }).ToList();
        // The empty-state text appears only when there are no credit notes at all.
        this.FindControl<TextBlock>("EmptyCreditsText")!.IsVisible = credits.Count == 0;
        // The overdue amount comes from the customer record, not from the invoice list passed in.
        var overdueRaw = c.Overdue;
        // A negative overdue value is a credit balance, so it is shown as zero and does not drive
        // the credit bar.
        var overdueClamped = overdueRaw < 0 ? 0 : overdueRaw;
        // "C0" formats in the current culture's currency with no decimals, rounding the clamped
        // value.
        var overdue = overdueClamped.ToString("C0");
        // A zero limit shows a dash. A negative limit would still be formatted as an amount.
        var creditLimit = c.CreditLimit == 0 ? "—" : c.CreditLimit.ToString("C0");
        // This sums the Total of every invoice, drafts and cancelled included, while the count
        // shown next excludes those two statuses.
        var totalInvoices = invList.Sum(i => i.Total);

        // Stat "Factures" = nb de factures émises (hors brouillons).
        this.FindControl<TextBlock>("StatTotalInvoices")!.Text =
            invList.Count(i => i.Status != InvoiceStatus.Draft && i.Status != InvoiceStatus.Cancelled)
                .ToString("N0");
        this.FindControl<TextBlock>("StatTotalAmount")!.Text = totalInvoices.ToString("C2");
        this.FindControl<ItemsControl>("PaymentsList")!.ItemsSource = combined;
        // The empty text is tied to the merged list, so it stays hidden when only invoice-derived
        // rows exist.
        this.FindControl<TextBlock>("EmptyPaymentsText")!.IsVisible = combined.Count == 0;
        this.FindControl<TextBlock>("StatOverdue")!.Text = overdue;
        this.FindControl<TextBlock>("StatCreditLimit")!.Text = creditLimit;

        // Barre d'utilisation de la limite de crédit + badge de statut
        var creditPanel = this.FindControl<Border>("CreditUsagePanel");
        // From here on, controls are looked up without !, so any missing one is skipped instead of
        // throwing.
        if (creditPanel is not null)
        {
            // Encours = factures en retard / non payées. Comparé à la limite autorisée.
            var outstanding = overdueClamped;
            var hasLimit = c.CreditLimit > 0;
            // The panel is hidden only when there is no positive limit and nothing outstanding.
            creditPanel.IsVisible = hasLimit || outstanding > 0;

            var bar = this.FindControl<ProgressBar>("CreditUsageBar");
            var pctText = this.FindControl<TextBlock>("CreditPctText");
            var outStanding = this.FindControl<TextBlock>("CreditOutstandingText");
            var badge = this.FindControl<Border>("CreditStatusBadge");
            var badgeText = this.FindControl<TextBlock>("CreditStatusText");

            // With a limit of 1000, an outstanding amount of 750 gives 75 and 1500 is capped at
            // 100. Without a positive limit pct stays 0, which also avoids dividing by zero.
            decimal pct = hasLimit ? Math.Min(100, (decimal)outstanding / c.CreditLimit * 100) : 0;

            if (bar is not null) bar.Value = (double)pct;
            if (outStanding is not null) outStanding.Text = $"Encours : {outstanding:C2}";
            if (pctText is not null)
            {
                // The percentage text is shown only with a limit. Its colour changes at two
                // thresholds, 90 and 70.
                pctText.Text = c.CreditLimit > 0 ? $"{pct:F0} %" : "";
                pctText.Foreground = new SolidColorBrush(
                    pct >= 90 ? Color.Parse("#C0392B")
                    : pct >= 70 ? Color.Parse("#C67E00")
                    : Color.Parse("#1B7F3E"));
            }

            if (badge is not null && badgeText is not null)
            {
                // A stored CreditStatus always wins. Otherwise pct 75 gives "À réviser", and no
                // limit with 200 outstanding gives pct 0 and "Régulier".
                var status = !string.IsNullOrWhiteSpace(c.CreditStatus) ? c.CreditStatus
                    : pct >= 90 ? "Douteux"
                    : pct >= 70 ? "À réviser"
                    : outstanding > 0 ? "Régulier"
                    : "Aucun encours";

                badgeText.Text = status;
                // Matching is exact on the text, so any status outside the five listed labels,
                // including the derived "Aucun encours", gets the default colours.
                var (bg, fg) = status switch
                {
                    "Bon risque"    => ("#E0F5EC", "#1B7F3E"),
                    "Régulier"      => ("#EBF3FF", "#1B4D8A"),
                    "À réviser"     => ("#FFFBEB", "#C67E00"),
                    "Douteux"       => ("#FDF0EF", "#C0392B"),
                    "Contentieux"   => ("#3D2F00", "#FFF0A0"),
                    _               => ("#F3F5F7", "#555E6C"),
                };
                badge.Background = new SolidColorBrush(Color.Parse(bg));
                badgeText.Foreground = new SolidColorBrush(Color.Parse(fg));
            }
        }
    }

    /// <summary>
    /// The sequence is enumerated both by the binding and by Any, and a null argument makes Any
    /// throw.
    /// </summary>
    public void LoadQuotes(IEnumerable<CyreNex.Client.App.Views.Modules.QuoteRow> quotes)
    {
        var lst = this.FindControl<ItemsControl>("QuotesList")!;
        lst.ItemsSource = quotes;
        this.FindControl<TextBlock>("EmptyQuotesText")!.IsVisible = !quotes.Any();
    }

    /// <summary>
    /// Null notes clear the text block instead of leaving earlier content.
    /// </summary>
    public void LoadNotes(string? notes) => this.FindControl<TextBlock>("NotesText")!.Text = notes ?? "";

    /// <summary>
    /// Return a default invoice status for new invoices: Draft when the tenant requires
    /// manual approval of auto invoices, Sent otherwise.
    /// </summary>
    public CyreNex.Tenant.Domain.Entities.InvoiceStatus DefaultNewInvoiceStatus()
    {
        // Reads the static TenantSettings.Current at call time, so the answer follows whatever
        // settings are loaded at that moment.
        var s = CyreNex.Tenant.Domain.Entities.TenantSettings.Current;
        return s.RequireAutoInvoiceApproval
            ? CyreNex.Tenant.Domain.Entities.InvoiceStatus.Draft
            : CyreNex.Tenant.Domain.Entities.InvoiceStatus.Sent;
    }

    /// <summary>
    /// Both accessors look the panel up on each call and pass straight through to its Rows.
    /// </summary>
    public IEnumerable<CyreNex.Client.App.Views.Controls.CustomFieldRow> CustomFieldRows
    {
        get => this.FindControl<CyreNex.Client.App.Views.Controls.CustomFieldsPanel>("CustomFieldsPanelCtl")!.Rows;
        set => this.FindControl<CyreNex.Client.App.Views.Controls.CustomFieldsPanel>("CustomFieldsPanelCtl")!.Rows = value;
    }

    /// <summary>
    /// If DataContext is not a Customer, EditCustomerId is left null, but the window still closes.
    /// </summary>
    private void OnEdit(object? s, RoutedEventArgs e) { EditCustomerId = (DataContext as Customer)?.Id; Close(); }
    private void OnCall(object? s, RoutedEventArgs e)  { CallRequested = true; Close(); }
    private void OnEmail(object? s, RoutedEventArgs e) { EmailRequested = true; Close(); }
    private void OnClose(object? s, RoutedEventArgs e) { Close(); }
    private void OnNewInvoice(object? s, RoutedEventArgs e) { NewInvoiceRequested = true; Close(); }
    private void OnNewQuote(object? s, RoutedEventArgs e) { NewQuoteRequested = true; Close(); }

    /// <summary>
    /// Index 1 is the "Factures" tab, the second one added in InitializeComponent. Any exception is
    /// ignored.
    /// </summary>
    private void OnViewDocs(object? s, RoutedEventArgs e)
    {
        try { this.FindControl<TabControl>("DocTabs")!.SelectedIndex = 1; } catch { }
    }

    /// <summary>
    /// Génère un relevé de compte PDF à partir des factures + paiements déjà chargés
    /// dans la fenêtre et l'ouvre dans la visionneuse de l'app. L'utilisateur peut
    /// imprimer/enregistrer depuis le viewer.
    /// </summary>
    private async void OnGenerateStatement(object? sender, RoutedEventArgs e)
    {
        // The button is disabled to block repeat clicks while work is running, and the finally
        // block restores its text and enables it on every exit path.
        var btn = sender as Button;
        var originalText = btn?.Content;
        if (btn is not null) btn.IsEnabled = false;
        try
        {
            // With no Customer in DataContext it returns at once, and the finally block still
            // re-enables the button.
            if (DataContext is not Customer c)
                return;

            // Récupération fraîche juste avant la génération : on a besoin de l'historique
            // complet (toutes paiements, toutes notes de crédit, soldes à jour en base).
            var invToPdf = new List<CyreNex.Tenant.Domain.Entities.Invoice>();
            var payToPdf = new List<CyreNex.Tenant.Domain.Entities.PaymentReceived>();
            var crToPdf = new List<CyreNex.Tenant.Domain.Entities.CreditRefund>();
            // Refetches the full history from the server instead of reusing what LoadCustomer
            // received.
            var c360Client = new CyreNex.Client.App.Services.Customer360Client(
                AppState.Current);
            try
            {
                if (btn is not null) btn.Content = "⏳ Récupération des données…";
                var bundle = await c360Client.GetAsync(c.Id);
                // A bundle replaces the customer and all three lists. Without one, the customer is
                // re-read from page 1 of up to 500 customers (kept as is if absent), and the three
                // lists stay empty for the PDF.
                if (bundle is not null)
                {
                    c = bundle.Customer;
                    invToPdf = bundle.Invoices.ToList();
                    payToPdf = bundle.Payments.ToList();
                    crToPdf = bundle.CreditNotes.ToList();
                }
                else
                {
                    var (open, _) = await new CyreNex.Client.App.Services.CustomersClient(
                        AppState.Current).ListAsync(1, 500);
                    c = open.FirstOrDefault(x => x.Id == c.Id) ?? c;
                }
            }
            catch
            {
                // Any fetch error shows an error toast and stops before any PDF is built.
                ToastService.Show("Erreur : récupération de l'historique du client impossible.",
                    ToastKind.Error);
                return;
            }

            if (btn is not null) btn.Content = "⏳ Génération du PDF…";
            // With no provider set, the profile is null and is passed to Build as is.
            var profile = TenantProfileProvider?.Invoke();
            var doc = CyreNex.Client.App.Services.StatementPdfService.Build(c, invToPdf, payToPdf, crToPdf, profile);
            var bytes = CyreNex.Client.App.Services.StatementPdfService.Render(doc);

            // Nom de fichier sûr : enlève les caractères interdits sur Windows, longueur bornée.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmm");
            // Removes characters invalid in file names on the current platform, then cuts the name
            // to 40 characters before spaces become hyphens: "A/B  Services" becomes
            // "AB-Services", giving releve_AB-Services_ followed by the yyyyMMdd-HHmm stamp and
            // .pdf.
            var safeName = string.Concat(c.Name.Where(ch => !Path.GetInvalidFileNameChars().Contains(ch)));
            if (safeName.Length > 40) safeName = safeName[..40];
            var fileName = $"releve_{string.Join("-", safeName.Split(' ', StringSplitOptions.RemoveEmptyEntries))}_{stamp}.pdf";

            // Projection en objets légers pour le viewer
            var entries = invToPdf
                .Where(i => i.Status != CyreNex.Tenant.Domain.Entities.InvoiceStatus.Draft
                         && i.Status != CyreNex.Tenant.Domain.Entities.InvoiceStatus.Cancelled)
                .Select(i => { i.Customer = null!; return new CyreNex.Client.App.Services.Customer360InvoiceDto(i); })
                .OrderBy(x => x.IssueDate)
                .ToList<CyreNex.Client.App.Services.PdfInvoiceEntry>();
            // These projections run after Build and Render. They null the Customer and Invoice
            // navigation properties on the fetched entities themselves before wrapping them for
            // the viewer, and they exclude drafts and cancelled invoices.
            var pays = payToPdf
                .Select(p => { p.Customer = null!; p.Invoice = null; return new CyreNex.Client.App.Services.Customer360PaymentDto(p); })
                .OrderBy(x => x.PaymentDate)
                .ToList<CyreNex.Client.App.Services.PdfPaymentEntry>();
            // Credit notes stay as entities, with their links cleared the same way, ordered oldest
            // first.
            var notes = crToPdf.Select(r => { r.Customer = null!; r.Invoice = null; return r; })
                .OrderBy(r => r.Date).ToList();

            var vm = new CyreNex.Client.App.Views.PdfViewModel(fileName, bytes);
            // The viewer model holds the rendered bytes plus the ordered lists and the refreshed
            // customer.
            vm.EnrichFor360(entries, pays, notes, c);

            var viewer = new PdfViewerWindow(vm);
            // The viewer opens without blocking, owned by this window's owner when there is one.
            if (Owner is Window owner) viewer.Show(owner);
            else viewer.Show();
        }
        catch
        {
            // Silencieux : l'utilisateur peut réessayer.
        }
        finally
        {
            // Restores the text captured before any change and re-enables the button, whether the
            // work succeeded, returned early or threw.
            if (btn is not null) { btn.Content = originalText; btn.IsEnabled = true; }
        }
    }

    /// <summary>
    /// In order: create a token, stop if the customer has no email, check the server's mailer
    /// settings, then ask the server to send the link. Every path that does not end in a mail sent
    /// copies the link to the clipboard.
    /// </summary>
    private async void OnResendPortalLink(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not CyreNex.Tenant.Domain.Entities.Customer c) return;
        // Set only by the catch of the settings check, so that path can leave after the catch
        // without sending mail.
        bool skipMailer = false;
        try
        {
            var client = new CyreNex.Client.App.Services.ClientPortalAdminClient(
                AppState.Current);
            // A null token stops everything before anything is copied or sent.
            var token = await client.GenerateAsync(c.Id);
            if (token is null)
            {
                ToastService.Show("Erreur : génération du lien impossible.",
                    ToastKind.Error);
                return;
            }
            if (string.IsNullOrWhiteSpace(c.Email))
            {
                ToastService.Show("Lien généré — pas d'email configuré pour ce client.",
                    ToastKind.Warning);
                // The clipboard write is not awaited and any error from it is ignored. The same
                // pattern repeats below.
                try { TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(token.Url); } catch { }
                return;
            }
            // Check mailer config first
            try
            {
                // This HttpClient is separate from the Api client, so the bearer token must be
                // copied here by hand.
                var http = new System.Net.Http.HttpClient();
                // Bearer sur les GET sensibles : resolver sans JWT renvoie 401.
                var tok = AppState.Current.AccessToken;
                // The Authorization header is added only when a token exists, so the request goes
                // out without it otherwise.
                if (!string.IsNullOrEmpty(tok))
                    http.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tok);
                // The trailing slash is trimmed from the base URL so the path joins with exactly
                // one slash.
                var configJson = await http.GetStringAsync($"{AppState.Current.ApiBaseUrl.TrimEnd('/')}/api/settings/mailer");
                // This is a text test on the raw JSON: the mailer counts as configured only if the
                // exact text "host":" appears followed by a non-empty value, so a missing key or a
                // differently spaced form counts as not configured.
                if (!configJson.Contains("\"host\":\"") || configJson.Contains("\"host\":\"\""))
                {
                    ToastService.Show("Lien généré — SMTP non configuré, lien copié dans le presse-papier.",
                        ToastKind.Warning);
                    try { TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(token.Url); } catch { }
                    return;
                }
            }
            catch
            {
                // Any error during the check, such as a network failure or an error status, shows
                // a warning and copies the link, and no mail is sent.
                ToastService.Show("Lien généré — vérification SMTP échouée, lien copié dans le presse-papier.",
                    ToastKind.Warning);
                try { TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(token.Url); } catch { }
                skipMailer = true;
            }
            if (skipMailer) return;
            // A null result is treated as a failed send.
            var mailResult = await client.SendMagicLinkMailAsync(c.Id);
            if (mailResult == null)
            {
                ToastService.Show("Lien généré — erreur envoi email (vérifier SMTP dans Configuration).",
                    ToastKind.Warning);
                try { TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(token.Url); } catch { }
            }
            else
            {
                // When MocMemail is set, the server logged the mail instead of sending it. The
                // toast then appends MailError, and the URL returned by the mail call, not the
                // token's, is copied.
                ToastService.Show(
                    mailResult.MocMemail
                        ? $"Lien généré — mode MOC : email loggué côté serveur (vérifier les logs).\n{mailResult.MailError}"
                        : $"Lien de portail envoyé à {c.Email}.",
                    mailResult.MocMemail
                        ? ToastKind.Warning
                        : ToastKind.Success);
                if (mailResult.MocMemail)
                {
                    try { TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(mailResult.Url); } catch { }
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any other failure, including from token creation or sending, is reported with its
            // exception message.
            ToastService.Show($"Erreur portail : {ex.Message}",
                ToastKind.Error);
        }
    }

    /// <summary>
    /// Mappe InvoiceCashReceived.Method (enum int en DB) vers un label affiché humainement.
    /// </summary>
    private static string MethodToLabel(string? method)
        => Enum.TryParse<CyreNex.Tenant.Domain.Entities.InvoiceCashReceivedMethod>(method, true, out var parsed)
            ? parsed switch
            {
                CyreNex.Tenant.Domain.Entities.InvoiceCashReceivedMethod.Cash          => "Espèces",
                CyreNex.Tenant.Domain.Entities.InvoiceCashReceivedMethod.Check          => "Chèque",
                CyreNex.Tenant.Domain.Entities.InvoiceCashReceivedMethod.BankDeposit    => "Dépôt bancaire",
                CyreNex.Tenant.Domain.Entities.InvoiceCashReceivedMethod.CreditAdjustment => "Ajustement crédit",
                CyreNex.Tenant.Domain.Entities.InvoiceCashReceivedMethod.InterAccountTransfer => "Transfert bancaire",
                _ => parsed.ToString(),
            }
            : method ?? "";

    /// <summary>
    /// Builds the header (120 px), the tabbed body and the footer (60 px) in code. The scope is
    /// attached and completed only after every named control is registered, so name lookups work
    /// once this method returns.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();
        Title = "Fiche client";
        Width = 1100;
        Height = 780;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // En-tête : avatar, identité et actions de contact
        var avatar = new Border
        {
            Width = 80, Height = 80, CornerRadius = new CornerRadius(40),
            Background = Res("BrandAccentBrush"), VerticalAlignment = VerticalAlignment.Center,
            Child = Named(scope, "InitialsText", new TextBlock
            {
                Text = "?", Foreground = Brushes.White, FontWeight = FontWeight.Bold, FontSize = 32,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            }),
        };
        Grid.SetColumn(avatar, 0);

        var identity = new StackPanel
        {
            Margin = new Thickness(20, 0), VerticalAlignment = VerticalAlignment.Center, Spacing = 4,
            Children =
            {
                Named(scope, "NameText", new TextBlock { Text = "—", Foreground = Brushes.White, FontSize = 22, FontWeight = FontWeight.Bold }),
                Named(scope, "NumberText", new TextBlock { Foreground = Brush.Parse("#5DADE2"), FontSize = 13 }),
                Named(scope, "ContactInfoText", new TextBlock { Foreground = Brush.Parse("#B0C7DD"), FontSize = 12 }),
            },
        };
        Grid.SetColumn(identity, 1);

        var callBtn = Named(scope, "CallBtn", new Button { Content = "📞 Appeler", Padding = new Thickness(14, 10) });
        callBtn.Classes.Add("accent");
        callBtn.Click += OnCall;
        var emailBtn = Named(scope, "EmailBtn", new Button
        {
            Background = Brush.Parse("#1A2E5C"), Foreground = Brushes.White, Content = "✉ Courriel",
            Padding = new Thickness(14, 10), CornerRadius = new CornerRadius(6),
        });
        emailBtn.Click += OnEmail;
        var editBtn = new Button { Content = "✏ Modifier" };
        editBtn.Classes.Add("primary");
        editBtn.Click += OnEdit;
        var headerActions = new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 10, VerticalAlignment = VerticalAlignment.Center,
            Children = { callBtn, emailBtn, editBtn },
        };
        Grid.SetColumn(headerActions, 2);

        var header = new Border
        {
            Background = Res("BrandPrimaryBrush"),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), Margin = new Thickness(32, 0),
                Children = { avatar, identity, headerActions },
            },
        };
        Grid.SetRow(header, 0);

        // Vue d'ensemble : statistiques + actions rapides
        var statsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"), RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            Children =
            {
                Stat(0, 0, new Thickness(0, 0, 8, 12), "FACTURES TOTALES", Named(scope, "StatTotalInvoices",
                    new TextBlock { Text = "0", FontSize = 22, FontWeight = FontWeight.Bold, Foreground = Res("BrandPrimaryBrush") })),
                Stat(0, 1, new Thickness(8, 0, 0, 12), "MONTANT TOTAL FACTURÉ", Named(scope, "StatTotalAmount",
                    new TextBlock { Text = "0,00 $", FontSize = 22, FontWeight = FontWeight.Bold, Foreground = Res("BrandPrimaryBrush") })),
                Stat(1, 0, new Thickness(0, 0, 8, 12), "EN SOUFFRANCE", Named(scope, "StatOverdue",
                    new TextBlock { Text = "0,00 $", FontSize = 20, FontWeight = FontWeight.Bold, Foreground = Res("DangerBrush") })),
                Stat(1, 1, new Thickness(8, 0, 0, 12), "LIMITE DE CRÉDIT", Named(scope, "StatCreditLimit",
                    new TextBlock { Text = "0,00 $", FontSize = 20, FontWeight = FontWeight.Bold })),
            },
        };

        var usageTitle = Label("UTILISATION DE LA LIMITE DE CRÉDIT");
        Grid.SetColumn(usageTitle, 0);
        var badge = Named(scope, "CreditStatusBadge", new Border
        {
            CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 2),
            Child = Named(scope, "CreditStatusText", new TextBlock { FontSize = 11, FontWeight = FontWeight.Bold, Foreground = Brushes.White }),
        });
        Grid.SetColumn(badge, 1);
        var outstandingText = Named(scope, "CreditOutstandingText", new TextBlock { FontSize = 12, Foreground = Brush.Parse("#5A6675") });
        Grid.SetColumn(outstandingText, 0);
        var pctText = Named(scope, "CreditPctText", new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold });
        Grid.SetColumn(pctText, 1);
        var creditUsage = Named(scope, "CreditUsagePanel", new Border
        {
            IsVisible = false, Background = Brush.Parse("#FAFBFC"), CornerRadius = new CornerRadius(6), Padding = new Thickness(12, 10),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { usageTitle, badge } },
                    Named(scope, "CreditUsageBar", new ProgressBar { Minimum = 0, Maximum = 100, Value = 0, Height = 10, Foreground = Brush.Parse("#27AE60") }),
                    new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { outstandingText, pctText } },
                },
            },
        });

        var statsCard = Card(new Thickness(0, 0, 8, 0), new StackPanel
        {
            Margin = new Thickness(20), Spacing = 12,
            Children = { Label("STATISTIQUES"), statsGrid, creditUsage },
        });
        Grid.SetColumn(statsCard, 0);

        var portalBtn = ActionButton("ghost", "🔐 Renvoyer lien portail", OnResendPortalLink);
        ToolTip.SetTip(portalBtn, "Génère un nouveau token de portail et l'envoie automatiquement par courriel au client. L'ancien lien reste actif jusqu'à expiration sauf si vous le révoquiez manuellement.");
        var actionsCard = Card(new Thickness(8, 0, 0, 0), new StackPanel
        {
            Margin = new Thickness(20), Spacing = 10,
            Children =
            {
                Label("ACTIONS RAPIDES"),
                ActionButton("primary", "+ Nouvelle facture", OnNewInvoice),
                ActionButton("accent", "+ Nouvelle soumission", OnNewQuote),
                ActionButton("ghost", "📋 Factures et soumissions du client", OnViewDocs),
                ActionButton("ghost", "📑 Relevé de compte (PDF)", OnGenerateStatement),
                portalBtn,
            },
        });
        Grid.SetColumn(actionsCard, 1);

        var overview = new Grid
        {
            RowDefinitions = new RowDefinitions("*"), ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 16), Children = { statsCard, actionsCard },
        };

        var tabs = Named(scope, "DocTabs", new TabControl { Margin = new Thickness(32, 16) });
        Grid.SetRow(tabs, 1);
        tabs.Items.Add(Tab("Vue d'ensemble", overview));

        tabs.Items.Add(Tab("Factures", ListTable("140,140,*,140,140,140,150",
            Named(scope, "InvoicesList", new ItemsControl { ItemTemplate = new FuncDataTemplate<Invoice>((_, _) => BuildInvoiceRow()) }),
            Header("N° FACTURE", new Thickness(14, 0)), Header("DATE"), Header("ÉCHÉANCE"),
            Header("MONTANT", right: true), Header("SOLDE", right: true), Header("STATUT", new Thickness(0, 0, 12, 0), true))));

        var emptyQuotes = EmptyText(scope, "EmptyQuotesText", "Aucune soumission pour ce client.");
        emptyQuotes.IsVisible = false;
        tabs.Items.Add(Tab("Soumissions", ListTable("150,130,*,150,140,150",
            new StackPanel
            {
                Children =
                {
                    Named(scope, "QuotesList", new ItemsControl { ItemTemplate = new FuncDataTemplate<CyreNex.Client.App.Views.Modules.QuoteRow>((_, _) => BuildQuoteRow()) }),
                    emptyQuotes,
                },
            },
            Header("N° SOUMISSION", new Thickness(14, 0)), Header("DATE"), Header("VALIDE JUSQU'AU"),
            Header("MONTANT", right: true), Header("STATUT", new Thickness(0, 0, 12, 0), true))));

        tabs.Items.Add(Tab("Paiements", ListTable("120,140,*,160,140",
            new StackPanel
            {
                Children =
                {
                    Named(scope, "PaymentsList", new ItemsControl { ItemTemplate = new FuncDataTemplate<Customer360PaymentDto>((_, _) => BuildPaymentRow()) }),
                    EmptyText(scope, "EmptyPaymentsText", "Aucun paiement enregistré pour ce client."),
                },
            },
            Header("DATE", new Thickness(14, 0)), Header("FACTURE"), Header("MÉTHODE / RÉF."),
            Header("MONTANT", right: true), Header("TYPE", new Thickness(0, 0, 14, 0), true))));

        tabs.Items.Add(Tab("Notes de crédit", ListTable("140,120,140,*,140",
            new StackPanel
            {
                Children =
                {
                    Named(scope, "CreditsList", new ItemsControl { ItemTemplate = new FuncDataTemplate<Customer360CreditNoteDto>((_, _) => BuildCreditNoteRow()) }),
                    EmptyText(scope, "EmptyCreditsText", "Aucune note de crédit émise pour ce client."),
                },
            },
            Header("N°", new Thickness(14, 0)), Header("DATE"), Header("FACTURE LIÉE"),
            Header("MOTIF / DESCRIPTION"), Header("MONTANT", new Thickness(0, 0, 14, 0), true))));

        tabs.Items.Add(Tab("Notes", Card(new Thickness(0, 16),
            Named(scope, "NotesText", new TextBlock { TextWrapping = TextWrapping.Wrap }), new Thickness(20))));

        tabs.Items.Add(Tab("🎨 Champs personnalisés", new ScrollViewer
        {
            Margin = new Thickness(0, 16),
            Content = Card(default, Named(scope, "CustomFieldsPanelCtl", new CyreNex.Client.App.Views.Controls.CustomFieldsPanel()), new Thickness(24)),
        }));

        tabs.Items.Add(Tab("🎯 Insights", new ScrollViewer
        {
            Margin = new Thickness(0, 16),
            Content = Card(default, Named(scope, "InsightsPanel", new StackPanel { Spacing = 14 }), new Thickness(24)),
        }));

        // Pied de fenêtre
        var closeBtn = new Button { Content = "Fermer" };
        closeBtn.Classes.Add("ghost");
        closeBtn.Click += OnClose;
        var footer = new Border
        {
            Background = Brushes.White, BorderBrush = Res("BorderBrush"), BorderThickness = new Thickness(0, 1, 0, 0),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 10, Margin = new Thickness(20, 12), Children = { closeBtn },
            },
        };
        Grid.SetRow(footer, 2);

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("120,*,60"),
            Children = { header, tabs, footer },
        };

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    /// <summary>
    /// Returns null when the key is not found or the resource is not a brush, and the consuming
    /// property then gets null.
    /// </summary>
    private IBrush? Res(string key) => this.FindResource(key) as IBrush;

    /// <summary>
    /// Sets the control's Name and registers it under the same name, so FindControl and the Name
    /// property agree.
    /// </summary>
    private static T Named<T>(NameScope scope, string name, T control) where T : StyledElement
    {
        control.Name = name;
        scope.Register(name, control);
        return control;
    }

    /// <summary>
    /// The "label" style class supplies the look; this only sets the text.
    /// </summary>
    private static TextBlock Label(string text)
    {
        var t = new TextBlock { Text = text };
        t.Classes.Add("label");
        return t;
    }

    /// <summary>
    /// The margin defaults to zero. right only changes horizontal alignment.
    /// </summary>
    private static TextBlock Header(string text, Thickness margin = default, bool right = false)
    {
        var t = Label(text);
        t.Margin = margin;
        t.VerticalAlignment = VerticalAlignment.Center;
        if (right) t.HorizontalAlignment = HorizontalAlignment.Right;
        return t;
    }

    /// <summary>
    /// Places the label-over-value cell into the given row and column of the parent stats grid.
    /// </summary>
    private static StackPanel Stat(int row, int column, Thickness margin, string label, TextBlock value)
    {
        var cell = new StackPanel { Margin = margin, Children = { Label(label), value } };
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, column);
        return cell;
    }

    /// <summary>
    /// Stretches to the card width with centred content, and the style comes from the given class.
    /// </summary>
    private static Button ActionButton(string cssClass, string text, EventHandler<RoutedEventArgs> onClick)
    {
        var b = new Button
        {
            Content = text,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        b.Classes.Add(cssClass);
        b.Click += onClick;
        return b;
    }

    /// <summary>
    /// Every tab shares the same header font size.
    /// </summary>
    private static TabItem Tab(string header, Control content)
        => new TabItem { Header = header, FontSize = 14, Content = content };

    /// <summary>
    /// The padding defaults to zero, and the border brush comes from the BorderBrush resource.
    /// </summary>
    private Border Card(Thickness margin, Control child, Thickness padding = default)
        => new Border
        {
            Margin = margin, Background = Brushes.White, CornerRadius = new CornerRadius(8),
            BorderBrush = Res("BorderBrush"), BorderThickness = new Thickness(1), Padding = padding,
            Child = child,
        };

    /// <summary>
    /// Visible by default. LoadCustomer and LoadQuotes switch visibility from the list counts,
    /// while the quotes one is hidden at construction.
    /// </summary>
    private TextBlock EmptyText(NameScope scope, string name, string text)
        => Named(scope, name, new TextBlock
        {
            Text = text, FontStyle = FontStyle.Italic, Foreground = Res("TextSecondaryBrush"), Margin = new Thickness(14),
        });

    /// <summary>
    /// Headers are assigned to columns by their order in the array, so the i-th header lands in the
    /// i-th column of the spec. A spec with more columns than headers leaves the last columns
    /// without a header.
    /// </summary>
    private Border ListTable(string columns, Control body, params TextBlock[] headers)
    {
        // The same column spec string sizes the header grid, for example "120,140,*,160,140" for
        // payments.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
        for (var i = 0; i < headers.Length; i++)
        {
            Grid.SetColumn(headers[i], i);
            headerGrid.Children.Add(headers[i]);
        }
        var headerRow = new Border
        {
            Background = Brush.Parse("#F4F6F8"), BorderBrush = Res("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1), Child = headerGrid,
        };
        // The header row is fixed at 36 px, and only the body below it scrolls.
        Grid.SetRow(headerRow, 0);
        var scroller = new ScrollViewer { Content = body };
        Grid.SetRow(scroller, 1);
        return Card(new Thickness(0, 16), new Grid
        {
            RowDefinitions = new RowDefinitions("36,*"),
            Children = { headerRow, scroller },
        });
    }
}
