/*
 * Shows an aged-receivables summary fetched through TenantApiClient, with bucket totals, an as-of
 * date and a list of clients, and lets the user save the same report as a PDF or Excel file.
 * Loading starts from the constructor and again on refresh, without being awaited, and reports
 * progress and errors in StatusText. Each download handler first asks for a destination through
 * the window's storage provider, then fetches the bytes and writes them to the chosen file,
 * confirming with a toast. If the picker is cancelled, nothing is fetched.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class AgingReportView : UserControl
{
    /// <summary>
    /// Created once per view from AppState.Current and shared by the load and both downloads.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);

    public AgingReportView()
    {
        InitializeComponent();
        // InitializeComponent must run first so the named controls exist before LoadAsync writes
        // to them. The task is discarded because a constructor cannot await, and LoadAsync catches
        // its own exceptions.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        StatusText.Text = "Chargement…";
        try
        {
            var r = await _api.GetAgingReportAsync();
            // A null report only changes the status, so totals and lines from an earlier load stay
            // on screen.
            if (r == null)
            {
                StatusText.Text = "Aucun rapport";
                return;
            }
            // "C2" formats as currency in the current culture with two decimals, so 1234.5 shows
            // as 1,234.50 with the local symbol.
            CurrentText.Text  = r.TotalCurrent.ToString("C2");
            B1To30Text.Text   = r.Total1To30.ToString("C2");
            B31To60Text.Text  = r.Total31To60.ToString("C2");
            B61To90Text.Text  = r.Total61To90.ToString("C2");
            B90PlusText.Text  = r.Total90Plus.ToString("C2");
            TotalText.Text    = r.GrandTotal.ToString("C2");
            AsOfText.Text     = $"au {r.AsOf:yyyy-MM-dd}";
            LinesList.ItemsSource = r.Lines;
            CountText.Text    = $"({r.Lines.Count} client(s) avec solde)";
            // The list stays bound even when empty, and this placeholder appears only when no
            // client has a balance.
            EmptyText.IsVisible = r.Lines.Count == 0;
            StatusText.Text = $"Mise à jour : {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception ex)
        {
            StatusText.Text = "Erreur : " + ex.Message;
        }
    }

    /// <summary>
    /// Runs the same load as at startup, including its status and error handling.
    /// </summary>
    private void OnRefresh(object? s, RoutedEventArgs e) => _ = LoadAsync();

    private async void OnDownloadPdf(object? s, RoutedEventArgs e)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top == null) return;
        var dlg = top.StorageProvider;
        // The picker is shown before any network call, so a cancelled dialog costs no download.
        var save = await dlg.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Enregistrer le rapport de vieillissement",
            FileTypeChoices = new[]
            {
                new FilePickerFileType("PDF")
                {
                    Patterns = new[] { "*.pdf" },
                },
            },
            SuggestedFileName = $"vieillissement-{DateTime.Today:yyyyMMdd}.pdf",
        });
        if (save == null) return;

        try
        {
            StatusText.Text = "Génération du PDF…";
            var bytes = await _api.DownloadAgingReportPdfAsync();
            // The stream is opened only after the bytes arrive. The await using statement disposes
            // it when the try block ends, including on error.
            await using var stream = await save.OpenWriteAsync();
            await stream.WriteAsync(bytes);
            // Integer division rounds down to whole kilobytes, so 1500 bytes shows 1 Ko and
            // anything under 1024 bytes shows 0 Ko.
            ToastService.Success($"✓ Rapport enregistré ({bytes.Length / 1024} Ko)");
            StatusText.Text = $"Mise à jour : {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception ex)
        {
            ToastService.Error("Erreur : " + ex.Message);
            StatusText.Text = "Erreur : " + ex.Message;
        }
    }

    private async void OnDownloadExcel(object? s, RoutedEventArgs e)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top == null) return;
        var dlg = top.StorageProvider;
        var save = await dlg.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Enregistrer le rapport (Excel)",
            FileTypeChoices = new[]
            {
                new FilePickerFileType("Excel")
                {
                    Patterns = new[] { "*.xlsx" },
                },
            },
            SuggestedFileName = $"vieillissement-clients-{DateTime.Today:yyyyMMdd}.xlsx",
        });
        if (save == null) return;

        // Unlike the PDF path, this path never changes StatusText, so failures appear only in the
        // toast.
        try
        {
            var bytes = await _api.DownloadAgingReportExcelAsync();
            await using var stream = await save.OpenWriteAsync();
            await stream.WriteAsync(bytes);
            ToastService.Success($"✓ Excel enregistré ({bytes.Length / 1024} Ko)");
        }
        catch (Exception ex)
        {
            ToastService.Error("Erreur : " + ex.Message);
        }
    }
}
