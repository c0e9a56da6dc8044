/*
 * A window for amortized bank loans. It loads the tenant's active accounts, offering liability
 * accounts for the principal and expense accounts for the interest, then lists the existing loans.
 * The constructor fills the frequency choices and starts that load. Lire reads and validates the
 * form for both OnPreview, which only shows the schedule returned by the API, and OnCreate, which
 * saves the loan. Simulate and Match act on the loan selected in the list, and each result or
 * failure is reported through Montrer.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Dette bancaire amortie (prêt de camion…). Chaque versement est ventilé entre
/// le capital (passif) et les intérêts (dépense) ; l'aperçu montre le tableau
/// d'amortissement avant la création du prêt.
/// </summary>
public partial class BankLoansDialog : Window
{
    /// <summary>
    /// Client for every server call here: accounts, loans, preview, creation and matching.
    /// </summary>
    private readonly TenantApiClient _api;
    /// <summary>
    /// Kept in the same order as the rows of LoansList, so a selected index maps straight to a
    /// loan.
    /// </summary>
    private List<LoanSummary> _prets = new();
    /// <summary>
    /// Static, so every instance shares these two message colours.
    /// </summary>
    private static readonly IBrush Vert = new SolidColorBrush(Color.Parse("#1E7B45"));
    private static readonly IBrush Rouge = new SolidColorBrush(Color.Parse("#B3261E"));

    public BankLoansDialog()
        : this(new TenantApiClient(AppState.Current)) { }

    /// <summary>
    /// Exposes the initial load so a caller can await it; ChargerAsync catches its own errors, so
    /// awaiting it does not throw.
    /// </summary>
    public Task ListsLoaded { get; private set; } = Task.CompletedTask;

    public BankLoansDialog(TenantApiClient api)
    {
        InitializeComponent();
        _api = api;
        // Each value is a number of payments per year (12 for monthly, 26 for every two weeks),
        // passed on as par.
        FreqCombo.ItemsSource = new Opt<int>[]
        {
            new(12, "Mensuelle"),
            new(26, "Aux deux semaines"),
            new(52, "Hebdomadaire"),
            new(24, "Deux fois par mois"),
            new(6, "Aux deux mois"),
            new(4, "Trimestrielle"),
            new(2, "Semestrielle"),
            new(1, "Annuelle"),
        };
        FreqCombo.SelectedIndex = 0;
        // Defaults the first payment to one month from today, for example the 10th of next month
        // when opened on the 10th.
        FirstDate.SelectedDate = DateTimeOffset.Now.Date.AddMonths(1);
        ListsLoaded = ChargerAsync();
    }

    /// <summary>
    /// Single message area shared by every action; a later call overwrites the earlier message.
    /// </summary>
    private void Montrer(string msg, IBrush couleur)
    {
        MessageText.Text = msg;
        MessageText.Foreground = couleur;
        MessageText.IsVisible = true;
    }

    private async Task ChargerAsync()
    {
        try
        {
            // Inactive accounts are dropped and the rest sorted by number before being split by
            // type into the two combos.
            var comptes = (await _api.ListAccountsAsync())
                .Where(a => a.IsActive).OrderBy(a => a.Number).ToList();
            LoanAccCombo.ItemsSource = comptes.Where(a =>
                a.Type == CyreNex.Tenant.Domain.Entities.AccountType.Liability)
                .Select(a => new Opt<Guid>(a.Id, $"{a.Number} — {a.Name}")).ToList();
            IntAccCombo.ItemsSource = comptes.Where(a =>
                a.Type == CyreNex.Tenant.Domain.Entities.AccountType.Expense)
                .Select(a => new Opt<Guid>(a.Id, $"{a.Number} — {a.Name}")).ToList();
            // Loans load only after the accounts succeed; if either step fails, the catch below
            // reports it.
            await RechargerPretsAsync();
        }
        catch (Exception ex)
        {
            Montrer("Chargement impossible : " + ex.Message, Rouge);
        }
    }

    private async Task RechargerPretsAsync()
    {
        var prets = await _api.ListerPretsBancairesAsync();
        _prets = prets;
        LoansList.ItemsSource = _prets.Select(p => p.Resume).ToList();
        // With no loans, a placeholder string takes row 0, but _prets stays empty, so PretChoisi
        // still returns null.
        if (_prets.Count == 0)
            LoansList.ItemsSource = new[] { "Aucun prêt enregistré." };
    }

    /// <summary>
    /// Returns null when nothing is selected or the index falls outside _prets, which is the case
    /// for the placeholder row.
    /// </summary>
    private LoanSummary? PretChoisi =>
        LoansList.SelectedIndex >= 0 && LoansList.SelectedIndex < _prets.Count
            ? _prets[LoansList.SelectedIndex] : null;

    private async Task ApparierAsync(bool essai)
    {
        var pret = PretChoisi;
        if (pret is null) { Montrer("Sélectionnez un prêt.", Rouge); return; }
        try
        {
            var msg = await _api.ApparierPretAsync(pret.Id, essai);
            Montrer((essai ? "Simulation — " : "✓ ") + msg, Vert);
            // A simulation changes nothing, so only a real match reloads the list.
            if (!essai) await RechargerPretsAsync();
        }
        catch (ApiRefusException ex)
        {
            // A 403 status gets a fixed administrator-only message; other refusals show the
            // server's text.
            Montrer(ex.Status == 403 ? "Réservé à l'administrateur." : ex.Message, Rouge);
        }
        catch (Exception ex)
        {
            Montrer("Appariement impossible : " + ex.Message, Rouge);
        }
    }

    /// <summary>
    /// The returned task is not awaited; ApparierAsync catches its own exceptions.
    /// </summary>
    private void OnSimulate(object? s, RoutedEventArgs e) => ApparierAsync(true);

    private void OnMatch(object? s, RoutedEventArgs e) => ApparierAsync(false);

    /// <summary>Lit puis valide le formulaire : false si incomplet (message posé).</summary>
    private bool Lire(out (decimal capital, decimal taux, int par, int nb,
        DateTime premier, Guid passif, Guid interet) v)
    {
        // v is reset first so every false return leaves it at its default value.
        v = default;
        if (LoanAccCombo.SelectedItem is not Opt<Guid> passif ||
            IntAccCombo.SelectedItem is not Opt<Guid> interet)
        { Montrer("Choisissez le compte du capital (passif) et celui des " +
            "intérêts (dépense).", Rouge); return false; }
        if (FreqCombo.SelectedItem is not Opt<int> par || FirstDate.SelectedDate is not { } p0)
        { Montrer("Fréquence et date du premier versement requises.", Rouge); return false; }
        // Empty boxes count as zero. The principal is rounded to cents (1000.005 becomes 1000.01),
        // the rate goes from percent to a fraction (5.25 becomes 0.0525), and the term is cast to
        // int.
        v = (decimal.Round(PrincipalBox.Value ?? 0m, 2, MidpointRounding.AwayFromZero),
             (RateBox.Value ?? 0m) / 100m, par.Valeur, (int)(TermBox.Value ?? 0), p0.Date,
             passif.Valeur, interet.Valeur);
        return true;
    }

    private async void OnPreview(object? s, RoutedEventArgs e)
    {
        if (!Lire(out var v)) return;
        try
        {
            var (versement, cout, lignes) = await _api.ApercuPretAsync(
                v.capital, v.taux, v.par, v.nb, v.premier, v.passif, v.interet);
            // Total cost is principal plus total interest, for example 10000 + 1200 = 11200.
            SummaryText.Text = $"Versement : {versement:N2} $ · intérêts totaux : {cout:N2} $ · " +
                               $"coût total : {v.capital + cout:N2} $";
            HeaderText.IsVisible = true;
            ScheduleList.ItemsSource = lignes.Select(l => l.Ligne).ToList();
            // A successful preview hides any earlier error.
            MessageText.IsVisible = false;
        }
        catch (ApiRefusException ex) { Montrer(ex.Message, Rouge); }
        catch (Exception ex) { Montrer("Aperçu impossible : " + ex.Message, Rouge); }
    }

    private async void OnCreate(object? s, RoutedEventArgs e)
    {
        if (!Lire(out var v)) return;
        // The name is checked only at creation; the preview does not need it.
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        { Montrer("Le nom du prêt est requis.", Rouge); return; }
        // Disabled while the call runs so a second click cannot send a second creation; finally
        // re-enables it even after a failure.
        CreateBtn.IsEnabled = false;
        try
        {
            await _api.CreerPretBancaireAsync(NameBox.Text.Trim(), LenderBox.Text,
                v.capital, v.taux, v.par, v.nb, v.premier, v.passif, v.interet,
                MatchBox.Text);
            Montrer("✓ Prêt créé : le tableau d'amortissement est enregistré.", Vert);
            await RechargerPretsAsync();
        }
        catch (ApiRefusException ex)
        {
            Montrer(ex.Status == 403 ? "Réservé à l'administrateur." : ex.Message, Rouge);
        }
        catch (Exception ex) { Montrer("Création impossible : " + ex.Message, Rouge); }
        finally { CreateBtn.IsEnabled = true; }
    }

    private void OnClose(object? s, RoutedEventArgs e) => Close();

    private sealed record Opt<T>(T Valeur, string Label)
    {
        /// <summary>
        /// The combos display Label through ToString, while Valeur is what the code reads.
        /// </summary>
        public override string ToString() => Label;
    }
}
