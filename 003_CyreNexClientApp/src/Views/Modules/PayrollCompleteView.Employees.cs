/*
 * Three modal dialogs of the payroll view: one creates an employee, one creates a pay period, and
 * one prepares a payroll calculation. Each dialog builds its form with ModuleFormParts helpers and
 * checks the input locally against the view's _employees and _periods lists. When a save succeeds,
 * it POSTs JSON to the tenant payroll API through NewHttp and ApiBase, then closes and calls
 * LoadAsync so those lists are refreshed. Validation and server errors appear in an inline
 * TextBlock and the dialog stays open. The submit button is disabled during the request and
 * re-enabled in finally. The period dialog fills in dates from SuggestDates, and the calculate
 * dialog lists eligible employees as HoursRow cards for a draft period.
 */
using System.Net.Http.Json;
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed partial class PayrollCompleteView : UserControl
{
    #region Modales employé (création)

    /// <summary>Crée un employé (numéro, identité, date de naissance unique, taux ou salaire).</summary>
    private async Task OpenCreateEmployeeAsync()
    {
        // ModalHost attaches the title and message to the dialog and returns the stack panel. Each
        // control is appended to it in call order, so the order of these calls is the order on
        // screen.
        var dlg = ModuleFormParts.RootDialog("Nouvel employé");
        var message = ModuleFormParts.ModalInfo(
            "Le numéro est l'identifiant unique. La date de naissance sert à distinguer les employés aux noms identiques sur les relevés.");
        message.MaxWidth = 520;
        var stack = ModuleFormParts.ModalHost(dlg, "➕ Nouvel employé", message);

        var number = ModuleFormParts.LabeledTextBox(stack, "Numéro d'employé *", "Ex. 1042");
        var first = ModuleFormParts.LabeledTextBox(stack, "Prénom *");
        var last = ModuleFormParts.LabeledTextBox(stack, "Nom *");
        var email = ModuleFormParts.LabeledTextBox(stack, "Courriel", "Ex. prenom.nom@entreprise.example");
        var dob = ModuleFormParts.LabeledDatePicker(stack, "Date de naissance *");
        var hire = ModuleFormParts.LabeledDatePicker(stack, "Date d'embauche *");
        var rate = ModuleFormParts.LabeledTextBox(stack, "Taux horaire (si payé à l'heure)");
        var salary = ModuleFormParts.LabeledTextBox(stack, "Salaire annuel (si salarié)");
        // Biweekly is preselected. SelectedTag below falls back to the same value if nothing
        // usable is selected.
        var freq = ModuleFormParts.LabeledCombo(stack, "Fréquence de paie", PayFrequency.BiWeekly,
            ModuleFormParts.FrequencyChoices());
        var vac = ModuleFormParts.LabeledTextBox(stack, "Vacances (% reporté, ex. 0,04)", "0,00");

        // A single TextBlock is shared by every validation step and by server failures. Each click
        // clears it first.
        var error = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        stack.Children.Add(error);

        var cancel = ModuleFormParts.CancelButton();
        cancel.Click += (_, _) => dlg.Close();
        stack.Children.Add(cancel);

        var ok = ModuleFormParts.OkButton("Enregistrer");
        ok.Click += async (_, _) =>
        {
            error.Text = "";
            // Every text field is trimmed and null becomes an empty string, so the length checks
            // below treat whitespace-only input as missing.
            var num = number.Text?.Trim() ?? "";
            var prenom = first.Text?.Trim() ?? "";
            var nom = last.Text?.Trim() ?? "";
            var courriel = email.Text?.Trim() ?? "";
            // The checks run in a fixed order. The first one that fails sets one message, usually
            // focuses the field, and returns, so only one error shows at a time.
            if (num.Length == 0) { error.Text = "Le numéro d'employé est requis."; number.Focus(); return; }
            // Duplicates are found only among the employees already loaded, and the comparison
            // ignores case, so "a1042" collides with "A1042". The server may still reject a number
            // this check cannot see (see the 5xx hint below).
            var doublon = _employees.FirstOrDefault(x =>
                string.Equals(x.Number, num, StringComparison.OrdinalIgnoreCase));
            if (doublon != null)
            {
                error.Text = $"Le numéro {num} est déjà utilisé par {doublon.FullName}.";
                number.Focus();
                return;
            }
            if (prenom.Length == 0) { error.Text = "Le prénom est requis."; first.Focus(); return; }
            if (nom.Length == 0) { error.Text = "Le nom est requis."; last.Focus(); return; }
            // The email is optional. When given, the only check is that it contains an '@'.
            if (courriel.Length > 0 && !courriel.Contains('@'))
            { error.Text = "Le courriel ne semble pas valide."; email.Focus(); return; }
            // .Date drops any time part so the date comparisons below work on whole days.
            DateTime? naissance = dob.SelectedDate?.Date;
            if (naissance == null) { error.Text = "La date de naissance est requise."; return; }
            DateTime? embauche = hire.SelectedDate?.Date;
            if (embauche == null) { error.Text = "La date d'embauche est requise."; return; }
            // The birth date must be strictly before today and strictly before the hire date. A
            // birth date on the same day as hiring is rejected.
            if (naissance.Value >= DateTime.Today || naissance.Value >= embauche.Value)
            { error.Text = "La date de naissance doit précéder la date d'embauche."; return; }

            // Both amounts start at zero, so a blank field counts as 0 in the either/or rules
            // below.
            decimal taux = 0, annuel = 0;
            // A blank rate skips parsing entirely. A non-blank rate must parse and must not be
            // negative.
            if (!string.IsNullOrWhiteSpace(rate.Text)
                && (!ModuleFormParts.TryParseDecimal(rate.Text, out taux) || taux < 0))
            { error.Text = "Le taux horaire doit être un montant positif (ex. 25 ou 25,50)."; rate.Focus(); return; }
            if (!string.IsNullOrWhiteSpace(salary.Text)
                && (!ModuleFormParts.TryParseDecimal(salary.Text, out annuel) || annuel < 0))
            { error.Text = "Le salaire annuel doit être un montant positif (ex. 52000 ou 52 000,00)."; salary.Focus(); return; }
            // Exactly one of the two amounts must be positive. A rate of 25 with a blank salary
            // passes. A typed "0" in both fields fails the second check, the same as leaving both
            // blank.
            if (taux > 0 && annuel > 0) { error.Text = "Indique soit un taux horaire, soit un salaire annuel, pas les deux."; return; }
            if (taux == 0 && annuel == 0) { error.Text = "Indique un taux horaire ou un salaire annuel."; rate.Focus(); return; }
            // The vacation rate is a fraction, not a percentage. For example, 0,04 means 4 %, and
            // anything above 0,20 is refused.
            if (!ModuleFormParts.TryParseDecimal(vac.Text, out var vacances)
                || vacances < 0 || vacances > 0.20m)
            {
                error.Text = "Le taux de vacances doit être entre 0 et 0,20 (ex. 0,04 pour 4 %, 0,06 pour 6 %).";
                vac.Focus();
                return;
            }
            var frequence = SelectedTag(freq, PayFrequency.BiWeekly);

            // Disabling the button while the request is awaited stops a second click from posting
            // the same employee twice.
            ok.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                // The address fields are sent as null, the province is fixed to "QC", and the
                // frequency is sent as the enum name.
                var resp = await http.PostAsJsonAsync(
                    ApiBase() + "/api/tenant/payroll/employees",
                    new
                    {
                        number = num,
                        firstName = prenom,
                        lastName = nom,
                        email = courriel,
                        streetAddress = (string?)null,
                        unit = (string?)null,
                        city = (string?)null,
                        province = "QC",
                        postalCode = (string?)null,
                        dateOfBirth = naissance.Value,
                        hireDate = embauche.Value,
                        hourlyRate = taux,
                        annualSalary = annuel,
                        frequency = frequence.ToString(),
                        holidayRate = vacances
                    });
                // After a success, LoadAsync reloads the lists, so the local duplicate check sees
                // the new number next time.
                if (resp.IsSuccessStatusCode)
                {
                    dlg.Close();
                    ToastService.Success($"✓ Employé {prenom} {nom} ajouté.");
                    await LoadAsync();
                }
                else
                {
                    // On failure the dialog stays open with the server's description. For any 5xx
                    // status, a hint is added that the number may already exist.
                    var msg = await PaieCommun.DecrireAsync(resp);
                    if ((int)resp.StatusCode >= 500) msg += " Un employé portant ce numéro existe peut-être déjà.";
                    error.Text = msg;
                }
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { ok.IsEnabled = true; }
        };
        stack.Children.Add(ok);

        // Awaiting ShowDialog keeps this method pending until the dialog is closed by Cancel or by
        // a successful save.
        await dlg.ShowDialog(this.TopLevel());
    }

    #endregion

    #region Modales période

    /// <summary>
    /// Crée une période : suggestion depuis les dernières périodes saisies
    /// (même fréquence, même cadence). Empêche les chevauchements.
    /// </summary>
    private async Task OpenCreatePeriodAsync()
    {
        ModuleFormParts.ChangementModale = 0;
        var dlg = ModuleFormParts.RootDialog("Nouvelle période chèque");
        var message = ModuleFormParts.ModalInfo("Sélectionne une fréquence : les dates sont suggérées depuis tes dernières périodes saisies. Tu peux les ajuster puis créer la période.");
        message.MaxWidth = 520;
        var stack = ModuleFormParts.ModalHost(dlg, "➕ Nouvelle période chèque", message);

        // The initial frequency is the one most employees use. For example, 3 weekly and 5
        // biweekly employees give biweekly. Ties go to the group seen first, and an empty list
        // gives biweekly.
        var initialFreq = _employees.Count > 0
            ? _employees.GroupBy(e => e.Frequency).OrderByDescending(g => g.Count()).First().Key
            : PayFrequency.BiWeekly;
        var freqCombo = ModuleFormParts.LabeledCombo(stack, "Fréquence *", initialFreq, ModuleFormParts.FrequencyChoices());
        var startPicker = ModuleFormParts.LabeledDatePicker(stack, "Début de la période *");
        var endPicker = ModuleFormParts.LabeledDatePicker(stack, "Fin de la période *");
        var payPicker = ModuleFormParts.LabeledDatePicker(stack, "Date de paie *");
        (DateTime, DateTime, DateTime) lastSuggestion = default;

        // lastSuggestion stays default until the first suggestion is made. After that, a frequency
        // change replaces the dates only if all three pickers still hold the last suggested
        // values. If any one was edited, the user's dates are kept.
        void ApplySuggestion()
        {
            // Ressaisir fréquence + dates sur chaque changement est fastidieux :
            // on BOUGE avec l'utilisateur, tant que les dates n'ont pas été modifiées à la main.
            if (lastSuggestion.Item1 != default)
            {
                bool datesInchangees = startPicker.SelectedDate?.Date == lastSuggestion.Item1
                    && endPicker.SelectedDate?.Date == lastSuggestion.Item2
                    && payPicker.SelectedDate?.Date == lastSuggestion.Item3;
                if (!datesInchangees) return;
            }
            // The suggestion is computed from all loaded periods and the frequency currently
            // selected in the combo.
            var sugg = SuggestDates(_periods, SelectedTag(freqCombo, PayFrequency.BiWeekly));
            lastSuggestion = sugg;
            startPicker.SelectedDate = sugg.Start;
            endPicker.SelectedDate = sugg.End;
            payPicker.SelectedDate = sugg.Pay;
        }
        freqCombo.SelectionChanged += (_, _) => ApplySuggestion();
        // The first call fills the pickers before the dialog is shown, because no earlier
        // suggestion exists to compare against.
        ApplySuggestion();

        stack.Children.Add(ModuleViewHelper.Hint(
            "Après la création, utilise « ⬇️ Charger les heures » pour récupérer les feuilles du chantier, puis « Calculer la paie » avec un mode ci-dessous."));

        var error = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        stack.Children.Add(error);

        var cancel = ModuleFormParts.CancelButton();
        cancel.Click += (_, _) => dlg.Close();
        stack.Children.Add(cancel);

        var create = ModuleFormParts.OkButton("Créer la période");
        create.Click += async (_, _) =>
        {
            error.Text = "";
            DateTime? start = startPicker.SelectedDate?.Date;
            DateTime? end = endPicker.SelectedDate?.Date;
            DateTime? pay = payPicker.SelectedDate?.Date;
            // All three dates are required.
            if (start == null || end == null || pay == null)
            { error.Text = "Les trois dates sont requises."; return; }
            // An end date equal to the start date is allowed, giving a one-day period. The pay
            // date may be on or after the start, including after the end.
            if (end.Value < start.Value)
            { error.Text = "La fin de la période ne peut pas précéder son début."; return; }
            if (pay.Value < start.Value)
            { error.Text = "La date de paie ne peut pas précéder le début de la période."; return; }
            var freq = SelectedTag(freqCombo, PayFrequency.BiWeekly);
            // The overlap test is inclusive and only looks at loaded periods that have the same
            // frequency and are not cancelled. An existing period ending on a Friday blocks a new
            // one starting that Friday, while starting the Saturday passes.
            var chevauche = _periods.FirstOrDefault(p =>
                p.Frequency == freq
                && p.Status != PayPeriodStatus.Cancelled
                && start.Value <= p.End.Date
                && end.Value >= p.Start.Date);
            if (chevauche != null)
            {
                // Only the first overlapping period is reported, even if several overlap.
                error.Text = $"Cette période chevauche {chevauche.Number} "
                           + $"(du {DateText(chevauche.Start)} au {DateText(chevauche.End)}).";
                return;
            }
            create.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                var resp = await http.PostAsJsonAsync(
                    ApiBase() + "/api/tenant/payroll/periods",
                    new { start = start.Value, end = end.Value, pay = pay.Value, frequency = freq.ToString() });
                if (!resp.IsSuccessStatusCode)
                {
                    error.Text = await PaieCommun.DecrireAsync(resp);
                    return;
                }
                // The period number assigned by the server is read from the "number" property of
                // the response body and used in the confirmation toast.
                string number = Str(await resp.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>(), "number");
                dlg.Close();
                CyreNex.Client.App.Services.ToastService.Success($"✓ Période {number} créée. Étape suivante : « Calculer la paie ».");
                await LoadAsync();
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { create.IsEnabled = true; }
        };
        stack.Children.Add(create);

        await dlg.ShowDialog(this.TopLevel());
    }

    #endregion

    #region Modales paie

    /// <summary>
    /// When preselectPeriodId is given, the dialog is tied to that draft period. When it is null,
    /// the user picks a draft from a combo.
    /// </summary>
    private async Task OpenCalculateAsync(Guid? preselectPeriodId)
    {
        var dlg = ModuleFormParts.RootDialog("Calculer la paie");
        var message = ModuleFormParts.ModalInfo(preselectPeriodId.HasValue
            ? "Saisis les heures guidées pour la période choisie, crée ou ouvre les fiches, puis calcule, prévisualise, paie et remets-les. Tes réponses sont gardées en mémoire."
            : "Crée d'abord la période par la carte Employés. Choisis une période, saisis les heures utiles et lance le calcul ; les employés inactifs restent écartés.");
        message.MaxWidth = 520;
        var stack = ModuleFormParts.ModalHost(dlg, "💰 Calculer la paie", message);

        ComboBox? periodCombo = null;
        // Only periods with Draft status are eligible. A preselected id that is not among them
        // shows a "no longer available" hint instead of a list.
        var drafts = _periods.Where(p => p.Status == PayPeriodStatus.Draft).ToList();
        if (!preselectPeriodId.HasValue)
        {
            if (drafts.Count == 0)
            {
                stack.Children.Add(ModuleViewHelper.Hint(
                    "Créez d'abord la période par la carte Employés, marquée en brouillon, avant de saisir les feuilles."));
            }
            else
            {
                // The first draft is preselected, and each combo item carries its PeriodInfo as
                // the tag that Selected() reads.
                periodCombo = ModuleFormParts.LabeledCombo(
                    stack, "Période et fiches à créer *", drafts[0],
                    drafts.Select(p => new KeyValuePair<string, PeriodInfo>($"{p.Number} — {FrequencyLabel(p.Frequency)} du {DateText(p.Start)} au {DateText(p.End)}", p)).ToArray());
            }
        }
        else
        {
            var period = drafts.FirstOrDefault(p => p.Id == preselectPeriodId.Value);
            if (period != null)
            {
                stack.Children.Add(ModuleViewHelper.Hint($"Période {period.Number} du {DateText(period.Start)} au {DateText(period.End)}."));
            }
            else
            {
                stack.Children.Add(ModuleViewHelper.Hint("Cette période n'est plus disponible pour la paie."));
            }
        }
        var rows = new List<HoursRow>();
        var notes = new StackPanel();
        stack.Children.Add(notes);
        // Each HoursRow is drawn by its own Card() method through the item template.
        var list = new ListBox
        {
            MaxHeight = 420,
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<HoursRow>((r, _) => r!.Card())
        };
        list.Styles.Add(ModuleViewHelper.LightListSelectionStyle);
        stack.Children.Add(list);

        var error = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        stack.Children.Add(error);

        ModuleFormParts.NoteFirstDialog(dlg, error);

        var afficher = new Button { Content = "Importer le brouillon UBC" };
        // The import is started without being awaited and receives the period selected at click
        // time.
        afficher.Click += (_, _) => _ = ImportUbcGuidedAsync(Selected());
        stack.Children.Add(afficher);
        var cancel = ModuleFormParts.CancelButton(); cancel.Click += (_, _) => dlg.Close(); stack.Children.Add(cancel);
        var ok = ModuleFormParts.OkButton("Calculer la paie");
        // The button stays disabled until Rebuild finds at least one employee to enter.
        ok.IsEnabled = false;
        stack.Children.Add(ok);

        // Falls back to the preselected draft, then to the first draft, when no combo item carries a PeriodInfo tag.
        PeriodInfo Selected() =>
            (periodCombo?.SelectedItem as ComboBoxItem)?.Tag as PeriodInfo
            ?? drafts.FirstOrDefault(p => p.Id == preselectPeriodId) ?? drafts[0];

        // Rebuild assigns a new row list to ItemsSource and clears the hints, then lists active
        // employees whose frequency matches the period. For example, with 2 inactive, 3 active
        // weekly and 5 active biweekly employees, a biweekly period gives 5 rows and hints about 3
        // other-frequency and 2 inactive employees.
        void Rebuild()
        {
            rows = new List<HoursRow>();
            notes.Children.Clear();
            var period = Selected();
            var aSaisir = _employees.Where(x => x.IsActive && x.Frequency == period.Frequency).ToList();
            int autreFrequence = _employees.Count(x => x.IsActive && x.Frequency != period.Frequency);
            int inactifs = _employees.Count(x => !x.IsActive);
            foreach (var employe in aSaisir)
            {
                rows.Add(new HoursRow(employe));
            }
            list.ItemsSource = rows;
            int salaries = aSaisir.Count(x => x.IsSalaried);
            // Exactly one of this hint and the next appears, depending on whether any employee
            // matched.
            if (aSaisir.Count > 0)
            {
                notes.Children.Add(ModuleViewHelper.Hint(
                    $"{aSaisir.Count} employé(s) à saisir : {salaries} salarié(s) (calculés automatiquement) et {aSaisir.Count - salaries} payé(s) à l'heure. "
                    + "Les employés payés à l'heure sans aucune heure ni prime saisie ne reçoivent pas de talon."));
            }
            if (aSaisir.Count == 0)
            {
                notes.Children.Add(ModuleViewHelper.Hint(
                    "Aucun employé actif n'est payé « " + FrequencyLabel(period.Frequency).ToLowerInvariant()
                    + " ». Choisis une autre période ou change la fréquence d'un employé."));
            }
            if (autreFrequence > 0)
            {
                notes.Children.Add(ModuleViewHelper.Hint(
                    $"{autreFrequence} employé(s) actif(s) d'une autre fréquence de paie ne sont pas listés pour cette période."));
            }
            if (inactifs > 0)
            {
                notes.Children.Add(ModuleViewHelper.Hint(
                    $"{inactifs} employé(s) en congé ou ayant quitté ne sont pas calculés."));
            }
            ok.IsEnabled = aSaisir.Count > 0;
        }

        // Changing the period in the combo rebuilds the rows for the new frequency.
        if (periodCombo != null) periodCombo.SelectionChanged += (_, _) => Rebuild();
        // Rebuild runs only when a combo exists or the preselected id is a known draft, so
        // Selected() is never reached here without a draft to return. Otherwise the list stays
        // empty and the calculate button stays disabled.
        if (periodCombo != null || drafts.Any(p => p.Id == preselectPeriodId)) Rebuild();
        await dlg.ShowDialog(this.TopLevel());
    }

    #endregion
}
