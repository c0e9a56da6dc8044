/*
 * Builds the automation settings screen and fills it from the tenant API. The constructor disables
 * the save button when PaieCommun.PeutAdministrer returns false, then starts an unawaited
 * LoadAsync. LoadAsync first queries the AI health endpoint to colour the status badge and fill
 * the model list. It then fetches the tenant AI config, keeps it in _config and copies its fields
 * into the matching controls through ApplyConfig. Stats and email scan accounts load last, in that
 * order.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyreNex.Client.App.Services;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Client.App.Views.Modules;

public partial class AutomationCenterView : UserControl
{
    /// <summary>
    /// Built from AppState.Current when the view is constructed. LoadAsync does not use it and
    /// opens its own HttpClient instead.
    /// </summary>
    private readonly TenantApiClient _api;
    /// <summary>
    /// Holds the last config that was fetched successfully. It stays null until the config request
    /// returns a success status.
    /// </summary>
    private JsonElement? _config;

    public AutomationCenterView()
    {
        _api = new TenantApiClient(AppState.Current);
        InitializeComponent();
        // Only the save button is gated for non-administrators. Every other control stays enabled,
        // so values can still be edited on screen.
        if (!PaieCommun.PeutAdministrer())
        {
            SaveConfigButton.IsEnabled = false;
            ToolTip.SetTip(SaveConfigButton, "Réservé à l'administrateur de l'entreprise");
        }
        // The load is fire-and-forget, so the constructor returns before any data arrives.
        // Controls show their markup defaults until each request completes. LoadAsync catches its
        // own exceptions, so the discarded task is not relied on for error reporting.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var s = AppState.Current;
            // The client lives only for this load and is disposed when LoadAsync returns. Its
            // 30-second timeout applies to every request below, and the bearer token is read once,
            // at the start of the load.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", s.AccessToken);

            // Health
            try
            {
                // The inner try/catch isolates the health check, so a failure here does not stop
                // the config from loading. A non-success status leaves the badge, text and model
                // list untouched.
                var healthResponse = await http.GetAsync($"{s.ApiBaseUrl}/api/tenant/ai/health");
                if (healthResponse.IsSuccessStatusCode)
                {
                    var health = await healthResponse.Content.ReadFromJsonAsync<JsonElement>();
                    // GetProperty throws when a key is absent, and the empty catch swallows that.
                    // If "availableModels" is missing, the badge is already updated but ModelCombo
                    // gets no items.
                    var healthy = health.GetProperty("healthy").GetBoolean();
                    var defaultModel = health.GetProperty("defaultModel").GetString() ?? "";
                    var endpoint = health.GetProperty("endpoint").GetString() ?? "";

                    HealthBadge.Background = healthy ? Avalonia.Media.Brush.Parse("#D5F4E6") : Avalonia.Media.Brush.Parse("#FFE5E5");
                    HealthText.Text = healthy ? "✓ Ollama actif" : "✗ Ollama hors ligne";
                    HealthText.Foreground = healthy ? Avalonia.Media.Brush.Parse("#27AE60") : Avalonia.Media.Brush.Parse("#C0392B");
                    HealthDetail.Text = healthy
                        ? $"Endpoint : {endpoint} • Modèle par défaut : {defaultModel}"
                        : $"Ollama n'est pas accessible à {endpoint}. Démarrez Ollama localement (ollama serve).";

                    var models = health.GetProperty("availableModels").EnumerateArray()
                        .Select(m => m.GetString() ?? "")
                        .ToList();
                    // The default model is put first when the server does not list it. For
                    // example, availableModels ["a","b"] with defaultModel "c" gives
                    // ["c","a","b"]. An empty default is never inserted.
                    if (!models.Contains(defaultModel) && !string.IsNullOrEmpty(defaultModel))
                        models.Insert(0, defaultModel);
                    ModelCombo.ItemsSource = models;
                }
            }
            catch { }

            // Config
            var resp = await http.GetAsync($"{s.ApiBaseUrl}/api/tenant/ai/config");
            // On a non-success status, _config keeps its previous value and the controls are not
            // updated. Stats and email scan accounts still load afterwards.
            if (resp.IsSuccessStatusCode)
            {
                var c = await resp.Content.ReadFromJsonAsync<JsonElement>();
                _config = c;
                ApplyConfig(c);
            }

            // Stats
            await LoadStatsAsync();

            // Email scan accounts
            await LoadEmailScanAccountsAsync();
        }
        catch (Exception ex)
        {
            // Any exception from the config, stats or email account steps ends the load here. It
            // also overwrites whatever the health check wrote into HealthDetail.
            HealthDetail.Text = $"Erreur de chargement : {ex.Message}";
        }
    }

    /// <summary>
    /// Copies the config JSON into the form controls one key at a time. Key names are camelCase and
    /// must match what the server sends. Each numeric setting is applied right after the toggle it
    /// belongs to, for example the reminder day counts.
    /// </summary>
    private void ApplyConfig(JsonElement c)
    {
        TryString(c, "preferredModel", v => ModelCombo.SelectedItem = v);
        TryInt(c, "dailyRequestLimit", v => DailyLimitNum.Value = v);
        TryInt(c, "dailyRunHour", v => RunHourNum.Value = v);
        TryDecimal(c, "autoMatchMinScore", v => MinScoreNum.Value = v);
        TryString(c, "accountantEmail", v => AccountantEmailBox.Text = v);

        TryBool(c, "autoCategorizeBankTransactions", v => ChkAiCategorize.IsChecked = v);
        TryBool(c, "improveTransactionMemos", v => ChkAiMemos.IsChecked = v);
        TryBool(c, "explainAnomalies", v => ChkAiAnomalies.IsChecked = v);
        TryBool(c, "writeInvoiceDescriptions", v => ChkAiInvoiceDescs.IsChecked = v);
        TryBool(c, "generateCustomerEmails", v => ChkAiEmails.IsChecked = v);
        TryBool(c, "classifyVendors", v => ChkAiClassifyVendors.IsChecked = v);
        TryBool(c, "autoTagDocuments", v => ChkAiTagDocs.IsChecked = v);
        TryBool(c, "enhanceReceiptOcr", v => ChkAiOcr.IsChecked = v);
        TryBool(c, "summarizeCustomerThreads", v => ChkAiSummarize.IsChecked = v);

        // Scheduled automation switches begin here, following the AI feature switches above.
        TryBool(c, "autoGenerateRecurringInvoices", v => ChkRecurringInvoices.IsChecked = v);
        TryBool(c, "autoSendDraftInvoices", v => ChkSendDrafts.IsChecked = v);
        TryBool(c, "autoSendInvoiceReminders", v => ChkInvoiceReminders.IsChecked = v);
        TryBool(c, "autoSendMonthlyStatements", v => ChkMonthlyStatements.IsChecked = v);
        TryBool(c, "autoCreatePortalTokenOnNewCustomer", v => ChkPortalToken.IsChecked = v);
        TryBool(c, "autoImportVendorBillsFromEmail", v => ChkImportVendorBills.IsChecked = v);
        TryBool(c, "autoGenerateRecurringVendorBills", v => ChkRecurringVendorBills.IsChecked = v);
        TryBool(c, "autoApplyBankMatches", v => ChkAutoBankMatch.IsChecked = v);
        TryBool(c, "autoGenerateQuarterlySalesTaxReport", v => ChkQuarterlyTax.IsChecked = v);
        TryBool(c, "autoGenerateAnnualSalesTaxReport", v => ChkAnnualTax.IsChecked = v);
        TryBool(c, "autoGenerateT4ASummary", v => ChkT4ASummary.IsChecked = v);
        TryBool(c, "autoGenerateT5018", v => ChkT5018.IsChecked = v);
        TryBool(c, "autoGenerateReleve24", v => ChkReleve24.IsChecked = v);
        TryBool(c, "autoDailyBackup", v => ChkDailyBackup.IsChecked = v);
        TryBool(c, "autoGenerateMonthlyRentPayments", v => ChkRentPayments.IsChecked = v);
        TryBool(c, "autoGenerateMonthlyCcqReport", v => ChkCcqReport.IsChecked = v);
        TryBool(c, "autoSecurityAudit", v => ChkSecurityAudit.IsChecked = v);
        TryBool(c, "autoLowStockAlerts", v => ChkLowStock.IsChecked = v);
        TryBool(c, "autoSubscriptionExpiryReminders", v => ChkSubExpiry.IsChecked = v);
        TryInt(c, "subscriptionExpiryReminderDays", v => SubExpiryDaysNum.Value = v);
        TryBool(c, "autoDasRemittanceReminders", v => ChkDasReminder.IsChecked = v);
        TryBool(c, "autoT4Releve1Reminder", v => ChkT4R1Reminder.IsChecked = v);
        TryBool(c, "autoCnesstReminder", v => ChkCnesstReminder.IsChecked = v);
        TryDecimal(c, "cnesstClassificationRate", v => CnesstRateNum.Value = v);
        TryBool(c, "autoMonthlyPnlEmail", v => ChkMonthlyPnl.IsChecked = v);
        TryBool(c, "autoWeeklyAgingReport", v => ChkWeeklyAging.IsChecked = v);
        TryBool(c, "autoDailyMorningBriefing", v => ChkDailyBriefing.IsChecked = v);
        TryBool(c, "autoWeeklyHealthScore", v => ChkWeeklyHealth.IsChecked = v);
        TryBool(c, "autoMonthlyChurnRiskAlert", v => ChkMonthlyChurnRisk.IsChecked = v);
        TryInt(c, "churnRiskDormantDays", v => ChurnRiskDormantDaysNum.Value = v);
        TryBool(c, "autoWeeklyAnomalyDigest", v => ChkWeeklyAnomalyDigest.IsChecked = v);
        // The severity is applied only when the key exists and holds a string. Any other kind of
        // value leaves the combo as it was.
        if (c.TryGetProperty("anomalyDigestMinSeverity", out var sev) && sev.ValueKind == JsonValueKind.String)
        {
            var s = sev.GetString();
            // The indexes assume the combo lists critical, high and medium in that order. An
            // unknown string such as "low" falls back to index 1, which is high.
            AnomalyMinSeverityCombo.SelectedIndex = s switch { "critical" => 0, "high" => 1, "medium" => 2, _ => 1 };
        }
        TryBool(c, "autoQuoteExpiryReminders", v => ChkQuoteExpiry.IsChecked = v);
        TryInt(c, "quoteExpiryReminderDays", v => QuoteExpiryDaysNum.Value = v);
        TryBool(c, "autoVendorBillDueReminders", v => ChkVendorBillDue.IsChecked = v);
        TryInt(c, "vendorBillReminderDays", v => VendorBillReminderDaysNum.Value = v);
        TryBool(c, "autoSendThankYouEmail", v => ChkThankYouEmail.IsChecked = v);
        // Only keys the config contains are applied, and no control is reset before mapping.
        // Settings that are absent keep whatever value the control already shows.
        TryBool(c, "autoNotifyVendorOnPayment", v => ChkNotifyVendor.IsChecked = v);
    }
}
