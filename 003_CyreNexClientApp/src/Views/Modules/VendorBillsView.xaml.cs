using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Item wrapper pour la sidebar : soit un en-tête de groupe, soit une facture.</summary>
public abstract class BillListItem { }

public class VendorHeaderItem : BillListItem
{
    public Guid VendorId { get; set; }
    public string VendorName { get; set; } = "";
    public int BillCount { get; set; }
    public decimal TotalBalance { get; set; }
    public string Label => $"{VendorName} ({BillCount})";
    public string Total => TotalBalance.ToString("C2");
}

public class VendorBillItem : BillListItem
{
    public VendorBill Bill { get; set; } = null!;
    public string Number => Bill.Number;
    public string Date => Bill.IssueDate.ToString("yyyy-MM-dd");
    public string Amount => Bill.Total.ToString("C2");
    public string Status => VendorBillsView.StatutFr(Bill.Status);
    public IBrush StatusBrush => Brush.Parse(Bill.StatusColor);
}

/// <summary>Module Factures fournisseurs — vedette principale, layout split pleine largeur (style Odoo).</summary>
public partial class VendorBillsView : UserControl
{
    public Func<string, string, string, Task<bool>>? Confirm { get; set; }

    readonly TenantApiClient _api = new(AppState.Current);
    readonly ObservableCollection<BillListItem> _listItems = new();
    CompanyProfile? _company;
    int _vendorCardVersion;
    readonly ObservableCollection<VendorBillLineRow> _lines = new();

    List<VendorBill> _allBills = new();
    VendorBill? _current;
    bool _suppressSelection;
    /// <summary>Taxes de la facture chargée — conservées exactement si on n'y touche pas (évite qu'un simple
    /// rechargement recalcule et fausse la valeur comptable).</summary>
    decimal? _taxesFacture;
    bool _chargementFacture;
    string _activeFilter = "all"; // all, pending, overdue, paid

    public VendorBillsView()
    {
        InitializeComponent();
        BillsList.ItemsSource = _listItems;
        LinesItems.ItemsSource = _lines;

        // Un changement manuel de TPS/TVQ annule l'éventuel taux enregistré de la facture.
        ApplyGstBox.IsCheckedChanged += (_, _) => { if (!_chargementFacture) _taxesFacture = null; RecomputeTotals(); };
        ApplyQstBox.IsCheckedChanged += (_, _) => { if (!_chargementFacture) _taxesFacture = null; RecomputeTotals(); };
        VendorPicker.SelectedPartyChanged += OnVendorChanged;

        // Started without waiting; failures are reported by InitAsync through ShowStatus.
        _ = InitAsync();
    }

    private async Task InitAsync()
    {
        try
        {
            _company = await _api.GetCompanyAsync();
            if (_company != null)
            {
                // Défauts globaux : la facture d'achat est soumise aux mêmes taxes que la facture de vente (TPS/TVQ
                // du Québec). L'utilisateur peut décocher au cas par cas (ex. fournisseur américain étranger).
                ApplyGstBox.IsChecked = _company.ChargeGst;
                ApplyQstBox.IsChecked = _company.ChargeQst;
                FillCompanyHeader(_company);
            }
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ShowStatus($"Erreur init : {ex.Message}", isError: true);
        }
    }

    private void FillCompanyHeader(CompanyProfile p)
    {
        CoName.Text = string.IsNullOrWhiteSpace(p.LegalName) ? "Votre entreprise" : p.LegalName;
        CoAddr.Text = p.AddressLine1 ?? "";
        CoCity.Text = string.Join(" ", new[] { p.City, p.Province, p.PostalCode }.Where(x => !string.IsNullOrWhiteSpace(x)));
        CoContact.Text = string.Join("  ·  ", new[] { p.Phone, p.Email }.Where(x => !string.IsNullOrWhiteSpace(x)));

        var tax = new List<string>();
        if (!string.IsNullOrWhiteSpace(p.GstNumber)) tax.Add("TPS " + p.GstNumber);
        if (!string.IsNullOrWhiteSpace(p.QstNumber)) tax.Add("TVQ " + p.QstNumber);
        CoTax.Text = string.Join("   ", tax);

        try
        {
            // A missing or unreadable logo file hides the logo instead of failing the header.
            if (!string.IsNullOrWhiteSpace(p.LogoPath) && File.Exists(p.LogoPath))
            {
                SheetLogo.Source = new Bitmap(p.LogoPath);
                SheetLogo.IsVisible = true;
            }
            else
            {
                SheetLogo.IsVisible = false;
            }
        }
        catch
        {
            SheetLogo.IsVisible = false;
        }
    }

    // ── Load & KPIs ────────────────────────────────────────
    private async Task LoadAsync()
    {
        try
        {
            _allBills = await _api.ListVendorBillsAsync();
            UpdateKpis();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            ShowStatus($"Chargement échoué : {ex.Message}", isError: true);
        }
    }

    private void UpdateKpis()
    {
        // Disputed and approved invoices stay in the open total.
        var openBills = _allBills.Where(b => b.Status != VendorBillStatus.Paid && b.Status != VendorBillStatus.Draft).ToList();
        
        TotalDueText.Text = openBills.Sum(b => b.Balance).ToString("C2");
        // Paid, draft and disputed invoices, and those with no remaining balance, never count as
        // overdue.
        OverdueText.Text = openBills.Where(EstEnRetard).Sum(b => b.Balance).ToString("C2");
        // The window is today through seven days ahead, both inclusive, and it compares full
        // date-times. Open invoices exclude paid and draft, so disputed invoices are included
        // here.
        UpcomingText.Text = openBills.Where(b => b.DueDate >= DateTime.Today && b.DueDate <= DateTime.Today.AddDays(7)).Sum(b => b.Balance).ToString("C2");
        OpenCountText.Text = openBills.Count.ToString();
    }

    private void ApplyFilter()
    {
        IEnumerable<VendorBill> query = _activeFilter switch
        {
            "pending" => _allBills.Where(b => b.Status == VendorBillStatus.Draft || b.Status == VendorBillStatus.Pending),
            "overdue" => _allBills.Where(EstEnRetard),
            "paid" => _allBills.Where(b => b.Status == VendorBillStatus.Paid),
            _ => _allBills
        };

        BuildListItems(query.ToList());
        UpdateFilterButtons();
    }

    internal static string StatutFr(VendorBillStatus s) => s switch
    {
        VendorBillStatus.Draft => "Brouillon",
        VendorBillStatus.Pending => "À approuver",
        VendorBillStatus.Approved => "Approuvée",
        VendorBillStatus.Paid => "Payée",
        VendorBillStatus.Disputed => "Contestée",
        _ => s.ToString()
    };

    private static bool EstEnRetard(VendorBill b)
    {
        if (b.Status is VendorBillStatus.Paid or VendorBillStatus.Draft or VendorBillStatus.Disputed) return false;
        // The due date is truncated to the day, so an invoice due today is not late yet.
        return b.DueDate.Date < DateTime.Today && b.Balance > 0;
    }

    /// <summary>Construit la liste latérale en groupant les factures par fournisseur, comme Odoo.
    /// Chaque groupe liste ses factures par date décroissante.</summary>
    private void BuildListItems(List<VendorBill> bills)
    {
        // Clearing and refilling the list fires selection changes; the flag makes
        // OnSelectionChanged ignore them so no invoice gets reloaded.
        _suppressSelection = true;
        _listItems.Clear();

        // Groups are ordered by the vendor name of their first invoice, and a group with no vendor
        // name sorts as an empty string, so it comes first.
        foreach (var group in bills.GroupBy(b => b.VendorId).OrderBy(g => g.FirstOrDefault()?.Vendor?.Name ?? ""))
        {
            var vendor = group.FirstOrDefault();
            var name = vendor?.Vendor?.Name ?? "Fournisseur inconnu";
            var total = group.Sum(b => b.Balance);
            _listItems.Add(new VendorHeaderItem
            {
                VendorId = group.Key,
                VendorName = name,
                BillCount = group.Count(),
                TotalBalance = total,
            });
            foreach (var bill in group.OrderByDescending(b => b.IssueDate))
                _listItems.Add(new VendorBillItem { Bill = bill });
        }

        CountText.Text = $"({bills.Count} facture{(bills.Count > 1 ? "s" : "")})";
        _suppressSelection = false;
    }

    private void UpdateFilterButtons()
    {
        FilterAllBtn.Classes.Remove("primary");
        FilterPendingBtn.Classes.Remove("primary");
        FilterOverdueBtn.Classes.Remove("primary");
        FilterPaidBtn.Classes.Remove("primary");

        switch (_activeFilter)
        {
            case "pending": FilterPendingBtn.Classes.Add("primary"); break;
            case "overdue": FilterOverdueBtn.Classes.Add("primary"); break;
            case "paid": FilterPaidBtn.Classes.Add("primary"); break;
            default: FilterAllBtn.Classes.Add("primary"); break;
        }
    }

    // ── Filtres ────────────────────────────────────────────
    private void OnFilterAll(object? s, RoutedEventArgs e) { _activeFilter = "all"; ApplyFilter(); }
    private void OnFilterPending(object? s, RoutedEventArgs e) { _activeFilter = "pending"; ApplyFilter(); }
    private void OnFilterOverdue(object? s, RoutedEventArgs e) { _activeFilter = "overdue"; ApplyFilter(); }
    private void OnFilterPaid(object? s, RoutedEventArgs e) { _activeFilter = "paid"; ApplyFilter(); }

    private void OnSelectionChanged(object? s, SelectionChangedEventArgs e)
    {
        if (_suppressSelection) return;

        // Les en-têtes de fournisseur ne sont pas sélectionnables : on les efface aussitôt.
        if (BillsList.SelectedItem is VendorHeaderItem)
        {
            // Setting SelectedItem to null raises this handler again; the flag keeps that nested
            // call from running.
            _suppressSelection = true;
            BillsList.SelectedItem = null;
            _suppressSelection = false;
            return;
        }

        if (BillsList.SelectedItem is VendorBillItem item)
        {
            LoadBill(item.Bill);
            // The lines load without waiting, after the header fields have been filled by
            // LoadBill.
            _ = HydrateBillLinesAsync(item.Bill.Id);
        }
    }

    // ── Nouvelle facture ──────
    private void OnNew(object? s, RoutedEventArgs e)
    {
        BillsList.SelectedItem = null;
        _current = new VendorBill
        {
            IssueDate = DateTime.Today,
            DueDate = DateTime.Today.AddDays(30),
            Currency = "CAD",
            Status = VendorBillStatus.Pending,
        };

        NumberBox.Text = "";
        IssueDatePicker.SelectedDate = _current.IssueDate;
        DueDatePicker.SelectedDate = _current.DueDate;
        NotesBox.Text = "";

        // Fournisseur : effacer la sélection de la facture précédente et masquer la carte.
        VendorPicker.Clear(raiseEvent: false);
        // Bumping the version makes any vendor-card load still in flight for the previous invoice
        // recognizable as stale.
        _vendorCardVersion++;
        VendorCard.IsVisible = false;

        // Statut : sélectionner l'index 1 par défaut.
        StatusCombo.SelectedIndex = 1;
        CurrencyChoice.Show(CurrencyBox, _current.Currency);

        // Taxes : par défaut appliquées selon le profil d'entreprise (TPS/TVQ du Québec). L'utilisateur peut
        // décocher au cas par cas (ex. fournisseur étranger non assujetti).
        _taxesFacture = null;
        // The flag keeps the preset box values below from clearing _taxesFacture through the
        // IsCheckedChanged handlers.
        _chargementFacture = true;
        // With no company profile loaded, both taxes default to checked.
        ApplyGstBox.IsChecked = _company?.ChargeGst ?? true;
        ApplyQstBox.IsChecked = _company?.ChargeQst ?? true;
        _chargementFacture = false;

        _lines.Clear();
        AddEmptyLine();
        RecomputeTotals();
        ClearStatus();
    }

    /// <summary>Devine quelles taxes sont contenues dans <paramref name="taxes"/> d'après le sous-total
    /// (arrondi au cent près, ±2¢, pour absorber un éventuel écart d'arrondi par facture).</summary>
    public static (bool tps, bool tvq) CasesTaxes(decimal sousTotal, decimal taxes, decimal tauxTps, decimal tauxTvq)
    {
        // Zero taxes means no box is checked; a negative amount still goes through the comparisons
        // below.
        if (taxes == 0) return (false, false);
        var tps = Math.Round(sousTotal * tauxTps, 2, MidpointRounding.AwayFromZero);
        var tvq = Math.Round(sousTotal * tauxTvq, 2, MidpointRounding.AwayFromZero);
        // Exact match to the GST alone wins first; only then is the QST alone tried. Example:
        // subtotal 100.00 at rates 0.05 and 0.09975 gives 5.00 and 9.98, so taxes of 5.01 return
        // (true, false).
        if (Math.Abs(taxes - tps) <= 0.02m) return (true, false);
        if (Math.Abs(taxes - tvq) <= 0.02m) return (false, true);
        // Any nonzero amount that matches neither single tax is read as both taxes, even when it
        // matches neither the sum nor anything else.
        return (true, true);
    }

    /// <summary>Répartit les taxes de la facture entre TPS et TVQ à partir des cases cochées.
    /// Si les deux cases sont cochées, le partage se fait par le taux légal — c'est le cas par
    /// défaut d'une facture complètement taxée, et ça correspond au calcul habituel.</summary>
    public static (decimal gst, decimal qst) RepartirTaxes(decimal sousTotal, decimal taxes, bool tps, bool tvq, decimal tauxTps)
    {
        // The single checked tax receives the whole amount, whatever the subtotal is.
        if (tps && !tvq) return (taxes, 0);
        if (!tps && tvq) return (0, taxes);
        if (!tps && !tvq) return (0, 0);
        // With both boxes checked, the GST share is the subtotal times its rate, rounded half away
        // from zero, and the QST takes the rest. Example: subtotal 100.00, taxes 14.98, rate 0.05
        // gives 5.00 GST and 9.98 QST.
        var gst = Math.Min(taxes, Math.Round(sousTotal * tauxTps, 2, MidpointRounding.AwayFromZero));
        return (gst, taxes - gst);
    }
}
