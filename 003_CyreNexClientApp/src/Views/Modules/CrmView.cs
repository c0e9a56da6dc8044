/*
 * Shows the server's leads as CrmLeadRow lines: name, company, email, value, status and next
 * action, with colours taken from the row. Data loads on every Loaded event and on the refresh
 * button. The status line gives the count and the open pipeline, which sums the estimated value of
 * rows whose HasNextStage is true. StatusFr turns a lead status into French.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>CRM : les prospects du serveur, une ligne CrmLeadRow chacun (valeur, étape, prochaine action).</summary>
public sealed class CrmView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly ItemsControl _liste = new() { Name = "LeadsList" };
    private readonly TextBlock _etat = new() { Name = "StatusText" };

    public CrmView()
    {
        _liste.ItemTemplate = new FuncDataTemplate<CrmLeadRow>((r, _) => HoteListe.Ligne("2*,2*,2*,120,130,110",
            new TextBlock { Text = r.Name, FontWeight = FontWeight.SemiBold },
            HoteListe.Texte(r.CompanyText), HoteListe.Texte(r.EmailText), HoteListe.Texte(r.ValueText),
            HoteListe.Texte(r.StatusText, r.StatusBrush), HoteListe.Texte(r.NextActionText, r.NextActionBrush)));
        var actualiser = new Button { Content = "↻ Actualiser", Classes = { "ghost" } };
        actualiser.Click += async (_, _) => await ChargerAsync();
        Content = HoteListe.Page("CRM — prospects", _etat, _liste, actualiser);
    }

    /// <summary>
    /// async void is needed to override the event hook; ChargerAsync catches its own exceptions.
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
            var lignes = (await _api.ListLeadsAsync()).Select(l => new CrmLeadRow(l)).ToList();
            _liste.ItemsSource = lignes;
            // With three leads, two of them with HasNextStage and values 1000 and 2500, the
            // pipeline shows 3500.
            _etat.Text = lignes.Count == 0 ? "Aucun prospect pour l'instant."
                : $"{lignes.Count} prospect(s) · pipeline ouvert : {lignes.Where(r => r.HasNextStage).Sum(r => r.Lead.EstimatedValue):C2}";
        }
        catch (Exception ex) { _etat.Text = "Erreur : " + ex.Message; }
    }

    /// <summary>
    /// Any status not listed falls back to "Nouveau".
    /// </summary>
    public static string StatusFr(LeadStatus s) => s switch
    {
        LeadStatus.Contacted => "Contacté",
        LeadStatus.Qualified => "Qualifié",
        LeadStatus.Proposal => "Proposition envoyée",
        LeadStatus.Won => "Gagné",
        LeadStatus.Lost => "Perdu",
        _ => "Nouveau",
    };
}
