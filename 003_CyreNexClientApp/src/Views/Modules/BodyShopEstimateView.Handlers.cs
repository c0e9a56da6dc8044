/*
 * Handles the body shop estimate screen. On first load it installs the templates for photos and
 * operation lines, then loads the estimate list and the shop settings. The open estimate is kept
 * in _active, and RenderActive paints it into the header fields, AI panel, photo collection, line
 * list and totals. Line edits collect in _lignesSales and are pushed to the server on focus loss,
 * checkbox toggles, review-all and recalculation. Most actions call the API, reopen the estimate
 * through OpenEstimateAsync, and report in the status text or the error banner.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class BodyShopEstimateView : INotifyPropertyChanged
{
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// The estimate being shown. Null means none is open, and RenderActive then disables the
    /// buttons that need one.
    /// </summary>
    private BodyShopEstimate? _active;
    private BodyShopSettings _reglages = new();
    /// <summary>
    /// _busy stops a second analysis from starting while one runs. _pret makes the OnLoaded setup
    /// run only once, even if Loaded fires again.
    /// </summary>
    private bool _busy, _pret;
    /// <summary>Lignes modifiées à l'écran et pas encore enregistrées.</summary>
    private readonly HashSet<EstimateLine> _lignesSales = new();

    /// <summary>
    /// Bound to PhotosList as its ItemsSource. RenderActive refills this same collection instead of
    /// replacing it.
    /// </summary>
    public ObservableCollection<EstimatePhoto> Photos { get; } = new();

    /// <summary>
    /// Returns NoPhotosText's own text when there are no photos and an empty string otherwise. The
    /// text block's visibility is bound to this value being non-empty.
    /// </summary>
    public string EmptyHint => Photos.Count == 0 ? NoPhotosText.Text ?? "" : "";

    private PropertyChangedEventHandler? _inpc;
    /// <summary>
    /// Implemented explicitly because UserControl already has a PropertyChanged event of another
    /// type. Subscribers are stored in _inpc, which OnPropertyChanged raises.
    /// </summary>
    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged { add => _inpc += value; remove => _inpc -= value; }
    private void OnPropertyChanged(string nom) => _inpc?.Invoke(this, new PropertyChangedEventArgs(nom));

    /// <summary>Au premier affichage : modèles des photos et des lignes, puis les dossiers et les réglages.</summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Later Loaded events skip the setup, so templates are not rebuilt and loads are not
        // repeated.
        if (_pret) return;
        _pret = true;
        PhotosList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildPhotoItemsPanel());
        PhotosList.ItemTemplate = new FuncDataTemplate<EstimatePhoto>((_, _) => BuildPhotoCard());
        PhotosList.ItemsSource = Photos;
        NoPhotosText.Bind(IsVisibleProperty, new Binding(nameof(EmptyHint)) { Converter = StringConverters.IsNotNullOrEmpty });
        LinesList.ItemTemplate = new FuncDataTemplate<EstimateLine>((_, _) => BuildOperationRow());
        // Both loads start without awaiting and run side by side. Each shows its own failure in
        // the error banner.
        _ = LoadEstimatesAsync();
        _ = ChargerReglagesAsync();
    }

    /// <summary>
    /// Status messages use StatusText; Erreur below uses the separate dismissible banner.
    /// </summary>
    private void Info(string message)
    {
        StatusText.Text = message;
        StatusText.IsVisible = true;
    }

    private void Erreur(string message)
    {
        ErrorBannerText.Text = message;
        ErrorBanner.IsVisible = true;
    }

    private static string Lisible(Exception ex) => ModuleFormParts.Friendly(ex);

    /// <summary>
    /// Returns false after showing the error. The list then keeps whatever it showed before.
    /// </summary>
    private async Task<bool> LoadEstimatesAsync()
    {
        try
        {
            var dossiers = await _api.ListBodyEstimatesAsync();
            EstimatesList.ItemsSource = dossiers;
            CountText.Text = $"{dossiers.Count} dossier(s)";
            return true;
        }
        catch (Exception ex)
        {
            Erreur("Dossiers non chargés : " + Lisible(ex));
            return false;
        }
    }

    private async Task ChargerReglagesAsync()
    {
        try
        {
            // A null response falls back to default settings so the boxes still get values.
            _reglages = await _api.GetBodyShopSettingsAsync() ?? new();
            RateBodyBox.Value = _reglages.BodyLaborRate;
            RatePaintBox.Value = _reglages.PaintLaborRate;
            RateMechBox.Value = _reglages.MechanicalLaborRate;
            RateFrameBox.Value = _reglages.FrameLaborRate;
            RateMaterialsBox.Value = _reglages.PaintMaterialsRatePerHour;
            MarkupBox.Value = _reglages.PartsMarkupPercent;
            // Selects the combo item whose Tag equals the saved model name. When none matches, the
            // selection becomes null.
            AiModelCombo.SelectedItem = AiModelCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == _reglages.PreferredAiModel);
        }
        catch (Exception ex) { Erreur("Réglages non chargés : " + Lisible(ex)); }
    }

    /// <summary>Affiche le dossier ouvert : bandeau, entête, analyse, photos, lignes et totaux.</summary>
    private void RenderActive()
    {
        var a = _active;
        Photos.Clear();
        // Photos are added in SortOrder. With no estimate open, the collection is left empty.
        foreach (var p in a?.Photos.OrderBy(p => p.SortOrder) ?? Enumerable.Empty<EstimatePhoto>()) Photos.Add(p);
        // Pending line edits are discarded here. Callers that must keep them flush first through
        // ViderLesLignesSalesAsync.
        _lignesSales.Clear();
        LinesList.ItemsSource = a?.Lines.OrderBy(l => l.SortOrder).ToList();
        foreach (var b in new Control[] { AddPhotosBtn, AnalyzeBtn, AddLineBtn, ReviewAllBtn, RecalcBtn, EnteteSaveBtn }) b.IsEnabled = a is not null;
        // A quote needs an open estimate with at least one line.
        QuoteBtn.IsEnabled = a is not null && a.Lines.Count > 0;
        AiPanel.IsVisible = a?.AiAnalyzedAtUtc is not null;
        // The review banner shows when at least one line is neither reviewed nor excluded.
        ReviewBanner.IsVisible = a?.Lines.Any(l => !l.IsReviewed && !l.IsExcluded) == true;
        if (a is null)
        {
            ActiveVehicleText.Text = "Aucun dossier ouvert";
            ActiveMetaText.Text = "Ouvre un dossier dans l'onglet Dossiers.";
            PhotoCountText.Text = "";
            foreach (var t in new[] { TotalsLaborText, TotalsPartsText, TotalsPaintText, TotalsTaxText, TotalsGrandText }) t.Text = "—";
            return;
        }
        ActiveVehicleText.Text = $"{a.EstimateNumber} · {a.VehicleYear} {a.VehicleMake} {a.VehicleModel}";
        // The status label is taken from a temporary BodyEstimateSummary. Blank parts are dropped
        // so no empty separators appear; with no insurer or claim this gives "label · VIN".
        ActiveMetaText.Text = string.Join(" · ", new[] { new BodyEstimateSummary { Status = a.Status }.StatusLabel, a.Vin, a.InsurerName, a.ClaimNumber }
            .Where(t => !string.IsNullOrWhiteSpace(t)));
        EnteteAssureur.Text = a.InsurerName;
        EnteteReclamation.Text = a.ClaimNumber;
        EntetePolice.Text = a.PolicyNumber;
        EnteteFranchise.Value = a.Deductible;
        EnteteVin.Text = a.Vin;
        EnteteAnnee.Value = a.VehicleYear;
        EnteteMarque.Text = a.VehicleMake;
        EnteteModele.Text = a.VehicleModel;
        EnteteVersion.Text = a.VehicleTrim;
        EnteteCouleur.Text = a.VehicleColor;
        EntetePeinture.Text = a.PaintCode;
        EnteteOdometre.Value = a.OdometerKm;
        // Selecting the customer is started without awaiting, so the picker may finish after the
        // rest of the header is filled.
        if (a.CustomerId is { } client) _ = EnteteClientPicker.SelectByIdAsync(client, false);
        else EnteteClientPicker.Clear(false);
        AiSummaryText.Text = a.AiSummary;
        // With a confidence value this shows "Confiance 85 % · model"; without one it shows the
        // model alone.
        AiConfidenceText.Text = a.AiConfidencePercent is { } c ? $"Confiance {c} % · {a.AiModel}" : a.AiModel;
        // Warnings are stored separated by "|" and shown one per line.
        AiWarningsText.Text = a.AiWarnings?.Replace("|", "\n");
        AiWarningsText.IsVisible = !string.IsNullOrWhiteSpace(a.AiWarnings);
        PhotoCountText.Text = $"{a.Photos.Count} photo(s)";
        // Hours show up to two decimals, so 3.50 shows as "3.5". Costs use the current culture's
        // currency format.
        TotalsLaborText.Text = $"Main-d'œuvre : {a.TotalLaborHours:0.##} h · {a.TotalLaborCost:C2}";
        TotalsPartsText.Text = $"Pièces : {a.TotalPartsCost:C2}";
        TotalsPaintText.Text = $"Matériaux de peinture : {a.TotalPaintMaterials:C2}";
        TotalsTaxText.Text = $"Taxes : TPS {a.TaxGst:C2} · TVQ {a.TaxQst:C2}";
        TotalsGrandText.Text = $"Total : {a.Total:C2}";
    }

    /// <summary>
    /// Copies the editable fields of a line into the update DTO. The line and estimate Ids go
    /// separately in the API call.
    /// </summary>
    private static UpsertBodyLineDto ToDto(EstimateLine l) => new()
    {
        Description = l.Description, PanelCode = l.PanelCode, Operation = l.Operation, Severity = l.Severity,
        LaborHours = l.LaborHours, PaintHours = l.PaintHours, PartNumber = l.PartNumber, PartBrand = l.PartBrand,
        PartDescription = l.PartDescription, PartQuantity = l.PartQuantity, PartUnitPrice = l.PartUnitPrice,
        IsAftermarketPart = l.IsAftermarketPart, IsUsedPart = l.IsUsedPart, IsExcluded = l.IsExcluded,
        IsReviewed = l.IsReviewed, Notes = l.Notes
    };

    /// <summary>Enregistre les lignes modifiées ; celles qui échouent restent à enregistrer.</summary>
    private async Task ViderLesLignesSalesAsync()
    {
        // With no estimate open, pending edits stay in the set.
        if (_active is null) return;
        // Loops over a copy because successful lines are removed from the set inside the loop. A
        // failed line stays pending for the next flush, and each failure replaces the banner text.
        foreach (var l in _lignesSales.ToList())
        {
            try
            {
                await _api.UpdateBodyLineAsync(_active.Id, l.Id, ToDto(l));
                _lignesSales.Remove(l);
            }
            catch (Exception ex) { Erreur($"Ligne « {l.Description} » non enregistrée : {Lisible(ex)}"); }
        }
    }

    /// <summary>
    /// ValueChanged handler of a line's numeric boxes. Marking the same line several times keeps it
    /// in the set once, and saving waits for focus to leave.
    /// </summary>
    private void OnLigneModifiee(object? s, NumericUpDownValueChangedEventArgs e)
    {
        // The first value comes from the binding when the row is built; only later changes are edits.
        if (e.OldValue is not null && s is Control { DataContext: EstimateLine l }) _lignesSales.Add(l);
    }

    /// <summary>
    /// Focus leaving a line triggers the save, and only when something is pending.
    /// </summary>
    private async void OnLignePerdFocus(object? s, RoutedEventArgs e)
    {
        if (_lignesSales.Count > 0) await ViderLesLignesSalesAsync();
    }

    /// <summary>Ligne retenue ou écartée : enregistrée tout de suite, les totaux suivent.</summary>
    private async void OnLigneCochee(object? s, RoutedEventArgs e)
    {
        // The IsLoaded check ignores events raised while the row is still being built. The sender
        // must be a CheckBox bound to an EstimateLine.
        if (_active is null || s is not CheckBox { IsLoaded: true, DataContext: EstimateLine l } boite) return;
        // The box's value is taken here: the binding writes IsExcluded only after this handler.
        l.IsExcluded = boite.IsChecked != true;
        // The line is saved at once, then the estimate is reopened so the totals include or drop
        // it.
        _lignesSales.Add(l);
        await ViderLesLignesSalesAsync();
        await OpenEstimateAsync(_active.Id);
    }

    private async void OnRefreshAll(object? s, RoutedEventArgs e)
    {
        // These steps run in order: the list, then the settings, then the open estimate if there
        // is one.
        await LoadEstimatesAsync();
        await ChargerReglagesAsync();
        if (_active is not null) await OpenEstimateAsync(_active.Id);
    }

    private void OnFermerErreur(object? s, RoutedEventArgs e) => ErrorBanner.IsVisible = false;

    /// <summary>Remplit marque, modèle et année depuis le VIN saisi.</summary>
    private async void OnDecodeVin(object? s, RoutedEventArgs e)
    {
        CreateErrorText.IsVisible = false;
        try
        {
            var vin = await _api.DecodeVinAsync(VinBox.Text?.Trim() ?? "");
            // A null result or one not marked valid shows the server's error text, or a default
            // message when it has none.
            if (vin is not { EstValide: true })
            {
                CreateErrorText.Text = vin?.Erreur ?? "VIN non décodé.";
                CreateErrorText.IsVisible = true;
                return;
            }
            // Fields the decoder leaves null keep what the user typed.
            MakeBox.Text = vin.Marque ?? MakeBox.Text;
            ModelBox.Text = vin.Modele ?? ModelBox.Text;
            if (vin.Annee is { } annee) YearBox.Value = annee;
            // TrimEnd removes the trailing spaces left by missing parts. A year with no make or
            // model gives "VIN décodé : 2020".
            Info($"VIN décodé : {vin.Annee} {vin.Marque} {vin.Modele}".TrimEnd());
        }
        catch (Exception ex)
        {
            CreateErrorText.Text = "VIN non décodé : " + Lisible(ex);
            CreateErrorText.IsVisible = true;
        }
    }

    private async void OnCreateEstimate(object? s, RoutedEventArgs e)
    {
        CreateErrorText.IsVisible = false;
        try
        {
            // A blank VIN is sent as null, an empty odometer as null, and an empty year as 0.
            var cree = await _api.CreateBodyEstimateAsync(new CreateBodyEstimateDto
            {
                CustomerId = CustomerPicker.SelectedId, VehicleMake = MakeBox.Text?.Trim() ?? "", VehicleModel = ModelBox.Text?.Trim() ?? "",
                VehicleYear = (int)(YearBox.Value ?? 0), VehicleColor = ColorBox.Text, Vin = string.IsNullOrWhiteSpace(VinBox.Text) ? null : VinBox.Text.Trim(),
                InsurerName = InsurerBox.Text, ClaimNumber = ClaimBox.Text, OdometerKm = OdoBox.Value is { } km ? (int)km : null
            });
            // The form is cleared only after the estimate is created, so a failure leaves the
            // input in place for another try.
            foreach (var t in new[] { MakeBox, ModelBox, ColorBox, VinBox, InsurerBox, ClaimBox }) t.Text = "";
            YearBox.Value = null;
            OdoBox.Value = null;
            CustomerPicker.Clear(false);
            await LoadEstimatesAsync();
            // The confirmation shows only if the new estimate also opens successfully.
            if (await OpenEstimateAsync(cree.Id)) Info($"Dossier {cree.EstimateNumber} créé.");
        }
        catch (Exception ex)
        {
            CreateErrorText.Text = "Dossier non créé : " + Lisible(ex);
            CreateErrorText.IsVisible = true;
        }
    }

    private async void OnAddPhotos(object? s, RoutedEventArgs e)
    {
        // Adding photos needs an open estimate and a top level for the file picker.
        if (_active is null || TopLevel.GetTopLevel(this) is not { } top) return;
        var fichiers = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Photos du véhicule", AllowMultiple = true, FileTypeFilter = [FilePickerFileTypes.ImageAll]
        });
        // A cancelled picker returns no files, and nothing is uploaded.
        if (fichiers.Count == 0) return;
        try
        {
            // Every chosen file is read whole into memory, and then all of them go up in one
            // upload call.
            var photos = new List<(string, byte[])>();
            foreach (var f in fichiers)
            {
                await using var flux = await f.OpenReadAsync();
                using var copie = new MemoryStream();
                await flux.CopyToAsync(copie);
                photos.Add((f.Name, copie.ToArray()));
            }
            var r = await _api.UploadBodyPhotosAsync(_active.Id, photos);
            if (await OpenEstimateAsync(_active.Id))
                Info($"{r?.Uploaded ?? 0} photo(s) ajoutée(s)." + (r?.Skipped is { Count: > 0 } ignorees ? " Écartées : " + string.Join(" ; ", ignorees) : ""));
        }
        catch (Exception ex) { Erreur("Photos non ajoutées : " + Lisible(ex)); }
    }

    private async void OnOpenPhoto(object? s, PointerPressedEventArgs e)
    {
        // The photo opens in the system's default app only when its storage path exists on this
        // machine. Otherwise the click does nothing.
        if (s is Control { DataContext: EstimatePhoto p } && File.Exists(p.StoragePath) && TopLevel.GetTopLevel(this) is { } top)
            await top.Launcher.LaunchFileInfoAsync(new FileInfo(p.StoragePath));
    }

    /// <summary>Analyse des photos : le serveur propose des lignes, à valider une par une.</summary>
    private async void OnAnalyze(object? s, RoutedEventArgs e)
    {
        // A second click during an analysis is ignored through _busy, and the button is also
        // disabled.
        if (_active is null || _busy) return;
        _busy = true;
        AnalyzeBtn.IsEnabled = false;
        try
        {
            var r = await _api.AnalyzeBodyEstimateAsync(_active.Id);
            // A failure reported by the server and an exception both go to the banner with the
            // same prefix.
            if (!r.Success) Erreur("Analyse non faite : " + r.Error);
            else if (await OpenEstimateAsync(_active.Id))
                Info($"{r.LinesCreated} ligne(s) proposée(s) par {r.ModelUsed}. {r.Disclaimer}".TrimEnd());
        }
        catch (Exception ex) { Erreur("Analyse non faite : " + Lisible(ex)); }
        finally
        {
            // The finally block re-enables the button only if an estimate is still open.
            _busy = false;
            AnalyzeBtn.IsEnabled = _active is not null;
        }
    }

    /// <summary>Enregistre l'entête : un champ vide efface la valeur.</summary>
    private async void OnEnregistrerEntete(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        // A blank box becomes null, so emptying a field clears that value on the server.
        static string? Texte(TextBox t) => string.IsNullOrWhiteSpace(t.Text) ? null : t.Text.Trim();
        EnteteErrorText.IsVisible = false;
        try
        {
            await _api.UpdateBodyEstimateAsync(_active.Id, new UpdateBodyEstimateDto
            {
                CustomerId = EnteteClientPicker.SelectedId, InsurerName = Texte(EnteteAssureur), ClaimNumber = Texte(EnteteReclamation),
                PolicyNumber = Texte(EntetePolice), Deductible = EnteteFranchise.Value, Vin = Texte(EnteteVin),
                VehicleYear = EnteteAnnee.Value is { } an ? (int)an : null, VehicleMake = Texte(EnteteMarque), VehicleModel = Texte(EnteteModele),
                VehicleTrim = Texte(EnteteVersion), VehicleColor = Texte(EnteteCouleur), PaintCode = Texte(EntetePeinture),
                OdometerKm = EnteteOdometre.Value is { } km ? (int)km : null
            });
            // The estimate is reopened first, then the list is reloaded so its summaries show the
            // new header values.
            if (await OpenEstimateAsync(_active.Id)) Info("Entête enregistrée.");
            await LoadEstimatesAsync();
        }
        catch (Exception ex)
        {
            EnteteErrorText.Text = "Entête non enregistrée : " + Lisible(ex);
            EnteteErrorText.IsVisible = true;
        }
    }

    private async void OnAddManualLine(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        try
        {
            // The new line starts as reviewed, with a placeholder description and the Repair
            // operation.
            await _api.AddBodyLineAsync(_active.Id, new UpsertBodyLineDto { Description = "Ligne manuelle", Operation = BodyOperationType.Repair, IsReviewed = true });
            if (await OpenEstimateAsync(_active.Id)) Info("Ligne ajoutée : saisis ses heures et le prix de la pièce.");
        }
        catch (Exception ex) { Erreur("Ligne non ajoutée : " + Lisible(ex)); }
    }

    private async void OnReviewAll(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        try
        {
            // Pending edits are flushed first so the review sees them. A line that fails to save
            // does not stop the review.
            await ViderLesLignesSalesAsync();
            await _api.ReviewAllBodyLinesAsync(_active.Id);
            if (await OpenEstimateAsync(_active.Id)) Info("Toutes les lignes sont validées.");
        }
        catch (Exception ex) { Erreur("Lignes non validées : " + Lisible(ex)); }
    }

    private async void OnRecalculate(object? s, RoutedEventArgs e)
    {
        if (_active is null) return;
        try
        {
            // Flushing first lets the recalculated totals include the latest line edits.
            await ViderLesLignesSalesAsync();
            var t = await _api.RecalculateBodyEstimateAsync(_active.Id);
            if (await OpenEstimateAsync(_active.Id)) Info($"Totaux recalculés : {t.Total:C2}.");
        }
        catch (Exception ex) { Erreur("Totaux non recalculés : " + Lisible(ex)); }
    }

    private async void OnSaveSettings(object? s, RoutedEventArgs e)
    {
        // An empty rate box is saved as 0.
        _reglages.BodyLaborRate = RateBodyBox.Value ?? 0m;
        _reglages.PaintLaborRate = RatePaintBox.Value ?? 0m;
        _reglages.MechanicalLaborRate = RateMechBox.Value ?? 0m;
        _reglages.FrameLaborRate = RateFrameBox.Value ?? 0m;
        _reglages.PaintMaterialsRatePerHour = RateMaterialsBox.Value ?? 0m;
        _reglages.PartsMarkupPercent = MarkupBox.Value ?? 0m;
        // With no model selected, the previous model is kept.
        _reglages.PreferredAiModel = (AiModelCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? _reglages.PreferredAiModel;
        try
        {
            await _api.SaveBodyShopSettingsAsync(_reglages);
            Info("Paramètres enregistrés : ils s'appliquent aux nouveaux dossiers.");
        }
        catch (Exception ex) { Erreur("Paramètres non enregistrés : " + Lisible(ex)); }
    }
}
