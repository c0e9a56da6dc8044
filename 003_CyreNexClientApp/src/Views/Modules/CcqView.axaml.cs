/*
 * Loads a contribution remittance report for a date range when the user asks for one, and renders
 * it into the view. The handler fetches one JSON result, fills four summary fields, then rebuilds
 * the detail panel as a by-trade table followed by a by-employee table. Every read or parse error
 * ends in the catch, which reports it in the status line.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class CcqView : UserControl
{
    // ============================================================
    // 📊 GÉNÉRATION RAPPORT DE COTISATION
    // ============================================================
    private async void OnGenerateReport(object? sender, RoutedEventArgs e)
    {
        // With no start date picked, the range starts on the first day of the current month.
        var from = ReportFromBox.SelectedDate?.Date ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        // With no end date picked, the end is one month after the start, minus one day. From the
        // 1st this gives the last day of that month; from the 15th it gives the 14th of the next
        // month.
        var to = ReportToBox.SelectedDate?.Date ?? from.AddMonths(1).AddDays(-1);

        try
        {
            using var http = NewClient();
            // Both bounds are sent as yyyy-MM-dd query values, so the time of day never reaches
            // the server.
            var result = await http.GetFromJsonFrAsync<JsonElement>(
                $"/api/tenant/ccq/remittance?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}");

            // GetProperty throws when a field is missing, and the typed getters throw on a wrong
            // JSON type. Either error skips the rest of the block and goes to the catch.
            ReportEntryCount.Text = result.GetProperty("entryCount").GetInt32().ToString();
            decimal regH = result.GetProperty("totalRegularHours").GetDecimal();
            decimal otH = result.GetProperty("totalOvertimeHours").GetDecimal();
            // Total hours are regular plus overtime, shown to one decimal. For example, 37.5 + 4.2
            // displays as 41.7 h.
            ReportTotalHours.Text = $"{(regH + otH):0.0} h";
            ReportGrossPay.Text = $"{result.GetProperty("totalGrossPay").GetDecimal():C2}";
            ReportCcqTotal.Text = $"{result.GetProperty("totalCcqContribution").GetDecimal():C2}";

            // Clearing the panel first stops a second report from adding its rows under those of
            // the last one.
            ReportDetailPanel.Children.Clear();
            ReportEmptyText.IsVisible = false;

            // En-tête par métier
            ReportDetailPanel.Children.Add(new TextBlock
            {
                Text = "RÉPARTITION PAR MÉTIER",
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.Gray,
                FontSize = 11,
                Margin = new Avalonia.Thickness(0, 0, 0, 8)
            });

            foreach (var t in result.GetProperty("byTrade").EnumerateArray())
            {
                // The columns are code, name, hours, gross pay and contribution. The 2* name
                // column takes whatever width the fixed columns leave.
                var row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("100,2*,100,140,140"),
                    Margin = new Avalonia.Thickness(0, 4)
                };
                row.Children.Add(new TextBlock { Text = t.GetProperty("code").GetString(), FontFamily = "Consolas, monospace", FontWeight = FontWeight.SemiBold, [Grid.ColumnProperty] = 0 });
                row.Children.Add(new TextBlock { Text = t.GetProperty("name").GetString(), [Grid.ColumnProperty] = 1 });
                // Trade hours are summed from their regular and overtime parts, the same way as
                // the summary total.
                row.Children.Add(new TextBlock { Text = $"{(t.GetProperty("regularHours").GetDecimal() + t.GetProperty("overtimeHours").GetDecimal()):0.0} h", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, [Grid.ColumnProperty] = 2 });
                row.Children.Add(new TextBlock { Text = $"{t.GetProperty("grossPay").GetDecimal():C2}", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, [Grid.ColumnProperty] = 3 });
                row.Children.Add(new TextBlock { Text = $"{t.GetProperty("ccqContribution").GetDecimal():C2}", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, FontWeight = FontWeight.Bold, Foreground = new SolidColorBrush(Avalonia.Media.Color.Parse("#2E86DE")), [Grid.ColumnProperty] = 4 });
                ReportDetailPanel.Children.Add(row);
            }

            // En-tête par employé
            ReportDetailPanel.Children.Add(new TextBlock
            {
                Text = "RÉPARTITION PAR EMPLOYÉ",
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.Gray,
                FontSize = 11,
                Margin = new Avalonia.Thickness(0, 16, 0, 8)
            });

            // e2 is used because e is already the event-args parameter.
            foreach (var e2 in result.GetProperty("byEmployee").EnumerateArray())
            {
                var row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("3*,100,140,140"),
                    Margin = new Avalonia.Thickness(0, 4)
                };
                row.Children.Add(new TextBlock { Text = e2.GetProperty("name").GetString(), [Grid.ColumnProperty] = 0 });
                // Employee hours come from a single hoursWorked field and are not summed from
                // parts.
                row.Children.Add(new TextBlock { Text = $"{e2.GetProperty("hoursWorked").GetDecimal():0.0} h", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, [Grid.ColumnProperty] = 1 });
                row.Children.Add(new TextBlock { Text = $"{e2.GetProperty("totalGrossPay").GetDecimal():C2}", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, [Grid.ColumnProperty] = 2 });
                row.Children.Add(new TextBlock { Text = $"{e2.GetProperty("totalCcqContribution").GetDecimal():C2}", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, FontWeight = FontWeight.Bold, Foreground = new SolidColorBrush(Avalonia.Media.Color.Parse("#2E86DE")), [Grid.ColumnProperty] = 3 });
                ReportDetailPanel.Children.Add(row);
            }

            // The status line echoes the range actually requested, including any defaults filled
            // in above.
            StatusText.Text = $"✅ Rapport généré pour {from:yyyy-MM-dd} → {to:yyyy-MM-dd}";
        }
        catch (Exception ex)
        {
            // The error replaces the status text only, so summary fields and rows set before the
            // failure stay on screen.
            StatusText.Text = "Erreur : " + ModuleFormParts.Friendly(ex);
        }
    }
}
