/*
 * Handles the delete, open, part-attachment and quote-generation button actions of the body shop
 * estimate view, as part of a larger partial class. Each handler takes the item it acts on from
 * the clicked button's Tag and calls the API service. It then reloads either the open estimate
 * through OpenEstimateAsync or the list through LoadEstimatesAsync, and reports the result with
 * Info or Erreur. The shared state is _active, the open estimate, along with _busy and
 * _lignesSales, which quote generation reads. Exceptions are caught inside each async void handler
 * and turned into a message through Lisible.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;
using System.IO.Compression;

namespace CyreNex.Client.App.Views.Modules;

public partial class BodyShopEstimateView : UserControl
{
    private async void OnDeleteEstimate(object? s, RoutedEventArgs e)
    {
        // The Tag holds the estimate summary bound to this row's button; a click from any other
        // sender is ignored.
        if (s is not Button { Tag: BodyEstimateSummary est })
            return;

        // The confirmation dialog needs an owner window, so without one the delete is dropped
        // without a message.
        if (TopLevel.GetTopLevel(this) is not Window owner)
            return;

        var ok = await new ConfirmDialog(
            "Supprimer le dossier",
            $"Supprimer définitivement le dossier {est.EstimateNumber} ({est.VehicleLabel}) ?\n\n" +
            "Les photos du véhicule et toutes les lignes d'estimation seront effacées. Cette action est irréversible.",
            "Supprimer", "Annuler").ShowDialog<bool>(owner);
        if (!ok) return;

        try
        {
            await _api.DeleteBodyEstimateAsync(est.Id);
            // When the deleted estimate is the open one, it is cleared and re-rendered so the view
            // stops showing a dossier the server no longer has.
            if (_active?.Id == est.Id)
            {
                _active = null;
                RenderActive();
            }
            // The success message appears only when the list reload returns true.
            if (await LoadEstimatesAsync())
                Info($"Dossier {est.EstimateNumber} supprimé.");
        }
        catch (Exception ex)
        {
            Erreur("Dossier non supprimé : " + Lisible(ex));
        }
    }

    private async void OnDeleteLine(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        if (s is not Button { Tag: EstimateLine line }) return;
        try
        {
            // After the server removes the line, the whole estimate is reopened so lines and
            // totals come from the server; the message appears only if that reopen returns true.
            await _api.DeleteBodyLineAsync(_active.Id, line.Id);
            if (await OpenEstimateAsync(_active.Id)) Info("Ligne supprimée.");
        }
        catch (Exception ex)
        {
            Erreur("Ligne non supprimée : " + Lisible(ex));
        }
    }

    private async void OnDeletePhoto(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        if (s is not Button { Tag: EstimatePhoto photo }) return;
        try
        {
            await _api.DeleteBodyPhotoAsync(_active.Id, photo.Id);
            if (await OpenEstimateAsync(_active.Id)) Info("Photo supprimée.");
        }
        catch (Exception ex)
        {
            Erreur("Photo non supprimée : " + Lisible(ex));
        }
    }

    private async void OnPickId(object? s, RoutedEventArgs e)
    {
        if (s is Button { Tag: BodyEstimateSummary est })
            await OpenEstimateAsync(est.Id);
    }

    /// <summary>
    /// Cherche une pièce pour une ligne sélectionnée et l'y rattache.
    /// </summary>
    private async void OnAttachPart(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        if (s is not Button { Tag: EstimateLine line }) return;

        // The part picker is built from the vehicle make and model, and the null-forgiving
        // operators below rely on this check. The header expander is opened to show the user where
        // to fill them in.
        if (string.IsNullOrWhiteSpace(_active.VehicleMake) || string.IsNullOrWhiteSpace(_active.VehicleModel))
        {
            EnteteExpander.IsExpanded = true;
            Erreur("Renseigne d'abord la marque et le modèle du véhicule (panneau « Entête du dossier »).");
            return;
        }

        // A blank description falls back to the panel code for the picker title.
        var title = string.IsNullOrWhiteSpace(line.Description) ? line.PanelCode : line.Description;
        var picker = new PartPickerWindow(_api, _active.VehicleYear, _active.VehicleMake!, _active.VehicleModel!,
            line.PanelCode, title);

        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        var choisie = await picker.ShowDialog<AttachPartDto?>(owner);
        // A null result means the picker was closed without choosing a part.
        if (choisie is null) return;

        try
        {
            await _api.AttachPartToLineAsync(_active.Id, line.Id, choisie);
            if (await OpenEstimateAsync(_active.Id))
            {
                // A null price is shown as "sans prix"; otherwise it is formatted as currency with
                // two decimals in the current culture.
                var prix = choisie.UnitPrice is null ? "sans prix" : $"{choisie.UnitPrice:C2}";
                Info($"Pièce {choisie.PartNumber} rattachée ({prix} × {choisie.Quantity}). Totaux recalculés.");
            }
        }
        catch (Exception ex)
        {
            Erreur("Pièce non rattachée : " + Lisible(ex));
        }
    }

    /// <summary>
    /// Produit la soumission depuis le dossier carrosserie.
    /// </summary>
    private async void OnCreerSoumission(object? s, RoutedEventArgs e)
    {
        // _busy blocks a second run while one is in progress, so every early return below has to
        // reset it.
        if (_active is null || _busy) return;
        _busy = true;

        // La fenêtre propriétaire est récupérée une fois, pour la confirmation des lignes non validées.
        var fenetre = TopLevel.GetTopLevel(this) as Window;

        // Pending edited lines are saved first; any that remain in _lignesSales failed to save,
        // and the quote would be built on outdated data.
        await ViderLesLignesSalesAsync();
        if (_lignesSales.Count > 0)
        {
            Erreur("Des lignes n'ont pas pu être enregistrées : corrige-les avant de produire la soumission.");
            _busy = false;
            return;
        }
        if (_active.CustomerId is null)
        {
            EnteteExpander.IsExpanded = true;
            Erreur("Rattache un client au dossier (panneau « Entête du dossier ») avant de produire la soumission.");
            _busy = false;
            return;
        }

        // Excluded lines do not need review, so only lines that are neither reviewed nor excluded
        // are counted.
        int aValider = _active.Lines.Count(l => !l.IsReviewed && !l.IsExcluded);
        bool continuer = false;
        if (aValider > 0)
        {
            // Produire la soumission engage des montants : on n'envoie pas des lignes que personne
            // n'a revues. On demande, et sans fenêtre propriétaire on refuse tout net.
            if (fenetre is null)
            {
                Erreur($"{aValider} ligne(s) à valider avant la soumission.");
                _busy = false;
                return;
            }

            continuer = await new ConfirmDialog(
                "Lignes non validées",
                $"{aValider} ligne(s) proposée(s) par l'IA ne sont pas validées.\n\n" +
                "Produire la soumission quand même ? Le montant envoyé au client inclura des lignes que personne n'a vérifiées.",
                "Produire quand même", "Annuler").ShowDialog<bool>(fenetre);
            if (!continuer) { _busy = false; return; }
        }

        QuoteBtn.IsEnabled = false;
        try
        {
            // continuer is true only when the user confirmed sending unreviewed lines, and it is
            // passed to the server with that meaning.
            var soumission = await _api.GenerateBodyQuoteAsync(_active.Id, continuer);
            var ouvert = await OpenEstimateAsync(_active.Id);
            // Both reloads run even if the first one fails, and their results decide which message
            // is shown.
            var listeRechargee = await LoadEstimatesAsync();

            // Soumission produite, mais dossier incapable de se recharger : on ne prétend pas que
            // tout va bien à l'estimateur, et on ne rapporte pas un total zéro.
            if (soumission is null)
                Erreur("Soumission non produite : le serveur n'a rien renvoyé. Vérifie le module Soumissions avant de réessayer.");
            else if (ouvert && listeRechargee)
                Info($"Soumission {soumission.Number} produite — {soumission.Total:C2} ({soumission.LineCount} ligne(s)). " +
                     "Retrouve-la dans le module Soumissions.");
            else
                Erreur($"Soumission {soumission.Number} produite, mais le dossier n'a pas pu être rechargé. " +
                       "Retrouve-la dans le module Soumissions.");
        }
        catch (Exception ex)
        {
            Erreur("Soumission non produite : " + Lisible(ex));
        }
        finally
        {
            _busy = false;
            // The button is enabled again only if an estimate is still open and has at least one
            // line.
            QuoteBtn.IsEnabled = _active is not null && _active.Lines.Count > 0;
        }
    }
}
