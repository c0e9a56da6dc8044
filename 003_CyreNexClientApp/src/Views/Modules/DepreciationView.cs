/*
 * Shows monthly depreciation as three views: a preview of what the selected month would post, a
 * schedule for one fixed asset, and the months already posted. LoadAsync reloads assets and runs,
 * rebuilds the history and the asset list, then awaits PreviewAsync and ScheduleAsync in that
 * order. PreviewAsync stores the month key and its state in _apercu, and enables RunButton only
 * for a month with something to depreciate that is not in the future. Controls come from
 * PopulateLayout and are looked up by name in the constructor, so those names must match the
 * layout's.
 */
using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Amortissement mensuel : aperçu du mois, passage de l'écriture (DepreciationView.axaml.cs), tableau par
/// immobilisation et historique. La mise en page vient de PopulateLayout ; ce fichier relie ses contrôles nommés.
/// </summary>
public partial class DepreciationView
{
    /// <summary>
    /// Month names, dates and money on this screen all use fr-CA.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Assigned once in the constructor from the layout's named controls.
    /// </summary>
    private readonly TextBlock StatusText, ErrorText, PreviewTitle, PreviewWarning, PreviewTotal, ScheduleNote, HistoryNote,
        InfoAcquisition, InfoCost, InfoResidual, InfoLife, InfoMethod, InfoRate, InfoAccumulated, InfoBookValue;
    private readonly Button RunButton;
    private readonly Border ErrorBanner;
    private readonly ComboBox MonthCombo, AssetCombo;
    private readonly NumericUpDown YearBox;
    private readonly ItemsControl PreviewList, ScheduleList, HistoryList;
    private readonly TabControl Tabs;
    private List<FixedAsset> _assets = [];
    private List<DepreciationRunSummary> _runs = [];
    /// <summary>Le mois du dernier aperçu («AAAA-MM») et ce qu'il a trouvé.</summary>
    private (string? Cle, EtatApercu Etat) _apercu;
    private bool _busy;

    /// <summary>
    /// Aucun is the default value, before any preview has answered.
    /// </summary>
    private enum EtatApercu { Aucun, AAmortir, RienAAmortir, DejaPasse }

    public DepreciationView()
    {
        // Must run before the lookups, because FindControl searches the tree PopulateLayout
        // builds. A name missing from the layout leaves its field null despite the ! operator.
        PopulateLayout(null!, this);
        T Nom<T>(string nom) where T : Control => this.FindControl<T>(nom)!;
        (StatusText, ErrorText, PreviewTitle, PreviewWarning, PreviewTotal) = (Nom<TextBlock>("StatusText"), Nom<TextBlock>("ErrorText"),
            Nom<TextBlock>("PreviewTitle"), Nom<TextBlock>("PreviewWarning"), Nom<TextBlock>("PreviewTotal"));
        (ScheduleNote, HistoryNote, InfoAcquisition, InfoCost, InfoResidual) = (Nom<TextBlock>("ScheduleNote"), Nom<TextBlock>("HistoryNote"),
            Nom<TextBlock>("InfoAcquisition"), Nom<TextBlock>("InfoCost"), Nom<TextBlock>("InfoResidual"));
        (InfoLife, InfoMethod, InfoRate, InfoAccumulated, InfoBookValue) = (Nom<TextBlock>("InfoLife"), Nom<TextBlock>("InfoMethod"),
            Nom<TextBlock>("InfoRate"), Nom<TextBlock>("InfoAccumulated"), Nom<TextBlock>("InfoBookValue"));
        (RunButton, ErrorBanner, MonthCombo, AssetCombo, YearBox) = (Nom<Button>("RunButton"), Nom<Border>("ErrorBanner"),
            Nom<ComboBox>("MonthCombo"), Nom<ComboBox>("AssetCombo"), Nom<NumericUpDown>("YearBox"));
        (PreviewList, ScheduleList, HistoryList, Tabs) = (Nom<ItemsControl>("PreviewList"), Nom<ItemsControl>("ScheduleList"),
            Nom<ItemsControl>("HistoryList"), Nom<TabControl>("Tabs"));
        // Built from a fixed year just for the names, so index 0 is January and SelectedPeriod
        // adds 1 to get the month.
        MonthCombo.ItemsSource = Enumerable.Range(1, 12).Select(m => Cap(new DateTime(2000, m, 1).ToString("MMMM", Fr))).ToList();
        // Picking another asset reloads only the schedule, not the preview.
        AssetCombo.SelectionChanged += async (_, _) => await ScheduleAsync();
        // The first load passes false, so it selects last month.
        _ = LoadAsync(false);
    }

    /// <summary>Recharge immobilisations, historique, aperçu du mois choisi et tableau ; sans <paramref name="garderPeriode"/>, choisit le mois dernier.</summary>
    private async Task LoadAsync(bool garderPeriode)
    {
        HideError();
        StatusText.Text = "Chargement…";
        if (!garderPeriode)
        {
            // In January, AddMonths(-1) gives December of the previous year, so the index becomes
            // 11 and the year goes back by one.
            var m = DateTime.Today.AddMonths(-1);
            (MonthCombo.SelectedIndex, YearBox.Value) = (m.Month - 1, m.Year);
        }
        try
        {
            _assets = await _api.ListFixedAssetsAsync();
            // With «AAAA-MM» keys, ordinal descending order puts the newest month first.
            _runs = (await _api.ListDepreciationRunsAsync()).OrderByDescending(r => r.Period, StringComparer.Ordinal).ToList();
            HistoryList.ItemsSource = _runs.Select(r => new DepreciationRunRow
            {
                PeriodText = PeriodLabel(r.Period), JournalNumber = r.JournalNumber, DateText = r.Date.ToString("yyyy-MM-dd", Fr),
                CountText = $"{r.AssetCount}", TotalText = Money(r.Total),
            }).ToList();
            HistoryNote.Text = _runs.Count == 0 ? "Aucun mois n'a encore été passé." : $"{_runs.Count} mois passé(s), du plus récent au plus ancien.";
            StatusText.Text = $"{_assets.Count} immobilisation(s) · {_runs.Count} mois passé(s)";
            // The selection is kept across reloads while the index is still in range, otherwise it
            // falls back to the first asset, or to -1 when there are none.
            var choisi = AssetCombo.SelectedIndex;
            AssetCombo.ItemsSource = _assets.Select(a => $"{a.Number} — {a.Name}").ToList();
            AssetCombo.SelectedIndex = choisi >= 0 && choisi < _assets.Count ? choisi : _assets.Count > 0 ? 0 : -1;
            // Both loads are awaited inside the try, so a failure in either shows in the banner.
            await PreviewAsync();
            // The same index raises no SelectionChanged, so the schedule is reloaded here too.
            await ScheduleAsync();
        }
        catch (Exception ex) { StatusText.Text = ""; ShowError(Friendly(ex)); }
    }

    private async Task PreviewAsync()
    {
        var (annee, mois) = SelectedPeriod();
        var label = MonthLabel(annee, mois);
        // The period is read before the await and checked again below.
        var r = await _api.RunDepreciationAsync(annee, mois, true);
        // An answer for a month the user has since left is dropped.
        if (SelectedPeriod() != (annee, mois)) return;
        // AlreadyPosted wins over the amount. Otherwise a positive total means something to
        // depreciate, and zero or less means nothing.
        var etat = r.AlreadyPosted ? EtatApercu.DejaPasse : r.TotalDepreciation > 0 ? EtatApercu.AAmortir : EtatApercu.RienAAmortir;
        _apercu = (DepreciationCalculator.PeriodKey(annee, mois), etat);
        PreviewTitle.Text = etat switch
        {
            EtatApercu.DejaPasse => $"{Cap(label)} est déjà passé (écriture {r.JournalNumber}).",
            EtatApercu.AAmortir => $"Aperçu {FrenchText.De(label)} : {r.AssetsDepreciated} immobilisation(s) à amortir",
            _ => $"Rien à amortir pour {label}.",
        };
        PreviewWarning.Text = r.Warning;
        PreviewWarning.IsVisible = !string.IsNullOrEmpty(r.Warning);
        // A null Lines gives an empty list. Each line looks up its asset in _assets only to show
        // the useful life.
        PreviewList.ItemsSource = (r.Lines ?? []).Select(l =>
        {
            var a = _assets.FirstOrDefault(x => x.Id == l.AssetId);
            // An asset missing from _assets leaves TypeAndMonths empty. A 5-year life reads "Vie
            // utile 5 ans (60 mois)".
            return new DepreciationPreviewRow
            {
                DisplayNumber = l.AssetNumber, Description = l.Name, MethodLabel = MethodFr(l.Method), MonthlyAmount = Money(l.Amount),
                TypeAndMonths = a is null ? "" : $"Vie utile {a.UsefulLifeYears} ans ({a.UsefulLifeYears * 12} mois)",
                BookValueBefore = l.OpeningBookValue is { } v ? Money(v) : "—",
            };
        }).ToList();
        // The total is hidden only when there is nothing to depreciate; an already-posted month
        // still shows it.
        PreviewTotal.Text = etat == EtatApercu.RienAAmortir ? "" : $"Total : {Money(r.TotalDepreciation)}";
        // A month already posted, empty, or starting after today cannot be run from here.
        RunButton.IsEnabled = etat == EtatApercu.AAmortir && !IsFuture(annee, mois);
    }

    private async Task ScheduleAsync()
    {
        var i = AssetCombo.SelectedIndex;
        // With no valid selection the schedule is cleared, and the asset details keep their
        // previous values.
        if (i < 0 || i >= _assets.Count) { ScheduleList.ItemsSource = null; return; }
        var a = _assets[i];
        InfoAcquisition.Text = a.AcquisitionDate.ToString("yyyy-MM-dd", Fr);
        (InfoCost.Text, InfoResidual.Text, InfoLife.Text, InfoMethod.Text) = (Money(a.AcquisitionCost), Money(a.ResidualValue), $"{a.UsefulLifeYears} ans", MethodFr(a.Method.ToString()));
        // A declining rate of 0.2 shows "20 %". Sum50 always shows 50 %, and any other method
        // shows a dash.
        InfoRate.Text = a.Method switch { DepreciationMethod.DecliningBalance => $"{a.DecliningRate * 100:0.##} %", DepreciationMethod.Sum50 => "50 %", _ => "—" };
        (InfoAccumulated.Text, InfoBookValue.Text) = (Money(a.AccumulatedDepreciation), Money(a.AcquisitionCost - a.AccumulatedDepreciation));
        try
        {
            // The schedule comes back as raw JSON rows.
            var lignes = await _api.GetDepreciationScheduleAsync(a.Id);
            // Throws if a property is missing or not a number; the catch below shows that in the
            // banner.
            decimal N(JsonElement l, string p) => l.GetProperty(p).GetDecimal();
            ScheduleList.ItemsSource = lignes.Select(l =>
            {
                // A row counts as posted only when journalNumber is present as a string.
                var ecriture = l.TryGetProperty("journalNumber", out var j) && j.ValueKind == JsonValueKind.String ? j.GetString()! : "";
                return new DepreciationScheduleRow
                {
                    PeriodLabel = PeriodLabel(l.GetProperty("period").GetString() ?? ""), OpeningLabel = Money(N(l, "opening")), MonthlyLabel = Money(N(l, "amount")),
                    AccumulatedLabel = Money(N(l, "accumulated")), ClosingLabel = Money(N(l, "closing")),
                    StatusLabel = ecriture.Length > 0 ? "Passé" : "À passer", EntryLabel = "Écriture " + ecriture, HasEntry = ecriture.Length > 0,
                };
            }).ToList();
            // Projected from the acquisition: an accumulated amount entered outside this screen shows as a gap.
            var passe = lignes.Where(l => l.TryGetProperty("journalNumber", out var j) && j.ValueKind == JsonValueKind.String).Sum(l => N(l, "amount"));
            // The text is always rebuilt, but the note is visible only when the amounts differ.
            // For example, an accumulated 1 200 against 1 000 posted here shows it.
            ScheduleNote.Text = $"Le cumul actuel ({Money(a.AccumulatedDepreciation)}) diffère des mois passés ici ({Money(passe)}) : une partie a été saisie hors de cet écran.";
            ScheduleNote.IsVisible = passe != a.AccumulatedDepreciation;
        }
        catch (Exception ex) { ShowError(Friendly(ex)); }
    }

    /// <summary>
    /// Refresh keeps the chosen month and year.
    /// </summary>
    private async void OnRefresh(object? sender, RoutedEventArgs e) => await LoadAsync(true);

    private async void OnPreview(object? sender, RoutedEventArgs e)
    {
        HideError();
        try
        {
            await PreviewAsync();
            // Brings the user back to the preview tab after a successful preview.
            Tabs.SelectedIndex = 0;
        }
        catch (Exception ex) { ShowError(Friendly(ex)); }
    }

    /// <summary>
    /// Without a selected month, the current month is used; without a year, the current year.
    /// </summary>
    private (int Annee, int Mois) SelectedPeriod() =>
        ((int)(YearBox.Value ?? DateTime.Today.Year), MonthCombo.SelectedIndex >= 0 ? MonthCombo.SelectedIndex + 1 : DateTime.Today.Month);

    private static string MonthLabel(int annee, int mois) => new DateTime(annee, mois, 1).ToString("MMMM yyyy", Fr);

    /// <summary>
    /// A key that does not parse is shown unchanged.
    /// </summary>
    private static string PeriodLabel(string cle) =>
        DepreciationCalculator.TryParsePeriod(cle, out var annee, out var mois) ? Cap(MonthLabel(annee, mois)) : cle;

    private static string Cap(string s) => s.Length == 0 ? s : char.ToUpper(s[0], Fr) + s[1..];

    /// <summary>
    /// Compares the first of the month with today, so the current month is never counted as future.
    /// </summary>
    private static bool IsFuture(int annee, int mois) => new DateTime(annee, mois, 1) > DateTime.Today;

    /// <summary>Premier jour du mois passé le plus récent, ou null.</summary>
    private DateTime? LatestRunPeriod() =>
        _runs.Select(r => DepreciationCalculator.TryParsePeriod(r.Period, out var a, out var m) ? new DateTime(a, m, 1) : (DateTime?)null).Max();

    /// <summary>
    /// Money uses the fr-CA currency format with two decimals.
    /// </summary>
    private static string Money(decimal v) => v.ToString("C2", Fr);

    /// <summary>
    /// Names that don't parse are returned unchanged. Any parsed value other than the first two is
    /// labelled "Dégressif 50 %".
    /// </summary>
    private static string MethodFr(string? methode) => Enum.TryParse<DepreciationMethod>(methode, out var m)
        ? m switch { DepreciationMethod.StraightLine => "Linéaire", DepreciationMethod.DecliningBalance => "Dégressif", _ => "Dégressif 50 %" }
        : methode ?? "";

    /// <summary>
    /// Errors are shown using the exception message as is.
    /// </summary>
    private static string Friendly(Exception ex) => ex.Message;

    /// <summary>
    /// The error banner stays visible until HideError is called at the start of the next load or
    /// preview.
    /// </summary>
    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorBanner.IsVisible = true;
    }

    private void HideError() => ErrorBanner.IsVisible = false;
}
