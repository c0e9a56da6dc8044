/*
 * Exercises the purchasing and manufacturing screens against an API started by StubAsync: vendor
 * bills, purchase orders, requisitions and receiving, three-way matching, bills of materials with
 * MRP, replenishment rules, and quality with capacity. Each test seeds records straight into
 * ApiStubHost and opens a module through OpenAsync. It then drives controls found by name, caption
 * or placeholder. Results are checked both in on-screen status text and in what the API now
 * stores, read back through Stored or typed TenantApiClient calls. Confirmation callbacks on views
 * are replaced so their answers are scripted. Several assertions rest on amounts derived from the
 * seeded values, traced beside them.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class PurchasingTests
{
    /// <summary>
    /// A new client is built on every access from AppState.Current as it stands at that moment.
    /// </summary>
    private static TenantApiClient Api => new(AppState.Current);

    /// <summary>
    /// The optional callback runs after the shell exists but before navigating to the module. Any
    /// state it sets, such as a pending vendor for a new order, is therefore in place when the
    /// module is shown; the view is then looked up in the shell.
    /// </summary>
    private static async Task<(ShellWindow Shell, T View)> OpenAsync<T>(ModuleId module, Action? avant = null) where T : Control
    {
        var shell = await ShellAsync(module);
        avant?.Invoke();
        shell.NavigateToModuleByKey(module.ToString());
        return (shell, Find<T>(shell));
    }

    /// <summary>
    /// Finds the TextBox or ComboBox whose placeholder equals indice. A text box receives the text,
    /// while a combo selects the first item whose string form contains it; with no such item
    /// FindIndex gives -1, leaving the combo unselected.
    /// </summary>
    private static T Pose<T>(Control root, string indice, string texte) where T : Control
    {
        var c = Find<T>(root, x => (x as TextBox)?.PlaceholderText == indice || (x as ComboBox)?.PlaceholderText == indice);
        if (c is TextBox t) t.Text = texte;
        if (c is ComboBox b) b.SelectedIndex = b.Items.Cast<object>().ToList().FindIndex(i => i!.ToString()!.Contains(texte));
        return c;
    }

    /// <summary>
    /// A null response becomes an empty list, so callers can count or filter without a null check.
    /// </summary>
    private static async Task<List<JsonElement>> Stored(string resource) => await Api.GetTenantAsync<List<JsonElement>>(resource) ?? new();

    [AvaloniaFact]
    public async Task Vendor_bill_is_entered_refused_as_a_probable_duplicate_then_accepted_approved_and_paid()
    {
        var url = await StubAsync();
        // Seed returns the new record's id, used both to pick the vendor and to query its bills.
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Quincaillerie Doublon" });
        var (shell, view) = await OpenAsync<VendorBillsView>(ModuleId.AccountsPayable);
        var accepter = false;
        // Confirm answers with whatever accepter holds when it is called. The same view therefore
        // first declines the duplicate warning and later accepts it.
        view.Confirm = (_, _, _) => Task.FromResult(accepter);

        // Each call starts a new bill for the same vendor with the number QD-100 and one line of 4
        // units at 25.
        async Task SaisirAsync()
        {
            Click(Bouton(view, "+ Nouvelle facture"));
            await Find<PartyPicker>(view).SelectByIdAsync(v);
            Named<TextBox>(view, "NumberBox").Text = "QD-100";
            // The editor's first line row is taken from LinesItems and filled in place by tuple
            // assignment.
            var ligne = (VendorBillLineRow)Named<ItemsControl>(view, "LinesItems").Items[0]!;
            (ligne.Description, ligne.Quantity, ligne.UnitPrice) = ("Vis", 4, 25);
            Click(Bouton(view, "💾 Enregistrer"));
        }
        await SaisirAsync();
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistré : QD-100");
        var facture = (await Stored("vendor-bills")).Single(b => b.GetProperty("number").GetString() == "QD-100");
        // 4 × 25 gives 100 before tax, stored as a total of 114.98 once taxes are added.
        Assert.Equal(114.98m, facture.GetProperty("total").GetDecimal());

        // The second entry repeats vendor and number, so it is flagged as a probable duplicate.
        // With Confirm answering false, nothing is saved.
        await SaisirAsync();
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistrement annulé (doublon probable).");
        accepter = true;
        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistré : QD-100");
        // Two bills now exist for the vendor, so the warning blocks the save only when declined.
        Assert.Equal(2, (await Stored($"vendors/{v}/bills")).Count);

        // Status index 2 approves and posts the bill, as the message shows. Saving again
        // afterwards reports only a plain save.
        Named<ComboBox>(view, "StatusCombo").SelectedIndex = 2;
        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Approuvée et comptabilisée : QD-100");
        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Enregistré : QD-100");

        Click(Bouton(view, "💰 Paiements"));
        var paiement = await Dialogue<VendorBillPaymentsDialog>(shell);
        Click(Named<Button>(paiement, "SaveBtn"));
        // Saving the payment dialog with its defaults settles the bill. The wait polls the API
        // until the bill is Paid with a zero balance.
        await Until(async () => (await Api.ListVendorBillsAsync(v)).Any(b => b.Status == VendorBillStatus.Paid && b.Balance == 0m));
        paiement.Close();

        Click(Bouton(view, "🗑 Supprimer"));
        // A posted or paid bill cannot be deleted, and both bills remain stored.
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Erreur : Une facture comptabilisée ou payée ne se supprime pas : annulez-la d'abord.");
        Assert.Equal(2, (await Stored($"vendors/{v}/bills")).Count);
    }

    [AvaloniaFact]
    public async Task Purchase_order_for_the_vendor_handed_by_the_vendor_sheet_is_saved_sent_printed_and_converted_to_a_bill()
    {
        var url = await StubAsync();
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Béton Commande", email = "beton@fournisseur.test" });
        // The pending vendor id is set before navigation, so the new-order form opens with that
        // vendor already chosen.
        var (shell, view) = await OpenAsync<PurchaseOrdersView>(ModuleId.PurchaseOrders, () => AppState.Current.PendingNewPurchaseOrderVendorId = v);
        await Until(() => Named<PartyPicker>(view, "VendorPicker").SelectedId == v);
        Named<DocumentLinesEditor>(view, "LinesEditor").SetLines([new PurchaseOrderLine { Description = "Béton 30 MPa", Quantity = 4, UnitCost = 180 }]);
        // 4 × 180 = 720 before tax; at the same ratio as 100 to 114.98, the total becomes 827.82,
        // formatted by the current culture's currency.
        Assert.Equal(827.82m.ToString("C2"), Named<TextBlock>(view, "TotalText").Text);

        Click(Bouton(view, "💾 Enregistrer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text?.StartsWith("Enregistré : BC-") == true);
        // Single checks that exactly one order was stored for this vendor.
        var bc = (await Stored($"vendors/{v}/purchase-orders")).Single();
        Assert.Equal(827.82m, bc.GetProperty("total").GetDecimal());

        Click(Bouton(view, "✉ Envoyer"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text == "Envoyé à beton@fournisseur.test");
        Click(Bouton(view, "📄 PDF"));
        // The PDF viewer's bytes must begin with the "%PDF" signature.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await Dialogue<PdfViewerWindow>(shell)).Model.Bytes, 0, 4));

        Click(Bouton(view, "→ Facture fournisseur"));
        await Until(() => Named<TextBlock>(view, "StatusText").Text?.StartsWith("Facture fournisseur créée") == true);
        // The bill created from the order carries the order's 720 pre-tax amount as its subtotal.
        Assert.Equal(720m, (await Api.ListVendorBillsAsync(v)).Single().Subtotal);
        Click(Named<Button>(view, "FilterReceivedBtn"));
        // After conversion, the order appears exactly once under the received filter.
        Assert.Single(Named<ListBox>(view, "POList").Items.Cast<PurchaseOrderRow>(), r => r.Order.VendorId == v);
    }

    [AvaloniaFact]
    public async Task Requisition_is_submitted_approved_and_converted_to_an_order_which_is_received_in_part()
    {
        var url = await StubAsync();
        ApiStubHost.Seed(url, "vendors", new { name = "Acier Demande" });
        var (_, view) = await OpenAsync<ApprovisionnementView>(ModuleId.ProcurementFlow);
        Pose<TextBox>(view, "Article demandé *", "Cornières 2 po");
        Pose<TextBox>(view, "Quantité *", "10");
        // The comma decimal is typed as a user would. 10 × 2,50 gives the 25,00 $ estimate checked
        // below.
        Pose<TextBox>(view, "Coût estimé", "2,50");
        Click(Bouton(view, "Créer la demande"));
        // Soumettre appears only after creation and Approuver only after submission, so each
        // button is waited for before it is clicked.
        foreach (var etape in new[] { "Soumettre", "Approuver" })
        {
            await Until(() => view.GetLogicalDescendants().OfType<Button>().Any(b => b.Content as string == etape));
            Click(Bouton(view, etape));
        }
        await Until(() => Affiche(view, "25,00 $ — Approuvée"));
        Pose<ComboBox>(view, "Choisir le fournisseur…", "Acier Demande");
        Click(Bouton(view, "Créer le bon de commande"));
        await Until(() => Affiche(view, "Convertie en bon de commande"));

        await Until(() => Find<ComboBox>(view, c => c.PlaceholderText == "Choisir un bon de commande…").ItemCount > 0);
        // The order made from the requisition is recognised by its notes; the last such order is
        // used.
        var bc = (await Stored("purchase-orders")).Last(p => p.GetProperty("notes").GetString()!.Contains("demande d'achat"));
        Pose<ComboBox>(view, "Choisir un bon de commande…", bc.GetProperty("number").GetString()!);
        Click(Bouton(view, "Afficher les lignes"));
        await Until(() => Affiche(view, "commandé 10, déjà reçu 0, reste 10"));
        // Receiving 12 against 10 ordered is refused. The later line showing 4 received and 6
        // remaining proves the 12 was not recorded.
        Pose<TextBox>(view, "Reçu maintenant", "12");
        Click(Bouton(view, "Enregistrer la réception"));
        await Until(() => Affiche(view, "reçu 12 pour 10 commandés"));
        Pose<TextBox>(view, "Reçu maintenant", "4");
        Click(Bouton(view, "Enregistrer la réception"));
        await Until(() => Affiche(view, "commandé 10, déjà reçu 4, reste 6"));
        var recu = await Api.GetTenantAsync<PurchaseOrder>($"purchase-orders/{bc.GetProperty("id").GetString()}");
        // A receipt short of the ordered quantity leaves the order PartiallyReceived.
        Assert.Equal(PurchaseOrderStatus.PartiallyReceived, recu!.Status);
    }

    [AvaloniaFact]
    public async Task Three_way_match_outside_tolerance_blocks_the_payment_until_an_administrator_accepts_the_variance()
    {
        var url = await StubAsync();
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Rapprochement Inc" });
        var ligne = Guid.NewGuid();
        // Statuses are seeded as numeric codes. The order line is fully received: 10 units at 20.
        ApiStubHost.Seed(url, "purchase-orders", new { number = "BC-R1", vendorId = v, status = 3, issueDate = DateTime.Today,
            lines = new[] { new { id = ligne, description = "Élingue 2t", quantity = 10, unitCost = 20, quantityReceived = 10 } } });
        // The bill line names the same item with different accent and case, and charges 25 per
        // unit.
        var f = ApiStubHost.Seed(url, "vendor-bills", new { number = "FR-1", vendorId = v, status = 2, subtotal = 250, total = 250, balance = 250,
            lines = new[] { new { description = "elingue 2T", quantity = 10, unitPrice = 25 } } });
        var (_, view) = await OpenAsync<ApprovisionnementView>(ModuleId.ProcurementFlow);
        await Until(() => Find<ComboBox>(view, c => c.PlaceholderText == "Choisir une facture…").ItemCount > 0);
        Pose<ComboBox>(view, "Choisir un bon de commande…", "BC-R1");
        Pose<ComboBox>(view, "Choisir une facture…", "FR-1");
        Click(Bouton(view, "Rapprocher"));
        // The gap is 10 units × (25 − 20) = 50,00 $. The price detail uses a dot decimal, while
        // the total uses a comma.
        await Until(() => Affiche(view, "Résultat : En écart — écart total 50,00 $"));
        Assert.True(Affiche(view, "prix facturé 25.00 $ contre 20.00 $ commandé"));

        // While the match is out of tolerance, the API refuses payment with status 409 and code
        // RAPPROCHEMENT_EN_ECART.
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => Api.RecordVendorBillPaymentAsync(f, 250, PaymentMethod.Cheque, DateTime.Today, null));
        Assert.Equal((409, "RAPPROCHEMENT_EN_ECART"), (refus.Status, refus.Code));
        // Accepting the variance requires the Admin role and a written reason.
        FinanceRoutes.SignIn("jeton-essai", "essai@cyrenex.test", "Admin");
        Pose<TextBox>(view, "Pourquoi accepter cet écart *", "Hausse du prix de l'acier acceptée");
        Click(Bouton(view, "Accepter l'écart (administrateur)"));
        await Until(() => Affiche(view, "Écart accepté et consigné."));
        // Once the variance is accepted, the same payment call succeeds and the bill becomes Paid.
        await Api.RecordVendorBillPaymentAsync(f, 250, PaymentMethod.Cheque, DateTime.Today, null);
        Assert.Equal(VendorBillStatus.Paid, (await Api.GetVendorBillAsync(f))!.Status);
    }

    [AvaloniaFact]
    public async Task Production_order_runs_from_its_bill_of_materials_and_the_MRP_shortage_becomes_an_order()
    {
        var url = await StubAsync();
        // Each product's SKU is the first three letters of its name in upper case.
        Guid Produit(string nom, decimal stock) => ApiStubHost.Seed(url, "products", new { sku = nom[..3].ToUpper(), name = nom, quantityOnHand = stock });
        var (table, plateau, vis, bois) = (Produit("Table MRP", 0), Produit("Plateau MRP", 0), Produit("Vis MRP", 50), Produit("Bois MRP", 100));
        // A table needs 1 top and 8 screws, and each top needs 2 units of wood; only screws (50)
        // and wood (100) start with stock.
        ApiStubHost.Seed(url, "mfg/boms", new { productId = table, name = "Table", components = new[] { new { productId = plateau, quantity = 1 }, new { productId = vis, quantity = 8 } } });
        ApiStubHost.Seed(url, "mfg/boms", new { productId = plateau, name = "Plateau", components = new[] { new { productId = bois, quantity = 2 } } });
        var (_, view) = await OpenAsync<ManufacturingMrpView>(ModuleId.ManufacturingMrp);
        var boms = Named<ComboBox>(view, "BomCombo");

        async Task CreerAsync(string produit, decimal qte)
        {
            await Until(() => boms.Items.Cast<string>().Any(i => i.StartsWith(produit)));
            boms.SelectedIndex = boms.Items.Cast<string>().ToList().FindIndex(i => i.StartsWith(produit));
            Named<NumericUpDown>(view, "QtyBox").Value = qte;
            Click(Bouton(view, "+ Créer l'OF"));
            await Until(() => Named<TextBlock>(view, "NoticeText").Text?.EndsWith("créé (brouillon).") == true);
        }
        await CreerAsync("Plateau MRP", 3);
        // The order number is the notice's second word.
        var numero = Named<TextBlock>(view, "NoticeText").Text!.Split(' ')[1];
        foreach (var (action, statut) in new[] { ("▶ Confirmer", "confirmé"), ("▶ Démarrer", "en cours"), ("✓ Terminer", "terminé") })
        {
            // Buttons are filtered by caption, visibility and the row tag's number, so only this
            // order's buttons are clicked. Each step waits for its own notice.
            bool DeCetOrdre(Button b) => b.Content as string == action && b.IsVisible && (b.Tag as MfgOrderRow)?.Number == numero;
            await Until(() => view.GetLogicalDescendants().OfType<Button>().Any(DeCetOrdre));
            Click(Find<Button>(view, DeCetOrdre));
            await Until(() => Named<TextBlock>(view, "NoticeText").Text == $"Ordre {numero} : {statut}.");
        }
        var stock = (await Stored("products")).ToDictionary(p => p.GetProperty("name").GetString()!, p => p.GetProperty("quantityOnHand").GetDecimal());
        // Finishing 3 tops adds 3 to stock and consumes 3 × 2 = 6 wood, leaving 100 − 6 = 94.
        Assert.Equal((3m, 94m), (stock["Plateau MRP"], stock["Bois MRP"]));

        Named<TextBox>(view, "WcCodeBox").Text = "ASSEMB";
        Named<TextBox>(view, "WcNameBox").Text = "Assemblage";
        Click(Bouton(view, "+ Ajouter"));
        // No capacity is entered, yet the new work center is expected to carry 480 minutes per
        // day.
        await Until(() => Named<ItemsControl>(view, "WorkCentersList").Items.OfType<WorkCenter>().Any(w => w.Code == "ASSEMB" && w.CapacityMinutesPerDay == 480m));

        // Five tables need 5 tops with 3 on hand, a shortage of 2 of an item with its own bill,
        // hence "Fabriquer". Screws need 5 × 8 = 40 of the 50 on hand, so they produce no
        // proposal.
        await CreerAsync("Table MRP", 5);
        Click(Named<Button>(view, "RunMrpButton"));
        await Until(() => Named<ItemsControl>(view, "MrpList").Items.OfType<MrpProposalRow>().Any(p => p.Proposal.ProductName == "Plateau MRP"));
        var manque = Named<ItemsControl>(view, "MrpList").Items.OfType<MrpProposalRow>().Single(p => p.Proposal.ProductName == "Plateau MRP");
        Assert.Equal(("2", "Fabriquer"), (manque.ShortageText, manque.TypeText));
        Assert.DoesNotContain(Named<ItemsControl>(view, "MrpList").Items.OfType<MrpProposalRow>(), p => p.Proposal.ProductName == "Vis MRP");
        // Tab 2 shows a button tagged with each proposal. Clicking the one for the top creates a
        // manufacturing order for the 2 missing units.
        Named<TabControl>(view, "Tabs").SelectedIndex = 2;
        await Until(() => view.GetLogicalDescendants().OfType<Button>().Any(b => b.Tag == manque));
        Click(Find<Button>(view, b => b.Tag == manque));
        await Until(() => Named<TextBlock>(view, "NoticeText").Text?.EndsWith("× Plateau MRP.") == true);
        Assert.Contains(await Api.GetTenantAsync<List<ManufacturingOrder>>("mfg/orders") ?? new(), o => o.Product?.Name == "Plateau MRP" && o.QuantityToProduce == 2m);
    }

    [AvaloniaFact]
    public async Task Replenishment_rule_and_supplier_turn_a_product_under_its_threshold_into_a_draft_order()
    {
        var url = await StubAsync();
        var v = ApiStubHost.Seed(url, "vendors", new { name = "Visserie Réappro" });
        ApiStubHost.Seed(url, "products", new { sku = "VR-1", name = "Vis réappro", quantityOnHand = 2, reorderLevel = 5, costPrice = 4 });
        var (_, view) = await OpenAsync<ApprovisionnementView>(ModuleId.ProcurementFlow);
        var panneau = Find<ReapprovisionnementPanel>(view);
        // With stock 2 under threshold 5 and no supplier defined, the product is listed as lacking
        // a supplier.
        await Until(() => Affiche(panneau, "Sans fournisseur : VR-1 Vis réappro (stock 2, seuil 5)"));
        // Finds the combo whose items include the text; it is used for both the product and the
        // vendor lists.
        ComboBox Liste(string texte) => Find<ComboBox>(panneau, c => c.Items.Cast<object>().Any(i => i!.ToString()!.Contains(texte)));
        Liste("VR-1 — Vis réappro").SelectedItem = "VR-1 — Vis réappro";
        Pose<TextBox>(panneau, "Stock cible (0 = auto)", "20");
        Click(Bouton(panneau, "Enregistrer la règle"));
        await Until(() => Affiche(panneau, "Enregistré."));
        Liste("Visserie Réappro").SelectedItem = "Visserie Réappro";
        Pose<TextBox>(panneau, "Coût unitaire $", "3");
        Pose<TextBox>(panneau, "Multiple", "5");
        Click(Bouton(panneau, "Enregistrer le fournisseur"));
        // With the target of 20, the supplier cost of 3 and the multiple of 5, the panel proposes
        // 20 units, and 20 × 3 gives 60.00 $.
        await Until(() => Affiche(panneau, "VR-1 Vis réappro : commander 20 (stock 2, en commande 0, seuil 5, cible 20) — 60.00 $"));

        Click(Bouton(panneau, "Créer les bons de commande brouillons"));
        await Until(() => Affiche(panneau, "1 bon(s) de commande brouillon créé(s)."));
        var bc = await Api.ListPOsByVendorAsync(v);
        // The draft order holds one line of 20 with a subtotal of 60.
        Assert.Equal((PurchaseOrderStatus.Draft, 20m, 60m), (bc.Single().Status, bc.Single().Lines.Single().Quantity, bc.Single().Subtotal));
        // Once the draft is on order, the product is no longer proposed.
        await Until(() => !Affiche(panneau, "commander 20"));
    }

    [AvaloniaFact]
    public async Task Failed_inspection_opens_a_critical_nonconformity_that_cannot_close_without_its_root_cause_and_capacity_flags_overload()
    {
        var url = await StubAsync();
        var poste = ApiStubHost.Seed(url, "mfg/work-centers", new { code = "SOUD", name = "Soudure", capacityMinutesPerDay = 480 });
        var bom = ApiStubHost.Seed(url, "mfg/boms", new { name = "Cadre soudé", workCenterId = poste, minutesPerUnit = 60, components = Array.Empty<object>() });
        // The order needs 50 units at 60 minutes each on a work center of 480 minutes per day; the
        // load display must show the overload.
        ApiStubHost.Seed(url, "mfg/orders", new { number = "OF-CAP", bomId = bom, status = "Confirmed", quantityToProduce = 50, scheduledStartUtc = DateTime.Today });
        var (_, view) = await OpenAsync<QualiteCapaciteView>(ModuleId.QualityManagement);
        await Until(() => Affiche(view, "SOUD Soudure : 125%  0%") && Affiche(view, "SURCHARGE"));

        Pose<TextBox>(view, "Inspecteur *", "Lise");
        // 5 defects against a maximum of 1 fails the inspection and opens a critical
        // nonconformity.
        Pose<TextBox>(view, "Défauts *", "5");
        Pose<TextBox>(view, "Max accepté", "1");
        Click(Bouton(view, "Enregistrer l'inspection"));
        await Until(() => Affiche(view, "— Critique — Ouverte — Inspection INS-"));
        // Closing a critical nonconformity without a root cause is refused with a prompt to enter
        // one.
        Click(Bouton(view, "Fermer la non-conformité"));
        await Until(() => Affiche(view, "Indiquez la cause racine avant de fermer une non-conformité majeure ou critique."));
    }
}
