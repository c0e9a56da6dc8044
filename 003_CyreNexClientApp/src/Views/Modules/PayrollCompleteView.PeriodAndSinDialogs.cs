using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Paie — le volet complet, côté Entreprise : les périodes de paie et le NAS des
/// employés.
/// </summary>
public sealed partial class PayrollCompleteView : UserControl
{
    /// <summary>
    /// Nouvelle période — celle d'après la dernière de la fréquence choisie.
    /// <para>
    /// La référence est la fin la plus tardive du groupe de fréquence — la suivante
    /// reprend la journée d'après. On la propose pré‑remplie, pour n'avoir qu'à
    /// l'ajuster au besoin.
    /// </para>
    /// </summary>
    private async System.Threading.Tasks.Task ShowCreatePeriodDialogAsync()
    {
        ClearStatus();
        var dlg = NewDialog("Nouvelle période de paie", 520, 560);

        // La fréquence d'abord : c'est elle qui détermine la suggestion des dates.
        // Par défaut, la plus courante chez les employés actifs.
        var freqCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var f in PayFrequencies)
            freqCombo.Items.Add(new ComboBoxItem { Content = FrequencyLabel(f), Tag = f });
        // Picks the frequency most common among active employees, and Biweekly when there are
        // none. If that value is not in PayFrequencies, IndexOf returns -1 and nothing is
        // selected.
        freqCombo.SelectedIndex = Array.IndexOf(PayFrequencies,
            _employees.Where(x => x.IsActive).GroupBy(x => x.Frequency)
                .OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault(PayFrequency.BiWeekly));

        var startPicker = new DatePicker();
        var endPicker = new DatePicker();
        var payPicker = new DatePicker();
        var error = NewErrorText();
        var lastSuggestion = (s: DateTime.MinValue, e: DateTime.MinValue, p: DateTime.MinValue);

        // Propose les dates d'après la dernière période de la fréquence voulue. Rien
        // n'est écrit dans les champs s'ils ont déjà été ajustés à la main.
        void SuggestNext()
        {
            if (freqCombo.SelectedItem is not ComboBoxItem { Tag: PayFrequency freq }) return;
            var periods = _periods.Where(x => x.Frequency == freq).ToList();
            // With no period of this frequency, all three dates fall on today. Otherwise start is
            // the day after the latest end; for example, a latest end on the 14th with 14 days
            // gives start on the 15th and end on the 28th, and the pay date moves forward by the
            // same count from the latest pay date.
            var (s, e, p) = periods.Count == 0
                ? (DateTime.Today, DateTime.Today, DateTime.Today)
                : (periods.Max(x => x.PeriodEnd).AddDays(1),
                   periods.Max(x => x.PeriodEnd).AddDays(FrequencyToDays(freq)),
                   periods.Max(x => x.PayDate).AddDays(FrequencyToDays(freq)));
            // A field is overwritten only while all three still hold the previous suggestion, so
            // changing frequency never erases a date typed by hand. An empty picker counts as
            // DateTime.MinValue, which matches the initial lastSuggestion, so the first call
            // always fills the fields.
            if ((startPicker.SelectedDate?.DateTime.Date ?? DateTime.MinValue) == lastSuggestion.s
                && (endPicker.SelectedDate?.DateTime.Date ?? DateTime.MinValue) == lastSuggestion.e
                && (payPicker.SelectedDate?.DateTime.Date ?? DateTime.MinValue) == lastSuggestion.p)
            {
                startPicker.SelectedDate = new DateTimeOffset(s.Date);
                endPicker.SelectedDate = new DateTimeOffset(e.Date);
                payPicker.SelectedDate = new DateTimeOffset(p.Date);
            }
            // Records what the fields show now, not the new proposal: if the user edited a field,
            // later frequency changes keep matching nothing and leave the fields alone.
            lastSuggestion = (
                startPicker.SelectedDate?.DateTime.Date ?? DateTime.MinValue,
                endPicker.SelectedDate?.DateTime.Date ?? DateTime.MinValue,
                payPicker.SelectedDate?.DateTime.Date ?? DateTime.MinValue);
        }
        // Called once before the handler is attached, so the fields are already filled when the
        // dialog opens.
        SuggestNext();
        freqCombo.SelectionChanged += (_, _) => SuggestNext();

        var form = new StackPanel { Margin = new Thickness(24, 18), Spacing = 10 };
        form.Children.Add(ModuleFormParts.Field("Fréquence de paie", freqCombo));
        form.Children.Add(ModuleFormParts.Field("Début de la période *", startPicker));
        form.Children.Add(ModuleFormParts.Field("Fin de la période *", endPicker));
        form.Children.Add(ModuleFormParts.Field("Date de paie *", payPicker));
        form.Children.Add(ModuleViewHelper.Hint(
            "Les dates sont proposées d'après la dernière période de cette fréquence : modifie-les au besoin. "
            + "Une période ne peut pas en chevaucher une autre de même fréquence."));

        var cancel = new Button { Content = "Annuler" };
        cancel.Classes.Add("ghost");
        cancel.Click += (_, _) => dlg.Close();
        var create = new Button { Content = "Créer la période" };
        create.Classes.Add("ft-primary");
        create.Click += async (_, _) =>
        {
            error.Text = "";
            if (freqCombo.SelectedItem is not ComboBoxItem { Tag: PayFrequency freq })
            {
                error.Text = "Choisis la fréquence de paie.";
                freqCombo.Focus();
                return;
            }
            if (startPicker.SelectedDate is not { } sd) { error.Text = "Le début de la période est requis."; startPicker.Focus(); return; }
            if (endPicker.SelectedDate is not { } ed) { error.Text = "La fin de la période est requise."; endPicker.Focus(); return; }
            if (payPicker.SelectedDate is not { } pd) { error.Text = "La date de paie est requise."; payPicker.Focus(); return; }
            // Only the order of the dates is checked here; overlap with another period of the same
            // frequency is left to the server, whose message is shown on failure.
            if (ed.Date < sd.Date) { error.Text = "La fin ne peut pas précéder le début."; endPicker.Focus(); return; }
            // The pay date may equal the period end but never fall before it.
            if (pd.Date < ed.Date) { error.Text = "La paie tombe au plus tôt à la fin de la période."; payPicker.Focus(); return; }
            // Disabled during the request so a double click cannot post the same period twice;
            // finally re-enables it on every path.
            create.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                var resp = await http.PostAsJsonAsync($"{ApiBase()}/api/tenant/payroll/periods", new
                {
                    frequency = (int)freq,
                    periodStart = sd.Date,
                    periodEnd = ed.Date,
                    payDate = pd.Date,
                });
                if (!resp.IsSuccessStatusCode)
                {
                    error.Text = await PaieCommun.DecrireAsync(resp);
                    return;
                }
                dlg.Close();
                ToastService.Success($"✓ Période du {ed:d-M-yyyy} créée.");
                // The reload runs after the dialog has closed, so an exception it raises sets text
                // on a dialog that is no longer shown.
                await LoadPayrollAsync(openNewPeriod: true);
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { create.IsEnabled = true; }
        };

        dlg.Content = DialogLayout(form, error, cancel, create);
        await ShowDialogAsync(dlg);
    }

    /// <summary>
    /// Le NAS. Saisi dans un champ masqué puis chiffré côté serveur : il n'est plus
    /// jamais renvoyé en clair, seuls les trois derniers chiffres reviennent pour
    /// confirmer. Il sert aux feuillets T4 et au Relevé 1.
    /// </summary>
    private async System.Threading.Tasks.Task ShowSinDialogAsync(EmployeeInfo emp)
    {
        ClearStatus();
        var dlg = NewDialog($"NAS — {emp.FullName}", 460, 300);

        // PasswordChar masque la saisie ; on ne compte que les chiffres à l'envoi.
        var box = new TextBox { PasswordChar = '•', PlaceholderText = "9 chiffres", MaxLength = 15 };
        var error = NewErrorText();

        var form = new StackPanel { Margin = new Thickness(24, 18), Spacing = 10 };
        form.Children.Add(ModuleFormParts.Field("Numéro d'assurance sociale", box));
        form.Children.Add(ModuleViewHelper.Hint(
            "Le NAS est chiffré dès l'enregistrement. Il ne sera plus jamais affiché en clair : seuls les 3 derniers chiffres "
            + "(•••-•••-123) apparaissent. Il sert aux feuillets T4 et au Relevé 1."));

        var cancel = new Button { Content = "Annuler" };
        cancel.Classes.Add("ghost");
        cancel.Click += (_, _) => dlg.Close();
        var ok = new Button { Content = "Enregistrer" };
        ok.Classes.Add("ft-primary");
        ok.Click += async (_, _) =>
        {
            error.Text = "";
            // Only digits count, so spaces or dashes typed between groups are accepted; MaxLength
            // 15 leaves room for those separators around the 9 digits.
            var chiffres = new string((box.Text ?? "").Where(char.IsDigit).ToArray());
            // Only the count is checked on this side; any further check of the number is left to
            // the server.
            if (chiffres.Length != 9)
            {
                error.Text = "Le NAS doit contenir 9 chiffres.";
                box.Focus();
                return;
            }
            // Blocks a second PUT while the first is pending; finally turns the button back on
            // even after an error.
            ok.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                var resp = await http.PutAsJsonAsync(
                    $"{ApiBase()}/api/tenant/payroll/employees/{emp.Id}/sin", new { sin = chiffres });
                if (!resp.IsSuccessStatusCode)
                {
                    error.Text = await PaieCommun.DecrireAsync(resp);
                    return;
                }
                // Le serveur ne renvoie que la version masquée.
                var masque = Str(await resp.Content.ReadFromJsonAsync<JsonElement>(), "sin");
                // On vide le champ de saisie avant de fermer.
                box.Text = "";
                dlg.Close();
                ToastService.Success($"✓ NAS de {emp.FullName} enregistré ({masque}).");
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { ok.IsEnabled = true; }
        };

        dlg.Content = DialogLayout(form, error, cancel, ok);
        await ShowDialogAsync(dlg);
    }
}
