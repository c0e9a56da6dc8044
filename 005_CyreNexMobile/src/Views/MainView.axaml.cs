/*
 * Drives the purchase-order editor and the product screens of the main view. Each order line is a
 * card in POLinesPanel whose three text boxes are also kept as a tuple in _poLineFields. Edits and
 * removals update both together, and the subtotal is recomputed from that list. Saving an order
 * checks the vendor and every line before it calls MobileSalesDocClient to create or update it,
 * then shows the returned order. Products are loaded through FetchWithCacheAsync and rendered by
 * ApplyFilterProducts. The edit form is filled by OpenProductEdit and read back by the save
 * handler, and saving, cancelling or deleting returns to a reloaded list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Mobile.Services;
using CyreNex.Mobile.ViewModels;

namespace CyreNex.Mobile.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Appends one editable line card to POLinesPanel and registers its boxes in _poLineFields. The
    /// card and the tuple are added together and removed together by the ✕ handler below, so the
    /// panel and the list stay in step.
    /// </summary>
    private void AddPOLineRow()
    {
        // The label is one past the current count, so with two lines already present the new card
        // reads "Ligne 3". Removals call RenumberLinePanel on the panel.
        int idx = _poLineFields.Count + 1;
        var row = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10),
            BorderBrush = Brush.Parse("#E5E9EF"),
            BorderThickness = new Thickness(1),
        };
        var stack = new StackPanel { Spacing = 6 };

        var headRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var lblIdx = new TextBlock
        {
            Text = $"Ligne {idx}",
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#5A6675"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var rmv = new Button
        {
            Content = "✕",
            Background = Brushes.Transparent,
            Foreground = Brush.Parse("#C0392B"),
            Padding = new Thickness(8, 2),
            FontSize = 14,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(lblIdx, 0);
        Grid.SetColumn(rmv, 1);
        headRow.Children.Add(lblIdx);
        headRow.Children.Add(rmv);
        stack.Children.Add(headRow);

        var desc = new TextBox { PlaceholderText = "Description" };
        stack.Children.Add(desc);

        var numRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        // Quantity starts at 1, so a new line adds its unit cost to the subtotal as soon as a cost
        // is typed.
        var qty = new TextBox { PlaceholderText = "Quantité", Text = "1", Margin = new Thickness(0, 0, 4, 0) };
        var cost = new TextBox { PlaceholderText = "Coût unitaire", Margin = new Thickness(4, 0, 0, 0) };
        Grid.SetColumn(qty, 0);
        Grid.SetColumn(cost, 1);
        numRow.Children.Add(qty);
        numRow.Children.Add(cost);
        stack.Children.Add(numRow);

        row.Child = stack;
        POLinesPanel.Children.Add(row);

        // The remove handler captures this tuple. List.Remove matches it by comparing its three
        // TextBox references, which belong only to this row.
        var tuple = (desc, qty, cost);
        _poLineFields.Add(tuple);

        // Only the two numeric boxes trigger a recompute. The description box does not, since it
        // takes no part in the sum.
        qty.TextChanged += (_, _) => RecomputePOSubtotal();
        cost.TextChanged += (_, _) => RecomputePOSubtotal();
        // The card is detached and its tuple dropped before RecomputePOSubtotal runs, so the new
        // total no longer counts the removed row.
        rmv.Click += (_, _) =>
        {
            POLinesPanel.Children.Remove(row);
            _poLineFields.Remove(tuple);
            RenumberLinePanel(POLinesPanel);
            RecomputePOSubtotal();
        };
    }

    /// <summary>
    /// Writes the running total of all line rows into POSubtotalText. It runs after each quantity
    /// or cost edit and after a row is removed.
    /// </summary>
    private void RecomputePOSubtotal()
    {
        decimal sub = 0m;
        // The subtotal is recomputed from every row on each keystroke. It is the sum of quantity ×
        // unit cost, for example 2 × 12,50 + 1 × 5 = 30,00 $. The description is ignored here.
        foreach (var (_, qty, cost) in _poLineFields)
        {
            sub += ParseDecimal(qty.Text) * ParseDecimal(cost.Text);
        }
        // Money is shown in French currency format, so 30 shows as "30,00 $".
        POSubtotalText.Text = sub.ToString("C2", FR);
    }

    private async void OnSavePOClick(object? sender, RoutedEventArgs e)
    {
        // Red is set first so every early-return validation message below shows as an error. It
        // turns grey once the request starts.
        POEditStatusText.Foreground = Brush.Parse("#C0392B");

        // 1) Get vendor
        if (POVendorPicker.SelectedItem is not ComboBoxItem vendItem
            || vendItem.Tag is not Guid vendorId)
        {
            POEditStatusText.Text = "Sélectionner un fournisseur.";
            return;
        }

        // 2) Validate lines
        if (_poLineFields.Count == 0)
        {
            POEditStatusText.Text = "Ajouter au moins une ligne.";
            return;
        }
        // The validated values are copied into plain tuples, so the request gets numbers and
        // trimmed text, not the live boxes.
        var lines = new List<(string Description, decimal Quantity, decimal Cost)>();
        for (int i = 0; i < _poLineFields.Count; i++)
        {
            var (desc, qty, cost) = _poLineFields[i];
            // Description is required after trimming. Quantity must be above zero, and cost may be
            // zero but not negative. For example, quantity 2 with cost 0 passes, while quantity 0
            // fails with "quantité invalide". Messages use i + 1 so they match the cards' "Ligne
            // n" labels. Checking stops at the first bad line.
            string descText = (desc.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(descText))
            {
                POEditStatusText.Text = $"Ligne {i + 1} : description manquante.";
                return;
            }
            decimal q = ParseDecimal(qty.Text);
            decimal c = ParseDecimal(cost.Text);
            if (q <= 0m)
            {
                POEditStatusText.Text = $"Ligne {i + 1} : quantité invalide.";
                return;
            }
            if (c < 0m)
            {
                POEditStatusText.Text = $"Ligne {i + 1} : coût invalide.";
                return;
            }
            lines.Add((descText, q, c));
        }

        // The button stays disabled while the request runs, which blocks a second submission. The
        // finally block re-enables it on every path, including failure returns and exceptions.
        SavePOBtn.IsEnabled = false;
        POEditStatusText.Foreground = Brush.Parse("#5A6675");
        // A selected order means update and none means create. This also picks the status and
        // failure wording.
        bool isEdit = Vm.SelectedPO is not null;
        POEditStatusText.Text = isEdit ? "Modification…" : "Création…";

        try
        {
            // A missing issue date falls back to today, and a missing expected date to 14 days
            // after today.
            var issue = POIssueDate.SelectedDate?.Date ?? DateTime.Today;
            var expected = POExpectedDate.SelectedDate?.Date ?? DateTime.Today.AddDays(14);
            string? notes = NullIfBlank(PONotesBox.Text);
            CrudResult<MobilePOFull> res;
            // Both branches send the same vendor, dates, lines and notes, with status Sent.
            if (isEdit && Vm.SelectedPO is not null)
            {
                res = await MobileSalesDocClient.UpdatePOAsync(
                    Vm.SelectedPO.Id, vendorId, issue, expected, lines,
                    MobilePOStatusInt.Sent, notes);
            }
            else
            {
                res = await MobileSalesDocClient.CreatePOAsync(
                    vendorId, issue, expected, lines, MobilePOStatusInt.Sent, notes);
            }

            // A result without data counts as a failure even if Success is set. The server's error
            // text is shown when there is one.
            if (!res.Success || res.Data is null)
            {
                POEditStatusText.Foreground = Brush.Parse("#C0392B");
                POEditStatusText.Text = res.Error ?? (isEdit ? "Modification échouée." : "Création échouée.");
                return;
            }

            // After the toast, the detail screen is filled from the returned order, so it shows
            // the server's copy, including its Number.
            await ShowToastAsync(
                isEdit ? $"✓ BC {res.Data.Number} modifié." : $"✓ BC {res.Data.Number} créé.",
                2000);
            Vm.ShowPODetailScreen(res.Data);
            PopulatePODetailPanel(res.Data);
        }
        finally
        {
            SavePOBtn.IsEnabled = true;
        }
    }

    private async void OnConvertPOClick(object? sender, RoutedEventArgs e)
    {
        // Needs a selected order and the user's confirmation. On success it opens the vendor bill
        // the server returns, not the order.
        if (Vm.SelectedPO is null) return;
        if (!await ConfirmAsync($"Convertir le BC {Vm.SelectedPO.Number} en facture fournisseur " +
            $"(statut À traiter) ?")) return;
        var res = await MobileSalesDocClient.ConvertPOToBillAsync(Vm.SelectedPO.Id);
        if (!res.Success || res.Data is null)
        {
            await ShowToastAsync(res.Error ?? "Conversion échouée.", 2000);
            return;
        }
        await ShowToastAsync($"✓ Facture {res.Data.Number} créée.", 2000);
        Vm.ShowVendorBillDetailScreen(res.Data);
        PopulateVendorBillDetailPanel(res.Data);
    }

    private async void OnDeletePOClick(object? sender, RoutedEventArgs e)
    {
        // After a confirmed, successful delete, it goes back to the list and reloads it, so the
        // deleted order is no longer listed.
        if (Vm.SelectedPO is null) return;
        if (!await ConfirmAsync($"Supprimer le BC {Vm.SelectedPO.Number} ?")) return;
        var res = await MobileSalesDocClient.DeletePOAsync(Vm.SelectedPO.Id);
        if (!res.Success) { await ShowToastAsync(res.Error ?? "Suppression échouée.", 2000); return; }
        await ShowToastAsync("✓ BC supprimé.", 2000);
        Vm.ShowPOsScreen();
        await LoadPOsAsync();
    }

    // ════════════════════════════════════════════════════════════════
    //  PRODUITS
    // ════════════════════════════════════════════════════════════════

    private async Task LoadProductsAsync()
    {
        // A loading placeholder is shown while the fetch runs. The result is stored in
        // _allProducts under the cache key "products", and ApplyFilterProducts then replaces the
        // list contents.
        ProductsList.Children.Clear();
        ProductsList.Children.Add(new TextBlock
        {
            Text = "Chargement…", Foreground = Brush.Parse("#5A6675"),
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20),
        });

        _allProducts = await FetchWithCacheAsync("products",
            () => MobileSalesDocClient.ListProductsAsync());
        ApplyFilterProducts();
    }

    private async Task LoadProductsLegacyAsync()
    {
        // Builds the list straight from ListProductsAsync, with no cache and no filter. Each
        // product becomes a card that opens the edit form.
        ProductsList.Children.Clear();
        ProductsList.Children.Add(new TextBlock
        {
            Text = "Chargement…", Foreground = Brush.Parse("#5A6675"),
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20),
        });
        var prods = await MobileSalesDocClient.ListProductsAsync();
        // The placeholder is cleared only after the fetch completes. An empty result then shows a
        // hint instead of cards.
        ProductsList.Children.Clear();
        if (prods.Count == 0)
        {
            ProductsList.Children.Add(new TextBlock
            {
                Text = "Aucun produit. Appuie sur « + Nouveau ».",
                Foreground = Brush.Parse("#5A6675"),
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20),
            });
            return;
        }

        foreach (var p in prods)
        {
            var btn = new Button
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
            };
            var stackLeft = new StackPanel { Spacing = 2 };
            stackLeft.Children.Add(new TextBlock
            {
                Text = p.Name,
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                Foreground = Brush.Parse("#0F2A47"),
            });
            stackLeft.Children.Add(new TextBlock
            {
                Text = $"SKU: {p.Sku}",
                FontSize = 11,
                Foreground = Brush.Parse("#5A6675"),
            });
            // Tracked products show stock with up to two decimals and their unit, so 12 shows
            // "Stock: 12". Untracked products show the service label.
            stackLeft.Children.Add(new TextBlock
            {
                Text = p.TrackInventory
                    ? $"Stock: {p.QuantityOnHand:0.##} {p.Unit ?? ""}"
                    : "Service (pas de stock)",
                FontSize = 10,
                Foreground = Brush.Parse("#9AA5B1"),
            });
            var stackMain = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            stackMain.Children.Add(stackLeft);
            var priceTxt = new TextBlock
            {
                Text = p.SalePrice.ToString("C2", FR),
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                Foreground = Brush.Parse("#27AE60"),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(priceTxt, 1);
            stackMain.Children.Add(priceTxt);

            btn.Content = stackMain;
            // Puts the info stack in column 0 and the price in column 1 of the card's grid.
            Grid.SetColumn(((Grid)btn.Content!).Children[0], 0);
            Grid.SetColumn(((Grid)btn.Content!).Children[1], 1);

            // Each card's click handler gets its own product through this local.
            MobileProduct pCopy = p;
            btn.Click += (_, _) => OpenProductEdit(pCopy);
            ProductsList.Children.Add(btn);
        }
    }

    private void OnNewProductClick(object? sender, RoutedEventArgs e)
    {
        OpenProductEdit(null);
    }

    private void OpenProductEdit(MobileProduct? p)
    {
        // A null product means a new one: blank text, zero amounts, tracking off and the inventory
        // panel hidden. Otherwise the form is filled from the product, with numbers in FR format
        // and up to two decimals.
        Vm.ShowProductEditScreen(p);
        ProductEditTitle.Text = p is null ? "Nouveau produit" : "Modifier produit";
        DeleteProductBtn.IsVisible = p is not null;
        if (p is null)
        {
            ProdSkuBox.Text = "";
            ProdNameBox.Text = "";
            ProdDescBox.Text = "";
            ProdSalePriceBox.Text = "0";
            ProdCostPriceBox.Text = "0";
            ProdUnitBox.Text = "";
            ProdTrackInventoryBox.IsChecked = false;
            ProdQtyOnHandBox.Text = "0";
            ProdReorderBox.Text = "0";
            ProdInventoryPanel.IsVisible = false;
        }
        else
        {
            ProdSkuBox.Text = p.Sku;
            ProdNameBox.Text = p.Name;
            ProdDescBox.Text = p.Description ?? "";
            ProdSalePriceBox.Text = p.SalePrice.ToString("0.##", FR);
            ProdCostPriceBox.Text = p.CostPrice.ToString("0.##", FR);
            ProdUnitBox.Text = p.Unit ?? "";
            ProdTrackInventoryBox.IsChecked = p.TrackInventory;
            ProdQtyOnHandBox.Text = p.QuantityOnHand.ToString("0.##", FR);
            ProdReorderBox.Text = p.ReorderLevel.ToString("0.##", FR);
            ProdInventoryPanel.IsVisible = p.TrackInventory;
        }
        ProdEditStatusText.Text = "";
        // Removing the handler before adding it keeps exactly one subscription, however many times
        // the form opens.
        ProdTrackInventoryBox.IsCheckedChanged -= ProdTrackInventoryToggled;
        ProdTrackInventoryBox.IsCheckedChanged += ProdTrackInventoryToggled;
    }

    private void ProdTrackInventoryToggled(object? sender, RoutedEventArgs e)
    {
        ProdInventoryPanel.IsVisible = ProdTrackInventoryBox.IsChecked == true;
    }

    private async void OnCancelProductEditClick(object? sender, RoutedEventArgs e)
    {
        // Cancelling discards the form and reloads the list from the cached loader.
        Vm.ShowProductsScreen();
        await LoadProductsAsync();
    }

    private async void OnSaveProductClick(object? sender, RoutedEventArgs e)
    {
        // SKU and name are trimmed and both required. The remaining fields are read only after
        // these checks pass.
        ProdEditStatusText.Foreground = Brush.Parse("#C0392B");
        string? sku = ProdSkuBox.Text?.Trim();
        string? name = ProdNameBox.Text?.Trim();
        if (string.IsNullOrWhiteSpace(sku)) { ProdEditStatusText.Text = "Le SKU est requis."; return; }
        if (string.IsNullOrWhiteSpace(name)) { ProdEditStatusText.Text = "Le nom est requis."; return; }

        SaveProductBtn.IsEnabled = false;
        ProdEditStatusText.Foreground = Brush.Parse("#5A6675");
        ProdEditStatusText.Text = "Sauvegarde…";
        try
        {
            // A null SelectedProduct id asks the client to create a product, and an id asks it to
            // update that one. Amounts and inventory numbers all pass through ParseDecimal, and
            // blank description or unit become null.
            var res = await MobileSalesDocClient.CreateOrUpdateProductAsync(
                Vm.SelectedProduct?.Id,
                sku, name,
                NullIfBlank(ProdDescBox.Text),
                ParseDecimal(ProdSalePriceBox.Text),
                ParseDecimal(ProdCostPriceBox.Text),
                ProdTrackInventoryBox.IsChecked == true,
                ParseDecimal(ProdQtyOnHandBox.Text),
                ParseDecimal(ProdReorderBox.Text),
                NullIfBlank(ProdUnitBox.Text));
            // On failure the form stays open with the error in red. The finally block still
            // re-enables the save button.
            if (!res.Success || res.Data is null)
            {
                ProdEditStatusText.Foreground = Brush.Parse("#C0392B");
                ProdEditStatusText.Text = res.Error ?? "Sauvegarde échouée.";
                return;
            }
            // The toast wording depends on whether a product was selected. The list is then
            // reloaded so the saved values appear.
            await ShowToastAsync(Vm.SelectedProduct is null ? "✓ Produit créé." : "✓ Modifications enregistrées.",
                2000);
            Vm.ShowProductsScreen();
            await LoadProductsAsync();
        }
        finally { SaveProductBtn.IsEnabled = true; }
    }

    private async void OnDeleteProductClick(object? sender, RoutedEventArgs e)
    {
        // Deletion needs a selected product and confirmation. On failure the form stays open, and
        // on success the list screen is shown and reloaded.
        if (Vm.SelectedProduct is null) return;
        if (!await ConfirmAsync($"Supprimer le produit « {Vm.SelectedProduct.Name} » ?")) return;
        var res = await MobileSalesDocClient.DeleteProductAsync(Vm.SelectedProduct.Id);
        if (!res.Success) { await ShowToastAsync(res.Error ?? "Suppression échouée.", 2000); return; }
        await ShowToastAsync("✓ Produit supprimé.", 2000);
        Vm.ShowProductsScreen();
        await LoadProductsAsync();
    }
}
