using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Gestion des services : les billets du serveur, une ligne ServiceTicketRow chacun.</summary>
public sealed class ServiceTicketsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly ItemsControl _liste = new() { Name = "TicketsList" };
    private readonly TextBlock _etat = new() { Name = "StatusText" };

    public ServiceTicketsView()
    {
        // Seven column widths, one per cell below, in the same order.
        _liste.ItemTemplate = new FuncDataTemplate<ServiceTicketRow>((r, _) => HoteListe.Ligne("100,3*,2*,2*,90,110,110",
            HoteListe.Texte(r.Number), new TextBlock { Text = r.Title, FontWeight = FontWeight.SemiBold },
            HoteListe.Texte(r.CustomerText), HoteListe.Texte(r.AssigneeText), HoteListe.Texte(r.PriorityText),
            HoteListe.Texte(r.ScheduledText), HoteListe.Texte(r.StatusText, r.StatusBrush)));
        var actualiser = new Button { Content = "↻ Actualiser", Classes = { "ghost" } };
        actualiser.Click += async (_, _) => await ChargerAsync();
        Content = HoteListe.Page("Billets de service", _etat, _liste, actualiser);
    }

    /// <summary>
    /// Runs on every load, so reattaching the view fetches the tickets again. ChargerAsync catches
    /// every exception, so this async void handler never lets a failure escape.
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
            var lignes = (await _api.ListServiceTicketsAsync()).Select(t => new ServiceTicketRow(t)).ToList();
            // Assigned only after the fetch succeeds, so an error leaves the previous list on
            // screen.
            _liste.ItemsSource = lignes;
            // For example, 5 rows of which 2 have HasNext give "5 billet(s), 2 à faire avancer."
            _etat.Text = lignes.Count == 0 ? "Aucun billet pour l'instant." : $"{lignes.Count} billet(s), {lignes.Count(r => r.HasNext)} à faire avancer.";
        }
        catch (Exception ex) { _etat.Text = "Erreur : " + ex.Message; }
    }

    /// <summary>
    /// Any value not listed here falls back to "Normale"; StatusFr likewise falls back to "Ouvert".
    /// </summary>
    public static string PriorityFr(ServiceTicketPriority p) => p switch
    {
        ServiceTicketPriority.Low => "Basse",
        ServiceTicketPriority.High => "Haute",
        ServiceTicketPriority.Urgent => "Urgente",
        _ => "Normale",
    };

    public static string StatusFr(ServiceTicketStatus s) => s switch
    {
        ServiceTicketStatus.Assigned => "Assigné",
        ServiceTicketStatus.InProgress => "En cours",
        ServiceTicketStatus.OnHold => "En attente",
        ServiceTicketStatus.Resolved => "Résolu",
        ServiceTicketStatus.Closed => "Fermé",
        _ => "Ouvert",
    };
}
