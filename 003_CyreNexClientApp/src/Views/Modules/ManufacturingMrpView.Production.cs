/*
 * Loads bills of materials, manufacturing orders, work centers and the last MRP result from the
 * tenant API and binds each to its list. Every action (create an order, change its state, add a
 * work center, run MRP, convert a proposal) posts to the API and then reloads everything through
 * RefreshAsync. Running MRP is the exception: it shows the returned result without a reload.
 * Orders are kept in _ordres so the status filter can redraw without a new request. Errors go to
 * the shared banner through Erreur, and confirmations go to the notice banner through Avis.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.B4;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Production / MRP : ordres de fabrication tirés d'une nomenclature (créer, confirmer, démarrer, terminer, annuler),
/// postes de travail, et calcul MRP dont les propositions de fabrication deviennent des ordres.
/// </summary>
public partial class ManufacturingMrpView
{
    /// <summary>
    /// Built once per view from AppState.Current, so every call in this view uses the tenant
    /// context that was current when the view was created.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// The full order list as last fetched; AfficherOrdres filters it on the client.
    /// </summary>
    private List<ManufacturingOrder> _ordres = new();
    /// <summary>
    /// Raw BOM JSON in the same order as BomCombo's items, so the combo's SelectedIndex is also an
    /// index into this list.
    /// </summary>
    private List<JsonElement> _boms = new();

    /// <summary>
    /// Also used lower-cased in ActionAsync's notice; an enum value not listed here shows its enum
    /// name.
    /// </summary>
    internal static string StatusFr(WorkOrderStatus s) => s switch
    {
        WorkOrderStatus.Draft => "Brouillon",
        WorkOrderStatus.Confirmed => "Confirmé",
        WorkOrderStatus.InProgress => "En cours",
        WorkOrderStatus.Completed => "Terminé",
        WorkOrderStatus.Cancelled => "Annulé",
        _ => s.ToString(),
    };

    /// <summary>
    /// The four requests run one after another. If one throws, the later ones are skipped and the
    /// lists already updated stay as they are.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            // Hidden first so an old error does not stay on screen after a successful reload.
            ErrorBanner.IsVisible = false;
            // A null response is treated as no BOMs, which shows NoBomHint.
            _boms = await _api.GetTenantAsync<List<JsonElement>>("mfg/boms") ?? new();
            BomCombo.ItemsSource = _boms.Select(b => $"{LectureUi.Txt(b, "productName")} — {LectureUi.Txt(b, "name")} ({LectureUi.Txt(b, "componentCount")} composants)").ToList();
            NoBomHint.IsVisible = _boms.Count == 0;
            _ordres = await _api.GetTenantAsync<List<ManufacturingOrder>>("mfg/orders") ?? new();
            AfficherOrdres();
            var postes = await _api.GetTenantAsync<List<WorkCenter>>("mfg/work-centers") ?? new();
            // Sorted by Code for display only; the empty flag counts the unsorted list.
            WorkCentersList.ItemsSource = postes.OrderBy(w => w.Code).ToList();
            WcEmptyText.IsVisible = postes.Count == 0;
            // May be null when MRP has never run; AfficherMrp handles that case.
            AfficherMrp(await _api.GetTenantAsync<MrpRunOutcome>("mfg/mrp/last"));
        }
        catch (Exception ex) { Erreur(ex); }
    }

    /// <summary>Les ordres du filtre choisi : « open » = brouillon, confirmé ou en cours ; vide = tous.</summary>
    private void AfficherOrdres()
    {
        // With no selection or a non-string Tag, the filter falls back to "open". A tag such as
        // "Completed" is compared with Status.ToString(), so tags must match enum names exactly.
        var filtre = (StatusFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "open";
        var lignes = _ordres.Where(o => filtre switch
        {
            "open" => o.Status is WorkOrderStatus.Draft or WorkOrderStatus.Confirmed or WorkOrderStatus.InProgress,
            "" => true,
            _ => o.Status.ToString() == filtre,
        }).OrderByDescending(o => o.Number).Select(o => new MfgOrderRow(o)).ToList();
        OrdersList.ItemsSource = lignes;
        OrdersCountText.Text = $"{lignes.Count} ordre(s)";
        OrdersEmptyText.Text = "Aucun ordre de fabrication pour ce filtre.";
        OrdersEmptyText.IsVisible = lignes.Count == 0;
        // Counts open orders across all of _ordres, so it does not change with the chosen filter.
        StatusText.Text = $"{_ordres.Count(o => o.Status is WorkOrderStatus.Draft or WorkOrderStatus.Confirmed or WorkOrderStatus.InProgress)} ordre(s) ouvert(s)";
    }

    private void AfficherMrp(MrpRunOutcome? r)
    {
        // A null outcome or null Proposals gives an empty list rather than an exception.
        var lignes = (r?.Proposals ?? new()).Select(p => new MrpProposalRow(p)).ToList();
        MrpList.ItemsSource = lignes;
        MrpLastRunText.Text = r?.RunAtUtc is { } quand
            ? $"Dernier calcul : {quand.ToLocalTime():yyyy-MM-dd HH:mm} — {r.Generated} manque(s), {r.OpenOrders} ordre(s) ouvert(s)" : "Aucun calcul lancé.";
        // Tells apart never having run MRP and a run that found no shortages.
        MrpEmptyText.Text = r?.RunAtUtc is null ? "Lancez le calcul pour lister les manques." : "Aucun manque : le stock et la production couvrent les besoins.";
        MrpEmptyText.IsVisible = lignes.Count == 0;
    }

    private void Erreur(Exception ex)
    {
        ErrorText.Text = AccesReserve.Texte(ex);
        ErrorBanner.IsVisible = true;
    }

    private void Avis(string texte)
    {
        NoticeText.Text = texte;
        NoticeBanner.IsVisible = true;
    }

    private async void OnRefresh(object? s, RoutedEventArgs e) => await RefreshAsync();

    private void OnCloseNotice(object? s, RoutedEventArgs e) => NoticeBanner.IsVisible = false;

    private async void OnCreateOrder(object? s, RoutedEventArgs e)
    {
        CreateErrorText.IsVisible = false;
        // An index outside _boms covers both no selection (−1) and an index past the end of the
        // list. A null quantity counts as 0 and is refused.
        var refus = BomCombo.SelectedIndex < 0 || BomCombo.SelectedIndex >= _boms.Count ? "Choisis une nomenclature."
            : (QtyBox.Value ?? 0) <= 0 ? "La quantité doit être plus grande que zéro." : null;
        if (refus is null)
        {
            try
            {
                // Picked dates are converted to UTC; a date that is not picked is sent as null.
                var o = await _api.SendTenantAsync<ManufacturingOrder>(HttpMethod.Post, "mfg/orders", new
                {
                    bomId = LectureUi.Id(_boms[BomCombo.SelectedIndex]), quantityToProduce = QtyBox.Value,
                    scheduledStartUtc = StartDateBox.SelectedDate?.UtcDateTime, scheduledEndUtc = EndDateBox.SelectedDate?.UtcDateTime,
                });
                Avis($"Ordre {o.Number} créé (brouillon).");
                await RefreshAsync();
                // Returns before the shared error display below, which only runs on refusal or
                // failure.
                return;
            }
            catch (Exception ex) { refus = AccesReserve.Texte(ex); }
        }
        // Shows either the validation message or the API error inline, next to the form.
        CreateErrorText.Text = refus;
        CreateErrorText.IsVisible = true;
    }

    /// <summary>Les composants de l'ordre : ceux consommés s'il est terminé, sinon ceux prévus.</summary>
    private async void OnSelectOrder(object? s, RoutedEventArgs e)
    {
        // The clicked control's Tag must carry the row; any other sender is ignored.
        if ((s as Control)?.Tag is not MfgOrderRow row) return;
        try
        {
            var composants = await _api.GetTenantAsync<List<JsonElement>>($"mfg/orders/{row.Order.Id}/components") ?? new();
            Avis(composants.Count == 0 ? $"{row.Number} : aucun composant dans la nomenclature."
                : $"{row.Number} — composants {(row.Order.Status == WorkOrderStatus.Completed ? "utilisés" : "prévus")} : "
                  + string.Join(", ", composants.Select(c => $"{F(LectureUi.Nb(c, "quantity"))} × {LectureUi.Txt(c, "name")}")));
        }
        catch (Exception ex) { Erreur(ex); }
    }

    private async void OnOrderAction(object? s, RoutedEventArgs e)
    {
        // The action is chosen from the button caption. Anything without "Confirmer" or "Démarrer"
        // becomes "complete", so "Démarrer l'ordre" gives "start".
        var contenu = (s as Button)?.Content as string ?? "";
        await ActionAsync(s, contenu.Contains("Confirmer") ? "confirm" : contenu.Contains("Démarrer") ? "start" : "complete");
    }

    private async void OnStartOrder(object? s, RoutedEventArgs e) => await ActionAsync(s, "start");
    private async void OnCompleteOrder(object? s, RoutedEventArgs e) => await ActionAsync(s, "complete");
    private async void OnCancelOrder(object? s, RoutedEventArgs e) => await ActionAsync(s, "cancel");

    private async Task ActionAsync(object? s, string action)
    {
        if ((s as Control)?.Tag is not MfgOrderRow row) return;
        try
        {
            // Posts with no body; the order returned by the API supplies the new number and status
            // for the notice.
            var o = await _api.SendTenantAsync<ManufacturingOrder>(HttpMethod.Post, $"mfg/orders/{row.Order.Id}/{action}");
            Avis($"Ordre {o.Number} : {StatusFr(o.Status).ToLowerInvariant()}.");
            await RefreshAsync();
        }
        catch (Exception ex) { Erreur(ex); }
    }

    /// <summary>La capacité saisie compte en postes de {HeuresParJourParDefaut} h par jour ; elle est gardée en minutes.</summary>
    private async void OnAddWorkCenter(object? s, RoutedEventArgs e)
    {
        WcErrorText.IsVisible = false;
        // Only code and name are required; an empty cost is sent as 0.
        if (string.IsNullOrWhiteSpace(WcCodeBox.Text) || string.IsNullOrWhiteSpace(WcNameBox.Text))
        { WcErrorText.Text = "Le code et le nom sont requis."; WcErrorText.IsVisible = true; return; }
        try
        {
            // Capacity is the entered value × HeuresParJourParDefaut × 60. With H hours per day,
            // an entry of 2 stores 2 × H × 60 minutes.
            await _api.SendTenantAsync<WorkCenter>(HttpMethod.Post, "mfg/work-centers", new WorkCenter
            {
                Code = WcCodeBox.Text.Trim(), Name = WcNameBox.Text.Trim(), CostPerHour = WcCostBox.Value ?? 0m,
                CapacityMinutesPerDay = (WcCapacityBox.Value ?? 0m) * Capacite.HeuresParJourParDefaut * 60m,
            });
            // Clears only code and name; the cost and capacity boxes keep their values for the
            // next entry.
            WcCodeBox.Text = WcNameBox.Text = "";
            await RefreshAsync();
        }
        catch (Exception ex) { WcErrorText.Text = AccesReserve.Texte(ex); WcErrorText.IsVisible = true; }
    }

    private async void OnRunMrp(object? s, RoutedEventArgs e)
    {
        // Disabled while the run is in flight so it cannot be started twice; finally always
        // re-enables the button.
        RunMrpButton.IsEnabled = false;
        try { AfficherMrp(await _api.SendTenantAsync<MrpRunOutcome>(HttpMethod.Post, "mfg/mrp/run")); }
        catch (Exception ex) { Erreur(ex); }
        finally { RunMrpButton.IsEnabled = true; }
    }

    private async void OnProposalAction(object? s, RoutedEventArgs e)
    {
        if ((s as Control)?.Tag is not MrpProposalRow row) return;
        try
        {
            // Converting a proposal creates an order. The refresh then shows that order and the
            // updated MRP result.
            var o = await _api.SendTenantAsync<ManufacturingOrder>(HttpMethod.Post, $"mfg/mrp/proposals/{row.Proposal.Id}/convert");
            Avis($"Ordre {o.Number} créé pour {F(row.Proposal.ShortageQuantity)} × {row.Proposal.ProductName}.");
            await RefreshAsync();
        }
        catch (Exception ex) { Erreur(ex); }
    }
}
