/*
 * Shows an Avalonia window that asks the back-end API for the RL-31 slips of a chosen year, lists
 * them, saves the CSV that the server produces, and lets the user mark a lease as excluded or add
 * a co-tenant to it. When the window opens, it loads the lease list and then runs a first
 * computation. The lease combo box and _leaseIds are filled together, so a selected index maps to
 * a lease id. A successful exclusion or co-tenant change triggers a new computation. The export
 * button turns on only after a computation reports ok, and turns off again when the year changes
 * or a new computation starts.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System.Net.Http.Json;
using System.Text.Json;
using static CyreNex.Client.App.Views.Modules.ModuleViewHelper;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Relevé 31 (RL-31) - logements loués.<br/>
/// Cette fenêtre calcule les relevés, exporte le CSV de saisie pour le service
/// en ligne, gère l'exclusion du bail et les cotitulaires. Aucun XML n'est produit.
/// </summary>
internal sealed class Rl31Dialog : Window
{
    /// <summary>
    /// The default year is the current one from June onward and the previous one before June. For
    /// example, in March of year Y the field starts at Y-1. Values are limited to 2020–2100.
    /// </summary>
    private readonly NumericUpDown _year = new()
    {
        Minimum = 2020,
        Maximum = 2100,
        Value = DateTime.Today.Month >= 6 ? DateTime.Today.Year : DateTime.Today.Year - 1,
        FormatString = "0",
        Width = 110
    };
    private readonly StackPanel _result = new() { Spacing = 3 };
    private readonly TextBlock _status = new()
    {
        FontSize = 12,
        TextWrapping = TextWrapping.Wrap,
        Foreground = ModuleCommun.Gris
    };
    private readonly Button _csv = CreerBoutonCsv();
    private readonly ComboBox _lease = new() { MinWidth = 380 };
    /// <summary>
    /// Holds lease ids that run in parallel with the combo box items: item i corresponds to
    /// _leaseIds[i]. The exclusion and co-tenant actions rely on this alignment to find the lease
    /// to change.
    /// </summary>
    private readonly List<Guid> _leaseIds = [];
    private readonly CheckBox _excl = new() { Content = "Exclu du RL-31" };
    private readonly TextBox _reason = new() { PlaceholderText = "Motif (HLM, coopérative subventionnée...)", Width = 300 };
    private readonly TextBox _coLast = new() { PlaceholderText = "Nom du cotitulaire", Width = 170 };
    private readonly TextBox _coFirst = new() { PlaceholderText = "Prénom", Width = 140 };

    public Rl31Dialog()
    {
        Title = "Relevé 31 (RL-31) - logements loués";
        Width = 960;
        Height = 820;
        MinWidth = 720;
        MinHeight = 520;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        StackPanel panel = new() { Spacing = 8, Margin = new Thickness(24, 16, 24, 8) };
        panel.Children.Add(H2("Relevé 31 : renseignements sur l'occupation d'un logement"));
        panel.Children.Add(ModuleCommun.Avertissement(
            "Le propriétaire d'un immeuble doit produire un RL-31 par logement loué (loyer payé ou " +
            "payable le 31 décembre) au plus tard le dernier jour de février suivant : copie 1 à " +
            "Revenu Québec, RL-31.CS au locataire. La case A est préimprimée par Revenu Québec : ne la " +
            "saisis pas. Ce logiciel prépare les données (CSV) pour le service en ligne « Produire et " +
            "consulter des relevés 31 » ; il ne transmet rien et ne produit pas de XML."));

        StackPanel toolbar = new() { Orientation = Orientation.Horizontal, Spacing = 10 };
        Button calculer = new() { Content = "Calculer les relevés" };
        calculer.Classes.Add("ft-primary");
        calculer.Click += async (_, _) => await CalculerAsync();
        _csv.Click += async (_, _) => await ExporterAsync();
        // The export reads Annee at click time, so changing the year must invalidate the last
        // computation. Without this line, the user could download the CSV for a year whose errors
        // were never checked.
        _year.ValueChanged += (_, _) => _csv.IsEnabled = false;
        toolbar.Children.Add(ModuleCommun.Etiquette("Année :"));
        toolbar.Children.Add(_year);
        toolbar.Children.Add(calculer);
        toolbar.Children.Add(_csv);
        panel.Children.Add(toolbar);
        panel.Children.Add(_status);
        panel.Children.Add(_result);

        panel.Children.Add(H2("Bail : exclusion et cotitulaires"));
        panel.Children.Add(_lease);
        StackPanel exclLine = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        Button exclure = new() { Content = "Enregistrer l'exclusion" };
        exclure.Classes.Add("ghost");
        exclure.Click += async (_, _) => await ExclusionAsync();
        exclLine.Children.Add(_excl);
        exclLine.Children.Add(_reason);
        exclLine.Children.Add(exclure);
        panel.Children.Add(exclLine);

        StackPanel coLine = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        Button cotit = new() { Content = "Ajouter le cotitulaire du bail" };
        cotit.Classes.Add("ghost");
        cotit.Click += async (_, _) => await CotitulaireAsync();
        coLine.Children.Add(_coLast);
        coLine.Children.Add(_coFirst);
        coLine.Children.Add(cotit);
        panel.Children.Add(coLine);

        Button close = new() { Content = "Fermer", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(24, 0, 24, 14) };
        close.Classes.Add("ft-primary");
        close.Click += (_, _) => Close();

        Grid root = new() { RowDefinitions = new RowDefinitions("*,Auto") };
        ScrollViewer scroller = new() { Content = panel };
        Grid.SetRow(scroller, 0);
        Grid.SetRow(close, 1);
        root.Children.Add(scroller);
        root.Children.Add(close);
        Content = root;
        // The leases are awaited before the first computation, so the lease section is filled
        // before the results appear.
        Opened += async (_, _) =>
        {
            await ChargerBauxAsync();
            await CalculerAsync();
        };
    }

    private static Button CreerBoutonCsv()
    {
        Button csv = new() { Content = "Exporter le CSV de saisie" };
        csv.Classes.Add("ghost");
        csv.IsEnabled = false;
        return csv;
    }

    /// <summary>
    /// NumericUpDown exposes a nullable decimal. When the field is cleared, the value falls back to
    /// the current calendar year, not to the June rule used for the default.
    /// </summary>
    private int Annee => (int)(_year.Value ?? DateTime.Today.Year);

    private void Echec(string message)
    {
        _status.Text = "❌  " + message;
        _status.Foreground = ModuleCommun.Rouge;
    }

    /// <summary>
    /// Fills the lease selector once. A non-success status or any exception leaves the list empty,
    /// and then the exclusion and co-tenant buttons do nothing because of their index guards.
    /// </summary>
    private async Task ChargerBauxAsync()
    {
        try
        {
            using HttpClient http = ModuleCommun.NewHttp();
            HttpResponseMessage response = await http.GetAsync(ModuleCommun.Api("real-estate/leases"));
            if (!response.IsSuccessStatusCode) return;
            JsonElement leases = await response.Content.ReadFromJsonAsync<JsonElement>();
            List<string> items = [];
            foreach (JsonElement l in leases.EnumerateArray())
            {
                // A lease whose id does not parse is left out of both lists, which keeps their
                // indices aligned.
                if (Guid.TryParse(ModuleCommun.Str(l, "id"), out Guid id))
                {
                    _leaseIds.Add(id);
                    items.Add(ModuleCommun.Str(l, "number") + " - " + ModuleCommun.Str(l, "unitLabel"));
                }
            }
            _lease.ItemsSource = items;
            if (items.Count > 0) _lease.SelectedIndex = 0;
        }
        catch (Exception) { /* le calcul signalera le problème */ }
    }

    /// <summary>
    /// Fetches the year's summary and rebuilds the results panel: a count and deadline line, up to
    /// 30 slip lines, then errors, warnings and exclusions in their own colours. Export is disabled
    /// first, so it cannot stay on if the request fails or throws.
    /// </summary>
    private async Task CalculerAsync()
    {
        try
        {
            _csv.IsEnabled = false;
            using HttpClient http = ModuleCommun.NewHttp();
            HttpResponseMessage response = await http.GetAsync(ModuleCommun.Api($"real-estate/rl31/year/{Annee}"));
            if (!response.IsSuccessStatusCode)
            {
                Echec(await PaieCommun.DecrireAsync(response));
                return;
            }
            JsonElement doc = await response.Content.ReadFromJsonAsync<JsonElement>();
            // The results are cleared only after a successful response. After an HTTP error, the
            // previous lines stay visible while the status shows the failure.
            _result.Children.Clear();
            JsonElement slips = ModuleCommun.Prop(doc, "slips");
            // A missing or non-array "slips" value counts as zero, and no slip lines are listed.
            int count = slips.ValueKind == JsonValueKind.Array ? slips.GetArrayLength() : 0;
            // The deadline is cut at 'T' so an ISO date-time shows only its date part. A value
            // with no 'T' is shown whole, and a missing one shows an empty string.
            Lignes(
                $"{count} relevé(s) à produire pour {Annee}. " +
                $"Échéance : {ModuleCommun.Str(doc, "deadline").Split('T')[0]}.");
            if (slips.ValueKind == JsonValueKind.Array)
            {
                // Only the first 30 slips are listed, but the line above still reports the full
                // count.
                foreach (JsonElement s in slips.EnumerateArray().Take(30))
                {
                    Lignes(
                        $"  Bail {ModuleCommun.Str(s, "leaseNumber")} : case B = {ModuleCommun.Dec(s, "caseB"):0}, " +
                        $"C = app. {ModuleCommun.Str(s, "c1")} - {ModuleCommun.Str(s, "c2")} {ModuleCommun.Str(s, "c3")}, {ModuleCommun.Str(s, "c4")} {ModuleCommun.Str(s, "c5")}");
                }
            }
            foreach (string e in ModuleCommun.Textes(doc, "errors")) Lignes("• " + e, ModuleCommun.Rouge);
            foreach (string w in ModuleCommun.Textes(doc, "warnings")) Lignes("• " + w, Brush.Parse("#B9770E"));
            foreach (string ex in ModuleCommun.Textes(doc, "excluded")) Lignes("• " + ex, ModuleCommun.Gris);

            // Only a JSON true enables export. False, a missing property or any other kind keeps
            // export disabled.
            bool ok = ModuleCommun.Prop(doc, "ok").ValueKind == JsonValueKind.True;
            _csv.IsEnabled = ok;
            _status.Text = ok ? "Aucune erreur bloquante." : "Corrige les points en rouge avant d'exporter.";
            _status.Foreground = ok ? ModuleCommun.Gris : ModuleCommun.Rouge;
        }
        catch (Exception e) { Echec(PaieCommun.Decrire(e)); }
    }

    /// <summary>
    /// Downloads the server-built CSV for the current year and hands the response to
    /// EnregistrerAsync with a suggested file name. The success message appears only when that call
    /// returns true, so a cancelled save leaves the status unchanged.
    /// </summary>
    private async Task ExporterAsync()
    {
        try
        {
            using HttpClient http = ModuleCommun.NewHttp();
            HttpResponseMessage response = await http.GetAsync(ModuleCommun.Api($"real-estate/rl31/year/{Annee}/csv"));
            if (!response.IsSuccessStatusCode)
            {
                Echec(await PaieCommun.DecrireAsync(response));
                return;
            }
            if (await ModuleCommun.EnregistrerAsync(this, response, $"RL31-{Annee}-saisie.csv", "csv", "Fichier CSV"))
            {
                _status.Text = "✅  CSV enregistré. Saisis-le dans « Produire et consulter des relevés 31 » (Revenu Québec) et remets la copie RL-31.CS aux locataires avant la fin de février.";
                _status.Foreground = ModuleCommun.Gris;
            }
        }
        catch (Exception e) { Echec(PaieCommun.Decrire(e)); }
    }

    private async Task ExclusionAsync()
    {
        // Does nothing when no lease is selected or when the index goes past the known ids, for
        // example when loading the leases failed.
        if (_lease.SelectedIndex < 0 || _lease.SelectedIndex >= _leaseIds.Count) return;
        try
        {
            using HttpClient http = ModuleCommun.NewHttp();
            // IsChecked is a nullable bool, so an indeterminate or null state is sent as false.
            // The reason text is sent as it is, even when it is empty or null.
            HttpResponseMessage response = await http.PutAsJsonAsync(
                ModuleCommun.Api($"real-estate/leases/{_leaseIds[_lease.SelectedIndex]}/rl31-exclusion"),
                new { isExcluded = _excl.IsChecked == true, reason = _reason.Text });
            if (!response.IsSuccessStatusCode)
            {
                Echec(await PaieCommun.DecrireAsync(response));
                return;
            }
            // Recomputes so that the exclusion list and the ok flag reflect the changed lease.
            await CalculerAsync();
        }
        catch (Exception e) { Echec(PaieCommun.Decrire(e)); }
    }

    private async Task CotitulaireAsync()
    {
        if (_lease.SelectedIndex < 0 || _lease.SelectedIndex >= _leaseIds.Count) return;
        try
        {
            using HttpClient http = ModuleCommun.NewHttp();
            HttpResponseMessage response = await http.PostAsJsonAsync(
                ModuleCommun.Api($"real-estate/leases/{_leaseIds[_lease.SelectedIndex]}/cotenants"),
                new { lastName = _coLast.Text, firstName = _coFirst.Text });
            if (!response.IsSuccessStatusCode)
            {
                Echec(await PaieCommun.DecrireAsync(response));
                return;
            }
            // The name fields are cleared only after the server accepts the co-tenant, so a failed
            // attempt keeps what the user typed.
            _coLast.Text = "";
            _coFirst.Text = "";
            await CalculerAsync();
        }
        catch (Exception e) { Echec(PaieCommun.Decrire(e)); }
    }

    /// <summary>
    /// Appends one wrapped line to the results panel, using the Encre brush unless another brush is
    /// given.
    /// </summary>
    private void Lignes(string t, IBrush? b = null)
        => _result.Children.Add(new TextBlock { Text = t, FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = b ?? ModuleCommun.Encre });
}
