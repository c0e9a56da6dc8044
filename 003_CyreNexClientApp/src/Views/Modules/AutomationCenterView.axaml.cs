/*
 * Builds the automation settings screen in code and moves automation settings between its controls
 * and the server through `_api`. `InitializeComponent` creates every control, stores many of them
 * in fields and registers them under their names in one `NameScope`. That registration lets
 * `OnSave` find some of them with `FindControl` while reading the others through their fields.
 * `OnSave` reads the form into an `AutomationConfigDto`, sends it, caches the returned copy and
 * reloads. `OnQuickStart` shows a modal dialog instead of the form and builds its DTO from the
 * dialog plus the config fetched from the server. The handlers rely on the control fields that
 * `InitializeComponent` assigns, so it must run before any of them.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Dtos.Automations;
using CyreNex.Shared.Dtos.EmailScans;

namespace CyreNex.Client.App.Views.Modules;

public partial class AutomationCenterView : UserControl
{
    /// <summary>
    /// Fixed ARGB brushes shared by every instance of the view; being immutable, one brush can be
    /// reused across many text blocks without any of them changing it for the others.
    /// </summary>
    private static readonly IBrush HeadingBrush = new ImmutableSolidColorBrush(0xFF0F2A47);
    private static readonly IBrush MutedBrush = new ImmutableSolidColorBrush(0xFF5A6675);
    private static readonly IBrush BodyBrush = new ImmutableSolidColorBrush(0xFF1B2733);

    /// <summary>
    /// Scan accounts held in memory by the view; `OnAddEmailScan` appends a placeholder here and
    /// then calls `RenderEmailScanList`.
    /// </summary>
    private readonly List<EmailScanAccountDto> _scanAccounts = [];
    private readonly List<MismatchRow> _mismatchRows = [];

    /// <summary>
    /// Each control field is set once in `InitializeComponent` and points to the same instance that
    /// is registered under its name, so field access and `FindControl` lookups in `OnSave` reach
    /// the same control only while the name strings match.
    /// </summary>
    private Border HealthBadge;
    private TextBlock HealthText;
    private Button SaveConfigButton;
    private TextBlock HealthDetail;
    private ComboBox ModelCombo;
    private NumericUpDown DailyLimitNum;
    private CheckBox ChkRecurringInvoices;
    private CheckBox ChkSendDrafts;
    private CheckBox ChkInvoiceReminders;
    private CheckBox ChkMonthlyStatements;
    private CheckBox ChkPortalToken;
    private CheckBox ChkRecurringVendorBills;
    private CheckBox ChkImportVendorBills;
    private CheckBox ChkAutoBankMatch;
    private NumericUpDown MinScoreNum;
    private CheckBox ChkQuarterlyTax;
    private CheckBox ChkAnnualTax;
    private CheckBox ChkT4ASummary;
    private CheckBox ChkT5018;
    private CheckBox ChkReleve24;
    private CheckBox ChkDasReminder;
    private CheckBox ChkT4R1Reminder;
    private CheckBox ChkCnesstReminder;
    private NumericUpDown CnesstRateNum;
    private CheckBox ChkMonthlyPnl;
    private CheckBox ChkWeeklyAging;
    private CheckBox ChkDailyBriefing;
    private CheckBox ChkWeeklyHealth;
    private CheckBox ChkMonthlyChurnRisk;
    private NumericUpDown ChurnRiskDormantDaysNum;
    private CheckBox ChkWeeklyAnomalyDigest;
    private ComboBox AnomalyMinSeverityCombo;
    private CheckBox ChkDailyBackup;
    private CheckBox ChkRentPayments;
    private CheckBox ChkCcqReport;
    private CheckBox ChkSecurityAudit;
    private CheckBox ChkLowStock;
    private CheckBox ChkSubExpiry;
    private NumericUpDown SubExpiryDaysNum;
    private CheckBox ChkQuoteExpiry;
    private NumericUpDown QuoteExpiryDaysNum;
    private CheckBox ChkVendorBillDue;
    private NumericUpDown VendorBillReminderDaysNum;
    private CheckBox ChkThankYouEmail;
    private CheckBox ChkNotifyVendor;
    private NumericUpDown RunHourNum;
    private TextBox AccountantEmailBox;
    private CheckBox ChkAiCategorize;
    private CheckBox ChkAiMemos;
    private CheckBox ChkAiAnomalies;
    private CheckBox ChkAiInvoiceDescs;
    private CheckBox ChkAiEmails;
    private CheckBox ChkAiClassifyVendors;
    private CheckBox ChkAiTagDocs;
    private CheckBox ChkAiOcr;
    private CheckBox ChkAiSummarize;
    private ItemsControl EmailScanList;
    private TextBlock NoScanAccountsText;
    private TextBlock StatsSummary;
    private ItemsControl StatsList;

    /// <summary>Ligne d'édition pour une incohérence du rapport
    /// d'adoption — référencée depuis les gabarits du centre,
    /// d'où l'accessibilité non-privée.</summary>
    public sealed class MismatchRow
    {
        /// <summary>
        /// Stores the five values once; the properties have getters only, so a row cannot change
        /// after it is built.
        /// </summary>
        public MismatchRow(string code, string feature, string severity,
            string description, string suggestedFix)
        {
            Code = code;
            Feature = feature;
            Severity = severity;
            Description = description;
            SuggestedFix = suggestedFix;
        }

        public string Code { get; }
        public string Feature { get; }
        public string Severity { get; }
        public string Description { get; }
        public string SuggestedFix { get; }
    }

    /// <summary>
    /// Builds the whole visual tree by hand into a two-row grid: a fixed header, then a scrolling
    /// column of cards. The local `Named` helper sets `Name` and registers the control in `scope`.
    /// `Number` wraps `Named` and applies the range and default, for example `MinScoreNum` 0.5 to
    /// 1.0 starting at 0.85 with a 0.05 step. The severity combo starts at index 1, which `OnSave`
    /// maps to "high". The scope is attached to the view and completed only after every control is
    /// registered, so name lookups work only once construction has finished.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();

        T Named<T>(string name, T control) where T : Control
        {
            control.Name = name;
            scope.Register(name, control);
            return control;
        }

        CheckBox Check(string name, string text)
            => Named(name, new CheckBox { Content = text });

        NumericUpDown Number(string name, decimal minimum, decimal maximum, decimal value, double width)
            => Named(name, new NumericUpDown
            {
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                Width = width,
                HorizontalAlignment = HorizontalAlignment.Left,
            });

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        Content = root;

        // En-tête : titre, badge d'état de l'IA et actions.
        var header = new Border
        {
            [Grid.RowProperty] = 0,
            Background = Brushes.White,
            Padding = new Thickness(28, 18),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        ApplyAppBrush(header, Border.BorderBrushProperty, "BorderBrush");
        root.Children.Add(header);

        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Child = headerGrid;

        var titlePanel = new StackPanel { [Grid.ColumnProperty] = 0 };
        var title = new TextBlock
        {
            Text = "🤖 Centre d'automatisation",
            FontSize = 22,
            FontWeight = FontWeight.Bold,
        };
        ApplyAppBrush(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titlePanel.Children.Add(title);
        var subtitle = new TextBlock
        {
            Text = "Activez les automatisations métier (factures, taxes, sauvegardes) et les automatisations IA (catégorisation, génération de texte).",
            FontSize = 13,
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        ApplyAppBrush(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        titlePanel.Children.Add(subtitle);
        headerGrid.Children.Add(titlePanel);

        var actions = new WrapPanel
        {
            [Grid.ColumnProperty] = 1,
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
        };
        headerGrid.Children.Add(actions);

        HealthText = Named("HealthText", new TextBlock
        {
            Text = "Vérification de l'IA…",
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFFC0392B),
        });
        HealthBadge = Named("HealthBadge", new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFE5E5),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10, 4),
            Child = HealthText,
        });
        actions.Children.Add(HealthBadge);

        var quickStartButton = new Button { Content = "🚀 Démarrage rapide", Padding = new Thickness(12, 6) };
        quickStartButton.Click += OnQuickStart;
        actions.Children.Add(quickStartButton);

        var refreshButton = new Button { Content = "🔄 Actualiser", Padding = new Thickness(12, 6) };
        refreshButton.Click += OnRefresh;
        actions.Children.Add(refreshButton);

        SaveConfigButton = Named("SaveConfigButton", new Button { Content = "💾 Enregistrer", Padding = new Thickness(14, 6) });
        SaveConfigButton.Classes.Add("primary");
        SaveConfigButton.Click += OnSave;
        actions.Children.Add(SaveConfigButton);

        // Corps défilant avec les cartes.
        var body = new StackPanel { Margin = new Thickness(32, 24), Spacing = 20, MaxWidth = 900 };
        root.Children.Add(new ScrollViewer { [Grid.RowProperty] = 1, Content = body });

        // État du moteur d'IA.
        var aiEnginePanel = new StackPanel { Spacing = 10 };
        aiEnginePanel.Children.Add(new TextBlock
        {
            Text = "État du moteur d'IA (Ollama, sur votre serveur)",
            FontSize = 14,
            FontWeight = FontWeight.Bold,
            Foreground = HeadingBrush,
        });
        aiEnginePanel.Children.Add(HealthDetail = Named("HealthDetail", new TextBlock
        {
            FontSize = 12,
            Foreground = MutedBrush,
            TextWrapping = TextWrapping.Wrap,
        }));
        var aiEngineGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Thickness(0, 4, 0, 0),
        };
        aiEngineGrid.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 0,
            [Grid.ColumnProperty] = 0,
            Text = "Modèle préféré :",
            FontSize = 13,
            Margin = new Thickness(0, 0, 12, 8),
            VerticalAlignment = VerticalAlignment.Center,
        });
        aiEngineGrid.Children.Add(ModelCombo = Named("ModelCombo", new ComboBox
        {
            [Grid.RowProperty] = 0,
            [Grid.ColumnProperty] = 1,
            MinWidth = 280,
        }));
        aiEngineGrid.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 0,
            Text = "Limite quotidienne :",
            FontSize = 13,
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
        });
        DailyLimitNum = Number("DailyLimitNum", 0m, 10000m, 200m, 160);
        Grid.SetRow(DailyLimitNum, 1);
        Grid.SetColumn(DailyLimitNum, 1);
        aiEngineGrid.Children.Add(DailyLimitNum);
        aiEnginePanel.Children.Add(aiEngineGrid);
        aiEnginePanel.Children.Add(new TextBlock
        {
            Text = "0 = illimité. La limite réinitialise à minuit UTC.",
            FontSize = 11,
            Foreground = MutedBrush,
        });
        body.Children.Add(CreateCard(aiEnginePanel));

        // Automatisations métier.
        var businessPanel = new StackPanel { Spacing = 14 };
        businessPanel.Children.Add(CreateSectionHeader(
            "📊 Automatisations métier",
            "Tâches répétitives qui s'exécutent en arrière-plan sans intervention humaine."));

        var invoicingPanel = new StackPanel { Spacing = 8 };
        invoicingPanel.Children.Add(ChkRecurringInvoices = Check("ChkRecurringInvoices",
            "Générer les factures récurrentes (clients) selon leur cadence"));
        invoicingPanel.Children.Add(ChkSendDrafts = Check("ChkSendDrafts",
            "Envoyer automatiquement les factures en brouillon (par courriel au client)"));
        invoicingPanel.Children.Add(ChkInvoiceReminders = Check("ChkInvoiceReminders",
            "Envoyer automatiquement les relances aux factures en retard (7, 30 et 60 jours après l'échéance)"));
        invoicingPanel.Children.Add(ChkMonthlyStatements = Check("ChkMonthlyStatements",
            "Envoyer le relevé de compte mensuel aux clients avec solde dû (le 1er du mois)"));
        invoicingPanel.Children.Add(ChkPortalToken = Check("ChkPortalToken",
            "Générer un lien de portail client à chaque création de nouveau client"));
        businessPanel.Children.Add(invoicingPanel);
        businessPanel.Children.Add(new Separator());

        var vendorPanel = new StackPanel { Spacing = 8 };
        vendorPanel.Children.Add(ChkRecurringVendorBills = Check("ChkRecurringVendorBills",
            "Générer les factures fournisseurs récurrentes (loyer, télécom, etc.)"));
        vendorPanel.Children.Add(ChkImportVendorBills = Check("ChkImportVendorBills",
            "Importer les factures fournisseurs depuis la boîte courriel (PDF + OCR)"));
        businessPanel.Children.Add(vendorPanel);
        businessPanel.Children.Add(new Separator());

        var bankPanel = new StackPanel { Spacing = 6 };
        bankPanel.Children.Add(ChkAutoBankMatch = Check("ChkAutoBankMatch",
            "Appliquer le rapprochement bancaire automatique à haute confiance (≥ seuil) chaque jour"));
        var minScoreGrid = new Grid
        {
            Margin = new Thickness(28, 0, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
        };
        minScoreGrid.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 0,
            Text = "Seuil de confiance minimum :",
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
            Foreground = MutedBrush,
        });
        MinScoreNum = Number("MinScoreNum", 0.5m, 1.0m, 0.85m, 100);
        MinScoreNum.Increment = 0.05m;
        Grid.SetColumn(MinScoreNum, 1);
        minScoreGrid.Children.Add(MinScoreNum);
        bankPanel.Children.Add(minScoreGrid);
        businessPanel.Children.Add(bankPanel);
        businessPanel.Children.Add(new Separator());

        var reportsPanel = new StackPanel { Spacing = 8 };
        reportsPanel.Children.Add(ChkQuarterlyTax = Check("ChkQuarterlyTax",
            "Générer le rapport TPS/TVQ trimestriel et l'envoyer par courriel au comptable"));
        reportsPanel.Children.Add(ChkAnnualTax = Check("ChkAnnualTax",
            "Générer le rapport TPS/TVQ annuel"));
        reportsPanel.Children.Add(ChkT4ASummary = Check("ChkT4ASummary",
            "Générer le sommaire T4A pour sous-traitants (en début janvier)"));
        reportsPanel.Children.Add(ChkT5018 = Check("ChkT5018",
            "Générer les T5018 fournisseurs construction (en début janvier)"));
        reportsPanel.Children.Add(ChkReleve24 = Check("ChkReleve24",
            "Générer les Relevés 24 RSG/garderie (en début janvier)"));
        reportsPanel.Children.Add(ChkDasReminder = Check("ChkDasReminder",
            "Rappel mensuel remise DAS (le 10, avec calcul automatique)"));
        reportsPanel.Children.Add(ChkT4R1Reminder = Check("ChkT4R1Reminder",
            "Rappel annuel T4 + Relevé 1 (15 janvier, avant date limite 28 février)"));
        ChkCnesstReminder = Check("ChkCnesstReminder",
            "Rappel annuel CNESST (Déclaration des salaires, 15 février)");
        CnesstRateNum = Number("CnesstRateNum", 0m, 20m, 1.5m, 120);
        CnesstRateNum.Increment = 0.01m;
        reportsPanel.Children.Add(CreateCheckWithNumber(ChkCnesstReminder, "  Taux % :", CnesstRateNum));
        reportsPanel.Children.Add(ChkMonthlyPnl = Check("ChkMonthlyPnl",
            "Courriel mensuel de l'état des résultats (le 1er du mois, mois précédent)"));
        reportsPanel.Children.Add(ChkWeeklyAging = Check("ChkWeeklyAging",
            "Courriel hebdomadaire (lundi) du vieillissement clients avec actions recommandées"));
        reportsPanel.Children.Add(ChkDailyBriefing = Check("ChkDailyBriefing",
            "Résumé matinal quotidien (lun-ven) — résumé d'hier + alertes du jour"));
        reportsPanel.Children.Add(ChkWeeklyHealth = Check("ChkWeeklyHealth",
            "Courriel hebdomadaire (lundi) du score de santé entreprise (0-100) avec alertes et bons points"));
        reportsPanel.Children.Add(ChkMonthlyChurnRisk = Check("ChkMonthlyChurnRisk",
            "Courriel mensuel (1er du mois) listant les clients à risque de départ — dormants + impayés répétés"));

        var dormantGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        dormantGrid.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 0,
            Text = "Seuil dormant (jours sans facture) :",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(24, 0, 8, 0),
        });
        ChurnRiskDormantDaysNum = Number("ChurnRiskDormantDaysNum", 30m, 365m, 90m, 100);
        Grid.SetColumn(ChurnRiskDormantDaysNum, 1);
        dormantGrid.Children.Add(ChurnRiskDormantDaysNum);
        reportsPanel.Children.Add(dormantGrid);

        reportsPanel.Children.Add(ChkWeeklyAnomalyDigest = Check("ChkWeeklyAnomalyDigest",
            "Résumé hebdomadaire (lundi) des anomalies financières — paiements orphelins, montants aberrants, doublons"));

        var severityGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        severityGrid.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 0,
            Text = "Sévérité minimum à inclure :",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(24, 0, 8, 0),
        });
        AnomalyMinSeverityCombo = Named("AnomalyMinSeverityCombo", new ComboBox
        {
            [Grid.ColumnProperty] = 1,
            Width = 180,
            HorizontalAlignment = HorizontalAlignment.Left,
        });
        AnomalyMinSeverityCombo.Items.Add(new ComboBoxItem { Content = "🚨 Critique seulement" });
        AnomalyMinSeverityCombo.Items.Add(new ComboBoxItem { Content = "⚠\uFE0F Élevée et plus (défaut)" });
        AnomalyMinSeverityCombo.Items.Add(new ComboBoxItem { Content = "📌 Moyenne et plus (verbeux)" });
        AnomalyMinSeverityCombo.SelectedIndex = 1;
        severityGrid.Children.Add(AnomalyMinSeverityCombo);
        reportsPanel.Children.Add(severityGrid);
        businessPanel.Children.Add(reportsPanel);
        businessPanel.Children.Add(new Separator());

        var operationsPanel = new StackPanel { Spacing = 8 };
        operationsPanel.Children.Add(ChkDailyBackup = Check("ChkDailyBackup",
            "M'envoyer chaque matin le résultat de la sauvegarde automatique de la nuit"));
        operationsPanel.Children.Add(ChkRentPayments = Check("ChkRentPayments",
            "Générer les paiements de loyer mensuels manquants (le 1er du mois)"));
        operationsPanel.Children.Add(ChkCcqReport = Check("ChkCcqReport",
            "Calculer et envoyer le rapport CCQ mensuel avant le 15"));
        operationsPanel.Children.Add(ChkSecurityAudit = Check("ChkSecurityAudit",
            "Audit de sécurité (compte les jetons de portail client expirés)"));
        operationsPanel.Children.Add(ChkLowStock = Check("ChkLowStock",
            "Alerte par courriel pour les produits sous le seuil de réapprovisionnement"));

        ChkSubExpiry = Check("ChkSubExpiry", "Rappel d'expiration d'abonnement client");
        SubExpiryDaysNum = Number("SubExpiryDaysNum", 1m, 365m, 30m, 100);
        operationsPanel.Children.Add(CreateCheckWithNumber(ChkSubExpiry, "  jours avant :", SubExpiryDaysNum));

        ChkQuoteExpiry = Check("ChkQuoteExpiry", "Rappel d'expiration de soumission au client");
        QuoteExpiryDaysNum = Number("QuoteExpiryDaysNum", 1m, 60m, 3m, 100);
        operationsPanel.Children.Add(CreateCheckWithNumber(ChkQuoteExpiry, "  jours avant :", QuoteExpiryDaysNum));

        ChkVendorBillDue = Check("ChkVendorBillDue",
            "Rappel des factures fournisseurs à payer (groupé par échéance)");
        VendorBillReminderDaysNum = Number("VendorBillReminderDaysNum", 1m, 30m, 3m, 100);
        operationsPanel.Children.Add(CreateCheckWithNumber(ChkVendorBillDue, "  jours avant :", VendorBillReminderDaysNum));

        operationsPanel.Children.Add(ChkThankYouEmail = Check("ChkThankYouEmail",
            "Courriel automatique de remerciement au client à la réception de chaque paiement"));
        operationsPanel.Children.Add(ChkNotifyVendor = Check("ChkNotifyVendor",
            "Courriel de confirmation au fournisseur lors du paiement d'une de ses factures"));
        businessPanel.Children.Add(operationsPanel);
        businessPanel.Children.Add(new Separator());

        var scheduleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Thickness(0, 4, 0, 0),
        };
        scheduleGrid.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 0,
            [Grid.ColumnProperty] = 0,
            Text = "Heure d'exécution quotidienne :",
            FontSize = 13,
            Margin = new Thickness(0, 0, 12, 8),
            VerticalAlignment = VerticalAlignment.Center,
        });
        RunHourNum = Number("RunHourNum", 0m, 23m, 6m, 90);
        Grid.SetRow(RunHourNum, 0);
        Grid.SetColumn(RunHourNum, 1);
        scheduleGrid.Children.Add(RunHourNum);
        scheduleGrid.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 0,
            Text = "Courriel du comptable :",
            FontSize = 13,
            Margin = new Thickness(0, 0, 12, 4),
            VerticalAlignment = VerticalAlignment.Center,
        });
        scheduleGrid.Children.Add(AccountantEmailBox = Named("AccountantEmailBox", new TextBox
        {
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 1,
            Width = 320,
            HorizontalAlignment = HorizontalAlignment.Left,
            PlaceholderText = "comptable@exemple.com",
        }));
        businessPanel.Children.Add(scheduleGrid);
        body.Children.Add(CreateCard(businessPanel));

        // Automatisations IA.
        var aiPanel = new StackPanel { Spacing = 14 };
        aiPanel.Children.Add(CreateSectionHeader(
            "🧠 Automatisations IA (modèle local, vos données restent chez vous)",
            "Suggestions intelligentes via Ollama. Aucun coût récurrent — tout tourne sur ce poste."));
        var aiChecks = new StackPanel { Spacing = 8 };
        aiChecks.Children.Add(ChkAiCategorize = Check("ChkAiCategorize",
            "Suggérer un compte du grand livre pour les transactions bancaires non-rapprochées"));
        aiChecks.Children.Add(ChkAiMemos = Check("ChkAiMemos",
            "Réécrire les mémos proposés pour qu'ils soient plus clairs"));
        aiChecks.Children.Add(ChkAiAnomalies = Check("ChkAiAnomalies",
            "Expliquer les anomalies détectées en français"));
        aiChecks.Children.Add(ChkAiInvoiceDescs = Check("ChkAiInvoiceDescs",
            "Générer des descriptions de lignes de facture à partir de quelques points de forme"));
        aiChecks.Children.Add(ChkAiEmails = Check("ChkAiEmails",
            "Générer le sujet + corps des courriels (factures, relances, relevés de compte)"));
        aiChecks.Children.Add(ChkAiClassifyVendors = Check("ChkAiClassifyVendors",
            "Classifier les fournisseurs en catégorie de dépense"));
        aiChecks.Children.Add(ChkAiTagDocs = Check("ChkAiTagDocs",
            "Suggérer des tags pour les documents téléversés"));
        aiChecks.Children.Add(ChkAiOcr = Check("ChkAiOcr",
            "Améliorer la lecture des reçus numérisés (l'IA prend le relais quand la lecture automatique échoue)"));
        aiChecks.Children.Add(ChkAiSummarize = Check("ChkAiSummarize",
            "Résumer les longues conversations par courriel en 3-5 points"));
        aiPanel.Children.Add(aiChecks);
        body.Children.Add(CreateCard(aiPanel));

        // Boîtes courriel scannées.
        var emailScanPanel = new StackPanel { Spacing = 12 };
        var emailScanHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var emailScanTitle = CreateSectionHeader(
            "📧 Boîtes courriel scannées",
            "Configure les boîtes IMAP à scanner pour l'import automatique de factures fournisseurs (PDF en pièce jointe).");
        Grid.SetColumn(emailScanTitle, 0);
        emailScanHeader.Children.Add(emailScanTitle);
        var addEmailScanButton = new Button
        {
            [Grid.ColumnProperty] = 1,
            Content = "➕ Ajouter",
            Padding = new Thickness(12, 6),
        };
        addEmailScanButton.Click += OnAddEmailScan;
        addEmailScanButton.Classes.Add("primary");
        emailScanHeader.Children.Add(addEmailScanButton);
        emailScanPanel.Children.Add(emailScanHeader);
        emailScanPanel.Children.Add(EmailScanList = Named("EmailScanList", new ItemsControl()));
        emailScanPanel.Children.Add(NoScanAccountsText = Named("NoScanAccountsText", new TextBlock
        {
            Text = "Aucune boîte configurée. Ajoutez-en une pour activer l'import auto.",
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(0xFFA1AAB5),
            FontStyle = FontStyle.Italic,
            IsVisible = false,
        }));
        body.Children.Add(CreateCard(emailScanPanel));

        // Exécutions récentes.
        var statsPanel = new StackPanel { Spacing = 12 };
        var statsHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var statsTitle = CreateSectionHeader(
            "📋 Exécutions des 7 derniers jours",
            "Total des automatisations exécutées et items traités.");
        Grid.SetColumn(statsTitle, 0);
        statsHeader.Children.Add(statsTitle);
        var refreshStatsButton = new Button
        {
            [Grid.ColumnProperty] = 1,
            Content = "🔄",
            Padding = new Thickness(10, 6),
        };
        refreshStatsButton.Click += OnRefreshStats;
        statsHeader.Children.Add(refreshStatsButton);
        statsPanel.Children.Add(statsHeader);
        statsPanel.Children.Add(StatsSummary = Named("StatsSummary", new TextBlock
        {
            FontSize = 13,
            Foreground = BodyBrush,
        }));
        statsPanel.Children.Add(StatsList = Named("StatsList", new ItemsControl()));
        body.Children.Add(CreateCard(statsPanel));

        // Encadré d'aide.
        var helpPanel = new StackPanel { Spacing = 6 };
        helpPanel.Children.Add(new TextBlock
        {
            Text = "ℹ\uFE0F Comment ça marche",
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            Foreground = HeadingBrush,
        });
        helpPanel.Children.Add(new TextBlock
        {
            Text = "Les automatisations métier s'exécutent une fois par jour à l'heure configurée. Les automatisations IA s'exécutent à la demande quand vous interagissez avec l'application. Tout est désactivé par défaut — activez seulement ce dont vous avez besoin. Le bouton ▶ Exécuter permet de lancer immédiatement une automatisation sans attendre l'heure programmée.",
            FontSize = 12,
            Foreground = BodyBrush,
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 20,
        });
        body.Children.Add(new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFF0F8FF),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            BorderBrush = new ImmutableSolidColorBrush(0xFF5DADE2),
            BorderThickness = new Thickness(1),
            Child = helpPanel,
        });

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }

    /// <summary>
    /// Looks the key up in the running application's resources for the current theme variant. The
    /// value is applied only if it exists and is an `IBrush`. When there is no application or no
    /// matching brush, the property keeps whatever value it already had.
    /// </summary>
    private static void ApplyAppBrush(AvaloniaObject target, StyledProperty<IBrush?> property, string key)
    {
        if (Application.Current is { } app
            && app.TryGetResource(key, app.ActualThemeVariant, out var value)
            && value is IBrush brush)
        {
            target.SetValue(property, brush);
        }
    }

    /// <summary>
    /// Wraps content in a white, rounded, one-pixel border. The border colour comes from the
    /// "BorderBrush" theme resource, so it stays unset when that resource is missing.
    /// </summary>
    private static Border CreateCard(Control content)
    {
        var card = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(20, 16),
            BorderThickness = new Thickness(1),
            Child = content,
        };
        ApplyAppBrush(card, Border.BorderBrushProperty, "BorderBrush");
        return card;
    }

    /// <summary>
    /// Returns a two-line block of a bold title over a wrapping muted description. Callers that
    /// place it in a grid set its column themselves.
    /// </summary>
    private static StackPanel CreateSectionHeader(string title, string description)
    {
        var header = new StackPanel();
        header.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 15,
            FontWeight = FontWeight.Bold,
            Foreground = HeadingBrush,
        });
        header.Children.Add(new TextBlock
        {
            Text = description,
            FontSize = 12,
            Foreground = MutedBrush,
            TextWrapping = TextWrapping.Wrap,
        });
        return header;
    }

    /// <summary>
    /// Lays out the row as checkbox in column 0, an empty star column, the label in column 2 and
    /// the number in the last star column. The two star columns share the leftover width equally,
    /// which pushes the label and number toward the middle. The check and the number are added here
    /// as children, so they must not already sit in another panel.
    /// </summary>
    private static Grid CreateCheckWithNumber(CheckBox check, string label, NumericUpDown number)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,*") };
        Grid.SetColumn(check, 0);
        grid.Children.Add(check);
        grid.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 2,
            Text = label,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(14, 0, 8, 0),
            Foreground = MutedBrush,
        });
        Grid.SetColumn(number, 3);
        grid.Children.Add(number);
        return grid;
    }

    /// <summary>
    /// Reloads the whole view through `ReloadAsync`, exactly like the header's refresh button.
    /// </summary>
    private async void OnRefreshStats(object? sender, RoutedEventArgs e)
        => await ReloadAsync();

    /// <summary>
    /// Action unique « Démarrage rapide ». Charge la config courante
    /// et la présente dans un dialog modal ; un clic sur « Activer les
    /// recommandés » coche les 8 automatisations cœur ET déclenche
    /// une sauvegarde immédiate.
    /// </summary>
    private async void OnQuickStart(object? sender, RoutedEventArgs e)
    {
        // 1) Charger l'état actuel depuis le serveur.
        AutomationConfigDto current;
        // Any load failure is swallowed and replaced with a default DTO, so the dialog still
        // opens. In that case, every setting kept "from the current config" below takes the DTO's
        // defaults.
        try
        {
            current = await _api.GetAutomationConfigAsync();
        }
        catch
        {
            // En cas d'échec du chargement, fallback sur les
            // valeurs par défaut afin que le wizard puisse quand
            // même s'afficher.
            current = new AutomationConfigDto();
        }

        // The dialog is seeded with the fetched or default config so its fields start from those
        // values.
        var dialog = new CyreNex.Client.App.Views.QuickStartDialog(current);

        // 2) Afficher le dialog en modal sur la fenêtre parente.
        var owner = TopLevel.GetTopLevel(this) as Window;
        // With no owning `Window`, for example when the view is not attached to one, the dialog is
        // never shown. Its `Result` is still read below as it stands.
        if (owner is not null)
        {
            await dialog.ShowDialog(owner);
        }

        // 3) Lire le résultat. None = user a cliqué Annuler.
        var result = dialog.Result;
        // Cancelling leaves the server untouched and skips the reload.
        if (result == CyreNex.Client.App.Views.QuickStartResult.None)
        {
            return;
        }
        // Only `ApplyCore` proceeds; any other result returns before anything is written.
        if (result != CyreNex.Client.App.Views.QuickStartResult.ApplyCore)
        {
            // L'enum a peut-être évolué côté wizard — on n'écrit
            // pas en silence sur un cas non traité.
            return;
        }

        // 4) Construire la nouvelle config : jobs cœur cochés, champs
        //    du wizard repris, jobs périodiques repris de la config
        //    courante.
        var merged = new AutomationConfigDto
        {
            RecurringInvoicesEnabled = true,
            SendDraftInvoicesEnabled = true,
            InvoiceRemindersEnabled = true,
            MonthlyStatementsEnabled = true,
            AutoCreateClientPortalTokenEnabled = true,
            VendorRecurringEnabled = true,
            ImportVendorBillsFromEmailEnabled = true,
            DailyOperationalBriefingEnabled = true,
            // Recopier tout ce que le wizard connaît.
            SubscriptionExpiryWarningEnabled = dialog.SubscriptionExpiryEnabled,
            SubscriptionExpiryWarningDays = dialog.SubscriptionExpiryDays,
            QuoteExpiryWarningEnabled = dialog.QuoteExpiryEnabled,
            QuoteExpiryWarningDays = dialog.QuoteExpiryDays,
            QuebecCnesstReminderEnabled = dialog.CnesstEnabled,
            QuebecCnesstRatePercent = dialog.CnesstRatePercent,
            ExpenseReceiptOcrEnabled = dialog.OcrEnabled,
            ForecastDigestEnabled = dialog.ForecastDigestEnabled,
            // Périodiques : valeur courante préservée
            // (pas exposées au wizard, l'utilisateur les ajuste
            // après via le reste de la page).
            CashFlowForecastEnabled = current.CashFlowForecastEnabled,
            CreditUtilizationAlertEnabled = current.CreditUtilizationAlertEnabled,
            MonthlyCreditHealthReportEnabled = current.MonthlyCreditHealthReportEnabled,
            ChurnRiskBriefEnabled = current.ChurnRiskBriefEnabled,
            WeeklyCashFlowDigestEnabled = current.WeeklyCashFlowDigestEnabled,
            QuarterlyGstHstReminderEnabled = current.QuarterlyGstHstReminderEnabled,
            WeeklyJobCostingDigestEnabled = current.WeeklyJobCostingDigestEnabled,
            DailySecurityAuditEnabled = current.DailySecurityAuditEnabled,
            LowStockAlertEnabled = current.LowStockAlertEnabled,
            ChurnRiskDormantDays = current.ChurnRiskDormantDays,
            RunHourLocal = dialog.RunHourLocal,
            AccountantEmail = dialog.AccountantEmail,
            MinAutoMatchScore = dialog.MinAutoMatchScore,
            DailyAiBudgetUsd = dialog.DailyAiBudgetUsd,
            // Autres réglages hors wizard : valeur courante préservée.
            AiCategorizeEnabled = current.AiCategorizeEnabled,
            AiPolishMemoEnabled = current.AiPolishMemoEnabled,
            AiExplainAnomaliesEnabled = current.AiExplainAnomaliesEnabled,
            AiInvoiceDescriptionsEnabled = current.AiInvoiceDescriptionsEnabled,
            AiCustomerEmailsEnabled = current.AiCustomerEmailsEnabled,
            PreferredModel = current.PreferredModel,
            DailyRequestLimit = current.DailyRequestLimit,
            AnomalyDigestMinSeverity = current.AnomalyDigestMinSeverity,
            AiClassifyVendorExpenseEnabled = current.AiClassifyVendorExpenseEnabled,
            AiTagSuggestForDocumentEnabled = current.AiTagSuggestForDocumentEnabled,
            AiSuggestOnEmailRejectionEnabled = current.AiSuggestOnEmailRejectionEnabled,
            AiSummarizeEmailThreadEnabled = current.AiSummarizeEmailThreadEnabled,
            BankAutoMatchEnabled = current.BankAutoMatchEnabled,
            BackupDailyNotifyEnabled = current.BackupDailyNotifyEnabled,
            RentAutoEnabled = current.RentAutoEnabled,
            QuebecCcqEnabled = current.QuebecCcqEnabled,
            QuebecQuarterlyTaxReportEnabled = current.QuebecQuarterlyTaxReportEnabled,
            QuebecAnnualTaxReportEnabled = current.QuebecAnnualTaxReportEnabled,
            QuebecT4aSummaryEnabled = current.QuebecT4aSummaryEnabled,
            QuebecT5018ConstructionEnabled = current.QuebecT5018ConstructionEnabled,
            QuebecReleve24RsgEnabled = current.QuebecReleve24RsgEnabled,
            QuebecDasReminderEnabled = current.QuebecDasReminderEnabled,
            QuebecT4R1ReminderEnabled = current.QuebecT4R1ReminderEnabled,
            MonthlyProfitAndLossReportEnabled = current.MonthlyProfitAndLossReportEnabled,
            WeeklyArAgingDigestEnabled = current.WeeklyArAgingDigestEnabled,
            SecurityAuditEnabled = current.SecurityAuditEnabled,
            VendorBillDueReminderEnabled = current.VendorBillDueReminderEnabled,
            VendorBillReminderDaysBeforeDue = current.VendorBillReminderDaysBeforeDue,
            PaymentThankYouEmailEnabled = current.PaymentThankYouEmailEnabled,
            PaymentNotifyVendorEnabled = current.PaymentNotifyVendorEnabled,
            WeeklyBusinessHealthScoreEnabled = current.WeeklyBusinessHealthScoreEnabled,
            MonthlyChurnRiskBriefEnabled = current.MonthlyChurnRiskBriefEnabled,
            WeeklyAnomalyDigestEnabled = current.WeeklyAnomalyDigestEnabled,
            BankBalanceReportEnabled = current.BankBalanceReportEnabled,
        };
        // Flags are copied entry by entry into the dictionary that `merged` already owns. Keys
        // present in `current` take its values, and keys only `merged` starts with keep their
        // defaults.
        foreach (var kv in current.MismatchDetectionEnabled)
        {
            merged.MismatchDetectionEnabled[kv.Key] = kv.Value;
        }

        try
        {
            // A failed write is swallowed without a message; the user can retry through Save.
            await _api.UpdateAutomationConfigAsync(merged);
        }
        catch
        {
            // Échec d'écriture : pas grave, on ne s'interrompt pas
            // avec un dialog modal. L'usager peut toujours ré-essayer
            // via Enregistrer.
        }

        // Reload runs whether or not the update succeeded, so the screen ends up reflecting what
        // `ReloadAsync` fetches rather than what was just sent.
        await ReloadAsync();
    }

    /// <summary>
    /// Appends a placeholder account, with an example host, port 993 with SSL, the INBOX folder, a
    /// 7-day lookback and 25 messages per run, then re-renders the list. No API call is made here.
    /// </summary>
    private void OnAddEmailScan(object? sender, RoutedEventArgs e)
    {
        _scanAccounts.Add(new EmailScanAccountDto
        {
            AccountLabel = "Nouveau compte",
            ImapHost = "imap.example.com",
            ImapPort = 993,
            UseSsl = true,
            Username = "user@example.com",
            MailboxFolder = "INBOX",
            LookbackDays = 7,
            MaxMessagesPerRun = 25,
            IsActive = true,
        });
        RenderEmailScanList();
    }

    /// <summary>
    /// Same full reload as the stats refresh button.
    /// </summary>
    private async void OnRefresh(object? sender, RoutedEventArgs e)
        => await ReloadAsync();

    private async void OnRunJob(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The job to run travels on the button's `Tag`; a sender that is not a button, or a tag
        // that is not an `AutomationJobInfoDto`, is ignored.
        if (sender is not Avalonia.Controls.Button btn) return;
        if (btn.Tag is not AutomationJobInfoDto job) return;

        // The original content is kept so it can be handed to `HideAfterTimeoutAsync` on both
        // success and failure.
        var previous = btn.Content;
        // The button is disabled and shows an hourglass while the call is in flight, which blocks
        // a second click on the same button.
        btn.IsEnabled = false;
        btn.Content = "⏳…";
        try
        {
            // `force: true` is sent with the job name on every click from this button.
            var replay = await _api.RunAutomationJobNowAsync(job.Name, force: true);
            // The server-reported duration is shown on the button, for example "✓ 1234 ms" for a
            // replay with `DurationMs` of 1234.
            btn.Content = "✓ " + replay.DurationMs + " ms";
            // Discarded rather than awaited, so the reload below starts without waiting on that
            // task.
            _ = HideAfterTimeoutAsync(btn, previous);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            btn.Content = "❌";
            _ = HideAfterTimeoutAsync(btn, previous);
            // The failure is logged under a label holding the job name; only the ❌ on the button
            // tells the user.
            CrashGuard.Log($"Run job {job.Name}", ex);
        }
    }

    /// <summary>
    /// Copies every form control into a fresh DTO and sends it. A checkbox counts only when
    /// `IsChecked` is exactly true, so null or indeterminate means false. Each numeric read falls
    /// back to the same default `InitializeComponent` uses: 200, 0.85, 1.5, 30, 3, 90 and 6.
    /// Decimal-to-int casts truncate toward zero, so 6.9 becomes hour 6. Any exception ends up as
    /// text in the health badge rather than a dialog.
    /// </summary>
    private async void OnSave(object? sender, RoutedEventArgs e)
    {
        try
        {
            // These three are fetched by registered name rather than through their fields. A null
            // control or a null value falls back to 0.85, hour 6 or an empty email.
            var minScoreText = this.FindControl<NumericUpDown>("MinScoreNum")?.Value ?? 0.85m;
            var runHourText = this.FindControl<NumericUpDown>("RunHourNum")?.Value ?? 6m;
            var accountantText = this.FindControl<TextBox>("AccountantEmailBox")?.Text ?? string.Empty;

            // A model item that is not a string becomes null. The severity index maps 0 to
            // "critical" and 2 to "medium"; any other index, including 1 and -1, gives "high". A
            // blank accountant email is sent as null, otherwise it is trimmed.
            var dto = new AutomationConfigDto
            {
                RecurringInvoicesEnabled = ChkRecurringInvoices?.IsChecked == true,
                SendDraftInvoicesEnabled = ChkSendDrafts?.IsChecked == true,
                InvoiceRemindersEnabled = ChkInvoiceReminders?.IsChecked == true,
                MonthlyStatementsEnabled = ChkMonthlyStatements?.IsChecked == true,
                AiCategorizeEnabled = ChkAiCategorize?.IsChecked == true,
                AiPolishMemoEnabled = ChkAiMemos?.IsChecked == true,
                AiExplainAnomaliesEnabled = ChkAiAnomalies?.IsChecked == true,
                AiInvoiceDescriptionsEnabled = ChkAiInvoiceDescs?.IsChecked == true,
                AiCustomerEmailsEnabled = ChkAiEmails?.IsChecked == true,
                PreferredModel = ModelCombo?.SelectedItem as string,
                DailyRequestLimit = (int)(DailyLimitNum?.Value ?? 200m),
                AnomalyDigestMinSeverity = AnomalyMinSeverityCombo?.SelectedIndex switch { 0 => "critical", 2 => "medium", _ => "high" },
                BankAutoMatchEnabled = ChkAutoBankMatch?.IsChecked == true,
                MinAutoMatchScore = (double)minScoreText,
                BackupDailyNotifyEnabled = ChkDailyBackup?.IsChecked == true,

                VendorRecurringEnabled = ChkRecurringVendorBills?.IsChecked == true,
                ImportVendorBillsFromEmailEnabled = ChkImportVendorBills?.IsChecked == true,
                RentAutoEnabled = ChkRentPayments?.IsChecked == true,
                QuebecCcqEnabled = ChkCcqReport?.IsChecked == true,
                QuebecQuarterlyTaxReportEnabled = ChkQuarterlyTax?.IsChecked == true,
                QuebecAnnualTaxReportEnabled = ChkAnnualTax?.IsChecked == true,
                QuebecT4aSummaryEnabled = ChkT4ASummary?.IsChecked == true,
                QuebecT5018ConstructionEnabled = ChkT5018?.IsChecked == true,
                QuebecReleve24RsgEnabled = ChkReleve24?.IsChecked == true,
                QuebecDasReminderEnabled = ChkDasReminder?.IsChecked == true,
                QuebecT4R1ReminderEnabled = ChkT4R1Reminder?.IsChecked == true,
                QuebecCnesstReminderEnabled = ChkCnesstReminder?.IsChecked == true,
                QuebecCnesstRatePercent = (double)(this.FindControl<NumericUpDown>("CnesstRateNum")?.Value ?? 1.5m),
                AiClassifyVendorExpenseEnabled = ChkAiClassifyVendors?.IsChecked == true,
                AiTagSuggestForDocumentEnabled = ChkAiTagDocs?.IsChecked == true,
                MonthlyProfitAndLossReportEnabled = ChkMonthlyPnl?.IsChecked == true,
                WeeklyArAgingDigestEnabled = ChkWeeklyAging?.IsChecked == true,
                SecurityAuditEnabled = ChkSecurityAudit?.IsChecked == true,
                LowStockAlertEnabled = ChkLowStock?.IsChecked == true,
                SubscriptionExpiryWarningEnabled = ChkSubExpiry?.IsChecked == true,
                SubscriptionExpiryWarningDays = (int)(this.FindControl<NumericUpDown>("SubExpiryDaysNum")?.Value ?? 30),
                QuoteExpiryWarningEnabled = ChkQuoteExpiry?.IsChecked == true,
                QuoteExpiryWarningDays = (int)(this.FindControl<NumericUpDown>("QuoteExpiryDaysNum")?.Value ?? 3),
                AiSuggestOnEmailRejectionEnabled = ChkAiOcr?.IsChecked == true,
                AiSummarizeEmailThreadEnabled = ChkAiSummarize?.IsChecked == true,

                VendorBillDueReminderEnabled = ChkVendorBillDue?.IsChecked == true,
                VendorBillReminderDaysBeforeDue = (int)(this.FindControl<NumericUpDown>("VendorBillReminderDaysNum")?.Value ?? 3),
                PaymentThankYouEmailEnabled = ChkThankYouEmail?.IsChecked == true,
                PaymentNotifyVendorEnabled = ChkNotifyVendor?.IsChecked == true,

                // Briefing quotidien + résumé de santé
                DailyOperationalBriefingEnabled = ChkDailyBriefing?.IsChecked == true,
                WeeklyBusinessHealthScoreEnabled = ChkWeeklyHealth?.IsChecked == true,
                MonthlyChurnRiskBriefEnabled = ChkMonthlyChurnRisk?.IsChecked == true,
                ChurnRiskDormantDays = (int)(this.FindControl<NumericUpDown>("ChurnRiskDormantDaysNum")?.Value ?? 90),

                // Anomaly digest + cashflow forecast hebdo + portail jeton
                WeeklyAnomalyDigestEnabled = ChkWeeklyAnomalyDigest?.IsChecked == true,
                CashFlowForecastEnabled = ChkCashFlowForecast?.IsChecked == true,
                AutoCreateClientPortalTokenEnabled = ChkPortalToken?.IsChecked == true,
                // « Rapport de solde » n'a pas de contrôle dans ce
                // formulaire ; plutôt que le forcer à false, on reprend
                // la valeur de la config serveur dans _cfg.
                BankBalanceReportEnabled = _cfg.BankBalanceReportEnabled,
                RunHourLocal = (int)runHourText,
                AccountantEmail = string.IsNullOrWhiteSpace(accountantText) ? null : accountantText.Trim(),
            };

            // Each mismatch checkbox writes its flag under the code held in its `Tag`.
            foreach (var c in _mismatchCheckBoxes)
            {
                var code = c.Tag as string;
                // Checkboxes without a string code are skipped. If two share a code, the later one
                // in the list wins.
                if (string.IsNullOrEmpty(code)) continue;
                dto.MismatchDetectionEnabled[code] = c.IsChecked == true;
            }

            // The config the server returns, not the DTO just built, is what goes into
            // `AutomationConfigCache`, and the view is reloaded afterwards.
            var updated = await _api.UpdateAutomationConfigAsync(dto);
            CyreNex.Client.App.Services.AutomationConfigCache.Set(updated);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            // The error message replaces the health badge text. If the badge cannot be found, the
            // failure is dropped silently.
            var health = this.FindControl<TextBlock>("HealthText");
            if (health is not null) health.Text = "Erreur enregistrement : " + ex.Message;
        }
    }
}
