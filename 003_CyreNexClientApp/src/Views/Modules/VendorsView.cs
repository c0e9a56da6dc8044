/*
 * Shows vendors sorted by name with their open balance and latest bill date. These are computed in
 * the client by matching the vendor list against all vendor bills on VendorId. The list reloads
 * from the constructor, after the detail window closes, and after a new contact dialog that
 * reports a saved contact. Load errors are shown in the error text block instead of being thrown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Fournisseurs : la liste avec solde et dernière activité, la fiche du fournisseur choisi (VendorDetailWindow) et un nouveau contact.</summary>
public sealed class VendorsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _erreur = AccesUi.Erreur();
    /// <summary>
    /// Three template columns: the name takes the remaining width, the balance 140 px and the last
    /// activity 160 px. The template tolerates a null item.
    /// </summary>
    private readonly ListBox _liste = new()
    {
        Name = "VendorsList", Height = 480,
        ItemTemplate = new FuncDataTemplate<VendorListItem>((v, _) => new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,140,160"),
            Children =
            {
                new TextBlock { Text = v?.Vendor.Name },
                new TextBlock { Text = v?.BalanceDisplay, Foreground = v?.BalanceBrush, [Grid.ColumnProperty] = 1 },
                new TextBlock { Text = v?.LastActivityDisplay, Foreground = v?.LastActivityBrush, [Grid.ColumnProperty] = 2 },
            },
        }),
    };

    public VendorsView()
    {
        var ouvrir = new Button { Name = "OpenBtn", Content = "📇 Ouvrir la fiche" };
        ouvrir.Classes.Add("primary");
        ouvrir.Click += async (_, _) =>
        {
            if (_liste.SelectedItem is not VendorListItem v) return;
            // Reloads once the detail window closes, whatever happened in it.
            await new VendorDetailWindow(v.Vendor).ShowDialog((Window)TopLevel.GetTopLevel(this)!);
            await ChargerAsync();
        };
        var nouveau = new Button { Name = "NewContactBtn", Content = "+ Nouveau contact" };
        nouveau.Classes.Add("ghost");
        nouveau.Click += async (_, _) =>
        {
            var dlg = new NewContactDialog();
            // The new contact dialog opens with the vendor choice already selected.
            dlg.VendorRadio.IsChecked = true;
            await dlg.ShowDialog((Window)TopLevel.GetTopLevel(this)!);
            // Reloads only when the dialog reports a saved contact.
            if (dlg.Saved is not null) await ChargerAsync();
        };
        Content = new StackPanel
        {
            Spacing = 10, Margin = new Thickness(24),
            Children =
            {
                AccesUi.Titre("Fournisseurs"), _liste, _erreur,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, Children = { ouvrir, nouveau } },
            },
        };
        _ = ChargerAsync();
    }

    /// <summary>Chaque fournisseur avec le solde de ses factures non payées et la date de sa dernière facture.</summary>
    public async Task ChargerAsync()
    {
        try
        {
            var fournisseurs = await _api.GetTenantAsync<List<Vendor>>("vendors") ?? new();
            // With a lookup, a vendor with no bills gets an empty sequence. Its balance then sums
            // to 0, and Max over the empty nullable sequence gives null.
            var factures = (await _api.ListVendorBillsAsync()).ToLookup(b => b.VendorId);
            // Balance sums the Balance of bills that are neither paid nor drafts. For example, a
            // Sent bill with a balance of 100 and a Draft of 50 give 100.
            _liste.ItemsSource = fournisseurs.OrderBy(v => v.Name).Select(v => new VendorListItem
            {
                Vendor = v,
                Balance = factures[v.Id].Where(b => b.Status != VendorBillStatus.Paid && b.Status != VendorBillStatus.Draft).Sum(b => b.Balance),
                LastBillDate = factures[v.Id].Select(b => (DateTime?)b.IssueDate).Max(),
            }).ToList();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); }
    }
}
