/*
 * Seeds the default invoice templates once and shows a one-line summary of today's activity that
 * hides itself after 15 seconds. Both start with a per-view guard flag set before the work, so a
 * failure is not retried on the next call. The templates click handler switches screens, records
 * the screen view and renders the list.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.Views;

/// <summary>Templates de factures + Stats du jour.</summary>
public partial class MainView
{
    internal void SeedInvoiceTemplates()
    {
        // Seeding happens only when the store is empty, so templates the user has saved or deleted
        // are not restored.
        if (_invoiceTemplatesSeeded) return;
        _invoiceTemplatesSeeded = true;
        // Seed defaults on first run
        if (InvoiceTemplatesStore.LoadAll().Count == 0)
        {
            foreach (var sugg in InvoiceTemplatesStore.GetDefaultSuggestions())
            {
                InvoiceTemplatesStore.Add(sugg.Name, sugg.Description, sugg.Lines, sugg.ApplyQcTaxes);
            }
        }
    }

    // ============================================================
    // 📊 Stats banner
    // ============================================================
    internal async System.Threading.Tasks.Task ShowDailyStatsBannerAsync()
    {
        if (_statsBannerShown) return;
        // Setting the flag before the await means a failing computation is logged once and not
        // attempted again.
        _statsBannerShown = true;
        try
        {
            var stats = await DailyStatsService.ComputeAsync();
            var revenue = stats.RevenueToday.ToString("C2", CultureInfo.GetCultureInfo("fr-CA"));
            // Compose a one-liner: "X factures créées · Y payées · Z$ encaissés · N en retard"
            var parts = new System.Collections.Generic.List<string>();
            // Zero-valued parts are left out. For example, 2 created, 0 paid, 150 collected and 0
            // overdue gives "2 facture(s) créée(s) · 150,00 $ encaissés".
            if (stats.InvoicesCreatedToday > 0) parts.Add($"{stats.InvoicesCreatedToday} facture(s) créée(s)");
            if (stats.InvoicesPaidToday > 0) parts.Add($"{stats.InvoicesPaidToday} payée(s)");
            if (stats.RevenueToday > 0) parts.Add($"{revenue} encaissés");
            // The overdue total uses "C0", so it shows no decimals, unlike the revenue figure.
            if (stats.OverdueCount > 0) parts.Add($"⚠ {stats.OverdueCount} en retard ({stats.OverdueTotal.ToString("C0", CultureInfo.GetCultureInfo("fr-CA"))})");
            if (parts.Count == 0) parts.Add("Aucune activité encore — bonne journée pour facturer !");

            Vm.DailyStatsBannerText = string.Join(" · ", parts);
            Vm.DailyStatsBannerVisible = true;
            // Auto-hide after 15 seconds
            _ = System.Threading.Tasks.Task.Delay(15_000).ContinueWith(_ =>
            {
                // The delay continuation runs off the UI thread, so the hide is posted to the
                // dispatcher before the bound property is touched.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => Vm.DailyStatsBannerVisible = false);
            });
        }
        catch (Exception ex) { CrashLogger.Log(ex, "daily_stats"); }
    }

    // ============================================================
    // 📄 Templates panel
    // ============================================================
    private void OnOpenTemplatesClick(object? sender, RoutedEventArgs e)
    {
        Vm.ShowTemplatesScreen();
        AnalyticsLogger.TrackScreen("templates");
        // The list is rendered after switching screens, so it reflects the templates saved at that
        // moment.
        RenderTemplatesList();
    }
}
