/*
 * Lists the server's campaigns newest first with budget, actual cost and their difference, which
 * turns Firebrick when the cost exceeds the budget. A status line shows the count and totals. The
 * New and Modify buttons both go through EditerAsync, which opens CampaignEditDialog modally and
 * reloads only when the dialog returns true. The charter button opens EmailBrandingWindow without
 * blocking. Loading runs on every Loaded event and after each successful save, and failures go to
 * the status line instead of escaping.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Marketing courriel : les campagnes du serveur (budget, coût réel, écart), la boîte CampaignEditDialog pour en créer
/// ou en modifier une, et la charte courriel (EmailBrandingWindow) dont les envois se servent.
/// </summary>
public sealed class CampaignsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly ListBox _liste = new() { Name = "CampaignsList" };
    private readonly TextBlock _etat = new() { Name = "StatusText" };

    public CampaignsView()
    {
        // Replacing ItemsSource hands the template a null item: nothing is built for it.
        _liste.ItemTemplate = new FuncDataTemplate<Campaign>((c, _) => c is null ? null : HoteListe.Ligne("3*,120,110,180,110,110,110",
            new TextBlock { Text = c.Name, FontWeight = FontWeight.SemiBold },
            HoteListe.Texte(CampaignEditDialog.Libelle(c.Type)), HoteListe.Texte(CampaignEditDialog.Libelle(c.Status)),
            HoteListe.Texte($"{c.StartDate:yyyy-MM-dd} → {c.EndDate:yyyy-MM-dd}"),
            HoteListe.Texte(c.Budget.ToString("C2")), HoteListe.Texte(c.ActualCost.ToString("C2")),
            HoteListe.Texte((c.Budget - c.ActualCost).ToString("C2"), c.ActualCost > c.Budget ? Brushes.Firebrick : null)));
        var nouvelle = new Button { Content = "+ Nouvelle campagne", Classes = { "primary" } };
        // A new campaign starts empty except for the owner email, taken from the signed-in user;
        // it is null when no user is set.
        nouvelle.Click += async (_, _) => await EditerAsync(new Campaign { OwnerEmail = AppState.Current.User?.Email });
        var modifier = new Button { Content = "✎ Modifier", Classes = { "ghost" } };
        modifier.Click += async (_, _) =>
        {
            // Modify needs a selected campaign; otherwise the status line asks for one and no
            // dialog opens.
            if (_liste.SelectedItem is Campaign c) await EditerAsync(c);
            else _etat.Text = "Choisissez d'abord une campagne dans la liste.";
        };
        var charte = new Button { Content = "✉ Charte courriel", Classes = { "ghost" } };
        charte.Click += (_, _) =>
        {
            // Opens only when the view sits inside a Window, which becomes the owner; the window
            // is not modal.
            if (TopLevel.GetTopLevel(this) is Window owner) new EmailBrandingWindow().Show(owner);
        };
        Content = HoteListe.Page("Campagnes marketing", _etat, _liste, nouvelle, modifier, charte);
    }

    /// <summary>
    /// async void is needed to override the event hook; ChargerAsync catches its own exceptions, so
    /// none escape here.
    /// </summary>
    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        await ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var campagnes = (await _api.ListCampaignsAsync()).OrderByDescending(c => c.CreatedAtUtc).ToList();
            _liste.ItemsSource = campagnes;
            // With budgets 1000 and 500 and actual costs 200 and 0, the line shows 2 campaigns,
            // budget 1500 and engagé 200 in currency format.
            _etat.Text = campagnes.Count == 0 ? "Aucune campagne : créez la première."
                : $"{campagnes.Count} campagne(s) · budget {campagnes.Sum(c => c.Budget):C2} · engagé {campagnes.Sum(c => c.ActualCost):C2}";
        }
        catch (Exception ex) { _etat.Text = "Erreur : " + ex.Message; }
    }

    private async Task EditerAsync(Campaign source)
    {
        // Without an owner Window the dialog cannot be shown modally, so nothing happens.
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        var dlg = new CampaignEditDialog(_api, source);
        // A false result, such as a cancel, skips the reload.
        if (!await dlg.ShowDialog<bool>(owner)) return;
        await ChargerAsync();
        // Must run after ChargerAsync, which rewrites the status line; the saved message is
        // prefixed to the new summary, or to the error if reloading failed.
        _etat.Text = $"Campagne « {dlg.SavedName} » enregistrée. " + _etat.Text;
    }
}
