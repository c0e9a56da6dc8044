/*
 * A window for setting up or viewing a payment plan in one of three ways: by splitting an issued
 * invoice's unpaid balance into installments, by billing an accepted quote's subtotal in
 * milestones, or by opening an existing plan by id. Each real constructor records the mode, the
 * source id, the amount to split and any blocking message, then calls Init, which fills the
 * headers and starts LoadAsync. LoadAsync fetches the plan, and Afficher decides whether to show
 * that plan, the creation form or an empty message. The form's rows are built in code from
 * templates, and any edit recomputes a running total against _base. Every handler that calls the
 * API runs through Garde, then stores the returned plan in _plan and redraws.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Converters;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Client.App.Views.Modules;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Plan de paiement : mode « jalons » (soumission acceptée — chaque
/// jalon génère une facture d'acompte en brouillon) ou « échéancier » (on divise une
/// facture émise existante avec relances automatiques).
/// </summary>
public partial class PaymentPlanDialog : Window
{
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Read once at construction; it decides whether the creation form and the plan actions are
    /// shown.
    /// </summary>
    private readonly bool _admin = ExpenseUi.EstAdmin();
    private readonly PaymentPlanMode _mode;
    /// <summary>
    /// Each constructor sets at most one of these, so list and create calls carry only the id that
    /// matches the mode.
    /// </summary>
    private readonly Guid? _quoteId, _invoiceId, _planId;
    private readonly string _titre, _sousTitre;
    /// <summary>
    /// Amount that the rows are measured against: the invoice's unpaid total including taxes, or
    /// the quote subtotal before taxes. It stays zero when the window is opened by plan id, which
    /// turns off the total check.
    /// </summary>
    private readonly decimal _base;
    /// <summary>
    /// When set, the form stays hidden and this text is shown in its place.
    /// </summary>
    private readonly string? _blocage;

    private PlanDto? _plan;
    /// <summary>
    /// Kept in the same order as RowsPanel's children. Order matters because a Balance row takes
    /// whatever the rows above it have left.
    /// </summary>
    private readonly List<Ligne> _lignes = new();
    /// <summary>
    /// Set while a Garde action is running, so a second click during an await is ignored.
    /// </summary>
    private bool _occupe;

    /// <summary>
    /// Template: a display name and milestone tuples whose last field is a day offset from today.
    /// ToString supplies the text shown in TemplateCombo.
    /// </summary>
    private sealed record Modele(
        string Nom, (string Label, InstallmentKind Kind, decimal? Valeur, int Jours)[] Jalons)
    {
        public override string ToString() => Nom;
    }

    /// <summary>
    /// The first entry is the default applied to a new form. With the three-payment template on
    /// 1000.00, the rows give 333.30 and 333.30, and the balance row picks up 333.40.
    /// </summary>
    private static readonly Modele[] Modeles =
    {
        // Les modèles usuels calculent sur le TOTAL TTC du document (l'acompte d'une
        // facture inclut sa TPS/TVQ) : 30 %, 50 %… sont les pourcentages que le client
        // connaît. Sur une soumission (avant taxes), le calcul suit les mêmes règles.
        new("Dépôt 30 % + solde", new[] { J("Dépôt à la commande", InstallmentKind.Percent, 30m, 0),
            J("Solde", InstallmentKind.Balance, null, 30) }),
        new("50 % / 50 %", new[] { J("Acompte 50 %", InstallmentKind.Percent, 50m, 0),
            J("Solde 50 %", InstallmentKind.Balance, null, 30) }),
        new("Dépôt 30 %, mi-parcours 40 %, solde", new[] { J("Dépôt à la commande", InstallmentKind.Percent, 30m, 0),
            J("Mi-parcours", InstallmentKind.Percent, 40m, 30),
            J("Solde à la livraison", InstallmentKind.Balance, null, 60) }),
        new("Trois versements égaux (30 jours)", new[] { J("Versement 1", InstallmentKind.Percent, 33.33m, 0),
            J("Versement 2", InstallmentKind.Percent, 33.33m, 30),
            J("Versement 3", InstallmentKind.Balance, null, 60) }),
        new("Quatre versements égaux (30 jours)", new[] { J("Versement 1", InstallmentKind.Percent, 25m, 0),
            J("Versement 2", InstallmentKind.Percent, 25m, 30),
            J("Versement 3", InstallmentKind.Percent, 25m, 60),
            J("Versement 4", InstallmentKind.Balance, null, 90) }),
        new("Personnalisé", new[] { J("Jalon 1", InstallmentKind.Balance, null, 0) }),
    };

    /// <summary>
    /// Shorthand that builds one template milestone tuple so the table above stays compact.
    /// </summary>
    private static (string Label, InstallmentKind Kind, decimal? Valeur, int Jours) J(
        string label, InstallmentKind kind, decimal? valeur, int jours) => (label, kind, valeur, jours);

    /// <summary>Pour le chargeur XAML (concepteur) : aucun document, rien n'est lu.</summary>
    public PaymentPlanDialog()
    {
        // Used by the designer only: Init is never called, so nothing loads.
        InitializeComponent();
        _titre = _sousTitre = "";
    }

    /// <summary>Facture émise → divise en échéancier (relances automatiques).</summary>
    public PaymentPlanDialog(Invoice facture)
    {
        InitializeComponent();
        _mode = PaymentPlanMode.InvoiceInstallments;
        _invoiceId = facture.Id;
        // Worked example: total 1150.00 with 400.00 paid gives 750.00. An overpaid invoice is
        // clamped to 0, which then triggers the blocking message below.
        _base = Math.Max(0m, facture.Total - facture.AmountPaid);
        _titre = $"Échéancier — Facture {facture.Number}";
        _sousTitre = $"Solde à fractionner : {_base:C2} (taxes comprises). Les paiements reçus s'imputent dans l'ordre des échéances ; le client reçoit un rappel avant chaque échéance et un avis si elle est dépassée.";
        // Draft is tested first so it gets its own message; Paid, Cancelled or a zero balance
        // share the second message.
        if (facture.Status == InvoiceStatus.Draft)
            _blocage = "Finalisez la facture (statut « Envoyée ») avant d'y poser un échéancier.";
        else if (facture.Status is InvoiceStatus.Paid or InvoiceStatus.Cancelled || _base <= 0m)
            _blocage = "Cette facture n'a plus de solde à fractionner.";
        // Called last because Init uses the title, subtitle and mode set above.
        Init();
    }

    /// <summary>Soumission acceptée → facturation par jalons.</summary>
    public PaymentPlanDialog(Quote soumission)
    {
        InitializeComponent();
        _mode = PaymentPlanMode.ProgressiveBilling;
        _quoteId = soumission.Id;
        // Milestones split the amount before taxes; each milestone invoice adds its own taxes.
        _base = soumission.Subtotal;
        _titre = $"Facturation par jalons — Soumission {soumission.Number}";
        _sousTitre = $"Sous-total à répartir : {_base:C2} (avant taxes). Chaque jalon génère une facture en brouillon dont les lignes et les taxes suivent la soumission ; rien n'est envoyé au client sans votre geste.";
        // Converted is tested before the general not-accepted case so that it gets its specific
        // message.
        if (soumission.Status == QuoteStatus.ConvertedToInvoice)
            _blocage = "Cette soumission est déjà convertie en facture.";
        else if (soumission.Status != QuoteStatus.Accepted)
            _blocage = "Seule une soumission acceptée se facture par jalons : passez d'abord son statut à « Acceptée ».";
        Init();
    }

    /// <summary>Consultation d'un plan existant.</summary>
    public PaymentPlanDialog(Guid planId, string titre)
    {
        // No mode, source id or base is set here, so the form never shows and the total check
        // stays empty.
        InitializeComponent();
        _planId = planId;
        _titre = titre;
        _sousTitre = "";
        Init();
    }

    private void Init()
    {
        Title = _titre;
        TitleText.Text = _titre;
        SubtitleText.Text = _sousTitre;
        TemplateCombo.ItemsSource = Modeles;
        TemplateCombo.SelectedIndex = 0;
        // The date column is the billing date in milestone mode and the due date for installments.
        DateHeader.Text = _mode == PaymentPlanMode.ProgressiveBilling
            ? "DATE DE FACTURATION" : "ÉCHÉANCE";
        // The auto-invoice option applies only to milestone plans.
        AutoCheck.IsVisible = _mode == PaymentPlanMode.ProgressiveBilling;
        // Not awaited: the window appears at once and fills in when the fetch completes. LoadAsync
        // catches its own errors.
        LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // With a plan id, that plan is fetched directly. Otherwise the first active plan for
            // the quote or invoice is used, so an existing plan is shown rather than a second one
            // being offered.
            _plan = _planId is { } pid
                ? await _api.GetPaymentPlanAsync(pid)
                : (await _api.ListPaymentPlansAsync(_quoteId, _invoiceId, PaymentPlanStatus.Active)).FirstOrDefault();
            Afficher();
        }
        catch (Exception ex) { StatusText.Text = "Erreur : " + ex.Message; }
    }

    private void Afficher()
    {
        var p = _plan;
        ExistingBorder.IsVisible = p is not null;
        SummaryGrid.IsVisible = p is not null;
        // The form needs all of these: no plan yet, an admin user, no blocking message, and not
        // opened by plan id.
        FormBorder.IsVisible = p is null && _admin && _blocage is null && _planId is null;
        // This is the exact complement of the form condition when no plan exists, so one of the
        // two is always shown in that case.
        EmptyText.IsVisible = p is null && (!_admin || _blocage is not null || _planId is not null);
        // A blocking message takes priority over the generic empty messages.
        EmptyText.Text = _blocage
            ?? (_admin ? "Aucun plan." : "Aucun plan de paiement. Seul un administrateur peut en créer.");

        if (p is not null)
        {
            // Milestone plans are shown before taxes; installment plans are shown including taxes.
            var par = p.ParJalons;
            BaseLabel.Text = par ? "À RÉPARTIR (avant taxes)" : "À RÉPARTIR (TTC)";
            InvoicedLabel.Text = par ? "FACTURÉ (avant taxes)" : "ÉCHÉANCES";
            BaseText.Text = p.BaseAmount.ToString("C2");
            // For installments, the whole base is already on the issued invoice, so the base
            // itself is shown as scheduled.
            InvoicedText.Text = (par ? p.Facture : p.BaseAmount).ToString("C2");
            PaidText.Text = p.Encaisse.ToString("C2");
            // Worked example: 200.00 still to collect plus 500.00 not yet invoiced shows 700.00
            // for a milestone plan; an installment plan shows only the 200.00.
            DueText.Text = (p.ResteAEncaisser + (par ? p.ResteAFacturer : 0m)).ToString("C2");
            PlanHeaderText.Text = (p.Libelle ?? "").ToUpperInvariant();
            PlanStatusText.Text = p.StatutFr + (p.EnRetard > 0 ? $" · {p.EnRetard} en retard" : "");
            JalonsList.ItemsSource = p.Jalons;
            ExistingNoteText.Text = par
                ? $"Reste à facturer : {p.ResteAFacturer:C2} avant taxes. Les relances de paiement des factures de jalon sont celles de l'écran Factures."
                : $"Rappel au client {(p.ReminderDaysBefore > 0 ? $"{p.ReminderDaysBefore} jour(s) avant" : "désactivé avant")} chaque échéance, puis un avis si elle est dépassée.";

            var actif = p.Status == PaymentPlanStatus.Active;
            // Actions are shown only to an admin. The reminder button applies only to an active
            // installment plan, and cancel applies only to an active plan.
            ExistingActions.IsVisible = _admin;
            SendButton.IsEnabled = true;
            RemindButton.IsVisible = !par && actif;
            CancelPlanButton.IsVisible = actif;
        }
        else if (FormBorder.IsVisible && _lignes.Count == 0)
        {
            AppliquerModele(Modeles[0]);
        }

        FormHintText.Text = _mode == PaymentPlanMode.ProgressiveBilling
            ? "Les montants sont avant taxes. « Solde » prend ce qui reste et doit être le dernier jalon. Un seul plan actif par soumission."
            : "Les montants sont taxes comprises. « Solde » prend ce qui reste et doit être le dernier jalon. Un seul plan actif par facture.";
        ValueHeader.Text = "VALEUR";
        MettreAJourTotal();
    }

    // --- Formulaire de création -------------------------------------------------

    private void AppliquerModele(Modele m)
    {
        // Both collections are cleared together so that they stay in step.
        RowsPanel.Children.Clear();
        _lignes.Clear();
        foreach (var j in m.Jalons)
            AjouterLigne(j.Label, j.Kind, j.Valeur, DateTime.Today.AddDays(j.Jours));
        MettreAJourTotal();
    }

    private void AjouterLigne(string label, InstallmentKind kind, decimal? valeur, DateTime date)
    {
        var ligne = new Ligne();
        // Columns hold, in order: label, calculation kind, value, date and the remove button.
        var grille = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,160,100,300,Auto"),
            ColumnSpacing = 6,
        };
        var libelle = new TextBox { Text = label };
        var calcul = new ComboBox
        {
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            ItemsSource = new[] { "% du total", "Montant fixe", "Solde (le reste)" },
            SelectedIndex = kind switch { InstallmentKind.Percent => 0, InstallmentKind.FixedAmount => 1, _ => 2 },
        };
        var valeurBox = new TextBox
        {
            Text = valeur?.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("fr-CA")) ?? "",
            IsEnabled = kind != InstallmentKind.Balance,
        };
        var date_ = new DatePicker { SelectedDate = date };
        var retirer = new Button { Content = "✕", Padding = new(6, 3) };
        retirer.Classes.Add("ghost");

        Grid.SetColumn(libelle, 0);
        Grid.SetColumn(calcul, 1);
        Grid.SetColumn(valeurBox, 2);
        Grid.SetColumn(date_, 3);
        Grid.SetColumn(retirer, 4);
        grille.Children.Add(libelle);
        grille.Children.Add(calcul);
        grille.Children.Add(valeurBox);
        grille.Children.Add(date_);
        grille.Children.Add(retirer);

        ligne.Conteneur = grille;
        ligne.Libelle = libelle;
        ligne.Calcul = calcul;
        ligne.Valeur = valeurBox;
        ligne.Date = date_;

        // Ligne.Kind reads the combo at event time, so it already reflects the new choice.
        // Switching to Balance clears and locks the value, because a balance row takes the
        // remainder.
        calcul.SelectionChanged += (_, _) =>
        {
            valeurBox.IsEnabled = ligne.Kind != InstallmentKind.Balance;
            if (!valeurBox.IsEnabled)
                valeurBox.Text = "";
            MettreAJourTotal();
        };
        valeurBox.TextChanged += (_, _) => MettreAJourTotal();
        // Removes the row from both the panel and the list so that totals and submitted milestones
        // agree.
        retirer.Click += (_, _) =>
        {
            RowsPanel.Children.Remove(grille);
            _lignes.Remove(ligne);
            MettreAJourTotal();
        };

        _lignes.Add(ligne);
        RowsPanel.Children.Add(grille);
    }

    private void OnAddRow(object? s, RoutedEventArgs e)
    {
        // The new row is dated 30 days after the last row's date, or 30 days after today when
        // there are no rows or the last row has no date.
        var derniere = _lignes.LastOrDefault()?.Date.SelectedDate?.DateTime ?? DateTime.Today;
        // Un seul solde : s'il y en a un, on le transforme en % et la nouvelle ligne devient le solde.
        var dernier = _lignes.LastOrDefault();
        // The previous balance row becomes a percent row with an empty value, which the user must
        // fill in before creating the plan, and the new row becomes the balance.
        if (dernier is not null && dernier.Kind == InstallmentKind.Balance)
        {
            dernier.Calcul.SelectedIndex = 0;
            dernier.Valeur.IsEnabled = true;
        }
        // The number uses the count before the new row is added, so four rows give "Jalon 5".
        AjouterLigne($"Jalon {_lignes.Count + 1}", InstallmentKind.Balance, null, derniere.AddDays(30));
        MettreAJourTotal();
    }

    private void OnTemplateChanged(object? s, SelectionChangedEventArgs e)
    {
        // Ignored unless the form is showing, so the default selection set in Init does not build
        // rows while a plan is being viewed.
        if (TemplateCombo.SelectedItem is Modele m && FormBorder.IsVisible)
            AppliquerModele(m);
    }

    /// <summary>
    /// Preview only: sums the rows the same way the user described them, and colours the result by
    /// whether it matches _base.
    /// </summary>
    private void MettreAJourTotal()
    {
        // Without rows or a base (opened by plan id, or a zero amount) there is nothing to check.
        if (_lignes.Count == 0 || _base <= 0m)
        {
            TotalCheckText.Text = "";
            return;
        }
        decimal somme = 0m;
        foreach (var l in _lignes)
        {
            FrDecimalConverter.TryParse(l.Valeur.Text, out var v);
            // Percent rows are rounded to cents, with halves rounded away from zero. A Balance row
            // adds base minus the running sum, clamped at zero, so on 1000.00 a 30 % row gives
            // 300.00 and a following balance row gives 700.00.
            somme += l.Kind switch
            {
                InstallmentKind.Percent => Math.Round(_base * v / 100m, 2, MidpointRounding.AwayFromZero),
                InstallmentKind.FixedAmount => v,
                _ => Math.Max(0m, _base - somme),
            };
        }
        var reste = Math.Round(_base - somme, 2, MidpointRounding.AwayFromZero);
        // Differences of up to 0.02 are accepted to absorb per-row rounding. Three 33.33 % rows on
        // 1000.00 with no balance row total 999.90, a 0.10 gap, and show in red.
        TotalCheckText.Text = Math.Abs(reste) <= 0.02m
            ? $"Total des jalons : {somme:C2} ✓"
            : $"Total des jalons : {somme:C2} sur {_base:C2} (écart {reste:C2})";
        TotalCheckText.Foreground = Math.Abs(reste) <= 0.02m
            ? Avalonia.Media.Brushes.SeaGreen : Avalonia.Media.Brushes.IndianRed;
    }

    /// <summary>
    /// Returns null and sets StatusText at the first invalid row. Balance rows send neither a
    /// percentage nor a fixed amount.
    /// </summary>
    private List<JalonInputDto>? LireJalons()
    {
        var jalons = new List<JalonInputDto>();
        foreach (var l in _lignes)
        {
            decimal? pct = null, fixe = null;
            if (l.Kind != InstallmentKind.Balance)
            {
                if (!FrDecimalConverter.TryParse(l.Valeur.Text, out var v) || v <= 0m)
                {
                    StatusText.Text = "Chaque jalon (sauf le solde) a besoin d'une valeur supérieure à zéro.";
                    return null;
                }
                if (l.Kind == InstallmentKind.Percent) pct = v; else fixe = v;
            }
            if (l.Date.SelectedDate is null)
            {
                StatusText.Text = "Chaque jalon a besoin d'une date.";
                return null;
            }
            jalons.Add(new JalonInputDto(
                string.IsNullOrWhiteSpace(l.Libelle.Text) ? null : l.Libelle.Text.Trim(),
                l.Kind, pct, fixe, l.Date.SelectedDate.Value.DateTime));
        }
        return jalons;
    }

    /// <summary>Garde commune : évite les doubles clics et affiche les erreurs.</summary>
    private async Task Garde(Func<Task> geste)
    {
        // Events run on the UI thread, so this flag alone prevents overlapping actions; it is
        // reset in finally even when an action fails.
        if (_occupe) return;
        _occupe = true;
        try { await geste(); }
        catch (Exception ex)
        {
            ToastService.Error("Erreur : " + ex.Message);
            StatusText.Text = "Erreur : " + ex.Message;
        }
        finally { _occupe = false; }
    }

    /// <summary>
    /// Event handlers must be async void, so Garde catches every exception that would otherwise
    /// escape.
    /// </summary>
    private async void OnCreatePlan(object? s, RoutedEventArgs e) => await Garde(async () =>
    {
        var jalons = LireJalons();
        if (jalons is null) return;
        // Row errors are reported before reminder errors. The reminder must be a whole number from
        // 0 to 30 inclusive.
        if (!int.TryParse(ReminderBox.Text?.Trim(), out var rappel) || rappel is < 0 or > 30)
        {
            StatusText.Text = "Le rappel se règle entre 0 et 30 jours.";
            return;
        }
        StatusText.Text = "Création…";
        var plan = await _api.CreatePaymentPlanAsync(new PlanInputDto(
            _mode, _quoteId, _invoiceId,
            Name: string.IsNullOrWhiteSpace(NameBox.Text) ? null : NameBox.Text.Trim(),
            ReminderDaysBefore: rappel,
            AutoInvoice: AutoCheck.IsChecked ?? false,
            Notes: string.IsNullOrWhiteSpace(NotesBox.Text) ? null : NotesBox.Text.Trim(),
            Jalons: jalons));
        _plan = plan;
        ToastService.Success("✓ Plan " + plan?.Number + " créé");
        // With _plan set, Afficher switches from the form to the plan view.
        Afficher();
        StatusText.Text = $"Mis à jour : {DateTime.Now:HH:mm:ss}";
    });

    private async void OnInvoiceInstallment(object? s, RoutedEventArgs e) =>
        await Garde(async () =>
        {
            // The item template puts the milestone's id in the button's Tag.
            if (s is not Button b || b.Tag is not Guid jalonId || _plan is null) return;
            // If no milestone matches, the confirmation text shows a blank label and amount.
            var tache = _plan.Jalons.FirstOrDefault(j => j.Id == jalonId);
            var ok = await new ConfirmDialog("Facturer ce jalon",
                    $"Créer la facture en brouillon du jalon « {tache?.Label} » ({tache?.Amount:C2} avant taxes) ? " +
                    "Rien n'est envoyé au client : vous la finalisez ensuite dans l'écran Factures.",
                    "Créer la facture", "Annuler")
                .ShowDialog<bool>(this);
            if (!ok) return;
            var numero = await _api.InvoicePaymentPlanInstallmentAsync(_plan.Id, jalonId);
            ToastService.Success($"✓ Facture {numero} créée (brouillon)");
            // The plan is fetched again so that the invoiced and remaining amounts reflect the new
            // invoice.
            _plan = await _api.GetPaymentPlanAsync(_plan.Id);
            Afficher();
        });

    private async void OnEditDate(object? s, RoutedEventArgs e) => await Garde(async () =>
    {
        // Here the Tag holds the whole milestone, not just its id, because the dialog needs its
        // label and date.
        if (s is not Button b || b.Tag is not JalonDto t || _plan is null) return;
        if (!_admin)
        {
            StatusText.Text = "Seul un administrateur modifie les dates.";
            return;
        }
        var dialog = new DateEditDialog(t.Label, t.DueDate);
        var resultat = await dialog.ShowDialog<(string Label, DateTime Date)?>(this);
        // A null result means the edit was cancelled, so nothing is sent.
        if (resultat is null) return;
        var plan = await _api.UpdatePaymentPlanInstallmentAsync(
            _plan.Id, t.Id, resultat.Value.Label, resultat.Value.Date);
        _plan = plan;
        ToastService.Success("✓ Jalon mis à jour");
        Afficher();
    });

    private async void OnSendPlan(object? s, RoutedEventArgs e) => await Garde(async () =>
    {
        if (_plan is null) return;
        StatusText.Text = "Envoi…";
        // The plan is not reloaded after sending, so the view stays as it was.
        await _api.SendPaymentPlanAsync(_plan.Id);
        ToastService.Success("✓ Échéancier envoyé au client");
        StatusText.Text = $"Envoyé : {DateTime.Now:HH:mm:ss}";
    });

    private async void OnRemindPlan(object? s, RoutedEventArgs e) => await Garde(async () =>
    {
        if (_plan is null) return;
        await _api.RemindPaymentPlanAsync(_plan.Id);
        ToastService.Success("✓ Rappel envoyé au client");
    });

    private async void OnCancelPlan(object? s, RoutedEventArgs e) => await Garde(async () =>
    {
        if (_plan is null) return;
        var ok = await new ConfirmDialog("Annuler le plan",
                "Les jalons non facturés sont annulés ; les factures déjà créées restent telles quelles. Annuler ce plan ?",
                "Annuler le plan", "Garder").ShowDialog<bool>(this);
        if (!ok) return;
        // The plan is cleared after cancelling, so Afficher falls back to the form or the empty
        // message. Clearing _lignes makes the form start again from the first template.
        var plan = await _api.CancelPaymentPlanAsync(_plan.Id);
        _plan = plan;
        ToastService.Success("✓ Plan annulé");
        _plan = null;
        _lignes.Clear();
        Afficher();
    });

    private void OnClose(object? s, RoutedEventArgs e) => Close();

    /// <summary>Édition légère du libellé et de l'échéance d'un jalon non facturé.</summary>
    private sealed class DateEditDialog : Window
    {
        public DateEditDialog(string label, DateTime date)
        {
            Title = "Modifier le jalon";
            Width = 420; Height = 220;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var libelle = new TextBox { Text = label };
            var datePicker = new DatePicker { SelectedDate = date };
            var ok = new Button { Content = "Enregistrer", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right };
            ok.Classes.Add("primary");
            var annuler = new Button { Content = "Annuler" };
            // A null label keeps the original label; an empty label is returned as is. A missing
            // date keeps the original date.
            ok.Click += (_, _) => Close((libelle.Text ?? label, datePicker.SelectedDate?.DateTime ?? date));
            // Closing with null tells OnEditDate that nothing changed.
            annuler.Click += (_, _) => Close(null);

            Content = new StackPanel
            {
                Margin = new(20),
                Spacing = 8,
                Children =
                {
                    new TextBlock { Text = "LIBELLÉ" },
                    libelle,
                    new TextBlock { Text = "DATE" },
                    datePicker,
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 8,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                        Children = { annuler, ok },
                    },
                },
            };
        }
    }

    /// <summary>
    /// Holds the controls of one form row. Kind maps combo index 0 to Percent, 1 to FixedAmount and
    /// any other index to Balance.
    /// </summary>
    private sealed class Ligne
    {
        public Grid Conteneur = null!;
        public TextBox Libelle = null!;
        public ComboBox Calcul = null!;
        public TextBox Valeur = null!;
        public DatePicker Date = null!;
        public InstallmentKind Kind => Calcul.SelectedIndex switch
        {
            0 => InstallmentKind.Percent,
            1 => InstallmentKind.FixedAmount,
            _ => InstallmentKind.Balance,
        };
    }
}
