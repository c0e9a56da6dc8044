/*
 * Shows the billing history of one subscription as a grid of invoice rows, loaded from the tenant
 * API as soon as the window is built. The constructor lays out a coloured header band, a fixed
 * column header, a scrolling row list and a footer. It then starts LoadAsync and keeps that task
 * in LoadedTask so callers can await the first load. LoadAsync stores the rows and calls Render,
 * which rebuilds the row list and the totals line; a failure is reported in the footer message and
 * a toast. Each row's PDF button downloads the invoice file and passes its path to PdfOpener, or
 * to the system shell when no opener is set.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Historique de facturation d'un abonnement : toutes les factures émises à son compte
/// (auto + manuelles), avec période facturée, total, statut, encaissé, envoi courriel
/// et PDF ouvrables.
/// </summary>
public sealed class SubscriptionInvoicesDialog : Window
{
    /// <summary>
    /// The header grid and every row grid use this one definition so their columns line up. The
    /// first two columns are star-sized and split the leftover width 1.4 to 1.1. The other six have
    /// fixed pixel widths, giving eight columns for header labels and cells 0 to 7.
    /// </summary>
    private const string Colonnes = "1.4*,1.1*,110,140,110,150,100,70";
    private readonly TenantApiClient _api;
    private readonly Subscription _sub;
    private readonly StackPanel _rows = new();
    private readonly TextBlock _total = new();
    private readonly TextBlock _message = new();
    /// <summary>
    /// Starts empty and is replaced as a whole after a successful load. Render reads it, as do the
    /// totals.
    /// </summary>
    public IReadOnlyList<SubscriptionInvoiceRow> Rows { get; private set; } = [];
    /// <summary>
    /// Starts as a completed task and is replaced by the running load in the constructor.
    /// </summary>
    public Task LoadedTask { get; private set; } = Task.CompletedTask;
    /// <summary>
    /// When set, it receives the downloaded file path in place of the default shell launch.
    /// </summary>
    public Action<string>? PdfOpener { get; set; }

    public SubscriptionInvoicesDialog(TenantApiClient api, Subscription sub)
    {
        _api = api;
        _sub = sub;
        // The customer may be null, so the title falls back to "client". The subheading below
        // prints an empty name in that case.
        Title = $"Factures — {sub.Name} ({sub.Customer?.Name ?? "client"})";
        Width = 1040; Height = 560; MinWidth = 860; MinHeight = 360;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var head = new Border { Background = Brush.Parse("#0F2A47"), Padding = new Thickness(20, 14) };
        head.Child = new StackPanel
        {
            Children =
            {
                new TextBlock { Text = $"🗂 Factures de « {sub.Name} »", FontSize = 17, FontWeight = FontWeight.Bold, Foreground = Brushes.White },
                new TextBlock
                {
                    Text = $"{sub.Customer?.Name} · {SubscriptionRow.Money(sub.MonthlyPrice, sub.Currency)} par mois · {SubscriptionRow.CycleLabel(sub.BillingCycleMonths)}",
                    FontSize = 12, Foreground = Brush.Parse("#5DADE2"), Margin = new Thickness(0, 4, 0, 0)
                }
            }
        };

        var headerRow = new Border
        {
            Background = Brush.Parse("#F4F6F8"),
            BorderBrush = Brush.Parse("#E1E6EC"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Height = 34,
            Padding = new Thickness(14, 0)
        };
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions(Colonnes) };
        int cx = 0;
        // Columns 2 and 4 (TOTAL and PAYÉ) are right-aligned with a 12 px right margin, the same
        // rule cell() applies to right-aligned amounts, so the figures sit under their headers.
        foreach (var h in new[] { "PÉRIODE", "N° FACTURE", "TOTAL", "STATUT", "PAYÉ", "COURRIEL", "ORIGINE", "" })
        {
            var col = new TextBlock
            {
                Text = h,
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brush.Parse("#5A6675"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = cx is 2 or 4 ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                Margin = cx is 2 or 4 ? new Thickness(0, 0, 12, 0) : new Thickness(0)
            };
            Grid.SetColumn(col, cx++);
            headerGrid.Children.Add(col);
        }
        headerRow.Child = headerGrid;

        var close = new Button { Content = "Fermer", Classes = { "ghost" }, Padding = new Thickness(14, 8) };
        close.Click += (_, _) => Close();

        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 14 };
        Grid.SetColumn(_message, 0);
        Grid.SetColumn(_total, 1);
        Grid.SetColumn(close, 2);
        footer.Children.Add(_message);
        footer.Children.Add(_total);
        footer.Children.Add(close);
        var footerBar = new Border
        {
            Background = Brush.Parse("#F5F7FA"),
            BorderBrush = Brush.Parse("#E1E6EC"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(20, 12),
            Child = footer
        };

        var body = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        Grid.SetRow(headerRow, 0);
        // Only the row list scrolls; the column header sits in its own Auto row and stays visible.
        var scroll = new ScrollViewer { Content = _rows };
        Grid.SetRow(scroll, 1);
        body.Children.Add(headerRow);
        body.Children.Add(scroll);

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        Grid.SetRow(head, 0);
        Grid.SetRow(body, 1);
        Grid.SetRow(footerBar, 2);
        root.Children.Add(head);
        root.Children.Add(body);
        root.Children.Add(footerBar);
        Content = root;

        // The load is started without awaiting, so the window can open while the request runs.
        // LoadAsync catches its own exceptions, so API errors do not fault LoadedTask.
        LoadedTask = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // If the call throws, Rows keeps its previous value and Render is skipped; the catch
            // below shows the error instead.
            Rows = await _api.ListSubscriptionInvoicesAsync(_sub.Id);
            Render();
        }
        catch (Exception ex)
        {
            _message.Text = "Erreur : " + ex.Message;
            _message.Foreground = Brush.Parse("#C0392B");
            ToastService.Error("Historique non chargé : " + ex.Message);
        }
    }

    private void Render()
    {
        // Clearing first lets Render run more than once without duplicating rows.
        _rows.Children.Clear();
        if (Rows.Count == 0)
        {
            // The next billing date is added as yyyy-MM-dd in parentheses only when it is set;
            // otherwise that part is an empty string.
            _rows.Children.Add(new TextBlock
            {
                Text = $"Aucune facture pour l'instant. La première sera créée à la date de prochaine facturation{(_sub.NextBillingDate is { } nd ? $" ({nd:yyyy-MM-dd})" : "")}, ou tout de suite avec « Facturer maintenant ».",
                Margin = new Thickness(20, 32),
                Foreground = Brush.Parse("#5A6675"),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center
            });
            // The totals line is blanked, and the return skips the sums, which would all be zero
            // anyway.
            _total.Text = "";
            return;
        }
        foreach (var r in Rows)
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(Colonnes), Height = 44, Margin = new Thickness(14, 0) };
            // This local helper captures the current iteration's grid, so each call adds its text
            // block to that row. Right-aligned cells get the same 12 px margin as the headers.
            void cell(int col, string text, HorizontalAlignment h = HorizontalAlignment.Left, string? color = null, bool bold = false)
            {
                var tb = new TextBlock
                {
                    Text = text,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = h,
                    Margin = h == HorizontalAlignment.Right ? new Thickness(0, 0, 12, 0) : new Thickness(0),
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                if (color != null) tb.Foreground = Brush.Parse(color);
                if (bold) tb.FontWeight = FontWeight.SemiBold;
                Grid.SetColumn(tb, col);
                grid.Children.Add(tb);
            }
            cell(0, $"{r.PeriodStart:yyyy-MM-dd} → {r.PeriodEnd:yyyy-MM-dd}");
            cell(1, r.InvoiceNumber, bold: true);
            cell(2, SubscriptionRow.Money(r.Total, _sub.Currency), HorizontalAlignment.Right, bold: true);
            // Paid shows green, overdue red, and cancelled or missing status grey. Any other
            // status maps to null, which leaves the default foreground.
            cell(3, SubscriptionRow.InvoiceStatusLabel(r.InvoiceStatus), color: r.InvoiceStatus switch
            {
                InvoiceStatus.Paid => "#1E7B45",
                InvoiceStatus.Overdue => "#C0392B",
                InvoiceStatus.Cancelled or null => "#6B7785",
                _ => null
            });
            // An unpaid row shows a dash here, and its amount counts as 0 in the collected total.
            cell(4, r.AmountPaid is { } paid ? SubscriptionRow.Money(paid, _sub.Currency) : "—", HorizontalAlignment.Right);
            // The sent time is converted from UTC to local time before formatting, so near
            // midnight the shown day can differ from the UTC day.
            cell(5, r.EmailSentAtUtc is { } sent ? $"envoyé le {sent.ToLocalTime():yyyy-MM-dd}" : "non envoyé", color: r.EmailSentAtUtc is { } ? "#1E7B45" : "#9A6000");
            // Any kind other than Scheduled is labelled manual.
            cell(6, r.Kind == SubscriptionInvoiceKind.Scheduled ? "Automatique" : "Manuelle");
            // A row whose invoice no longer exists has no InvoiceId; its button is disabled and
            // the tooltip explains the deletion.
            var open = new Button { Content = "PDF", Classes = { "ghost" }, Padding = new Thickness(8, 4), Tag = r, IsEnabled = r.InvoiceId != null };
            ToolTip.SetTip(open, r.InvoiceId == null ? "La facture a été supprimée." : "Ouvrir le PDF de la facture");
            // The returned task is discarded; OpenPdfAsync handles its own errors in the footer
            // and toast.
            open.Click += (_, _) => _ = OpenPdfAsync(r);
            Grid.SetColumn(open, 7);
            grid.Children.Add(open);
            _rows.Children.Add(new Border
            {
                BorderBrush = Brush.Parse("#E1E6EC"),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = grid
            });
        }
        // Example: totals 100 and 50 with payments 100 and none give "2 factures · facturé 150 ·
        // encaissé 100". Every amount is formatted in the subscription's currency.
        var total = Rows.Sum(r => r.Total);
        var collected = Rows.Sum(r => r.AmountPaid ?? 0m);
        _total.Text = $"{Rows.Count} facture{(Rows.Count > 1 ? "s" : "")} · facturé {SubscriptionRow.Money(total, _sub.Currency)} · encaissé {SubscriptionRow.Money(collected, _sub.Currency)}";
    }

    public async Task OpenPdfAsync(SubscriptionInvoiceRow r)
    {
        // Returns quietly when there is no invoice id, because the method is public and can be
        // called for a deleted invoice.
        if (r.InvoiceId is not { } id) return;
        try
        {
            var path = await _api.DownloadInvoicePdfAsync(id, r.InvoiceNumber);
            // Without an opener, shell execution opens the file with the system's default
            // application for PDFs.
            if (PdfOpener != null) PdfOpener(path);
            else Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Download or launch failures are reported the same way as load failures, in the
            // footer and as a toast.
            _message.Text = "PDF non ouvert : " + ex.Message;
            _message.Foreground = Brush.Parse("#C0392B");
            ToastService.Error("PDF non ouvert : " + ex.Message);
        }
    }
}
