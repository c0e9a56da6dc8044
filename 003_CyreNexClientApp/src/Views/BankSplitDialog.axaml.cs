/*
 * Splits one bank transaction into several lines, each with a ledger account, an optional tax code
 * and an amount, which must add up to the transaction's absolute amount. The constructor starts an
 * asynchronous load of accounts and tax codes, and once that load ends two empty lines are added.
 * Every edit re-runs Maj, which recomputes the remainder and enables Apply only when the remainder
 * is zero and each line is complete. OnApply sends the lines to the server; after success the
 * window becomes read-only and Apply turns into a close button, while a 409 refusal lets an
 * administrator retry with an explicit duplicate confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;

namespace CyreNex.Client.App.Views;

/// <summary>Fractionner une transaction bancaire en plusieurs lignes (compte + taxe + montant) dont la
/// somme = le montant de la transaction.</summary>
public partial class BankSplitDialog : Window
{
    private static readonly IBrush Vert = new SolidColorBrush(Color.Parse("#1E7B45"));
    private static readonly IBrush Rouge = new SolidColorBrush(Color.Parse("#B3261E"));
    private static readonly IBrush Orange = new SolidColorBrush(Color.Parse("#B26A00"));

    private readonly TenantApiClient _api;
    private readonly CyreNex.Tenant.Domain.Entities.BankTransaction _tx;
    private readonly List<Row> _rows = new();
    private List<AccOpt> _comptes = new();
    private readonly List<TaxOpt> _taxes = new();
    private bool _termine; // vrai une fois le fractionnement passé : fenêtre en lecture seule

    public bool Applied { get; private set; }
    /// <summary>Message de résultat renvoyé par le serveur, pour l'opérateur.</summary>
    public string? ResultMessage { get; private set; }
    public Task ListsLoaded { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Absolute amount rounded to cents, so an outflow of -114.98 and an inflow of 114.98 are split
    /// the same way; the sign only picks the "sortie" or "entrée" label.
    /// </summary>
    private decimal Total => Math.Round(Math.Abs(_tx.Amount), 2, MidpointRounding.AwayFromZero);

    public BankSplitDialog() : this(new TenantApiClient(AppState.Current), new CyreNex.Tenant.Domain.Entities.BankTransaction { Description = "", Amount = -114.98m }) { }

    public BankSplitDialog(TenantApiClient api, CyreNex.Tenant.Domain.Entities.BankTransaction tx)
    {
        InitializeComponent();
        _api = api;
        _tx = tx;
        TxText.Text = $"{tx.Date:yyyy-MM-dd} · {tx.Description} · {Total:N2} $ ({(tx.Amount < 0 ? "sortie" : "entrée")})";
        TotalText.Text = $"{Total:N2} $";
        ApplyBtn.IsEnabled = false;
        // Exposed so callers can await list loading; the constructor returns before accounts
        // arrive, and the first lines appear only when this task reaches its end.
        ListsLoaded = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var banks = await _api.ListBankAccountsAsync();
            // Le compte comptable de la banque elle-même ne peut pas recevoir la ligne du fractionnement.
            var bankGl = banks.FirstOrDefault(b => b.Id == _tx.BankAccountId)?.GlAccountId;
            var accounts = await _api.ListAccountsAsync();
            // Replaces the list reference; lines bind to whichever list exists when they are
            // created, which is why lines are added only after loading.
            _comptes = accounts.Where(a => a.IsActive && a.Id != bankGl)
                .OrderBy(a => a.Number).Select(a => new AccOpt(a.Id, $"{a.Number} — {a.Name}")).ToList();
            var taxCodes = await _api.ListTaxCodesAsync();
            // Only active codes with a family are offered; the first one becomes the default
            // selection of each new line.
            if (taxCodes is not null)
                _taxes.AddRange(taxCodes.Where(c => c.IsActive && c.Famille is not null)
                    .Select(c => new TaxOpt(c.Id, $"{c.Code} ({c.Rate * 100m:0.###} %)")));
        }
        catch (Exception ex) { Montrer("Comptes indisponibles : " + ex.Message, Rouge); }
        // Runs after both success and failure, so the dialog still gets its two lines when the
        // lists could not be loaded.
        AjouterLigne(); AjouterLigne();          // deux lignes au départ : fractionner = ≥ 2 lignes
        Maj();
    }

    private sealed record AccOpt(Guid Id, string Label) { public override string ToString() => Label; }
    private sealed record TaxOpt(Guid? Id, string Label) { public override string ToString() => Label; }

    /// <summary>
    /// Holds the controls of one line; Ligne is the grid that contains them and is what LinesPanel
    /// displays.
    /// </summary>
    private sealed class Row
    {
        public ComboBox Compte { get; }
        public ComboBox Taxe { get; }
        public NumericUpDown Montant { get; }
        public Grid Ligne { get; }
        public Row()
        {
            Compte = new ComboBox { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
            Taxe = new ComboBox { Width = 200 };
            // Amounts are entered as positive values; the direction comes from the transaction,
            // not from the line.
            Montant = new NumericUpDown { Minimum = 0, Maximum = 1_000_000_000, Increment = 1, Value = 0m, FormatString = "0.00", Width = 130 };
            Retirer = new Button { Content = "✕", Padding = new Avalonia.Thickness(8, 4) };
            Ligne = new Grid();
        }
        public Button Retirer { get; }
    }

    private void AjouterLigne()
    {
        var r = new Row();
        r.Compte.ItemsSource = _comptes;
        r.Taxe.ItemsSource = _taxes;
        r.Taxe.SelectedIndex = 0;
        // Account and amount changes re-run Maj so the remainder and Apply stay current; tax
        // choice does not affect the total, so it has no handler.
        r.Compte.SelectionChanged += (_, _) => Maj();
        r.Montant.ValueChanged += (_, _) => Maj();
        r.Retirer.Click += (_, _) =>
        {
            // Removal is refused at two lines or fewer, and after the split has been applied.
            if (_rows.Count <= 2 || _termine) return;   // deux lignes minimum
            _rows.Remove(r);
            LinesPanel.Children.Remove(r.Ligne);
            Maj();
        };
        // The fixed widths match the tax (200) and amount (130) controls and the remove button;
        // the account column takes the rest.
        r.Ligne.ColumnDefinitions = new ColumnDefinitions("*,200,130,36");
        r.Ligne.ColumnSpacing = 8;
        Grid.SetColumn(r.Taxe, 1); Grid.SetColumn(r.Montant, 2); Grid.SetColumn(r.Retirer, 3);
        r.Ligne.Children.Add(r.Compte); r.Ligne.Children.Add(r.Taxe); r.Ligne.Children.Add(r.Montant); r.Ligne.Children.Add(r.Retirer);
        _rows.Add(r);
        LinesPanel.Children.Add(r.Ligne);
    }

    /// <summary>
    /// Rounds to cents away from zero, e.g. 10.005 gives 10.01, so the sum uses the same precision
    /// as Total; an empty field counts as 0.
    /// </summary>
    private static decimal C(NumericUpDown n) => Math.Round(n.Value ?? 0m, 2, MidpointRounding.AwayFromZero);
    private decimal Somme => _rows.Sum(r => C(r.Montant));

    private void Maj()
    {
        var reste = Total - Somme;
        SumText.Text = $"{Somme:N2} $";
        RestText.Text = $"{reste:N2} $";
        RestText.Foreground = reste == 0 ? Vert : Rouge;
        // A line is complete with an account and a strictly positive amount; the tax is optional.
        bool complet = _rows.Count >= 2 && _rows.All(r => r.Compte.SelectedItem is AccOpt && C(r.Montant) > 0);
        // Exact decimal equality works because both Total and every line amount are rounded to
        // cents.
        ApplyBtn.IsEnabled = !_termine && complet && reste == 0;
        RestBtn.IsEnabled = !_termine;
    }

    /// <summary>
    /// Caps the dialog at 20 lines.
    /// </summary>
    private void OnAddLine(object? s, RoutedEventArgs e) { if (_rows.Count < 20 && !_termine) { AjouterLigne(); Maj(); } }

    /// <summary>Affecte le montant restant à la dernière ligne (pour boucler au cent près).</summary>
    private void OnFillRest(object? s, RoutedEventArgs e)
    {
        if (_rows.Count == 0) return;
        // Example: Total 114.98 with a first line of 100.00 sets the last line to 14.98; if the
        // other lines already exceed Total, the last line is set to 0 and the remainder stays red.
        var autres = _rows.Take(_rows.Count - 1).Sum(r => C(r.Montant));
        _rows[^1].Montant.Value = Math.Max(0m, Total - autres);
        Maj();
    }

    private void Montrer(string msg, IBrush couleur) { MessageText.Text = msg; MessageText.Foreground = couleur; MessageText.IsVisible = true; }

    private async void OnApply(object? s, RoutedEventArgs e)
    {
        // After success the button reads "Fermer", so this click only closes and returns Applied.
        if (_termine) { Close(Applied); return; }      // fenêtre déjà passée → bouton « Fermer »
        // Disabled during the call to block a second submission; each failure path re-enables it.
        ApplyBtn.IsEnabled = false;
        try
        {
            // The cast relies on Apply being enabled only when Maj found an AccOpt on every line.
            var lignes = _rows.Select(r => new SplitLineRequest(
                ((AccOpt)r.Compte.SelectedItem!).Id,
                (r.Taxe.SelectedItem as TaxOpt)?.Id,
                C(r.Montant))).ToList();
            bool memo = MemoCheck.IsChecked == true;
            // Sent as true only once an earlier 409 has revealed the checkbox and it is ticked.
            bool confirmerDoublon = DoublonCheck.IsVisible && DoublonCheck.IsChecked == true;
            var msg = await _api.FractionnerTransactionAsync(_tx.Id, lignes, memo, confirmerDoublon);
            Applied = true;
            _termine = true;
            ResultMessage = msg.Message;
            DoublonCheck.IsVisible = false;
            // Orange when the server message contains "ATTENTION", green otherwise.
            Montrer($"✓ {msg.Message}", msg.Message.Contains("ATTENTION", StringComparison.Ordinal) ? Orange : Vert);
            ApplyBtn.Content = "Fermer";              // on reste : l'opérateur lit le résultat avant de fermer
            ApplyBtn.IsEnabled = true;
            CancelBtn.IsVisible = false;
            AddBtn.IsEnabled = false; RestBtn.IsEnabled = false;
            // Locks every line so the displayed split matches what was sent.
            foreach (var r in _rows) { r.Compte.IsEnabled = false; r.Taxe.IsEnabled = false; r.Montant.IsEnabled = false; r.Retirer.IsEnabled = false; }
        }
        catch (CyreNex.Client.App.Services.ApiRefusException rex) when (rex.Status == 409)

        {
            // For a 409 conflict, administrators see the confirmation checkbox so the next Apply
            // sends confirmerDoublon; other users only see the server message.
            ApplyBtn.IsEnabled = true;
            if (ExpenseUi.EstAdmin())
            {
                DoublonCheck.IsVisible = true;
                Montrer(rex.Message + " Cochez la case de confirmation puis recommencez (consigné au journal d'audit).", Rouge);
            }
            else Montrer(rex.Message, Rouge);
        }
        catch (CyreNex.Client.App.Services.ApiRefusException rex) { ApplyBtn.IsEnabled = true; Montrer(rex.Status == 403 ? "Réservé à l'administrateur." : rex.Message, Rouge); }
        catch (Exception ex) { ApplyBtn.IsEnabled = true; Montrer("Fractionnement impossible : " + ex.Message, Rouge); }
    }

    /// <summary>
    /// The dialog result is Applied, false unless a split succeeded.
    /// </summary>
    private void OnCancel(object? s, RoutedEventArgs e) => Close(Applied);
}
