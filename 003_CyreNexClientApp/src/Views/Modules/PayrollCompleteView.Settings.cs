/*
 * Loads the tenant's payroll settings from the API, opens a modal dialog to edit them, and saves
 * them back. The GET must succeed before any control is built, and every field is seeded from the
 * returned JSON. Saving checks the inputs locally, stops at the first rule that fails, then PUTs
 * the whole set and closes the dialog with true only when the server accepts it. A separate button
 * posts to an encryption endpoint and shows its counts inline without closing the dialog.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Shared;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed partial class PayrollCompleteView : UserControl
{
    /// <summary>
    /// Réglages de paie du tenant : numéros d'employeur (RP, RS, NEQ), taux de cotisation FSS/CNESST,
    /// cotisation à la formation, fréquence de paie par défaut, banque émettrice du dépôt direct
    /// (CPA 1464), compte de retour et chiffrement des coordonnées bancaires existantes.
    /// </summary>
    private async Task OpenSettingsAsync()
    {
        // Clears any earlier status first so an old error does not stay on screen next to the new
        // result.
        ClearStatus();
        JsonElement s;
        try
        {
            using var http = NewHttp();
            var r = await http.GetAsync(ApiBase() + "/api/tenant/payroll/settings");
            // Any non-success response returns before the dialog exists, so the form never opens
            // with missing settings.
            if (!r.IsSuccessStatusCode) { ShowStatus("Réglages de paie : " + await PaieCommun.DecrireAsync(r), true); return; }
            s = await r.Content.ReadFromJsonAsync<JsonElement>();
        }
        catch (Exception e) { ShowStatus("Réglages de paie : " + PaieCommun.Decrire(e), true); return; }

        var dlg = NewDialog("Réglages de paie", 660, 780);
        // Seeds each box from the fetched JSON by key and caps its length; `s` is always assigned
        // by this point because every failure path above returns.
        TextBox Champ(string key, string placeholder, int max) =>
            new TextBox { Text = Str(s, key), PlaceholderText = placeholder, MaxLength = max };
        var rp = Champ("federalBusinessNumber", "123456789RP0001", 15);
        var rs = Champ("quebecPayrollAccountNumber", "1234567890RS0001", 16);
        var neq = Champ("quebecEnterpriseNumber", "10 chiffres", 10);
        // Rates travel as fractions but are edited as percentages: a stored 0.0165 shows as 1,65
        // here, and the save path divides the parsed text back into a fraction.
        var fss = new TextBox { Text = Num(Dec(s, "healthServicesFundRate") * 100), PlaceholderText = "1,65" };
        var cnesst = new TextBox { Text = Num(Dec(s, "cnesstRate") * 100), PlaceholderText = "2,20" };
        var wsdrf = new CheckBox { Content = "Cotisation à la formation de la main-d'œuvre (1 %) : masse salariale de plus de 2 M$", IsChecked = Bool(s, "wsdrfRequired") };
        // BiWeekly is the fallback handed to EnumOf when the stored default frequency cannot be
        // read.
        var defFreq = EnumCombo(PayFrequencies, FrequencyLabel, EnumOf(s, "defaultFrequency", PayFrequency.BiWeekly));
        var oInst = Champ("originatorInstitution", "3 chiffres", 3);
        var oTransit = Champ("originatorTransit", "5 chiffres", 5);
        // Account boxes never receive Text. When the matching "Set" flag is true, only the masked
        // value appears, and only in the placeholder, so the full number is never put into the
        // control.
        var oAccount = new TextBox { PasswordChar = '•', MaxLength = 12,
            PlaceholderText = Bool(s, "originatorAccountSet") ? "Actuel : " + Str(s, "originatorAccountMasked") + " — vide = inchangé" : "7 à 12 chiffres" };
        var oShort = Champ("originatorShortName", "15 caractères au plus", 15);
        var oLong = Champ("originatorLongName", "30 caractères au plus", 30);
        var rInst = Champ("originatorReturnInstitution", "3 chiffres", 3);
        var rTransit = Champ("originatorReturnTransit", "5 chiffres", 5);
        var rAccount = new TextBox { PasswordChar = '•', MaxLength = 12,
            PlaceholderText = Bool(s, "originatorReturnAccountSet") ? "Actuel : " + Str(s, "originatorReturnAccountMasked") + " — vide = inchangé" : "7 à 12 chiffres" };
        var error = NewErrorText();

        var c = new StackPanel { Margin = new Thickness(24, 18), Spacing = 10 };
        c.Children.Add(ModuleViewHelper.H2("Numéros d'employeur"));
        c.Children.Add(ModuleFormParts.Field("Numéro d'entreprise de l'ARC — compte de retenues (RP)", rp));
        c.Children.Add(ModuleFormParts.Columns(
            ModuleFormParts.Field("Compte de retenues du Québec (RS)", rs), ModuleFormParts.Field("NEQ", neq)));
        c.Children.Add(ModuleViewHelper.Hint("Le numéro RP est exigé pour produire le XML T4 ; le compte RS et le NEQ servent au Relevé 1."));

        c.Children.Add(ModuleViewHelper.H2("Cotisations de l'employeur"));
        c.Children.Add(ModuleFormParts.Columns(
            ModuleFormParts.Field("Fonds des services de santé (%)", fss),
            ModuleFormParts.Field("CNESST (%)", cnesst)));
        c.Children.Add(wsdrf);
        c.Children.Add(ModuleFormParts.Field("Fréquence de paie par défaut", defFreq));

        c.Children.Add(ModuleViewHelper.H2("Banque émettrice — dépôt direct (CPA 1464)"));
        c.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Institution", oInst), ModuleFormParts.Field("Transit", oTransit)));
        c.Children.Add(ModuleFormParts.Field("Numéro de compte", oAccount));
        c.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Nom court (15 car.)", oShort), ModuleFormParts.Field("Nom long (30 car.)", oLong)));
        c.Children.Add(ModuleViewHelper.H2("Compte de retour"));
        c.Children.Add(ModuleFormParts.Columns(ModuleFormParts.Field("Institution", rInst), ModuleFormParts.Field("Transit", rTransit)));
        c.Children.Add(ModuleFormParts.Field("Numéro de compte", rAccount));
        c.Children.Add(ModuleViewHelper.Hint("Les numéros de compte ne sont jamais réaffichés (••••1234). Un champ vide ne change rien ; un format invalide est refusé avec la raison."));

        c.Children.Add(ModuleViewHelper.H2("Protection des coordonnées bancaires"));
        // Stays hidden until an encryption attempt finishes, then holds either the counts or the
        // error text.
        var chiffrerResultat = new TextBlock { FontSize = 12, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Foreground = Avalonia.Media.Brush.Parse("#0F2A47"), IsVisible = false };
        var chiffrer = new Button { Content = "🔒  Chiffrer les coordonnées existantes", Classes = { "ghost" }, HorizontalAlignment = HorizontalAlignment.Left };
        chiffrer.Click += async (_, _) =>
        {
            // Hides the previous outcome at the start of each click so a stale message is not read
            // as the new one.
            chiffrerResultat.IsVisible = false;
            try
            {
                using var http = NewHttp();
                // Sends no body. The server picks which stored accounts to encrypt, and the dialog
                // only reports what it did.
                var resp = await http.PostAsync(ApiBase() + "/api/tenant/payroll/settings/chiffrer", null);
                if (!resp.IsSuccessStatusCode) { chiffrerResultat.Text = "Chiffrement : " + await PaieCommun.DecrireAsync(resp); chiffrerResultat.IsVisible = true; return; }
                var e = await resp.Content.ReadFromJsonAsync<JsonElement>();
                // In the mock branch, comptesMisCourant is read with GetProperty, which throws if
                // the property is absent. That exception is caught below and shown in the same
                // text block.
                chiffrerResultat.Text = Bool(e, "mock")
                    ? $"Clé AWS KMS non configurée : {e.GetProperty("comptesMisCourant")} compte(s) considéré(s) déjà protégé(s), rien n'a changé. Un administrateur plateforme active AWS:KmsKeyArn ; les numéros déjà chiffrés restent lisibles."
                    : $"{Int(e, "comptesChiffres")} compte(s) chiffré(s) avec succès ; {Int(e, "comptesMisCourant")} déjà protégé(s).";
                chiffrerResultat.IsVisible = true;
            }
            catch (Exception ex) { chiffrerResultat.Text = PaieCommun.Decrire(ex); chiffrerResultat.IsVisible = true; }
        };
        c.Children.Add(chiffrer);
        c.Children.Add(chiffrerResultat);

        var annuler = new Button { Content = "Annuler", Classes = { "ghost" } };
        // Cancel closes with null and a successful save closes with true, so the caller can tell
        // the two apart.
        annuler.Click += (_, _) => dlg.Close(null);
        var ok = new Button { Content = "Enregistrer", Classes = { "ft-primary" } };
        ok.Click += async (_, _) =>
        {
            error!.IsVisible = false;
            // RS is required. RP is not checked here and goes to the server as null when it is
            // blank.
            if (!PaieCommun.NumEffectif(rs.Text)) { avertir(error, "Le compte de retenues du Québec (RS) est obligatoire."); return; }
            if (!PaieCommun.NeqValide(neq.Text)) { avertir(error, "Le NEQ doit comporter 10 chiffres."); return; }
            // FSS is required. A null result from TauxOptionnel is the only failure signal, and a
            // blank box is treated as invalid too.
            var taux = PaieCommun.TauxOptionnel(fss.Text);
            if (taux == null) { avertir(error, "Le taux du Fonds des services de santé doit être un nombre entre 0 et 100."); return; }
            decimal? taux2 = null;
            // CNESST is optional. When it is blank, taux2 stays null, and null / 100 stays null,
            // so the server gets cnesstRate = null rather than zero.
            if (cnesst.Text.HasContent())
            {
                taux2 = PaieCommun.TauxOptionnel(cnesst.Text);
                if (taux2 == null) { avertir(error, "Le taux CNESST doit être un nombre entre 0 et 100."); return; }
            }
            // Institution and transit are required for the originator, while its account number
            // may be blank. A blank account is accepted because the server already has one, or
            // leaves it unset.
            if (!PaieCommun.InstitutionValide(oInst.Text) || !PaieCommun.TransitValide(oTransit.Text)) { avertir(error, "La banque émettrice doit avoir une institution de 3 chiffres et un transit de 5 chiffres."); return; }
            if (oAccount.Text.HasContent() && !PaieCommun.CompteValide(oAccount.Text)) { avertir(error, "Le numéro de compte émetteur doit comporter 7 à 12 chiffres."); return; }
            // The return account follows the same rules as the originator: institution and transit
            // are required, and the account number is checked only when it is filled in.
            if (!PaieCommun.InstitutionValide(rInst.Text) || !PaieCommun.TransitValide(rTransit.Text)) { avertir(error, "Le compte de retour doit avoir une institution de 3 chiffres et un transit de 5 chiffres."); return; }
            if (rAccount.Text.HasContent() && !PaieCommun.CompteValide(rAccount.Text)) { avertir(error, "Le numéro de compte du compte de retour doit comporter 7 à 12 chiffres."); return; }
            try
            {
                using var http = NewHttp();
                // Sends every field in one request. Blank optional text becomes null through
                // EmNull, while NEQ, institutions and transits go out raw because they have
                // already passed validation. For example, if TauxOptionnel reads "1,65" as 1.65,
                // the body carries 0.0165. The frequency is looked up by SelectedIndex in
                // PayFrequencies, so the combo must list items in that same order.
                var resp = await http.PutAsJsonAsync(ApiBase() + "/api/tenant/payroll/settings",
                    new
                    {
                        federalBusinessNumber = rp.Text.EmNull(), quebecPayrollAccountNumber = rs.Text.EmNull(), quebecEnterpriseNumber = neq.Text,
                        healthServicesFundRate = taux.Value / 100, cnesstRate = taux2 / 100, wsdrfRequired = wsdrf!.IsChecked == true,
                        defaultFrequency = PayFrequencies[defFreq!.SelectedIndex],
                        originatorInstitution = oInst.Text, originatorTransit = oTransit.Text, originatorAccount = oAccount.Text.EmNull(),
                        originatorShortName = oShort.Text.EmNull(), originatorLongName = oLong.Text.EmNull(),
                        originatorReturnInstitution = rInst.Text, originatorReturnTransit = rTransit.Text, originatorReturnAccount = rAccount.Text.EmNull(),
                    });
                // A server rejection keeps the dialog open and shows the server's reason in the
                // same error block as local validation failures.
                if (!resp.IsSuccessStatusCode) { avertir(error, await PaieCommun.DecrireAsync(resp)); return; }
                dlg.Close(true);
            }
            catch (Exception ex) { avertir(error, PaieCommun.Decrire(ex)); }
        };
        // The error text block is shared by every validation and save failure, and each failure
        // makes it visible again.
        dlg.Content = DialogLayout(c, error, annuler, ok);
        // Awaits until the dialog closes. The true or null close result is not examined here.
        await ShowDialogAsync(dlg);
    }
}
