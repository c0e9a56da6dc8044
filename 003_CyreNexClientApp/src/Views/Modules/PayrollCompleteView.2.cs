/*
 * This code drives the payroll view's two dialogs and a few static helpers for list item styles
 * and pay-frequency filters. The calculate dialog checks every hours row, builds one input per
 * employee to be paid, asks for confirmation, posts the inputs with the period id, and then
 * reloads the view. The employee editor compares each control with the loaded employee and
 * collects only the changed values in a patch dictionary. It checks the pay-rate rules, sends the
 * patch with PUT, and reloads the view. Each dialog writes its messages into its own error text
 * block and refreshes the shared view through LoadAsync.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.Styling;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed partial class PayrollCompleteView : UserControl
{
    // Présentateur d'un élément de liste portant la classe d'état donnée
    private static Func<Selector?, Selector> ItemPresenter(string etat) =>
        x => x.OfType<ListBoxItem>().Class(etat).Template().OfType<ContentPresenter>();

    // Employés actifs payés à la fréquence de la période
    private static bool SameFrequency(EmployeeInfo x, PeriodInfo period) =>
        x.IsActive && x.Frequency == period.Frequency;

    // Employés actifs payés à une autre fréquence que la période
    private static bool OtherFrequency(EmployeeInfo x, PeriodInfo period) =>
        x.IsActive && !(x.Frequency == period.Frequency);

    /// <summary>
    /// Builds a Click-compatible handler that ignores its sender and arguments and only closes the
    /// given window.
    /// </summary>
    private static EventHandler<RoutedEventArgs> CloseHandler(Window dlg) =>
        (_, _) => dlg.Close();

    // Calculer la paie d'une période à partir de la grille des heures
    private sealed partial class CalculateDialog
    {
        /// <summary>
        /// Nothing is posted until every amount in every row has been read without error.
        /// </summary>
        internal async void OnCalculateClick(object? sender, RoutedEventArgs e)
        {
            // Clears the previous message so an old error does not stay visible after a retry.
            error.Text = "";
            PeriodInfo period = CurrentPeriod();
            var inputs = new List<HoursInput>();
            int skipped = 0;
            foreach (HoursRow row in rows)
            {
                string name = row.Employee.FullName;
                // Because of short-circuiting, fields after the first invalid one are not read.
                // Hour fields are capped at 744 and bonus and commission at 999999999.
                if (!ReadAmount(row.Regular, name, "Heures régulières", 744m, out decimal regular, error)
                    || !ReadAmount(row.Overtime, name, "Heures supp.", 744m, out decimal overtime, error)
                    || !ReadAmount(row.Holiday, name, "Heures fériées", 744m, out decimal holiday, error)
                    || !ReadAmount(row.Vacation, name, "Vacances prises", 744m, out decimal vacation, error)
                    || !ReadAmount(row.Sick, name, "Maladie", 744m, out decimal sick, error)
                    || !ReadAmount(row.Bonus, name, "Prime", 999999999m, out decimal bonus, error)
                    || !ReadAmount(row.Commission, name, "Commission", 999999999m, out decimal commission, error))
                {
                    // ReadAmount has already written the message, so the offending row is brought
                    // into view before stopping.
                    list.ScrollIntoView(row);
                    return;
                }
                // Salaried employees are always included, even with all zeros. An hourly employee
                // whose seven amounts are all zero is only counted in skipped.
                bool any = regular + overtime + holiday + vacation + sick + bonus + commission > decimal.Zero;
                if (!row.Employee.IsSalaried && !any)
                    skipped++;
                else
                    inputs.Add(new HoursInput(row.Employee.Id, regular, overtime, holiday, vacation, sick, bonus, commission));
            }
            // This happens when there are no rows or every row was an hourly employee with nothing
            // entered.
            if (inputs.Count == 0)
            {
                error.Text = "Aucun employé à calculer : saisis des heures pour au moins un employé payé à l'heure.";
                return;
            }

            string message = $"Calculer la paie de {period.Number} (du {DateText(period.Start)} au {DateText(period.End)}) pour {inputs.Count} employé(s) ?\n\n"
                + "Les retenues seront ajoutées aux cumuls annuels de chaque employé. Une période calculée ne peut plus être recalculée depuis le logiciel.";
            if (skipped > 0)
                message += $"\n\n{skipped} employé(s) payé(s) à l'heure sans heures saisies ne recevront pas de talon.";
            // If the user declines, the method returns before the button is disabled, so no
            // re-enable is needed.
            if (!await new ConfirmDialog("Calculer la paie", message, "Calculer", "Revenir").ShowDialog<bool>(dlg))
                return;

            ok.IsEnabled = false;
            // restore decides whether the finally block re-enables OK. It is cleared once the
            // server has accepted the calculation, or once a reload shows the period is no longer
            // Open, so the same period cannot be submitted twice.
            bool restore = true;
            try
            {
                try
                {
                    using HttpClient http = NewHttp();
                    // The anonymous object is serialized as periodId plus the hours list.
                    HttpResponseMessage response = await http.PostAsJsonAsync(ApiBase() + "/api/tenant/payroll/calculate",
                        new { periodId = period.Id, hours = inputs });
                    if (!response.IsSuccessStatusCode)
                    {
                        error.Text = await PaieCommun.DecrireAsync(response);
                        return;
                    }
                    // Cleared before the body is read, so a later failure while parsing or
                    // reloading still leaves OK disabled.
                    restore = false;
                    JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();
                    // If stubs is missing or is not an Int32, the toast falls back to the number
                    // of inputs sent.
                    int stubs = result.TryGetProperty("stubs", out JsonElement s) && s.ValueKind == JsonValueKind.Number
                        && s.TryGetInt32(out int n) ? n : inputs.Count;
                    // When totals is absent, a default JsonElement is handed to Dec for all three
                    // amounts.
                    JsonElement totals = result.TryGetProperty("totals", out JsonElement t) ? t : default;
                    dlg.Close();
                    ToastService.Show($"✓ Paie calculée : {stubs} talon(s)  •  brut {ModuleFormParts.Money(Dec(totals, "gross"))}  •  net {ModuleFormParts.Money(Dec(totals, "net"))}  •  DAS {ModuleFormParts.Money(Dec(totals, "remittance"))}",
                        ToastKind.Success, 9000);
                    await view.LoadAsync();
                }
                catch (Exception ex)
                {
                    // This message stays visible unless the check below shows that the period was
                    // calculated anyway.
                    error.Text = PaieCommun.Decrire(ex);
                    // Le serveur a pu calculer malgré la coupure : on le vérifie avant de laisser recommencer
                    try
                    {
                        await view.LoadAsync();
                        // A status other than Open on the reloaded period means the server
                        // completed the calculation despite the exception.
                        PeriodInfo? reloaded = view._periods.FirstOrDefault(p => p.Id == period.Id);
                        if (reloaded != null && reloaded.Status != PayPeriodStatus.Open)
                        {
                            dlg.Close();
                            view.ShowStatus("La connexion a été interrompue, mais le serveur a calculé " + period.Number
                                + ". Ouvre ses talons pour vérifier avant de recommencer.", true);
                            restore = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                // Re-enabled only when there are rows left to calculate.
                if (restore)
                    ok.IsEnabled = rows.Count > 0;
            }
        }
    }

    // Modifier la fiche de paie d'un employé
    private sealed partial class EmployeeEditor
    {
        /// <summary>
        /// These fields must be assigned before any click handler runs; null! only silences
        /// nullability warnings.
        /// </summary>
        public Window dlg = null!;
        public TextBlock error = null!;
        public TextBox first = null!;
        /// <summary>
        /// The employee as loaded; every comparison below uses it as the baseline, so only
        /// differences go into the patch.
        /// </summary>
        public EmployeeInfo emp = null!;
        public TextBox last = null!;
        public TextBox email = null!;
        public ComboBox status = null!;
        public ComboBox juris = null!;
        public ComboBox freq = null!;
        public DatePicker term = null!;
        public TextBox rate = null!;
        public TextBox salary = null!;
        public TextBox vac = null!;
        public TextBox fedClaim = null!;
        public TextBox qcClaim = null!;
        public TextBox fedExtra = null!;
        public TextBox qcExtra = null!;
        public TextBox inst = null!;
        public TextBox transit = null!;
        public TextBox account = null!;
        public CheckBox deposit = null!;
        public PayrollCompleteView view = null!;

        internal void OnCancelClick(object? sender, RoutedEventArgs e) => dlg.Close();

        /// <summary>
        /// Each check returns early with its message in error, so the PUT is sent only after all
        /// checks pass. Patch values are strings, enum names, a DateTime, decimals or a bool.
        /// </summary>
        internal async void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            error.Text = "";
            var patch = new Dictionary<string, object>();
            if (Trimmed(first) != emp.FirstName)
                patch["firstName"] = Trimmed(first);
            if (Trimmed(last) != emp.LastName)
                patch["lastName"] = Trimmed(last);
            if (Trimmed(email) != emp.Email)
            {
                // An empty email is accepted as a change; any other value must contain an @.
                if (Trimmed(email).Length > 0 && !Trimmed(email).Contains('@'))
                {
                    error.Text = "Le courriel ne semble pas valide.";
                    return;
                }
                patch["email"] = Trimmed(email);
            }

            // Enum values are sent by name through ToString.
            PayrollEmployeeStatus newStatus = SelectedTag(status, emp.Status);
            if (newStatus != emp.Status)
                patch["status"] = newStatus.ToString();
            TaxJurisdiction jurisdiction = SelectedTag(juris, emp.Jurisdiction);
            if (jurisdiction != emp.Jurisdiction)
                patch["jurisdiction"] = jurisdiction.ToString();
            PayFrequency frequency = SelectedTag(freq, emp.Frequency);
            if (frequency != emp.Frequency)
                patch["frequency"] = frequency.ToString();

            // Only the date part is compared, so a time component never counts as a change.
            DateTime? end = term.SelectedDate?.Date;
            if (end != emp.TerminationDate?.Date)
            {
                // Clearing an existing termination date is refused rather than being sent.
                if (!end.HasValue)
                {
                    error.Text = "Effacer une date de fin d'emploi n'est pas possible ici ; remets le statut à « Actif » et conserve la date, ou contacte le soutien.";
                    return;
                }
                patch["terminationDate"] = end.Value;
            }

            // A blank rate or salary counts as zero, so one of them can be blanked to switch the
            // employee's pay type.
            if (!ReadField(rate, "Taux horaire", 10000m, emp.HourlyRate, "hourlyRate", true, patch))
                return;
            if (!ReadField(salary, "Salaire annuel", 10000000m, emp.AnnualSalary, "annualSalary", true, patch))
                return;
            // These are the effective values: the new one if it changed, else the stored one.
            // Example: stored rate 25 and salary 0, user types 52000 but keeps 25, so both are
            // above zero and the save is rejected.
            decimal hourly = patch.TryGetValue("hourlyRate", out object? h) ? (decimal)h : emp.HourlyRate;
            decimal annual = patch.TryGetValue("annualSalary", out object? a) ? (decimal)a : emp.AnnualSalary;
            if (hourly > decimal.Zero && annual > decimal.Zero)
            {
                error.Text = "Indique soit un taux horaire, soit un salaire annuel, pas les deux.";
                return;
            }
            if (hourly == decimal.Zero && annual == decimal.Zero)
            {
                error.Text = "Indique un taux horaire ou un salaire annuel.";
                return;
            }
            // The vacation rate cannot be blank and is capped at 0.20.
            if (!ReadField(vac, "Taux de vacances", 0.20m, emp.VacationRate, "vacationRate", false, patch))
                return;
            if (!ReadField(fedClaim, "Montant personnel fédéral", 200000m, emp.FederalClaim, "federalClaimAmount", false, patch))
                return;
            if (!ReadField(qcClaim, "Montant personnel Québec", 200000m, emp.QuebecClaim, "quebecClaimAmount", false, patch))
                return;
            // Extra withholdings may be blank, which is read as zero.
            if (!ReadField(fedExtra, "Retenue fédérale supplémentaire", 100000m, emp.AdditionalFederalTax, "additionalFederalTax", true, patch))
                return;
            if (!ReadField(qcExtra, "Retenue Québec supplémentaire", 100000m, emp.AdditionalQuebecTax, "additionalQuebecTax", true, patch))
                return;

            // Coordonnées bancaires : envoyées seulement si saisies
            if (Trimmed(inst).Length > 0)
                patch["bankInstitution"] = Trimmed(inst);
            // A blank bank field adds nothing to the patch; unlike the other fields, a filled one
            // is sent even if it matches the stored value.
            if (Trimmed(transit).Length > 0)
                patch["bankTransit"] = Trimmed(transit);
            if (Trimmed(account).Length > 0)
                patch["bankAccount"] = Trimmed(account);
            // An indeterminate checkbox (null) counts as unchecked.
            if (deposit.IsChecked.GetValueOrDefault() != emp.DirectDeposit)
                patch["directDepositEnabled"] = deposit.IsChecked.GetValueOrDefault();

            // Avoids sending a request that would change nothing.
            if (patch.Count == 0)
            {
                error.Text = "Aucun changement à enregistrer.";
                return;
            }

            // Disabled for the duration of the request; the finally block always re-enables it,
            // even after success.
            ok.IsEnabled = false;
            try
            {
                using HttpClient http = NewHttp();
                HttpResponseMessage response = await http.PutAsJsonAsync($"{ApiBase()}/api/tenant/payroll/employees/{emp.Id}", patch);
                if (!response.IsSuccessStatusCode)
                {
                    error.Text = await PaieCommun.DecrireAsync(response);
                    return;
                }
                JsonElement result = await response.Content.ReadFromJsonAsync<JsonElement>();
                // The account number is cleared from the box once the server has accepted it.
                account.Text = "";
                string masked = Str(result, "bankAccountMasked");
                dlg.Close();
                // The masked account is shown only when an account number was sent and the
                // response returned a non-empty mask.
                ToastService.Success("✓ " + emp.FullName + " modifié"
                    + (patch.ContainsKey("bankAccount") && masked.Length > 0 ? " (compte " + masked + ")." : "."));
                await view.LoadAsync();
            }
            catch (Exception ex)
            {
                error.Text = PaieCommun.Decrire(ex);
            }
            finally
            {
                ok.IsEnabled = true;
            }
        }

        // Montant d'un champ : vide = requis ou zéro selon le champ ; ajouté au patch s'il a changé
        private bool ReadField(TextBox t, string label, decimal max, decimal old, string key, bool blankIsZero, Dictionary<string, object> patch)
        {
            // Example: for the vacation rate (max 0.20), "0.25" fails. A blank value is 0 when
            // blankIsZero is true. A value equal to old is valid but not added to the patch.
            string text = Trimmed(t);
            decimal value;
            if (text.Length == 0)
            {
                if (!blankIsZero)
                {
                    error.Text = "« " + label + " » est requis.";
                    return false;
                }
                value = decimal.Zero;
            }
            else if (!ModuleFormParts.TryParseDecimal(text, out value) || value < decimal.Zero || value > max)
            {
                // Shows the maximum with at most two decimals using the Fr format, then focuses
                // the bad field.
                error.Text = $"« {label} » doit être un nombre entre 0 et {max.ToString("#,##0.##", Fr)}.";
                t.Focus();
                return false;
            }
            if (value != old)
                patch[key] = value;
            return true;
        }
    }
}
