/*
 * Dialog seeded from an AutomationConfigDto: each reminder, OCR, digest and scheduling setting
 * gets a check box, number box or text box holding its current value. After the window closes, the
 * caller reads the edited values through the public properties. Result becomes ApplyCore only when
 * « Activer les recommandés » is clicked; Annuler or closing the window leaves it at None. Nothing
 * is saved here, so acting on Result and the values is up to the caller.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Shared.Dtos.Automations;

namespace CyreNex.Client.App.Views;

/// <summary>Choix fait dans le démarrage rapide.</summary>
public enum QuickStartResult
{
    /// <summary>
    /// Value when the window is closed any way other than the activate button.
    /// </summary>
    None,
    ApplyCore,
}

/// <summary>
/// Démarrage rapide du centre d'automatisation : présente les 8 automatisations cœur et les réglages du
/// démarrage, partis de la config courante. « Activer les recommandés » rend ApplyCore ; fermer ou Annuler rend None.
/// </summary>
public sealed class QuickStartDialog : Window
{
    private readonly CheckBox _abonnements, _soumissions, _cnesst, _ocr, _previsions;
    private readonly NumericUpDown _joursAbonnements, _joursSoumissions, _tauxCnesst, _heure, _score, _budget;
    private readonly TextBox _comptable;

    public QuickStartResult Result { get; private set; } = QuickStartResult.None;

    public bool SubscriptionExpiryEnabled => _abonnements.IsChecked == true;
    /// <summary>
    /// A number box's Value is null when the user clears it, so each getter falls back to a fixed
    /// value. The fallbacks are 30 days here, 3 days for quotes, a 1.5 % rate, hour 6, a score of
    /// 0.85 and a budget of 0.
    /// </summary>
    public int SubscriptionExpiryDays => (int)(_joursAbonnements.Value ?? 30);
    public bool QuoteExpiryEnabled => _soumissions.IsChecked == true;
    public int QuoteExpiryDays => (int)(_joursSoumissions.Value ?? 3);
    public bool CnesstEnabled => _cnesst.IsChecked == true;
    public double CnesstRatePercent => (double)(_tauxCnesst.Value ?? 1.5m);
    public bool OcrEnabled => _ocr.IsChecked == true;
    public bool ForecastDigestEnabled => _previsions.IsChecked == true;
    public int RunHourLocal => (int)(_heure.Value ?? 6);
    /// <summary>
    /// Blank or whitespace-only text gives null; any other text is returned trimmed.
    /// </summary>
    public string? AccountantEmail => string.IsNullOrWhiteSpace(_comptable.Text) ? null : _comptable.Text.Trim();
    public double MinAutoMatchScore => (double)(_score.Value ?? 0.85m);
    public decimal DailyAiBudgetUsd => _budget.Value ?? 0m;

    public QuickStartDialog(AutomationConfigDto courant)
    {
        Title = "🚀 Démarrage rapide";
        Width = 560;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // Builds a 130 px number box with the given range and starting value; the step is 1 unless
        // another is given.
        NumericUpDown Nombre(decimal min, decimal max, decimal valeur, decimal pas = 1m) =>
            new() { Minimum = min, Maximum = max, Value = valeur, Increment = pas, Width = 130 };
        Control Ligne(Control gauche, Control droite) => new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 10, Children = { gauche, droite },
        };

        _abonnements = new CheckBox { Content = "Rappel d'expiration d'abonnement — jours avant :", IsChecked = courant.SubscriptionExpiryWarningEnabled };
        // Allowed ranges: 1 to 365 days for subscriptions and 1 to 60 for quotes.
        _joursAbonnements = Nombre(1, 365, courant.SubscriptionExpiryWarningDays);
        _soumissions = new CheckBox { Content = "Rappel d'expiration de soumission — jours avant :", IsChecked = courant.QuoteExpiryWarningEnabled };
        _joursSoumissions = Nombre(1, 60, courant.QuoteExpiryWarningDays);
        _cnesst = new CheckBox { Content = "Rappel annuel CNESST — taux % :", IsChecked = courant.QuebecCnesstReminderEnabled };
        // The stored double rate becomes a decimal box, with a range of 0 to 20 and a 0.01 step
        // for hundredths of a percent.
        _tauxCnesst = Nombre(0, 20, (decimal)courant.QuebecCnesstRatePercent, 0.01m);
        _ocr = new CheckBox { Content = "Lecture des reçus de dépenses (OCR)", IsChecked = courant.ExpenseReceiptOcrEnabled };
        _previsions = new CheckBox { Content = "Résumé des prévisions de trésorerie", IsChecked = courant.ForecastDigestEnabled };
        // The run hour uses a 0 to 23 range, one value per hour of the day.
        _heure = Nombre(0, 23, courant.RunHourLocal);
        _comptable = new TextBox { Text = courant.AccountantEmail, PlaceholderText = "comptable@exemple.com", Width = 280 };
        // The score runs from 0.5 to 1 in 0.05 steps, and the daily budget from 0 to 1000.
        _score = Nombre(0.5m, 1m, (decimal)courant.MinAutoMatchScore, 0.05m);
        _budget = Nombre(0, 1000, courant.DailyAiBudgetUsd);

        var annuler = new Button { Content = "Annuler" };
        // Annuler only closes, leaving Result at None, although the properties still return
        // whatever was edited.
        annuler.Click += (_, _) => Close();
        var activer = new Button { Name = "ActiverRecommandes", Content = "Activer les recommandés" };
        activer.Classes.Add("primary");
        // Result is set before Close so the caller sees it as soon as its ShowDialog await
        // resumes.
        activer.Click += (_, _) => { Result = QuickStartResult.ApplyCore; Close(); };

        Content = new StackPanel
        {
            Margin = new Thickness(20),
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    // The eight automations named here have no control in this dialog; only the
                    // settings below are shown.
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    Text = "« Activer les recommandés » coche les 8 automatisations cœur (factures récurrentes, envoi des brouillons, relances, relevés mensuels, lien de portail des nouveaux clients, factures fournisseurs récurrentes, import des factures fournisseurs par courriel, résumé matinal) et enregistre aussitôt les réglages ci-dessous.",
                },
                Ligne(_abonnements, _joursAbonnements),
                Ligne(_soumissions, _joursSoumissions),
                Ligne(_cnesst, _tauxCnesst),
                _ocr,
                _previsions,
                Ligne(new TextBlock { Text = "Heure d'exécution quotidienne :", VerticalAlignment = VerticalAlignment.Center }, _heure),
                Ligne(new TextBlock { Text = "Courriel du comptable :", VerticalAlignment = VerticalAlignment.Center }, _comptable),
                Ligne(new TextBlock { Text = "Seuil de l'auto-match bancaire :", VerticalAlignment = VerticalAlignment.Center }, _score),
                Ligne(new TextBlock { Text = "Budget IA quotidien ($ US) :", VerticalAlignment = VerticalAlignment.Center }, _budget),
                new StackPanel
                {
                    Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right,
                    Children = { annuler, activer },
                },
            },
        };
    }
}
