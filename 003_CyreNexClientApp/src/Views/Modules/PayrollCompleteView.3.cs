/*
 * Two payroll dialogs are built and run here: one adds an employee, the other edits the company's
 * payroll settings. Both follow the same sequence: clear the status, build a dialog with
 * NewDialog, stack labelled fields in a panel, wire a cancel button and an async confirm button,
 * then show it through DialogLayout and ShowDialogAsync. The employee dialog only POSTs the form.
 * The settings dialog first GETs the current settings and uses them to fill the fields, then PUTs
 * the edited values. A separate button POSTs a one-time repair that encrypts stored bank details.
 * Request failures inside a dialog go to its error text, and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Module « Paie » — tableau de bord de paie du locataire.
/// <para>Tout passe par l'API du locataire.</para></summary>
public sealed partial class PayrollCompleteView : UserControl
{
    // =====================================================================
    // Employés
    // =====================================================================
    private async Task NewEmployeeAsync()
    {
        // Clears any earlier module message before the dialog opens.
        ClearStatus();

        var dlg = NewDialog("Nouvel employé", 560, 640);

        // The suggested number is built from the loaded employee count plus one, with three
        // digits: with 4 employees it is "EMP-005", and with 999 it is "EMP-1000". The user can
        // overwrite it.
        var numBox = new TextBox { PlaceholderText = "ex. EMP-001", Text = $"EMP-{_employees.Count + 1:000}" };
        var fnBox = new TextBox { PlaceholderText = "Prénom" };
        var lnBox = new TextBox { PlaceholderText = "Nom" };
        var emailBox = new TextBox { PlaceholderText = "Courriel (facultatif)" };
        // The birth date starts empty, and the handler below accepts it staying empty.
        var dobBox = new DatePicker();
        var hireBox = new DatePicker { SelectedDate = DateTime.Today };
        var rateBox = new TextBox { PlaceholderText = "0,00" };
        var salaryBox = new TextBox { PlaceholderText = "0,00" };

        // Fréquence de paie + taux de vacances.
        var freqCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        // Each item carries its PayFrequency value in Tag, so the handler reads the enum back with
        // SelectedTag instead of parsing the label.
        foreach (var f in PayFrequencies)
            freqCombo.Items.Add(new ComboBoxItem { Content = FrequencyLabel(f), Tag = f });
        // Array.IndexOf returns -1 if Biweekly is not in PayFrequencies, and the combo then starts
        // with no selection.
        freqCombo.SelectedIndex = Array.IndexOf(PayFrequencies, PayFrequency.Biweekly);
        // The default is written with a decimal comma, the same format the hint below shows.
        var vacBox = new TextBox { Text = "0,04" };

        var error = NewErrorText();

        var panel = new StackPanel { Margin = new Thickness(24, 18), Spacing = 10 };
        panel.Children.Add(ModuleFormParts.Field("Numéro d'employé *", numBox));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Prénom *", fnBox), ModuleFormParts.Field("Nom *", lnBox)));
        panel.Children.Add(ModuleFormParts.Field("Courriel", emailBox));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Date de naissance *", dobBox), ModuleFormParts.Field("Date d'embauche *", hireBox)));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Taux horaire ($/h)", rateBox), ModuleFormParts.Field("Salaire annuel ($)", salaryBox)));
        panel.Children.Add(ModuleViewHelper.Hint("Indique l'un ou l'autre : un taux horaire (employé payé à l'heure) OU un salaire annuel (employé salarié)."));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Fréquence de paie", freqCombo), ModuleFormParts.Field("Taux de vacances", vacBox)));
        panel.Children.Add(ModuleViewHelper.Hint("Taux de vacances : 0,04 = 4 %  •  0,06 = 6 % (par exemple après 3 ans de service ou pour la construction)."));

        var cancel = new Button { Content = "Annuler" };
        cancel.Classes.Add("ghost");
        cancel.Click += (_, _) => dlg.Close();
        var ok = new Button { Content = "Ajouter" };
        ok.Classes.Add("ft-primary");
        // The hire date is the only hard check. Every other value is read as optional or falls
        // back to a default.
        ok.Click += async (_, _) =>
        {
            error.Text = "";
            // SelectedDate is nullable, so the property pattern both rejects null and binds the
            // value; on null the hire box gets focus and nothing is sent.
            if (hireBox.SelectedDate is not { } hireOffset)
            { error.Text = "Date d'embauche invalide."; hireBox.Focus(); return; }
            // Only the DateTime part of the picker's DateTimeOffset is sent, so the offset is
            // dropped.
            var hired = hireOffset.DateTime;
            DateTime? birth = null;
            if (dobBox.SelectedDate is { } dob) birth = dob.DateTime;
            // An empty or unparseable rate becomes null rather than zero. Rate and salary are
            // parsed independently, so both, one or neither may be sent.
            decimal? rate = ModuleFormParts.TryParseDecimal(ModuleFormParts.Val(rateBox), out var r) ? r : null;
            decimal? salary = ModuleFormParts.TryParseDecimal(ModuleFormParts.Val(salaryBox), out var s) ? s : null;
            // Text that does not parse falls back to 0.04, so a vacation rate is always sent.
            decimal vac = ModuleFormParts.TryParseDecimal(ModuleFormParts.Val(vacBox), out var vv) ? vv : 0.04m;
            var freq = SelectedTag(freqCombo, PayFrequency.Biweekly);

            try
            {
                // A client is created for this request and disposed when the try block ends.
                using var http = NewHttp();
                // The anonymous object serializes with these camelCase property names, and the
                // frequency goes out as the enum member's name.
                var ans = await http.PostAsJsonAsync($"{ApiBase()}/api/tenant/payroll/employees", new
                {
                    employeeNumber = ModuleFormParts.Val(numBox),
                    firstName = ModuleFormParts.Val(fnBox),
                    lastName = ModuleFormParts.Val(lnBox),
                    email = ModuleFormParts.Val(emailBox),
                    birthDate = birth,
                    startDate = hired,
                    hourlyRate = rate,
                    annualSalary = salary,
                    payFrequency = freq.ToString(),
                    vacationRate = vac
                });
                // On a non-success status the server's description is shown and the dialog stays
                // open so the user can correct the form.
                if (!ans.IsSuccessStatusCode) { error.Text = await PaieCommun.DecrireAsync(ans); return; }
                // The dialog closes and the toast appears only after the server accepted the
                // employee.
                dlg.Close();
                ToastService.Success("✓ Employé ajouté.");
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
        };

        dlg.Content = DialogLayout(panel, error, cancel, ok);
        await ShowDialogAsync(dlg);
    }

    // =====================================================================
    // Réglages de l'entreprise
    // =====================================================================
    private async Task OpenSettingsAsync()
    {
        // Clears any earlier module message before loading the settings.
        ClearStatus();

        // Declared outside the try so the response is still in scope once loading has succeeded.
        HttpResponseMessage? ans;
        try
        {
            using var http = NewHttp();
            ans = await http.GetAsync($"{ApiBase()}/api/tenant/payroll/settings");
            // A load failure is shown in the module's status line, not in a dialog, and no dialog
            // is opened.
            if (!ans.IsSuccessStatusCode) { StatusText.Text = await PaieCommun.DecrireAsync(ans); StatusText.IsVisible = true; return; }
        }
        catch (Exception ex) { StatusText.Text = PaieCommun.Decrire(ex); StatusText.IsVisible = true; return; }

        // The whole payload is kept as a JsonElement, and each field below reads its own property
        // from it.
        var s = await ans.Content.ReadFromJsonAsync<JsonElement>();

        var dlg = NewDialog("Réglages de paie", 660, 760);
        var error = NewErrorText();

        // Str reads the named property from the captured settings element. In Avalonia a MaxLength
        // of 0 means no limit.
        TextBox Box(string prop, string? placeholder = null, int max = 0) =>
            new() { Text = Str(s, prop), PlaceholderText = placeholder, MaxLength = max };

        var fss = Box("healthServicesFundRate");
        // Box first sets the raw value, and this overwrites it with a percentage when the property
        // is a number: 0.0165 becomes "1.65", with at most five decimals and no trailing zeros,
        // formatted in the current culture.
        if (s.TryGetProperty("healthServicesFundRate", out var fssEl) && fssEl.ValueKind == JsonValueKind.Number) fss.Text = (fssEl.GetDecimal() * 100m).ToString("0.#####");
        var cnesst = Box("cnesstRate");
        if (s.TryGetProperty("cnesstRate", out var csnEl) && csnEl.ValueKind == JsonValueKind.Number) cnesst.Text = (csnEl.GetDecimal() * 100m).ToString("0.#####");
        var rp = Box("federalBusinessNumber", "", 9);
        var rs = Box("quebecPayrollAccountNumber", "", 7);
        var neq = Box("quebecEnterpriseNumber", "", 10);
        // The box is ticked only when the property is the JSON literal true. False, a missing
        // property or a string all leave it unticked.
        var wsdrf = new CheckBox { Content = "Service des revenus forfaitaire (services déterminés) — exigeable", IsChecked = s.TryGetProperty("wsdrfRequired", out var w) && w.ValueKind == JsonValueKind.True };

        var defFreq = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var f in PayFrequencies)
            defFreq.Items.Add(new ComboBoxItem { Content = FrequencyLabel(f), Tag = f });
        // The stored frequency is matched by enum name, and Biweekly is used when the name is
        // missing or unknown.
        var fr = Enum.TryParse<PayFrequency>(Str(s, "defaultFrequency"), out var fp) ? fp : PayFrequency.Biweekly;
        defFreq.SelectedIndex = Array.IndexOf(PayFrequencies, fr);

        var oInst = Box("originatorInstitution", "", 3);
        var oTransit = Box("originatorTransit", "", 5);
        var oShort = Box("originatorShortName", "", 15);
        var oLong = Box("originatorLongName", "", 30);
        var rInst = Box("originatorReturnInstitution", "", 3);
        var rTransit = Box("originatorReturnTransit", "", 5);
        // Comptes : jamais préremplis, seul le masque enregistré s'affiche en filigrane.
        var oAccount = new TextBox { PasswordChar = '•', MaxLength = 12, Watermark = Str(s, "originatorAccountMask"), [ToolTip.TipProperty] = "Compte de fonctionnement de l'entreprise à votre banque (4 à 12 chiffres)." };
        var rAccount = new TextBox { PasswordChar = '•', MaxLength = 12, Watermark = Str(s, "originatorReturnAccountMask"), [ToolTip.TipProperty] = "Compte de retours (virement refusé ou rejeté de la banque)." };
        // These fields are already filled from the settings, so their mask watermark shows only if
        // the user empties them.
        oInst.Watermark = Str(s, "originatorInstitutionMask");
        oTransit.Watermark = Str(s, "originatorTransitMask");
        oShort.Watermark = Str(s, "originatorShortNameMask");
        oLong.Watermark = Str(s, "originatorLongNameMask");
        rInst.Watermark = Str(s, "originatorReturnInstitutionMask");
        rTransit.Watermark = Str(s, "originatorReturnTransitMask");

        // Bouton de réparation : chiffre les coordonnées bancaires encore enregistrées
        // EN CLAIR par une version antérieure (employés + banque émettrice).
        var chiffrerResultat = new TextBlock { IsVisible = false, Classes = { "ft-muted", "ft-small" }, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
        var chiffrer = new Button { Content = "🛡 Chiffrer les coordonnées bancaires existantes…", HorizontalAlignment = HorizontalAlignment.Left };
        chiffrer.Classes.Add("ghost");
        chiffrer.Click += async (_, _) =>
        {
            // The confirmation is owned by the settings dialog and returns true only when the user
            // chooses "Chiffrer".
            var ok = await new ConfirmDialog("Chiffrer les coordonnées bancaires existantes", "Chiffrer toutes les coordonnées bancaires de la paie (employés et banque émettrice) encore enregistrées en clair ?\n\nÀ faire une seule fois après la mise à jour du logiciel. Sans danger si c'est déjà fait : une valeur déjà chiffrée est laissée telle quelle.", "Chiffrer", "Annuler").ShowDialog<bool>(dlg);
            if (!ok) return;
            // Disabled while the request runs so it cannot be started twice; the finally block
            // turns it back on whatever the outcome.
            chiffrer.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                // The POST has no body; the endpoint itself is the whole request.
                var ansChif = await http.PostAsync($"{ApiBase()}/api/tenant/payroll/bank/chiffrer-existant", null);
                if (!ansChif.IsSuccessStatusCode) { error.Text = await PaieCommun.DecrireAsync(ansChif); return; }
                var resChif = await ansChif.Content.ReadFromJsonAsync<JsonElement>();
                // Dec returns a decimal, which is cast to int for the counts in the message.
                int employes = (int)Dec(resChif, "employesTouches");
                int chEmp = (int)Dec(resChif, "champsEmployesChiffres");
                int chRegl = (int)Dec(resChif, "champsReglagesChiffres");
                // When both field counts are zero, the "nothing to encrypt" text is shown. With
                // chEmp 6, employes 3 and chRegl 2 the message reads "6 champ(s) chez 3 employé(s)
                // et 2 champ(s)…".
                chiffrerResultat.Text = (chEmp + chRegl == 0)
                    ? "✓ Rien à chiffrer : toutes les coordonnées bancaires sont déjà chiffrées."
                    : $"✓ Chiffrement terminé : {chEmp} champ(s) chez {employes} employé(s) et {chRegl} champ(s) des réglages de la banque émettrice.";
                chiffrerResultat.IsVisible = true;
                // Clears an error left by an earlier failed attempt once this one succeeds.
                error.Text = "";
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { chiffrer.IsEnabled = true; }
        };

        var panel = new StackPanel { Margin = new Thickness(24, 18), Spacing = 10 };
        panel.Children.Add(ModuleFormParts.SectionTitle("CHARGES"));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Taux du FSS (%)", fss), ModuleFormParts.Field("Taux de la CNESST (%)", cnesst)));
        panel.Children.Add(wsdrf);
        panel.Children.Add(ModuleViewHelper.Hint("Service des revenus forfaitaire : cochez si votre entreprise y est inscrite (travailleurs rémunérés à forfait). Le taux est minoré — M-5."));
        panel.Children.Add(ModuleFormParts.SectionTitle("IDENTIFIANTS — SUPPORTS LÉGAUX (RQ / ARC)"));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Compte d'employeur RP (ARC)", rp), ModuleFormParts.Field("Compte d'employeur RS (Revenu Québec)", rs)));
        // A label-only Field fills the second column so the NEQ field keeps the same width as the
        // fields above it.
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("NEQ (Registraire des entreprises)", neq), ModuleFormParts.Field(" ")));
        panel.Children.Add(ModuleViewHelper.Hint("RP et RS figurent sur les relevés 1 (R1) et 29 (R29). Le NEQ est requis au relevé 1."));

        panel.Children.Add(ModuleFormParts.SectionTitle("CRÉATION DES VIREMENTS"));
        panel.Children.Add(ModuleViewHelper.Hint("Identité de votre entreprise pour le paiement en masse (Desjardins / SWIFT). Le fichier généré est chargé chez votre banque qui crédite directement les comptes de vos employés."));
        panel.Children.Add(ModuleFormParts.Field("Fréquence de paie par défaut", defFreq));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Institution de l'émetteur", oInst, "3 chiffres, ex. 815"), ModuleFormParts.Field("Transit de l'émetteur", oTransit, "5 chiffres, ex. 10725")));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Nom court (10 caractères)", oShort, "ex. CyreNex"), ModuleFormParts.Field("Nom court longue longueur (30)", oLong, "ex. CyreNex")));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Compte de l'émetteur", oAccount), ModuleFormParts.Field("Institution des retours", rInst)));
        panel.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Transit des retours", rTransit), ModuleFormParts.Field("Compte des retours", rAccount)));
        panel.Children.Add(ModuleViewHelper.Hint("Laissez un compte vide pour garder celui déjà enregistré. Renseigné, il est chiffré d'office, et la prochaine ouverture des Réglages montre Chiffré : l'ancien compte en clair a disparu."));

        panel.Children.Add(ModuleFormParts.SectionTitle("RÉPARATION"));
        panel.Children.Add(chiffrer);
        panel.Children.Add(chiffrerResultat);

        // The panel is wrapped in a scroll viewer so the long form stays reachable inside the
        // fixed-size dialog.
        var scroll = new ScrollViewer { Content = panel };

        var cancel = new Button { Content = "Annuler" };
        cancel.Classes.Add("ghost");
        cancel.Click += (_, _) => dlg.Close();
        var ok = new Button { Content = "Enregistrer" };
        ok.Classes.Add("ft-primary");
        ok.Click += async (_, _) =>
        {
            error.Text = "";
            // Taux en pourcentage dans le module ; l'API attend une fraction.
            if (!ModuleFormParts.TryParseDecimal(Val(fss), out var fssPct) || fssPct < 0 || fssPct > 4.26m)
            { error.Text = "Taux du FSS : entre 0 % et 4,26 %."; fss.Focus(); return; }
            // The CNESST rate is accepted from 0 % to 20 % inclusive.
            if (!ModuleFormParts.TryParseDecimal(Val(cnesst), out var csnPct) || csnPct < 0 || csnPct > 20)
            { error.Text = "Taux de la CNESST : entre 0 % et 20 %."; cnesst.Focus(); return; }

            // A dictionary is used instead of an anonymous object so the account keys below can be
            // added only when they have a value.
            var body = new Dictionary<string, object?>
            {
                ["federalBusinessNumber"] = Val(rp),
                ["quebecPayrollAccountNumber"] = Val(rs),
                ["quebecEnterpriseNumber"] = Val(neq),
                ["healthServicesFundRate"] = Math.Round(fssPct / 100m, 5),
                ["cnesstRate"] = Math.Round(csnPct / 100m, 5),
                ["wsdrfRequired"] = wsdrf.IsChecked ?? false,
                ["defaultFrequency"] = SelectedTag(defFreq, PayFrequency.Biweekly).ToString(),
                ["originatorInstitution"] = Val(oInst),
                ["originatorTransit"] = Val(oTransit),
                ["originatorShortName"] = Val(oShort),
                ["originatorLongName"] = Val(oLong),
                ["originatorReturnInstitution"] = Val(rInst),
                ["originatorReturnTransit"] = Val(rTransit)
            };
            // Le compte de l'émetteur n'est envoyé QUE s'il est ressaisi : vide,
            // la clé est absente de la requête, la valeur déjà enregistrée reste.
            if (Val(oAccount).Length > 0) body["originatorAccount"] = Val(oAccount);
            // The return account follows the same rule: it is sent only when retyped, otherwise
            // the key is left out.
            if (Val(rAccount).Length > 0) body["originatorReturnAccount"] = Val(rAccount);

            // Disabled during the PUT to prevent a second submission; re-enabled in finally.
            ok.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                var put = await http.PutAsJsonAsync($"{ApiBase()}/api/tenant/payroll/settings", body);
                if (!put.IsSuccessStatusCode) { error.Text = await PaieCommun.DecrireAsync(put); return; }
                // The typed account numbers are cleared from the boxes once the server has
                // accepted them.
                oAccount.Text = ""; rAccount.Text = "";
                dlg.Close();
                ToastService.Success("✓ Réglages de paie enregistrés.");
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { ok.IsEnabled = true; }
        };

        // The scroll viewer, not the bare panel, becomes the dialog's body, so the buttons stay
        // outside the scrolled area.
        dlg.Content = DialogLayout(scroll, error, cancel, ok);
        await ShowDialogAsync(dlg);
    }
}
