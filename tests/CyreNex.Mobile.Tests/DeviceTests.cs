/*
 * Drives the real main view headlessly to check what the app keeps on the device. Each test opens
 * a session against a fresh in-process API stub, taps buttons by caption, then checks texts,
 * view-model state and files on disk. The offline test switches the API client's base URL between
 * the stub and an address expected to fail, which exercises the local cache and the draft queue
 * without another server. Waits go through Until, which runs the UI dispatcher between polls,
 * because loads and saves finish asynchronously.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using CyreNex.Mobile.Services;
using Xunit;
using static CyreNex.Mobile.Tests.MobileHarness;

namespace CyreNex.Mobile.Tests;

/// <summary>What the app keeps on the device: settings, signature, templates, cache, drafts, export, presets.</summary>
public class DeviceTests
{
    [AvaloniaFact]
    public async Task Settings_show_version_pinning_and_cache_and_the_signature_pad_draws_clears_and_saves()
    {
        // No modules are enabled here; the settings and signature screens are still reached
        // through the "Plus" menu.
        var (view, vm, _) = await SessionAsync();
        view.Tap("Plus");
        view.Tap("⚙ Paramètres");
        Assert.Equal(MobileUpdateChecker.LocalVersion + " (CyreNex Mobile)", view.Get<TextBlock>("SettingsVersionText").Text);
        Assert.Contains("inactif", view.Get<TextBlock>("SettingsPinningText").Text);
        // Checked before any list screen has been opened in this session.
        Assert.Equal("Cache local : non chargé", view.Get<TextBlock>("SettingsCacheInfo").Text);

        view.Tap("✍ Signature");
        var window = (Window)TopLevel.GetTopLevel(view)!;
        // Runs queued UI jobs so the signature screen is laid out; otherwise the canvas has no
        // visual parent and TranslatePoint below returns null.
        Dispatcher.UIThread.RunJobs();
        var canvas = view.Get<Canvas>("SignatureCanvas");
        // Converts canvas point (20,20) to window coordinates, because the headless mouse events
        // take window positions.
        var at = canvas.TranslatePoint(new Point(20, 20), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseMove(at + new Point(80, 40));
        window.MouseUp(at + new Point(80, 40), MouseButton.Left);
        // One press-move-release stroke becomes exactly one child of the canvas.
        Assert.Single(canvas.Children);
        view.Tap("Effacer");
        Assert.Empty(canvas.Children);
        view.Get<Button>("SaveSignatureBtn").Press();
        // Saving an empty pad is refused with this message.
        Assert.Equal("Signez d'abord dans le cadre.", view.Get<TextBlock>("SignatureSaveStatus").Text);
        // A second, shorter stroke from the same start point gives the pad something to save.
        window.MouseDown(at, MouseButton.Left);
        window.MouseMove(at + new Point(50, 10));
        window.MouseUp(at + new Point(50, 10), MouseButton.Left);
        view.Get<Button>("SaveSignatureBtn").Press();
        var status = view.Get<TextBlock>("SignatureSaveStatus").Text!;
        Assert.StartsWith("✓ Signature enregistrée : ", status);
        // The status text ends with the saved file's path, so cutting off the prefix gives the
        // path to look for on disk.
        Assert.True(File.Exists(status["✓ Signature enregistrée : ".Length..]));
    }
}

public class DeviceStoreTests
{
    [AvaloniaFact]
    public async Task Offline_lists_come_from_the_cache_and_an_offline_invoice_is_replayed_at_the_next_session()
    {
        // Products and customers are seeded on the stub before login, and only the Inventory
        // module is enabled.
        var (view, vm, stub) = await SessionAsync(s =>
        {
            Seed(s, "products", new { sku = "CAF-1", name = "Café filtre" });
            Seed(s, "customers", new { name = "Bistro" });
        }, "Inventory");
        view.Tap("Plus");
        view.Tap("📦 Inventaire");
        // The first load happens online; the offline refresh below then expects the same product
        // to come from the cache.
        await Until(() => view.Get<StackPanel>("ProductsList").Text().Contains("Café filtre"), "en ligne");
        // Points the client at an address expected to fail, so the refresh falls back to offline
        // mode.
        CyreNex.Mobile.MobileApiClient.BaseUrl = "http://127.0.0.1:9";
        view.Tap("↻");
        await Until(() => vm.IsOfflineMode, "hors ligne");
        Assert.StartsWith("⚠ Hors ligne — données du cache", vm.OfflineSyncInfo);
        Assert.Contains("Café filtre", view.Get<StackPanel>("ProductsList").Text());

        CyreNex.Mobile.MobileApiClient.BaseUrl = stub;
        view.Tap("Factures");
        view.Tap("+ Nouvelle");
        // One picker item means the seeded customer list has loaded.
        await Until(() => view.Get<ComboBox>("InvCustomerPicker").ItemCount == 1, "clients");
        view.Get<ComboBox>("InvCustomerPicker").Pick("Bistro");
        var boxes = view.Get<StackPanel>("InvLinesPanel").GetLogicalDescendantsOf<TextBox>();
        // Boxes 0 and 2 are the first line's description and unit price; the quantity box is left
        // untouched, and the total of 20 is asserted after the replay.
        boxes[0].Text = "Repas"; boxes[2].Text = "20";
        // Switches to the failing address just before saving, so the invoice goes into the offline
        // queue instead of reaching the stub.
        CyreNex.Mobile.MobileApiClient.BaseUrl = "http://127.0.0.1:9";
        view.Get<Button>("SaveInvoiceBtn").Press();
        await Until(() => view.Get<TextBlock>("ToastText").Text?.StartsWith("Hors ligne") == true, "file d'attente");

        CyreNex.Mobile.MobileApiClient.BaseUrl = stub;
        // A new session with the stub reachable replays the queued draft, and the toast reports
        // one sent and none failed.
        await view.EnterSessionAsync(Response());
        Assert.Equal("Brouillons hors ligne : 1 envoyé(s), 0 en échec.", view.Get<TextBlock>("ToastText").Text);
        var invoices = await MobileExtClient.ListInvoicesAsync();
        // The stub now holds exactly one invoice, for Bistro, with a total of 20.
        Assert.Equal(("Bistro", 20m), (invoices.Single().CustomerName, invoices.Single().Total));
    }

    [AvaloniaFact]
    public async Task Overdue_invoices_raise_a_notification_when_the_session_starts()
    {
        // The only seed is one invoice with status 1, issued 40 days ago; starting the session
        // alone must raise the toast.
        var (view, vm, _) = await SessionAsync(s => Seed(s, "invoices",
            new { number = "FAC-0100", status = 1, total = 300m, issueDate = DateTime.Today.AddDays(-40), customer = new { name = "Bistro" } }));
        await Until(() => view.Get<TextBlock>("ToastText").Text?.Contains("Facture FAC-0100 en attente de paiement") == true, "notification");
        // The same alert is kept as an unread notification whose deep link points at an invoice.
        Assert.Contains(NotificationPoller.Unread, n => n.DeepLink.StartsWith("invoice:"));
    }

    [AvaloniaFact]
    public async Task Export_zips_the_lists_as_csv_and_an_invoice_filter_preset_is_saved_and_restored()
    {
        // The customer name contains a comma, so the CSV must quote that field.
        var (view, vm, _) = await SessionAsync(s => Seed(s, "customers", new { name = "Café, Gagnon" }));
        view.Tap("Plus");
        view.Tap("⚙ Paramètres");
        view.Tap("⬇ Exporter");
        await Until(() => view.Get<TextBlock>("ToastText").Text?.StartsWith("✓ Export : ") == true, "export");
        // The toast reads "✓ Export : <path> (…)", and the part before " (" is the zip path.
        var zip = view.Get<TextBlock>("ToastText").Text!["✓ Export : ".Length..].Split(" (")[0];
        using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
        using (var reader = new StreamReader(archive.GetEntry("customers.csv")!.Open()))
            Assert.Contains("\"Café, Gagnon\"", reader.ReadToEnd());

        view.Tap("Factures");
        // The search is set on the view model directly instead of being typed.
        vm.InvoiceSearch = "gagnon";
        view.Tap("En retard");
        // Saving captures the current search and status filter together as one preset.
        view.Tap("☆ Enregistrer ce filtre");
        view.Tap("Toutes");
        vm.InvoiceSearch = "";
        // The preset caption joins the search and the status label, and pressing it restores both
        // after they were reset above.
        view.Tap("★ gagnon · En retard");
        Assert.Equal(("gagnon", 4), (vm.InvoiceSearch, vm.InvoiceStatusFilter));
    }

    [AvaloniaFact]
    public async Task Invoice_templates_are_seeded_and_one_fills_a_new_invoice()
    {
        var (view, vm, _) = await SessionAsync();
        view.Tap("Plus");
        view.Tap("📄 Modèles de factures");
        Assert.Contains("Main-d'œuvre et déplacement", view.Get<StackPanel>("TemplatesListPanel").Text());
        // Tap presses the first visible match, so the first listed template is used; its name
        // shows in the editor title and its first line in the first text box.
        view.Tap("Utiliser ce modèle");
        await Until(() => vm.CurrentScreen == "invoice-edit", "formulaire");
        Assert.Equal("Nouvelle facture — Consultation horaire", view.Get<TextBlock>("InvoiceEditTitle").Text);
        Assert.Equal("Consultation (heure)", view.Get<StackPanel>("InvLinesPanel").GetLogicalDescendantsOf<TextBox>()[0].Text);
    }
}
