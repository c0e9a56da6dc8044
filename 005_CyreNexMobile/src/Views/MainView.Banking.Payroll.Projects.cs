/*
 * Builds the banking transaction, payroll and project screens of MainView by clearing a panel,
 * showing a loading card, awaiting MobileFinanceClient and then rebuilding the panel with summary
 * and item cards through AppendInfoCard and WrapCard. Each loader follows the same order:
 * placeholder first, a second Clear only once all data has arrived, and on any exception an error
 * card holding the exception message. The refresh click handlers are async void wrappers that
 * await the matching loader, and the transaction view adds a back button that rebuilds the account
 * list through LoadBankingAsync.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;
using CyreNex.Mobile.Services;

namespace CyreNex.Mobile.Views
{
    /// <summary>
    /// CyreNex Mobile: bancaire / paie / projets listings.
    /// </summary>
    public partial class MainView : UserControl
    {
        // ===== BANCAIRE =====
        private async Task ShowBankTransactionsAsync(System.Guid accountId, string accountName)
        {
            // The panel is emptied before the placeholder so the account list it replaces
            // disappears at once while the request runs.
            BankingPanel.Children.Clear();
            AppendInfoCard(BankingPanel, "🏦 " + accountName, "Chargement des transactions…");
            try
            {
                var txs = await MobileFinanceClient.GetBankTransactionsAsync(accountId);
                // The second Clear runs only after the fetch succeeds; if the call throws, the
                // loading card stays and the error card is appended beneath it.
                BankingPanel.Children.Clear();
                var backBtn = new Button
                {
                    Content = "← Retour aux comptes",
                    Background = Brush.Parse("#E5E9EF"),
                    Foreground = Brush.Parse("#0F2A47"),
                    Padding = new Thickness(10, 6),
                    FontSize = 12,
                    CornerRadius = new CornerRadius(4),
                    Margin = new Thickness(0, 0, 0, 8),
                };
                // Going back does not restore the previous panel contents; it rebuilds the account
                // list by awaiting LoadBankingAsync.
                backBtn.Click += async (_, _) => await LoadBankingAsync();
                BankingPanel.Children.Add(backBtn);

                AppendInfoCard(BankingPanel, "🏦 " + accountName, $"{txs.Count} transaction(s)");
                foreach (var t in txs)
                {
                    var stack = new StackPanel { Spacing = 4 };
                    // Zero counts as a credit: an amount of 0 gets "+" and green, while negative
                    // amounts get no sign here and rely on the currency format for their minus.
                    var amountSign = t.Amount >= 0 ? "+" : "";
                    var amountColor = t.Amount >= 0 ? "#27AE60" : "#C0392B";
                    stack.Children.Add(new TextBlock { Text = $"{t.Date:dd MMM yyyy} — {t.Description}", FontSize = 13, TextWrapping = TextWrapping.Wrap });
                    // The reconciled marker appears only when Reconciled is true; otherwise the
                    // line ends with a trailing space.
                    stack.Children.Add(new TextBlock { Text = amountSign + t.Amount.ToString("C2", FR) + " " + (t.Reconciled ? "✓ rapproché" : ""), FontSize = 12, FontWeight = FontWeight.Bold, Foreground = Brush.Parse(amountColor) });
                    BankingPanel.Children.Add(WrapCard(stack));
                }
            }
            catch (Exception ex)
            {
                AppendInfoCard(BankingPanel, "⚠ Erreur", ex.Message);
            }
        }

        private async void OnRefreshBankingClick(object sender, RoutedEventArgs e)
            => await LoadBankingAsync();

    // ===== PAIE =====
    private async Task LoadPayrollAsync()
    {
        // Returns without showing anything when PayrollPanel is null.
        if (PayrollPanel == null) return;
            PayrollPanel.Children.Clear();
            AppendInfoCard(PayrollPanel, "👷 Employés & paie", "Chargement…");
            try
            {
                // Employees and paystubs are fetched one after the other; if either call throws,
                // nothing is rendered and the catch shows the error.
                var emps = await MobileFinanceClient.GetEmployeesAsync();
                var paystubs = await MobileFinanceClient.GetPaystubsAsync();
                PayrollPanel.Children.Clear();

                // Employees without a salary are left out of the total but still counted, so
                // salaries of 50 000, 60 000 and none give "3 employé(s)" and a total of 110 000.
                decimal totalSalaries = 0;
                foreach (var emp in emps)
            {
                if (emp.Salary.HasValue) totalSalaries += emp.Salary.Value;
            }

            AppendInfoCard(PayrollPanel, "📊 Équipe", $"{emps.Count} employé(s) actif(s)\nMasse salariale annuelle: {totalSalaries.ToString("C0", FR)}");

                foreach (var emp in emps)
            {
                var stack = new StackPanel { Spacing = 4 };
                stack.Children.Add(new TextBlock { Text = "👤 " + emp.FullName, FontWeight = FontWeight.Bold, FontSize = 14 });
                // A missing title or department shows as a dash so the separators stay aligned.
                var info = (emp.Title ?? "—") + " · " + (emp.Department ?? "—");
                if (emp.Salary.HasValue) info += " · " + emp.Salary.Value.ToString("C0", FR) + "/an";
                stack.Children.Add(new TextBlock { Text = info, FontSize = 12, Foreground = Brush.Parse("#5A6675") });
                PayrollPanel.Children.Add(WrapCard(stack));
            }

                if (paystubs.Count > 0)
            {
                AppendInfoCard(PayrollPanel, "💵 Dernières paies", $"{paystubs.Count} bulletin(s)");
                int n = 0;
                foreach (var p in paystubs)
                {
                    // The check runs before the increment, so items 0 to 9 are drawn, the first
                    // ten in list order, while the header above still reports the full paystub
                    // count.
                    if (n++ >= 10) break;
                    var stack = new StackPanel { Spacing = 4 };
                    stack.Children.Add(new TextBlock { Text = $"💵 {p.EmployeeName} — {p.PeriodEnd:dd MMM yyyy}", FontWeight = FontWeight.Bold, FontSize = 13 });
                    stack.Children.Add(new TextBlock { Text = "Brut: " + p.Gross.ToString("C2", FR) + " · Net: " + p.Net.ToString("C2", FR), FontSize = 12, Foreground = Brush.Parse("#5A6675") });
                    PayrollPanel.Children.Add(WrapCard(stack));
                }
                }
            }
            catch (Exception ex)
            {
                AppendInfoCard(PayrollPanel, "⚠ Erreur", ex.Message);
            }
        }

        private async void OnRefreshPayrollClick(object sender, RoutedEventArgs e)
            => await LoadPayrollAsync();

    // ===== PROJETS =====
    private async Task LoadProjectsAsync()
    {
        // Returns without showing anything when ProjectsPanel is null.
        if (ProjectsPanel == null) return;
            ProjectsPanel.Children.Clear();
            AppendInfoCard(ProjectsPanel, "📁 Projets actifs", "Chargement…");
            try
            {
                var projs = await MobileFinanceClient.GetProjectsAsync();
                var entries = await MobileFinanceClient.GetTimeEntriesAsync();
                ProjectsPanel.Children.Clear();

                decimal totalHours = 0;
                // Hours are summed over every entry, not only the eight listed below.
                foreach (var t in entries) totalHours += t.Hours;

            AppendInfoCard(ProjectsPanel, "📊 Synthèse", $"{projs.Count} projet(s) · {entries.Count} entrées de temps\nHeures totales loggées: {totalHours:0.0} h");

                foreach (var p in projs)
            {
                var stack = new StackPanel { Spacing = 4 };
                stack.Children.Add(new TextBlock { Text = "📁 " + p.Name, FontWeight = FontWeight.Bold, FontSize = 14 });
                // Burn is the percentage of budget already spent, and a zero or negative budget
                // yields 0 to avoid dividing by zero; for example Spent 7 500 and Budget 10 000
                // give 75, shown orange.
                var burn = p.Budget > 0 ? (p.Spent / p.Budget * 100m) : 0m;
                // Thresholds are strict: exactly 90 stays orange and exactly 70 stays green;
                // anything above 90 is red.
                var burnColor = burn > 90 ? "#C0392B" : burn > 70 ? "#D17B3F" : "#27AE60";
                stack.Children.Add(new TextBlock { Text = $"{p.Status} · Budget {p.Budget.ToString("C0", FR)} · Dépensé {p.Spent.ToString("C0", FR)} ({burn:0}%)", FontSize = 12, Foreground = Brush.Parse(burnColor) });
                if (p.StartDate.HasValue)
                {
                    stack.Children.Add(new TextBlock { Text = $"Début: {p.StartDate.Value:dd MMM yyyy}", FontSize = 11, Foreground = Brush.Parse("#5A6675") });
                }
                ProjectsPanel.Children.Add(WrapCard(stack));
                }

                if (entries.Count > 0)
            {
                // Section header with an empty body; the entries below carry the details.
                AppendInfoCard(ProjectsPanel, "⏱ Dernières heures", "");
                int n = 0;
                foreach (var t in entries)
                {
                    // Same post-increment limit as the paystubs, here showing the first eight
                    // entries in list order.
                    if (n++ >= 8) break;
                    var stack = new StackPanel { Spacing = 4 };
                    stack.Children.Add(new TextBlock { Text = $"⏱ {t.Project} — {t.Hours:0.0} h", FontWeight = FontWeight.Bold, FontSize = 13 });
                    // The description and its separator are dropped when the description is null
                    // or empty.
                    stack.Children.Add(new TextBlock { Text = $"{t.Date:dd MMM yyyy}" + (string.IsNullOrEmpty(t.Description) ? "" : " · " + t.Description), FontSize = 11, Foreground = Brush.Parse("#5A6675") });
                    ProjectsPanel.Children.Add(WrapCard(stack));
                }
                }
            }
            catch (Exception ex)
            {
                AppendInfoCard(ProjectsPanel, "⚠ Erreur", ex.Message);
            }
        }

        private async void OnRefreshProjectsClick(object sender, RoutedEventArgs e)
            => await LoadProjectsAsync();
    }
}
