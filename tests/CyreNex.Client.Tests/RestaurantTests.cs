/*
 * Exercises the restaurant module end to end: tables and orders taken in the UI, kitchen status
 * changes, closing with a tip, the sales journal with its Z report, reversals and integrity check,
 * and cancelling register sales. OuvrirAsync opens the shell on a tab index and returns an API
 * client, while CommandeAsync posts a ready-made order through the API so tests that start at
 * payment skip the order editor. Results are checked as texts in the view and by reading orders,
 * journal lines and POS transactions back from the tenant API. Each repeated action must be
 * refused as an ApiRefusException with status 409.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class RestaurantTests
{
    /// <summary>
    /// Matches a button by its exact text and, when a tag is given, by Equals on its Tag, for rows
    /// that repeat the same caption.
    /// </summary>
    private static Button Bouton(Control root, string texte, object? tag = null) =>
        Find<Button>(root, b => b.Content as string == texte && (tag is null || Equals(tag, b.Tag)));

    /// <summary>
    /// Returns false instead of failing when nothing matches, so it can be polled inside Until
    /// before Find is called.
    /// </summary>
    private static bool A<T>(Control root, Func<T, bool> condition) where T : Control =>
        root.GetLogicalDescendants().OfType<T>().Any(condition);

    /// <summary>
    /// onglet is the TabControl index; as used here, 0 holds tables, 1 payment, 2 the kitchen, 3
    /// the journal and 4 register sales.
    /// </summary>
    private static async Task<(RestaurantView Vue, TenantApiClient Api)> OuvrirAsync(int onglet)
    {
        var shell = await ShellAsync(ModuleId.Restaurant);
        var vue = Find<RestaurantView>(shell);
        Find<TabControl>(vue).SelectedIndex = onglet;
        return (vue, new TenantApiClient(AppState.Current));
    }

    /// <summary>
    /// Two poutines at 12,50 $ with a 2 $ discount, posted straight to the API; the subtotal before
    /// tip and taxes is 25 − 2 = 23 $.
    /// </summary>
    private static Task<RestaurantOrder> CommandeAsync(TenantApiClient api) => api.SendTenantAsync<RestaurantOrder>(HttpMethod.Post, "restaurant/orders",
        new RestaurantOrder { Covers = 2, Discount = 2, Items = { new() { LineNumber = 1, Description = "Poutine", UnitPrice = 12.5m, Quantity = 2 } } });

    private static async Task<RestaurantOrder> LireAsync(TenantApiClient api, Guid id) => (await api.GetTenantAsync<RestaurantOrder>($"restaurant/orders/{id}"))!;

    [AvaloniaFact]
    public async Task A_table_is_added_an_order_taken_there_and_sent_to_the_kitchen_which_marks_it_ready_and_served()
    {
        var (vue, api) = await OuvrirAsync(0);
        // A random code keeps this test's table distinct, since the order is later found by its
        // table label.
        var code = "T" + Random.Shared.Next(10000, 99999);
        Champ(vue, "Code *").Text = code;
        Champ(vue, "Places").Text = "4";
        Click(Bouton(vue, "+ Ajouter la table"));
        // The Commande button is matched through its TableRow tag, so only this table's row is
        // used.
        await Until(() => A<Button>(vue, b => b.Content as string == "🍽 Commande" && (b.Tag as TableRow)?.Code == code));
        Click(Find<Button>(vue, b => b.Content as string == "🍽 Commande" && (b.Tag as TableRow)?.Code == code));

        var shell = (Window)TopLevel.GetTopLevel(vue)!;
        var editeur = await Dialogue<RestaurantOrderEditorWindow>(shell);
        // Lines are added only after the editor's table choice has loaded with a table.
        await Until(() => Find<ComboBox>(editeur).SelectedItem is TableChoice { Table: not null });
        Champ(editeur, "…ou article saisi").Text = "Poutine";
        Champ(editeur, "Prix ($)").Text = "12,50";
        Click(Bouton(editeur, "+ Ajouter la ligne"));
        Click(Bouton(editeur, "🍳 Envoyer en cuisine"));
        await Until(() => A<TextBlock>(editeur, t => t.Text?.EndsWith("envoyée en cuisine.") == true));
        editeur.Close();

        var commande = (await api.GetTenantAsync<List<RestaurantOrder>>("restaurant/orders"))!.Single(o => o.TableLabel == "Table " + code);
        // The single 12,50 $ line gives 14,38 $ with taxes, and sending to the kitchen marks the
        // order Sent and its line SentToKitchen.
        Assert.Equal((RestaurantOrderStatus.Sent, 14.38m), (commande.Status, commande.Total));
        Assert.True(commande.Items.Single().SentToKitchen);

        // On the kitchen tab Prête comes first; the Servie button for the same order appears only
        // afterwards, so its visibility is awaited.
        Find<TabControl>(vue).SelectedIndex = 2;
        await Until(() => A<Button>(vue, b => b.Content as string == "Prête" && (b.Tag as RestaurantOrderRow)?.Order.Id == commande.Id));
        Click(Find<Button>(vue, b => b.Content as string == "Prête" && (b.Tag as RestaurantOrderRow)?.Order.Id == commande.Id));
        await Until(() => A<Button>(vue, b => b.Content as string == "Servie" && (b.Tag as RestaurantOrderRow)?.Order.Id == commande.Id && b.IsVisible));
        Click(Find<Button>(vue, b => b.Content as string == "Servie" && (b.Tag as RestaurantOrderRow)?.Order.Id == commande.Id && b.IsVisible));
        await Until(() => vue.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == $"Commande {commande.OrderNumber} servie."));
        Assert.Equal(RestaurantOrderStatus.Served, (await LireAsync(api, commande.Id)).Status);
    }

    [AvaloniaFact]
    public async Task Closing_an_order_with_a_suggested_tip_records_the_sale_in_the_journal_and_the_register_and_cannot_be_done_twice()
    {
        var (vue, api) = await OuvrirAsync(0);
        var commande = await CommandeAsync(api);
        Find<TabControl>(vue).SelectedIndex = 1;
        // The payment row's primary button, matched by the order tag and by visibility, opens the
        // closing form.
        await Until(() => A<Button>(vue, b => (b.Tag as RestaurantOrderRow)?.Order.Id == commande.Id && b.IsVisible && b.Classes.Contains("primary")));
        Click(Find<Button>(vue, b => (b.Tag as RestaurantOrderRow)?.Order.Id == commande.Id && b.IsVisible && b.Classes.Contains("primary")));
        // The 15 % suggestion is taken on the 23 $ subtotal: 3,45 $.
        await Until(() => A<Button>(vue, b => (b.Content as string)?.StartsWith("15 % (3,45") == true));
        Click(Find<Button>(vue, b => (b.Content as string)?.StartsWith("15 % (3,45") == true));
        Click(Bouton(vue, "Encaisser"));
        // The cash total is 23 $ + 1,15 $ GST + 2,29 $ QST + 3,45 $ tip = 29,89 $.
        await Until(() => A<TextBlock>(vue, t => t.Text?.StartsWith($"Commande {commande.OrderNumber} encaissée (comptant) : 29,89") == true));

        var fermee = await LireAsync(api, commande.Id);
        Assert.Equal((RestaurantOrderStatus.Closed, 3.45m, 1.15m, 2.29m), (fermee.Status, fermee.Tip, fermee.GstTotal, fermee.QstTotal));
        // The sale must appear in the journal and as a cash POS transaction with the same 29,89 $
        // total.
        var journal = (await api.GetTenantAsync<List<JsonElement>>("restaurant/journal?take=40"))!;
        Assert.Contains(journal, l => l.GetProperty("orderNumber").GetString() == commande.OrderNumber && l.GetProperty("total").GetDecimal() == 29.89m);
        Assert.Contains((await api.GetTenantAsync<List<PosTransaction>>("pos/transactions"))!, t => t.Total == 29.89m && t.PaymentMethod == PosPaymentMethod.Cash);

        // Closing again through the API, even with no tip, is refused with 409 and the
        // already-paid message.
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => api.SendTenantAsync<JsonElement>(HttpMethod.Post,
            $"restaurant/orders/{commande.Id}/close", new CloseOrderRequestDto("Cash", 0)));
        Assert.Equal((409, "Cette commande est déjà encaissée."), (refus.Status, refus.Message));
    }

    [AvaloniaFact]
    public async Task The_sales_journal_gives_the_Z_report_exports_and_reverses_a_sale_once()
    {
        // Starts on the journal tab; the sale is closed by debit through the API, and its journal
        // sequence is read back for the reversal.
        var (vue, api) = await OuvrirAsync(3);
        var commande = await CommandeAsync(api);
        var vente = await api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"restaurant/orders/{commande.Id}/close", new CloseOrderRequestDto("Debit", 0));
        var seq = (await api.GetTenantAsync<List<JsonElement>>("restaurant/journal?take=40"))!
            .First(l => l.GetProperty("orderNumber").GetString() == commande.OrderNumber).GetProperty("sequence").GetInt64();

        Click(Bouton(vue, "Rapport Z"));
        // The Z report text includes a control code and ends with the integrity result, here an
        // intact journal.
        await Until(() => A<TextBlock>(vue, t => t.Text?.Contains("code de contrôle") == true && t.Text.EndsWith("journal intact")));
        Assert.Contains("Journée du", Find<TextBlock>(vue, t => t.Text?.StartsWith("Journée du") == true).Text);

        // A reversal needs the sequence number and a reason of at least 5 characters, followed by
        // a confirmation dialog.
        Champ(vue, "N° de séquence").Text = seq.ToString();
        Champ(vue, "Motif (5 caractères min.)").Text = "Erreur de table";
        Click(Bouton(vue, "Contre-passer"));
        var shell = (Window)TopLevel.GetTopLevel(vue)!;
        Click(Bouton(await DialogueAsync(shell), "Contre-passer"));
        await Until(() => A<TextBlock>(vue, t => t.Text?.StartsWith("Contre-écriture inscrite") == true));
        // The correction line names the sequence it corrects and the reason given.
        await Until(() => A<TextBlock>(vue, t => t.Text?.Contains($"(corrige la ligne {seq}) — Erreur de table") == true));

        // The CSV export is semicolon-separated and lists the correction under the order number.
        var csv = System.Text.Encoding.UTF8.GetString(await api.DownloadTenantAsync("restaurant/journal/export"));
        Assert.Contains($";Correction;{commande.OrderNumber};", csv);
        // Reversing the same line a second time is refused with 409.
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => api.SendTenantAsync<JsonElement>(HttpMethod.Post,
            $"restaurant/journal/{seq}/reverse", new { reason = "Encore une fois" }));
        Assert.Equal(409, refus.Status);
    }

    [AvaloniaFact]
    public async Task A_tampered_journal_entry_fails_verification_at_its_sequence()
    {
        var (_, api) = await OuvrirAsync(3);
        var commande = await CommandeAsync(api);
        await api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"restaurant/orders/{commande.Id}/close", new CloseOrderRequestDto("Cash", 0));
        // The journal line is parsed into a mutable JsonObject so one field can be changed and
        // written back with PUT; the deep clone keeps the original for restoring.
        var ligne = JsonNode.Parse((await api.GetTenantAsync<List<JsonElement>>("restaurant/journal?take=40"))!
            .First(l => l.GetProperty("orderNumber").GetString() == commande.OrderNumber).GetRawText())!.AsObject();
        var original = ligne.DeepClone();
        ligne["total"] = 1.00m;
        // Writing 1,00 $ over the stored total must make the view report the journal as altered at
        // that line's sequence.
        await api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"restaurant/journal/{ligne["id"]}", ligne);
        try
        {
            // A new shell is opened after the change so the view checks the journal as it loads.
            var vue = Find<RestaurantView>(await ShellAsync(ModuleId.Restaurant));
            await Until(() => A<TextBlock>(vue, t => t.Text?.StartsWith("JOURNAL ALTÉRÉ à la ligne " + ligne["sequence"]) == true));
        }
        finally { await api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"restaurant/journal/{ligne["id"]}", original); }
        // Once restored, the verify endpoint must report the journal intact again.
        Assert.True((await api.GetTenantAsync<JsonElement>("restaurant/journal/verify")).GetProperty("intact").GetBoolean());
    }

    [AvaloniaFact]
    public async Task A_register_transaction_is_cancelled_with_a_reason_once()
    {
        var (vue, api) = await OuvrirAsync(0);
        var commande = await CommandeAsync(api);
        await api.SendTenantAsync<JsonElement>(HttpMethod.Post, $"restaurant/orders/{commande.Id}/close", new CloseOrderRequestDto("Credit", 0));
        // Tab 4 lists register transactions; the newest by TxDate is taken as this sale.
        Find<TabControl>(vue).SelectedIndex = 4;
        var tx = (await api.GetTenantAsync<List<PosTransaction>>("pos/transactions"))!.OrderByDescending(t => t.TxDate).First();
        await Until(() => A<TextBlock>(vue, t => t.Text == tx.TxNumber));
        // The row's parent holds this transaction's own cancel button; after the reason is typed,
        // the primary button with the same text confirms.
        var ligne = Find<TextBlock>(vue, t => t.Text == tx.TxNumber).Parent!;
        Click(Bouton((Control)ligne, "Annuler la vente"));
        Champ(vue, "Motif *").Text = "Client parti";
        Click(Find<Button>(vue, b => b.Content as string == "Annuler la vente" && b.Classes.Contains("primary")));
        await Until(() => A<TextBlock>(vue, t => t.Text == $"Vente {tx.TxNumber} annulée."));

        // A second cancel through the API is refused with 409 and the already-cancelled message.
        var refus = await Assert.ThrowsAsync<ApiRefusException>(() => api.SendTenantAsync<JsonElement>(HttpMethod.Post,
            $"pos/transactions/{tx.Id}/cancel", new PosCancelRequest("Encore")));
        Assert.Equal((409, "Cette vente est déjà annulée."), (refus.Status, refus.Message));
    }
}
