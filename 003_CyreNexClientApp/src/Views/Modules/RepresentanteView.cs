/*
 * Builds a three-tab screen for a single representative: her record, her prospect register, and
 * her monthly commissions, with every server exchange going through RepresentanteApi. ChargerAsync
 * fills the representative and vendor lists, and selecting a representative fills the form and
 * reloads her register. The Calculate, Freeze and Vendor-bill steps on the commissions tab share
 * the selected representative, the year and month boxes, and _releveId, so the vendor bill can
 * only be created after a calculation has found a frozen statement. Each button handler runs
 * through Garde, which turns any exception into a red status message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module Représentant·e (travailleur autonome) : fiche, registre prospects (annexe A),
/// commissions mensuelles (relevé figé, PDF, facture fournisseur). Saisie structurée.
/// </summary>
public sealed partial class RepresentanteView : UserControl
{
    /// <summary>
    /// Used only for display formatting (amounts, rates, currency); parsing in Dec uses the
    /// invariant culture instead.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    private readonly RepresentanteApi _api;
    /// <summary>
    /// Kept in the same order as RepCombo's items, so RepCombo.SelectedIndex is used directly as an
    /// index into this list.
    /// </summary>
    private List<RepDto> _reps = new();
    /// <summary>
    /// Kept in the same order as FournisseurBox's items; Remplir and EnregistrerAsync convert
    /// between list index and vendor Id through this list.
    /// </summary>
    private List<RepresentanteApi.FournisseurDto> _fournisseurs = new();
    /// <summary>
    /// Id of the frozen statement found by the last CalculerAsync, or null if none was found;
    /// FactureAsync reads it and does not check which representative or month is currently
    /// selected.
    /// </summary>
    private Guid? _releveId;

    public ComboBox RepCombo { get; } = new() { MinWidth = 280 };
    public TextBlock StatusText { get; } = new() { FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = Brush.Parse("#5A6675") };
    public ComboBox FournisseurBox { get; } = new() { MinWidth = 280 };
    public TextBox NomBox { get; } = new();
    public TextBox CourrielBox { get; } = new();
    public TextBox NeqBox { get; } = new();
    public TextBox TpsBox { get; } = new();
    public TextBox TvqBox { get; } = new();
    public TextBox DebutBox { get; } = new() { PlaceholderText = "AAAA-MM-JJ" };
    public TextBox Taux1Box { get; } = new() { Text = "25" };
    public TextBox Taux2Box { get; } = new() { Text = "15" };
    public TextBox MoisBox { get; } = new() { Text = "12" };
    public TextBox CompteBox { get; } = new() { PlaceholderText = "N° du compte « Commissions de vente » (à valider par la Comptabilité)" };
    public TextBox MotsBox { get; } = new() { PlaceholderText = "Mots des services ponctuels, séparés par des virgules (vide = liste par défaut)" };
    public CheckBox ActifBox { get; } = new() { Content = "Active", IsChecked = true };
    public StackPanel RegistrePanel { get; } = new() { Spacing = 2 };
    public TextBox EntrepriseBox { get; } = new() { PlaceholderText = "Entreprise" };
    public TextBox ContactBox { get; } = new() { PlaceholderText = "Personne-ressource" };
    public TextBox ProspectCourrielBox { get; } = new() { PlaceholderText = "Courriel" };
    public TextBox ProspectTelBox { get; } = new() { PlaceholderText = "Téléphone" };
    public TextBox AnneeBox { get; } = new() { Width = 80 };
    public TextBox MoisCalcBox { get; } = new() { Width = 60 };
    public TextBlock ResumeText { get; } = new() { FontSize = 14, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
    public TextBlock AlerteText { get; } = new() { FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = Brush.Parse("#7C4A00"), IsVisible = false };
    public TextBlock RappelText { get; } = new() { FontSize = 11, TextWrapping = TextWrapping.Wrap, Foreground = Brush.Parse("#5A6675") };
    public StackPanel LignesPanel { get; } = new() { Spacing = 1 };

    public RepresentanteView() : this(null) { }
    public RepresentanteView(System.Net.Http.HttpMessageHandler? handler)
    {
        _api = new RepresentanteApi(handler);
        // The commission period defaults to the previous month; in January, AddMonths(-1) rolls
        // back to December of the previous year.
        var hier = DateTime.Today.AddMonths(-1);
        AnneeBox.Text = hier.Year.ToString();
        MoisCalcBox.Text = hier.Month.ToString();
        RappelText.Text = "Rappel annuel (annexe B) : la représentante reste travailleuse autonome. Aucun horaire imposé, aucune exclusivité de fait, pas de revenu à 100 % de CyreNex sur une longue période, aucun suivi de méthode ni rapport d'activité exigé.";

        var tabs = new TabControl();
        tabs.Items.Add(new TabItem { Header = "Fiche", Content = Cadre(Fiche()) });
        tabs.Items.Add(new TabItem { Header = "Registre (annexe A)", Content = Cadre(Registre()) });
        tabs.Items.Add(new TabItem { Header = "Commissions du mois", Content = Cadre(Commissions()) });

        var barre = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children =
            {
                new TextBlock { Text = "Représentante :", VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeight.SemiBold },
                RepCombo,
            },
        };
        var nouveau = new Button { Content = "Nouvelle" };
        // Clearing the selection makes RepId null, so a later save sends Guid.Empty as the Id. The
        // SelectionChanged handler ignores index -1, so the blank record set here is not
        // overwritten.
        nouveau.Click += (_, _) => { RepCombo.SelectedIndex = -1; Remplir(new RepDto { EffectiveDate = DateTime.Today }); };
        barre.Children.Add(nouveau);

        var entete = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 10),
            Spacing = 8,
            Children =
            {
                ModuleViewHelper.H2("Travailleurs autonomes (représentantes)"),
                ModuleViewHelper.Hint("Hors paie : aucune retenue, aucun NAS, aucun T4. Liée à un fournisseur ; commission payée sur facture fournisseur approuvée par un administrateur."),
                barre,
            },
        };
        // DockPanel docks children in order, so the header and status bar must be docked before
        // the tabs, which, as the last child, fill the remaining space.
        DockPanel.SetDock(entete, Dock.Top);
        DockPanel.SetDock(StatusText, Dock.Bottom);

        Content = new DockPanel
        {
            Margin = new Thickness(24, 20),
            Children =
            {
                entete,
                StatusText,
                tabs,
            },
        };

        RepCombo.SelectionChanged += async (_, _) =>
        {
            // The bounds check also guards against the transient index -1 produced by "Nouvelle"
            // or by replacing ItemsSource.
            if (RepCombo.SelectedIndex >= 0 && RepCombo.SelectedIndex < _reps.Count)
            {
                Remplir(_reps[RepCombo.SelectedIndex]);
                await Garde(ChargerRegistreAsync);
            }
        };
        EnregistrerBtn.Click += async (_, _) => await Garde(EnregistrerAsync);
        InscrireBtn.Click += async (_, _) => await Garde(InscrireAsync);
        CsvBtn.Click += async (_, _) => await Garde(ExporterCsvAsync);
        CalculerBtn.Click += async (_, _) => await Garde(CalculerAsync);
        PdfBtn.Click += async (_, _) => await Garde(PdfAsync);
        FigerBtn.Click += async (_, _) => await Garde(FigerAsync);
        FactureBtn.Click += async (_, _) => await Garde(FactureAsync);

        // Discarded task: Garde catches every exception, so a failed initial load appears in the
        // status bar rather than being lost unobserved.
        _ = Garde(ChargerAsync);
    }

    private static Control Cadre(Control c) => new ScrollViewer { Content = new Border { Padding = new Thickness(0, 12), Child = c } };

    /// <summary>
    /// Two-column label/field row with a fixed 200-pixel label column, so every field on the record
    /// tab starts at the same position.
    /// </summary>
    private static Control Ligne(string libelle, Control champ)
    {
        var g = new Grid { ColumnDefinitions = new ColumnDefinitions("200,*"), Margin = new Thickness(0, 3) };
        g.Children.Add(new TextBlock { Text = libelle, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(champ, 1);
        g.Children.Add(champ);
        return g;
    }

    private Control Fiche()
    {
        var p = new StackPanel { Spacing = 2, MaxWidth = 760, HorizontalAlignment = HorizontalAlignment.Left };
        p.Children.Add(Ligne("Fournisseur lié", FournisseurBox));
        p.Children.Add(Ligne("Nom", NomBox));
        p.Children.Add(Ligne("Courriel", CourrielBox));
        p.Children.Add(Ligne("NEQ", NeqBox));
        p.Children.Add(Ligne("N° TPS", TpsBox));
        p.Children.Add(Ligne("N° TVQ", TvqBox));
        p.Children.Add(Ligne("Entente en vigueur le", DebutBox));
        p.Children.Add(Ligne("Taux phase 1 (%)", Taux1Box));
        p.Children.Add(Ligne("Taux ensuite (%)", Taux2Box));
        p.Children.Add(Ligne("Durée phase 1 (mois)", MoisBox));
        p.Children.Add(Ligne("Compte de charge", CompteBox));
        p.Children.Add(Ligne("Services ponctuels", MotsBox));
        p.Children.Add(ActifBox);
        p.Children.Add(EnregistrerBtn);
        p.Children.Add(ModuleViewHelper.Hint("TPS/TVQ : la commission n'est taxée que si les deux numéros sont saisis. Aucun NAS n'est demandé."));
        return p;
    }

    private Control Registre()
    {
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(ModuleViewHelper.Hint("L'inscription est horodatée par le serveur et ne se modifie pas. Refusée si l'entreprise est déjà cliente ou déjà inscrite."));
        var ligne = new WrapPanel();
        foreach (var t in new[] { EntrepriseBox, ContactBox, ProspectCourrielBox, ProspectTelBox })
        {
            t.Width = 190;
            t.Margin = new Thickness(0, 0, 8, 6);
            ligne.Children.Add(t);
        }
        ligne.Children.Add(InscrireBtn);
        panel.Children.Add(ligne);
        panel.Children.Add(CsvBtn);
        panel.Children.Add(RegistrePanel);
        return panel;
    }

    private Control Commissions()
    {
        var panel = new StackPanel { Spacing = 8 };
        var barre = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        barre.Children.Add(new TextBlock { Text = "Année", VerticalAlignment = VerticalAlignment.Center });
        barre.Children.Add(AnneeBox);
        barre.Children.Add(new TextBlock { Text = "Mois", VerticalAlignment = VerticalAlignment.Center });
        barre.Children.Add(MoisCalcBox);
        barre.Children.Add(CalculerBtn);
        barre.Children.Add(PdfBtn);
        barre.Children.Add(FigerBtn);
        barre.Children.Add(FactureBtn);
        panel.Children.Add(barre);
        panel.Children.Add(ResumeText);
        panel.Children.Add(AlerteText);
        panel.Children.Add(LignesPanel);
        panel.Children.Add(RappelText);
        return panel;
    }

    /// <summary>
    /// All validation in this view throws InvalidOperationException with a message meant for the
    /// user. Garde shows that message, or any other exception's message, in red and does not
    /// rethrow, so a failed step stops the rest of its handler.
    /// </summary>
    private async Task Garde(Func<Task> action)
    {
        try { await action(); }
        catch (Exception ex) { StatusText.Text = "⚠ " + ex.Message; StatusText.Foreground = Brush.Parse("#B3261E"); }
    }

    /// <summary>
    /// Success message in green; it reuses StatusText and so overwrites any previous error.
    /// </summary>
    private void Info(string t) { StatusText.Text = t; StatusText.Foreground = Brush.Parse("#2E7D32"); }

    /// <summary>
    /// Vendors are loaded before SelectedIndex is set, because selecting index 0 triggers
    /// SelectionChanged, and Remplir looks up the vendor in _fournisseurs. After every reload, the
    /// first representative is selected again.
    /// </summary>
    private async Task ChargerAsync()
    {
        _reps = await _api.ListerAsync();
        _fournisseurs = await _api.FournisseursAsync();
        FournisseurBox.ItemsSource = _fournisseurs.Select(f => f.Name).ToList();
        // Inactive representatives stay in the list with a suffix, so the list indexes still match
        // _reps.
        RepCombo.ItemsSource = _reps.Select(r => r.FullName + (r.IsActive ? "" : " (inactive)")).ToList();
        if (_reps.Count > 0) RepCombo.SelectedIndex = 0;
        StatusText.Text = _reps.Count == 0 ? "Aucune représentante : remplissez la fiche puis enregistrez." : "";
    }

    /// <summary>
    /// Null when nothing is selected or the index is out of range; the register, calculation, PDF
    /// and freeze actions use null to refuse to run.
    /// </summary>
    private Guid? RepId => RepCombo.SelectedIndex >= 0 && RepCombo.SelectedIndex < _reps.Count ? _reps[RepCombo.SelectedIndex].Id : null;

    private void Remplir(RepDto r)
    {
        // FindIndex returns -1 when the vendor is absent (for example, a new blank record), which
        // clears the vendor selection.
        var idx = _fournisseurs.FindIndex(f => f.Id == r.VendorId);
        FournisseurBox.SelectedIndex = idx;
        NomBox.Text = r.FullName;
        CourrielBox.Text = r.Email;
        NeqBox.Text = r.Neq;
        TpsBox.Text = r.GstNumber;
        TvqBox.Text = r.QstNumber;
        // A default date (a new record with no date set) shows as empty instead of 0001-01-01.
        DebutBox.Text = r.EffectiveDate == default ? "" : r.EffectiveDate.ToString("yyyy-MM-dd");
        Taux1Box.Text = r.RatePhase1Percent.ToString("0.##", Fr);
        Taux2Box.Text = r.RatePhase2Percent.ToString("0.##", Fr);
        MoisBox.Text = r.Phase1Months.ToString();
        CompteBox.Text = r.ExpenseAccountNumber;
        MotsBox.Text = r.OneTimeKeywords;
        ActifBox.IsChecked = r.IsActive;
    }

    /// <summary>
    /// Accepts either a comma or a dot as the decimal separator: "12,5" becomes "12.5" and parses
    /// as 12.5. A null or blank input becomes "" and throws, with the field name prefixed to the
    /// message.
    /// </summary>
    private static decimal Dec(string? t, string champ)
    {
        if (!decimal.TryParse((t ?? "").Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var d))
            throw new InvalidOperationException(champ + " : nombre invalide.");
        return d;
    }

    private async Task EnregistrerAsync()
    {
        // The vendor link is required, because the record's VendorId comes from the vendor list by
        // index.
        if (FournisseurBox.SelectedIndex < 0)
            throw new InvalidOperationException("Choisissez le fournisseur lié (créez d'abord sa fiche fournisseur).");
        if (string.IsNullOrWhiteSpace(NomBox.Text)) throw new InvalidOperationException("Le nom est requis.");
        // Parsed with the invariant culture, so the placeholder's yyyy-MM-dd form such as
        // "2024-03-01" is reliable; other culture-specific forms may not be.
        if (!DateTime.TryParse(DebutBox.Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var debut))
            throw new InvalidOperationException("Date d'entrée en vigueur : AAAA-MM-JJ.");
        var dto = new RepDto
        {
            Id = RepId ?? Guid.Empty,
            VendorId = _fournisseurs[FournisseurBox.SelectedIndex].Id,
            FullName = NomBox.Text.Trim(),
            Email = CourrielBox.Text,
            Neq = NeqBox.Text,
            GstNumber = TpsBox.Text,
            QstNumber = TvqBox.Text,
            EffectiveDate = debut,
            RatePhase1Percent = Dec(Taux1Box.Text, "Taux phase 1"),
            RatePhase2Percent = Dec(Taux2Box.Text, "Taux ensuite"),
            Phase1Months = (int)Dec(MoisBox.Text, "Durée"),
            ExpenseAccountNumber = string.IsNullOrWhiteSpace(CompteBox.Text) ? null : CompteBox.Text.Trim(),
            OneTimeKeywords = string.IsNullOrWhiteSpace(MotsBox.Text) ? null : MotsBox.Text.Trim(),
            IsActive = ActifBox.IsChecked == true,
        };
        await _api.EnregistrerAsync(dto);
        // Reloads the lists so that a new or renamed representative appears in the drop-down
        // before the success message is shown.
        await ChargerAsync();
        Info("Fiche enregistrée.");
    }

    private async Task ChargerRegistreAsync()
    {
        // Fetches all prospects and filters them locally; with no selection (RepId null), the
        // whole register is shown.
        var toutes = await _api.ProspectsAsync();
        var liste = toutes.Where(p => RepId == null || p.RepresentanteId == RepId).ToList();
        RegistrePanel.Children.Clear();
        RegistrePanel.Children.Add(LigneTableau(true, "Entreprise", "Inscrit le (UTC)", "Statut", "1re facturation", "Fin des 25 %"));
        foreach (var p in liste)
            RegistrePanel.Children.Add(LigneTableau(false, p.CompanyName, p.RegisteredAtUtc.ToString("yyyy-MM-dd HH:mm"), p.Status,
                p.FirstBillingDate?.ToString("yyyy-MM-dd") ?? "—", p.End25Date?.ToString("yyyy-MM-dd") ?? "—"));
        if (liste.Count == 0) RegistrePanel.Children.Add(ModuleViewHelper.Hint("Registre vide."));
    }

    /// <summary>
    /// The first column has a 2.2 weight and the others 1: with 5 columns, the first takes 2.2/6.2,
    /// about 35% of the width; with 8, about 24%. Long text is cut off with an ellipsis.
    /// </summary>
    private static Control LigneTableau(bool entete, params string[] cellules)
    {
        var g = new Grid { Margin = new Thickness(0, 1) };
        for (int i = 0; i < cellules.Length; i++)
        {
            // One column definition is added per cell, so the header row and the data rows line up
            // only when they pass the same number of cells.
            g.ColumnDefinitions.Add(new ColumnDefinition(i == 0 ? 2.2 : 1, GridUnitType.Star));
            var tb = new TextBlock
            {
                Text = cellules[i],
                FontSize = 12,
                FontWeight = entete ? FontWeight.Bold : FontWeight.Normal,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Grid.SetColumn(tb, i);
            g.Children.Add(tb);
        }
        return g;
    }

    private async Task InscrireAsync()
    {
        if (RepId is not { } id) throw new InvalidOperationException("Choisissez une représentante.");
        if (string.IsNullOrWhiteSpace(EntrepriseBox.Text)) throw new InvalidOperationException("Le nom de l'entreprise est requis.");
        await _api.InscrireAsync(id, EntrepriseBox.Text.Trim(), ContactBox.Text, ProspectCourrielBox.Text, ProspectTelBox.Text);
        // The input boxes are cleared only after the server accepts the entry; if the server
        // rejects it, Garde keeps the typed values.
        EntrepriseBox.Text = ContactBox.Text = ProspectCourrielBox.Text = ProspectTelBox.Text = "";
        await ChargerRegistreAsync();
        Info("Prospect inscrit (horodatage posé par le serveur).");
    }

    private static string Dossier()
    {
        // Files go into an CyreNex folder under the user's Documents folder, which is created if
        // it does not exist.
        var p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CyreNex");
        Directory.CreateDirectory(p);
        return p;
    }

    private async Task ExporterCsvAsync()
    {
        var octets = await _api.CsvRegistreAsync();
        var chemin = Path.Combine(Dossier(), "annexe-A-registre.csv");
        // The file name is fixed, so each export overwrites the previous one.
        await File.WriteAllBytesAsync(chemin, octets);
        Info("Registre exporté : " + chemin);
    }

    private (int annee, int mois) Periode()
    {
        // Only the month is range-checked (1 to 12): "13" fails, while any integer year is
        // accepted.
        if (!int.TryParse(AnneeBox.Text, out var a) || !int.TryParse(MoisCalcBox.Text, out var m) || m is < 1 or > 12)
            throw new InvalidOperationException("Année et mois invalides.");
        return (a, m);
    }

    private async Task CalculerAsync()
    {
        if (RepId is not { } id) throw new InvalidOperationException("Choisissez une représentante.");
        var (a, m) = Periode();
        var c = await _api.CommissionsAsync(id, a, m);
        AfficherCommissions(c);
        var releves = await _api.RelevesAsync();
        // Looks for a frozen statement for this representative and month among all statements; if
        // none matches, the result is only a calculation.
        var releve = releves.FirstOrDefault(r => r.RepresentanteId == id && r.Month.Year == a && r.Month.Month == m);
        _releveId = releve?.Id;
        // A bill can be created only when a statement exists, has no vendor bill yet, and its net
        // amount is positive. Freezing is allowed only while no statement exists.
        FactureBtn.IsEnabled = releve is { VendorBillId: null, NetPayable: > 0 };
        FigerBtn.IsEnabled = releve == null;
        Info(releve == null ? "Calculé (non figé)." : releve.VendorBillId == null ? "Relevé figé." : "Relevé figé : facture fournisseur déjà créée.");
    }

    private void AfficherCommissions(CommissionMoisDto c)
    {
        // Uses the fr-CA culture's currency format for {0:C2} and similar placeholders, for
        // example "1 234,50 $".
        ResumeText.Text = string.Format(Fr,
            "Base avant taxes {0:C2} · Commission {1:C2} · Déductions {2:C2} · Report {3:C2} · NET À PAYER {4:C2} · échéance {5}",
            c.Base, c.Commission, c.Deductions, c.ReportEntrant, c.NetAPayer, c.Echeance);
        AlerteText.Text = c.Alerte;
        // The alert line is hidden when the server sends none, so an earlier alert does not stay
        // on screen.
        AlerteText.IsVisible = !string.IsNullOrEmpty(c.Alerte);
        // Keeps the built-in reminder unless the server supplies a non-blank text.
        if (!string.IsNullOrWhiteSpace(c.RappelAnnexeB)) RappelText.Text = c.RappelAnnexeB;
        LignesPanel.Children.Clear();
        LignesPanel.Children.Add(LigneTableau(true, "Client", "Facture", "Date", "Nature", "Encaissé", "Base", "Taux", "Commission"));
        foreach (var l in c.Lignes)
            LignesPanel.Children.Add(LigneTableau(false, l.Client, l.Facture, l.Date.ToString("yyyy-MM-dd"), l.Type,
                l.Montant.ToString("N2", Fr), l.Base.ToString("N2", Fr), l.Taux.ToString("0.##", Fr) + " %", l.Commission.ToString("N2", Fr)));
        if (c.Lignes.Count == 0) LignesPanel.Children.Add(ModuleViewHelper.Hint("Aucun encaissement ni remboursement ce mois-ci."));
        // A negative outgoing carry-over is shown as a positive amount: -42.10 is displayed as
        // "42,10 $" carried forward.
        if (c.ReportSortant < 0) LignesPanel.Children.Add(ModuleViewHelper.Hint(string.Format(Fr, "Solde négatif de {0:C2} reporté sur le prochain versement.", -c.ReportSortant)));
    }

    private async Task PdfAsync()
    {
        if (RepId is not { } id) throw new InvalidOperationException("Choisissez une représentante.");
        var (a, m) = Periode();
        var octets = await _api.PdfAsync(id, a, m);
        // The month is padded to two digits: March 2024 gives commissions-2024-03.pdf. An existing
        // file with that name is overwritten.
        var chemin = Path.Combine(Dossier(), $"commissions-{a}-{m:00}.pdf");
        await File.WriteAllBytesAsync(chemin, octets);
        Info("PDF enregistré : " + chemin);
    }

    private async Task FigerAsync()
    {
        if (RepId is not { } id) throw new InvalidOperationException("Choisissez une représentante.");
        var (a, m) = Periode();
        await _api.FigerAsync(id, a, m);
        // Recalculating after freezing picks up the new statement, sets _releveId, and updates the
        // Freeze and Bill buttons.
        await CalculerAsync();
    }

    private async Task FactureAsync()
    {
        if (_releveId is not { } id) throw new InvalidOperationException("Figez d'abord le relevé du mois.");
        var facture = await _api.FactureFournisseurAsync(id);
        // Disabled right away so the same statement cannot be billed twice from this screen; the
        // next CalculerAsync will keep it disabled, since the statement now has a VendorBillId.
        FactureBtn.IsEnabled = false;
        Info("Facture fournisseur " + facture + " créée en BROUILLON : à approuver par un administrateur (Factures fournisseurs).");
    }
}
