/*
 * Builds and runs two modal dialogs for the Québec payroll view. The calculate dialog lists draft
 * periods and loads pre-filled daily hours for each employee into editable cards. It then posts
 * those hours to the period's compute endpoint. The employee dialog pre-fills a form from an
 * `EmployeeInfo` and sends every field in one PATCH. Both dialogs read shared view state
 * (`_periods`, `_employees`, `_client`), disable their OK button during the request and keep the
 * dialog open with an error line on failure. On success they close the dialog, then call `Refresh`
 * and `ShowStatus`.
 */
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module paie Québec : dialogues de calcul d'une période et de modification d'un employé.
/// </summary>
public sealed partial class PayrollCompleteView : UserControl
{
    /// <summary>
    /// Opens the calculate dialog, with `preselectPeriodId` choosing the initial period when it is
    /// one of the drafts. The dialog opens only after both guards below pass.
    /// </summary>
    private async Task ShowCalculateDialog(Guid? preselectPeriodId)
    {
        ClearStatus();
        // Seules des périodes « Ouvertures » (brouillon) se calculent : on calcule le
        // résultat de l'Analyse des heures, jamais une période déjà calculée.
        var drafts = _periods
            .Where(p => p.Status == PayPeriodStatus.Draft)
            .OrderByDescending(p => p.End)
            .ToList();
        // With no draft period there is nothing to compute, so an error status is shown and no
        // dialog is created.
        if (drafts.Count == 0)
        {
            ShowStatus("Aucune période à calculer : crée d'abord une « Nouvelle période ». " +
                       "Une période déjà calculée ne se recalcule pas ; pour une autre paie, crée une nouvelle période.", true);
            return;
        }
        // At least one active employee is required. Inactive employees alone do not allow the
        // dialog to open.
        if (!_employees.Any(x => x.IsActive))
        {
            ShowStatus("Aucun employé actif : ajoute d'abord un employé.", true);
            return;
        }
        var dlg = NewDialog("Calculer la paie", 800, 700);
        var periodCombo = new ComboBox { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
        foreach (var p in drafts)
        {
            periodCombo.Items.Add(new ComboBoxItem
            {
                Content = $"{p.Number} — du {DateText(p.Start)} au {DateText(p.End)} (paie le {DateText(p.PayDate)}) — {FrequencyLabel(p.Frequency)}",
                Tag = p
            });
        }
        // `FindIndex` returns -1 when the id is not among the drafts, for example a period that
        // was already calculated. `Math.Max` then clamps that to 0, the draft with the latest end
        // date. A null id also yields 0.
        var preIdx = preselectPeriodId is null ? 0 : drafts.FindIndex(p => p.Id == preselectPeriodId);
        periodCombo.SelectedIndex = Math.Max(0, preIdx);
        // Liste cartes-par-employé confinée dans un ListBox léger scrollable ;
        // les ListBoxItem sont forcés transparents.
        var list = new ListBox
        {
            Background = Avalonia.Media.Brushes.Transparent, BorderThickness = new Avalonia.Thickness(0),
            Margin = new Avalonia.Thickness(24, 0),
            ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<HoursRow>(
                (r, _) => r == null ? new Border() : BuildHoursCard(r))
        };
        // Removes `ListBoxItem` padding and background so each hours card draws its own frame edge
        // to edge.
        list.Styles.Add(new Avalonia.Styling.Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Avalonia.Styling.Setter(ListBoxItem.PaddingProperty, new Avalonia.Thickness(0)),
                new Avalonia.Styling.Setter(ListBoxItem.BackgroundProperty, Avalonia.Media.Brushes.Transparent)
            }
        });
        // Each of these states would otherwise paint its highlight on the item's
        // `ContentPresenter`. Forcing it transparent keeps selected, hovered and focused cards
        // looking the same as the others.
        foreach (var state in new[] { ":selected", ":pointerover", ":focus" })
        {
            list.Styles.Add(new Avalonia.Styling.Style(x => x.OfType<ListBoxItem>()
                .Class(state).Template().OfType<Avalonia.Controls.Presenters.ContentPresenter>())
            {
                Setters = { new Avalonia.Styling.Setter(Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty, Avalonia.Media.Brushes.Transparent) }
            });
        }
        // `rows` is shared by the suggestion loader, which fills it, and by `RenderRows`, which
        // displays it. The OK handler reads it at click time, so it posts whatever the cards hold
        // at that moment.
        var rows = new List<HoursRow>();
        var notes = new StackPanel { Spacing = 6, Margin = new Avalonia.Thickness(24, 0, 24, 8) };
        var error = NewErrorText();
        var ok = new Button { Content = "Calculer" };
        ok.Classes.Add("ft-primary");
        var form = new StackPanel { Margin = new Avalonia.Thickness(24, 18, 24, 8), Spacing = 8 };
        form.Children.Add(ModuleFormParts.Field("Période à calculer", periodCombo));
        // Rebuilds the list items from `rows` on every call, so stale cards from a previously
        // selected period are dropped.
        void RenderRows()
        {
            list.Items.Clear();
            foreach (var r in rows) list.Items.Add(r);
            // Liste scrollable à hauteur fixe.
            list.Height = 370;
        }
        // Changer de période recalcule les heures pré-remplies : les valeurs restent
        // modifiables dans les listes.
        async void LoadSuggestions() =>
            await FillScheduleSuggestions(rows, () => (periodCombo.SelectedItem as ComboBoxItem)?.Tag as PeriodInfo, RenderRows, notes);
        // Runs once for the initial selection and again on every period change. The call is not
        // awaited, so the dialog can appear while hours are still loading.
        LoadSuggestions();
        periodCombo.SelectionChanged += (_, __) => LoadSuggestions();
        var cancel = new Button { Content = "Annuler" };
        cancel.Classes.Add("ghost");
        cancel.Click += (_, __) => dlg.Close();
        // Computes the selected period from the hours currently in `rows`.
        ok.Click += async (_, __) =>
        {
            // Read from the combo at click time rather than captured earlier, because the user may
            // have switched periods since the dialog opened.
            var draft = (periodCombo.SelectedItem as ComboBoxItem)?.Tag as PeriodInfo;
            error.IsVisible = false;
            if (draft is null) { error.Text = "Choisis une période."; error.IsVisible = true; return; }
            // Disabling the button blocks a second submission while the request is in flight. Only
            // the failure path turns it back on.
            ok.IsEnabled = false;
            // Sends one entry per row, each with its per-day hours. For example, two employees
            // over a five-day period give two `employees` items holding five `{ date, hours }`
            // pairs each. Each pair takes `DateKey` and the value of `Hours()` from its cell.
            var d = await _client.PostAsJsonAsync($"{DirectorBase}/payroll/periods/{draft.Id}/compute",
                new
                {
                    employees = rows.Select(r => new
                    {
                        employeeId = r.EmployeeId,
                        days = r.DayCells.Select(c => new { date = c.DateKey, hours = c.Hours() }).ToList()
                    }).ToList()
                });
            // A null response or non-success status leaves the dialog open with the entered hours
            // intact, so the user can retry.
            if (d == null || !d.IsSuccessStatusCode) { error.Text = "Calcul impossible."; error.IsVisible = true; ok.IsEnabled = true; return; }
            dlg.Close();
            // The dialog closes before `Refresh` runs. `Refresh` reloads the view's data, and the
            // status line is set afterwards.
            await Refresh();
            ShowStatus($"Période {draft.Number} calculée — résultat par employé et T4.");
        };
        dlg.Content = DialogLayoutFill(form, notes, list, error, cancel, ok);
        await ShowDialogAsync(dlg);
    }

    /// <summary>
    /// Edits one employee. Every field is pre-filled from `emp` except the bank details, and the
    /// form is sent as a single PATCH.
    /// </summary>
    private async Task ShowEmployeeDialog(EmployeeInfo emp)
    {
        ClearStatus();
        var dlg = NewDialog($"Modifier — {emp.FullName}", 640, 760);
        var first = new TextBox { Text = emp.FirstName };
        var last = new TextBox { Text = emp.LastName };
        var email = new TextBox { Text = emp.Email, PlaceholderText = "Courriel" };
        // Offers exactly these three statuses with the current one selected. Per the hint below,
        // "on leave" and "terminated" employees are left out of new periods.
        var status = EnumCombo(new[] { PayrollEmployeeStatus.Active, PayrollEmployeeStatus.OnLeave, PayrollEmployeeStatus.Terminated },
            EmployeeStatusLabel, emp.Status);
        var term = new DatePicker { SelectedDate = ModuleFormParts.ToOffset(emp.TerminationDate) };
        var juris = EnumCombo(new[] { TaxJurisdiction.Quebec, TaxJurisdiction.OtherCanada },
            j => j == TaxJurisdiction.Quebec ? "Québec" : "Autre province ou territoire", emp.Jurisdiction);
        // A value of zero or less shows an empty box rather than "0". This lets the user keep one
        // of the two pay bases blank, as the hint asks; an annual salary takes precedence over the
        // hourly rate.
        var rate = new TextBox { Text = emp.HourlyRate > 0 ? Num(emp.HourlyRate) : "", PlaceholderText = "0,00" };
        var salary = new TextBox { Text = emp.AnnualSalary > 0 ? Num(emp.AnnualSalary) : "", PlaceholderText = "0,00" };
        var freq = EnumCombo(PayFrequencies, FrequencyLabel, emp.Frequency);
        var fedClaim = new TextBox { Text = Num(emp.FederalClaim) };
        var qcClaim = new TextBox { Text = Num(emp.QuebecClaim) };
        var fedExtra = new TextBox { Text = Num(emp.AdditionalFederalTax) };
        var qcExtra = new TextBox { Text = Num(emp.AdditionalQuebecTax) };
        var vac = new TextBox { Text = Num(emp.VacationRate) };
        // The bank fields start empty and are never filled from `emp`; per the hint, a blank field
        // leaves the stored value unchanged. `MaxLength` caps length only and does not check for
        // digits.
        var inst = new TextBox { PlaceholderText = "3 chiffres — vide = inchangé", MaxLength = 3 };
        var transit = new TextBox { PlaceholderText = "5 chiffres — vide = inchangé", MaxLength = 5 };
        // `PasswordChar` masks the account number while it is typed.
        var account = new TextBox { PlaceholderText = "7 à 12 chiffres — vide = inchangé", PasswordChar = '•', MaxLength = 12 };
        var deposit = new CheckBox { Content = "Dépôt direct activé", IsChecked = emp.DirectDeposit };
        var error = NewErrorText();
        var form = new StackPanel { Margin = new Avalonia.Thickness(24, 18), Spacing = 10 };
        form.Children.Add(ModuleViewHelper.H2($"{emp.Number} — identité et statut"));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Prénom", first), ModuleFormParts.Field("Nom", last)));
        form.Children.Add(ModuleFormParts.Field("Courriel", email));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Statut", status),
            ModuleFormParts.Field("Province d'emploi (impôt)", juris)));
        form.Children.Add(ModuleFormParts.Field("Date de fin d'emploi (facultative)", ModuleFormParts.DateWithClear(term)));
        form.Children.Add(ModuleViewHelper.Hint("Un employé « en congé » ou « fin d'emploi » n'est plus calculé dans les nouvelles périodes."));
        form.Children.Add(ModuleViewHelper.H2("Rémunération"));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Taux horaire ($/h)", rate),
            ModuleFormParts.Field("Salaire annuel ($)", salary)));
        form.Children.Add(ModuleViewHelper.Hint("Indique l'un ou l'autre ; laisse l'autre vide (un salaire annuel remplace le taux horaire)."));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Fréquence de paie", freq),
            ModuleFormParts.Field("Taux de vacances", vac)));
        form.Children.Add(ModuleViewHelper.H2("Déductions personnelles et retenue supplémentaire"));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Montant personnel fédéral — TD1 ($)", fedClaim),
            ModuleFormParts.Field("Montant personnel Québec — TP-1015.3 ($)", qcClaim)));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Retenue fédérale supplémentaire ($/paie)", fedExtra),
            ModuleFormParts.Field("Retenue Québec supplémentaire ($/paie)", qcExtra)));
        form.Children.Add(ModuleViewHelper.H2("Dépôt direct"));
        form.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Institution", inst),
            ModuleFormParts.Field("Transit", transit)));
        form.Children.Add(ModuleFormParts.Field("Numéro de compte", account));
        form.Children.Add(deposit);
        form.Children.Add(ModuleViewHelper.Hint("Les coordonnées bancaires ne sont jamais réaffichées : " +
                                 "tu ne vois que les 4 derniers chiffres (••••1234) après l'enregistrement. " +
                                 "Un champ laissé vide ne change rien."));
        var cancel = new Button { Content = "Annuler" };
        cancel.Classes.Add("ghost");
        cancel.Click += (_, __) => dlg.Close();
        var ok = new Button { Content = "Enregistrer" };
        ok.Classes.Add("ft-primary");
        // Saves the form, disabling OK until the outcome is known, following the same pattern as
        // the calculate dialog.
        ok.Click += async (_, __) =>
        {
            error.IsVisible = false;
            ok.IsEnabled = false;
            // Text fields are trimmed and empty bank fields go out as empty strings. The combo
            // casts assume each `EnumCombo` has a selected item of its item type.
            var d = await _client.PatchAsJsonAsync($"{DirectorBase}/payroll/employees/{emp.Id}", new
            {
                firstName = first.Text?.Trim(), lastName = last.Text?.Trim(),
                email = email.Text?.Trim(), status = ((PayrollEmployeeStatusItem)status.SelectedItem!).Value,
                terminationDate = ModuleFormParts.PickedDate(term),
                jurisdiction = ((JurisdictionItem)juris.SelectedItem!).Value,
                hourlyRate = Dec(rate), annualSalary = Dec(salary),
                frequency = ((FrequencyItem)freq.SelectedItem!).Value,
                federalClaim = Dec(fedClaim), quebecClaim = Dec(qcClaim),
                additionalFederalTax = Dec(fedExtra), additionalQuebecTax = Dec(qcExtra),
                vacationRate = Dec(vac), institution = inst.Text?.Trim(), transit = transit.Text?.Trim(),
                account = account.Text?.Trim(), directDeposit = deposit.IsChecked
            });
            // Any failure keeps the dialog and its input. The message points the user to the name,
            // email and jurisdiction fields.
            if (d == null || !d.IsSuccessStatusCode)
            {
                error.Text = "Mise à jour impossible (vérifie les champs : nom, courriel, province d'emploi).";
                error.IsVisible = true;
                ok.IsEnabled = true;
                return;
            }
            dlg.Close();
            // The status is set before `Refresh` here, whereas the calculate dialog sets it after.
            ShowStatus($"Employé {emp.Number} mis à jour.");
            await Refresh();
        };
        // Uses `DialogLayout` rather than `DialogLayoutFill`, since this form has no scrolling
        // list to stretch.
        dlg.Content = DialogLayout(form, error, cancel, ok);
        await ShowDialogAsync(dlg);
    }
}
