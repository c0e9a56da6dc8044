/*
 * Collects the inputs for a record of employment (ROE) and delegates its calculation, validation
 * and storage to the payroll API. Opening the window loads employees and reason codes into combo
 * boxes, whose indexes line up with the parallel lists _empIds and _codes. "Calculer et valider"
 * posts the form to the preview endpoint and shows the returned blocks, errors and warnings.
 * Saving is possible only after a preview with no errors. A successful save stores the record id
 * in _savedId, and that id enables downloading the data-entry sheet and marking the record as
 * transmitted with its serial number.
 */
#nullable enable
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Préparation du relevé d'emploi depuis la paie : calcul et validation côté serveur,
/// enregistrement, fiche de saisie pour ROE Web et suivi de la transmission.</summary>
internal sealed class RoeDialog : Avalonia.Controls.Window
{
    /// <summary>
    /// Items are display strings built in ChargerAsync, and the selected index is mapped to a Guid
    /// through _empIds.
    /// </summary>
    private readonly ComboBox _emp = new() { MinWidth = 320 };
    private readonly TextBox _last = new() { PlaceholderText = "AAAA-MM-JJ" };
    /// <summary>
    /// Dates are read by Date() in strict yyyy-MM-dd form; any other text, including blank, is sent
    /// to the server as null.
    /// </summary>
    private readonly TextBox _first = new() { PlaceholderText = "AAAA-MM-JJ (vide = date d'embauche ou lendemain du dernier ROE)" };
    private readonly ComboBox _reason = new() { MinWidth = 380 };
    private readonly TextBox _contact = new() { PlaceholderText = "Personne à joindre pour le motif" };
    private readonly TextBox _phone = new() { PlaceholderText = "418 555-0100" };
    /// <summary>
    /// Blank sends weeklyHours as null; unparseable text is sent as 0 because it goes through
    /// Montant.
    /// </summary>
    private readonly TextBox _weekly = new() { PlaceholderText = "Heures normales par semaine (salarié sans heures aux bulletins)" };
    /// <summary>
    /// Amounts default to "0" and are parsed by Montant, so bad input becomes 0 rather than an
    /// error.
    /// </summary>
    private readonly TextBox _vac = new() { Width = 110, Text = "0" };
    private readonly TextBox _other = new() { Width = 110, Text = "0" };
    /// <summary>
    /// The item order matters: Corps maps index 1 to "Unknown", 2 to "Date" and anything else to
    /// "NotReturning".
    /// </summary>
    private readonly ComboBox _recall = new() { ItemsSource = new[] { "Ne revient pas", "Inconnue", "Date" }, SelectedIndex = 0 };
    private readonly TextBox _recallDate = new() { PlaceholderText = "AAAA-MM-JJ", Width = 130 };
    private readonly TextBox _comments = new() { PlaceholderText = "Bloc 18 : exceptionnel seulement (obligatoire avec K00 et K15)", AcceptsReturn = false };
    private readonly ComboBox _lang = new() { ItemsSource = new[] { "F", "E" }, SelectedIndex = 0, Width = 70 };
    private readonly StackPanel _result = new() { Spacing = 3 };
    private readonly TextBlock _status = new() { FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = ModuleCommun.Gris };
    private readonly Button _calc = new() { Content = "Calculer et valider", Classes = { "ft-primary" } };
    private readonly Button _save = new() { Content = "Enregistrer le ROE", Classes = { "ghost" }, IsEnabled = false };
    private readonly Button _fiche = new() { Content = "Fiche de saisie ROE Web (.txt)", Classes = { "ghost" }, IsEnabled = false };
    private readonly TextBox _serial = new() { Width = 230, PlaceholderText = "N° de série remis par ROE Web" };
    private readonly Button _marked = new() { Content = "Marquer comme transmis", Classes = { "ghost" }, IsEnabled = false };
    /// <summary>
    /// Reason codes in the same order as the _reason items, so the selected index picks the code to
    /// send.
    /// </summary>
    private readonly List<string> _codes = new();
    /// <summary>
    /// Employee ids in the same order as the _emp items; an entry is added only when the id parses,
    /// which keeps the two in step.
    /// </summary>
    private readonly List<Guid> _empIds = new();
    /// <summary>
    /// Set only by a successful save; FicheAsync and MarquerAsync do nothing while it is null.
    /// </summary>
    private Guid? _savedId;

    /// <summary>
    /// Builds the whole form in code and wires every button; no data is fetched until the window
    /// opens.
    /// </summary>
    public RoeDialog()
    {
        Title = "Relevé d'emploi (ROE) depuis la paie";
        Width = 920; Height = 860; MinWidth = 700; MinHeight = 560;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var panel = new StackPanel { Spacing = 8, Margin = new Thickness(24, 16, 24, 8) };
        panel.Children.Add(ModuleViewHelper.H2("Relevé d'emploi : préparation depuis la paie"));
        panel.Children.Add(ModuleCommun.Avertissement("Ce logiciel PRÉPARE les données du ROE ; il ne transmet rien à Service Canada. Saisis la fiche produite dans ROE Web (ou compare-la à ton fichier), puis note ici le numéro de série reçu. Échéance : 5 jours civils après la fin de la période de paie qui contient l'arrêt de rémunération (paie mensuelle : règle plus courte, calculée ci-dessous)."));

        Ligne(panel, "Employé :", _emp);
        Ligne(panel, "Dernier jour payé (bloc 11) :", _last);
        Ligne(panel, "Premier jour travaillé (bloc 10) :", _first);
        Ligne(panel, "Motif (bloc 16) :", _reason);
        Ligne(panel, "Personne-ressource (bloc 16) :", _contact);
        Ligne(panel, "Téléphone (bloc 16) :", _phone);
        Ligne(panel, "Heures par semaine :", _weekly);
        var pdifférés = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        pdifférés.Children.Add(ModuleCommun.Etiquette("17A vacances ($) :")); pdifférés.Children.Add(_vac);
        pdifférés.Children.Add(ModuleCommun.Etiquette("17C autres sommes ($) :")); pdifférés.Children.Add(_other);
        pdifférés.Children.Add(ModuleCommun.Etiquette("Langue :")); pdifférés.Children.Add(_lang);
        Ligne(panel, "À la cessation (non déjà payés en paie) :", pdifférés);
        var rappel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        rappel.Children.Add(_recall); rappel.Children.Add(_recallDate);
        Ligne(panel, "Rappel prévu (bloc 14) :", rappel);
        Ligne(panel, "Commentaires (bloc 18) :", _comments);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(0, 6, 0, 0) };
        // Both the preview and the save button go through CalculerAsync, and the flag selects the
        // preview or the save endpoint with the same request body.
        _calc.Click   += async (_, _) => await CalculerAsync(false);
        _save.Click   += async (_, _) => await CalculerAsync(true);
        _fiche.Click  += async (_, _) => await FicheAsync();
        _marked.Click += async (_, _) => await MarquerAsync();
        actions.Children.Add(_calc); actions.Children.Add(_save); actions.Children.Add(_fiche);
        panel.Children.Add(actions);
        var suivi = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        suivi.Children.Add(_serial); suivi.Children.Add(_marked);
        panel.Children.Add(suivi);
        panel.Children.Add(_status);
        panel.Children.Add(_result);

        var close = new Button { Content = "Fermer", Classes = { "ft-primary" }, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(24, 0, 24, 14) };
        close.Click += (_, _) => Close();
        var root = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
        var scroller = new ScrollViewer { Content = panel };
        Grid.SetRow(scroller, 0); Grid.SetRow(close, 1);
        root.Children.Add(scroller); root.Children.Add(close);
        Content = root;
        // Employees and reason codes are loaded on Opened, so the combo boxes are empty until that
        // request completes.
        Opened += async (_, _) => await ChargerAsync();
    }

    /// <summary>
    /// Adds one labelled row with a fixed 240-pixel label column, so all fields line up in the
    /// second column.
    /// </summary>
    private static void Ligne(StackPanel p, string étiquette, Control c)
    {
        var g = new Grid { ColumnDefinitions = new ColumnDefinitions("240,*"), ColumnSpacing = 10 };
        var t = ModuleCommun.Etiquette(étiquette); Grid.SetColumn(c, 1);
        g.Children.Add(t); g.Children.Add(c); p.Children.Add(g);
    }

    /// <summary>
    /// Shows a red error in the status line; the result panel is left as it was.
    /// </summary>
    private void Echec(string m) { _status.Text = "❌  " + m; _status.Foreground = ModuleCommun.Rouge; }

    /// <summary>
    /// Loads employees first and then reason codes, using one HttpClient for both; a failed
    /// employee request returns before the codes are fetched.
    /// </summary>
    private async Task ChargerAsync()
    {
        try
        {
            using var http = ModuleCommun.NewHttp();
            var r = await http.GetAsync(ModuleCommun.Api("payroll/employees"));
            if (!r.IsSuccessStatusCode) { Echec(await PaieCommun.DecrireAsync(r)); return; }
            var liste = await r.Content.ReadFromJsonAsync<JsonElement>();
            var noms = new List<string>();
            // OrderByDescending on a boolean puts employees that have a terminationDate string
            // first; since the sort is stable, each group keeps the server order. The label
            // appends the first ten characters of the termination value, which is the date part of
            // an ISO timestamp.
            foreach (var e in liste.EnumerateArray().OrderByDescending(x => ModuleCommun.Prop(x, "terminationDate").ValueKind == JsonValueKind.String))
                if (Guid.TryParse(ModuleCommun.Str(e, "id"), out var id))
                { _empIds.Add(id); var term = ModuleCommun.Str(e, "terminationDate"); noms.Add($"{ModuleCommun.Str(e, "employeeNumber")} - {ModuleCommun.Str(e, "firstName")} {ModuleCommun.Str(e, "lastName")}" + (term.Length >= 10 ? "  (cessation " + term[..10] + ")" : "")); }
            _emp.ItemsSource = noms; if (noms.Count > 0) _emp.SelectedIndex = 0;
            // A failed reason-code request is not reported, so _reason stays empty and Corps then
            // sends a null reasonCode.
            var codes = await http.GetAsync(ModuleCommun.Api("payroll/roe/reason-codes"));
            if (codes.IsSuccessStatusCode)
            {
                var j = await codes.Content.ReadFromJsonAsync<JsonElement>(); var aff = new List<string>();
                foreach (var c in j.EnumerateArray()) { _codes.Add(ModuleCommun.Str(c, "code")); aff.Add(ModuleCommun.Str(c, "code") + " - " + ModuleCommun.Str(c, "label")); }
                _reason.ItemsSource = aff; _reason.SelectedIndex = 0;
            }
            _status.Text = noms.Count == 0 ? "Aucun employé dans la paie." : "Choisis l'employé, entre le dernier jour payé et le motif, puis calcule.";
        }
        catch (Exception ex) { Echec(PaieCommun.Decrire(ex)); }
    }

    /// <summary>
    /// Returns null for anything not exactly yyyy-MM-dd after trimming, so the body carries null
    /// instead of a bad date.
    /// </summary>
    private static DateTime? Date(string t) => DateTime.TryParseExact((t ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    /// <summary>
    /// Commas become dots and spaces are removed before an invariant parse, so "1 234,50" becomes
    /// 1234.50; text with both separators, such as "1,234.50", fails to parse and yields 0.
    /// </summary>
    private static decimal Montant(string t) => decimal.TryParse((t ?? "").Trim().Replace(',', '.').Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    /// <summary>
    /// Builds the anonymous JSON body shared by preview and save. An out-of-range selection sends
    /// Guid.Empty or a null reason code instead of throwing, and the final pay period override and
    /// payroll reference are always sent as null.
    /// </summary>
    private object Corps() => new
    {
        employeeId = _emp.SelectedIndex >= 0 && _emp.SelectedIndex < _empIds.Count ? _empIds[_emp.SelectedIndex] : Guid.Empty,
        firstDayWorked = Date(_first.Text), lastDayPaid = Date(_last.Text), finalPayPeriodEndOverride = (DateTime?)null,
        reasonCode = _reason.SelectedIndex >= 0 && _reason.SelectedIndex < _codes.Count ? _codes[_reason.SelectedIndex] : null,
        contactName = _contact.Text, contactPhone = _phone.Text,
        vacationPay = Montant(_vac.Text), otherMoney = Montant(_other.Text),
        comments = string.IsNullOrWhiteSpace(_comments.Text) ? null : _comments.Text,
        recallStatus = _recall.SelectedIndex switch { 1 => "Unknown", 2 => "Date", _ => "NotReturning" },
        recallDate = Date(_recallDate.Text), payrollReference = (string?)null, printLanguage = _lang.SelectedItem as string ?? "F",
        weeklyHours = string.IsNullOrWhiteSpace(_weekly.Text) ? (decimal?)null : Montant(_weekly.Text)
    };

    /// <summary>
    /// Both buttons are disabled during the request, but finally re-enables only _calc. _save is
    /// enabled again only by Afficher after a later preview with no errors, so a save or a failed
    /// request always requires a new preview before the next save.
    /// </summary>
    private async Task CalculerAsync(bool enregistrer)
    {
        _calc.IsEnabled = false; _save.IsEnabled = false;
        try
        {
            using var http = ModuleCommun.NewHttp();
            var r = await http.PostAsJsonAsync(ModuleCommun.Api(enregistrer ? "payroll/roe" : "payroll/roe/preview"), Corps());
            if (!r.IsSuccessStatusCode) { Echec(await PaieCommun.DecrireAsync(r)); return; }
            var e = await r.Content.ReadFromJsonAsync<JsonElement>();
            if (enregistrer)
            {
                // A response without a parseable id leaves _savedId null, which keeps the sheet
                // and transmission buttons disabled.
                _savedId = Guid.TryParse(ModuleCommun.Str(e, "id"), out var id) ? id : null;
                _fiche.IsEnabled = _marked.IsEnabled = _savedId.HasValue;
                _status.Text = "✅  ROE enregistré. Télécharge la fiche de saisie, produis le ROE dans ROE Web avant l'échéance, puis inscris le numéro de série.";
                _status.Foreground = ModuleCommun.Gris; CyreNex.Client.App.Services.ToastService.Success("✓ ROE préparé.");
            }
            else Afficher(e);
        }
        catch (Exception ex) { Echec(PaieCommun.Decrire(ex)); }
        finally { _calc.IsEnabled = true; }
    }

    /// <summary>
    /// Rebuilds the result panel from the preview response and decides, from the errors array
    /// alone, whether saving is allowed.
    /// </summary>
    private void Afficher(JsonElement j)
    {
        _result.Children.Clear();
        var fr = CultureInfo.GetCultureInfo("fr-CA");
        // The local Ligne hides the static Ligne of the same name within this method and adds a
        // wrapped 12-point line, normal ink by default.
        void Ligne(string t, IBrush? b = null, bool gras = false) => _result.Children.Add(new TextBlock { Text = t, FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = b ?? ModuleCommun.Encre, FontWeight = gras ? FontWeight.SemiBold : FontWeight.Normal });
        // Split('T')[0] keeps only the date part of each ISO date-time value.
        Ligne($"Bloc 6 : {ModuleCommun.FrequenceFr(ModuleCommun.Str(j, "payPeriodType"))}   Bloc 10 : {ModuleCommun.Str(j, "firstDayWorked").Split('T')[0]}   Bloc 11 : {ModuleCommun.Str(j, "lastDayPaid").Split('T')[0]}   Bloc 12 : {ModuleCommun.Str(j, "finalPayPeriodEnd").Split('T')[0]}", null, true);
        Ligne($"Bloc 15A heures assurables : {ModuleCommun.Dec(j, "insurableHours").ToString("N2", fr)}   Bloc 15B rémunération assurable : {ModuleCommun.Dec(j, "insurableEarnings").ToString("N2", fr)} $", null, true);
        Ligne("Échéance de production : " + ModuleCommun.Str(j, "dueDate").Split('T')[0]);
        var per = ModuleCommun.Prop(j, "periods");
        // Shows at most the first eight pay periods; with twelve periods, for example, eight are
        // listed followed by "… (12 périodes)".
        if (per.ValueKind == JsonValueKind.Array)
            Ligne("Bloc 15C : " + string.Join("  |  ", per.EnumerateArray().Take(8).Select(p => $"PP{ModuleCommun.Dec(p, "index"):0} {ModuleCommun.Dec(p, "earnings").ToString("N2", fr)} $")) + (per.GetArrayLength() > 8 ? $"  … ({per.GetArrayLength()} périodes)" : ""));
        var errs = ModuleCommun.Textes(j, "errors").ToList();
        foreach (var m in errs) Ligne("• " + m, ModuleCommun.Rouge);
        foreach (var m in ModuleCommun.Textes(j, "warnings")) Ligne("• " + m, Brush.Parse("#B9770E"));
        // Warnings are displayed but do not block; only an empty errors list enables saving.
        _save.IsEnabled = errs.Count == 0;
        _status.Text = errs.Count == 0 ? "Aucune erreur bloquante. Vérifie les avertissements, puis enregistre." : $"{errs.Count} point(s) à corriger avant d'enregistrer.";
        _status.Foreground = errs.Count == 0 ? ModuleCommun.Gris : ModuleCommun.Rouge;
    }

    /// <summary>
    /// Downloads the sheet for the saved record through the shared save-file helper.
    /// </summary>
    private async Task FicheAsync()
    {
        if (!_savedId.HasValue) return;
        try
        {
            using var http = ModuleCommun.NewHttp();
            var r = await http.GetAsync(ModuleCommun.Api($"payroll/roe/{_savedId}/fiche"));
            if (!r.IsSuccessStatusCode) { Echec(await PaieCommun.DecrireAsync(r)); return; }
            // The status changes only when the helper reports that the file was written.
            if (await ModuleCommun.EnregistrerAsync(this, r, "ROE-fiche.txt", "txt", "Texte"))
            { _status.Text = "✅  Fiche enregistrée. Elle contient le NAS en clair : garde-la en lieu sûr et supprime-la après la saisie dans ROE Web."; _status.Foreground = ModuleCommun.Gris; }
        }
        catch (Exception ex) { Echec(PaieCommun.Decrire(ex)); }
    }

    /// <summary>
    /// Posts the serial number as typed, with no local format or emptiness check, and the server's
    /// answer decides success.
    /// </summary>
    private async Task MarquerAsync()
    {
        if (!_savedId.HasValue) return;
        try
        {
            using var http = ModuleCommun.NewHttp();
            var r = await http.PostAsJsonAsync(ModuleCommun.Api($"payroll/roe/{_savedId}/transmitted"), new { serialNumber = _serial.Text });
            if (!r.IsSuccessStatusCode) { Echec(await PaieCommun.DecrireAsync(r)); return; }
            _status.Text = "✅  ROE marqué comme transmis (numéro de série noté)."; _status.Foreground = ModuleCommun.Gris;
        }
        catch (Exception ex) { Echec(PaieCommun.Decrire(ex)); }
    }
}
