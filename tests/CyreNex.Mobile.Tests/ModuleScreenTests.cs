/*
 * Walks through the module screens against the in-process API stub. Each test seeds stub resources
 * under their route names, enables the matching modules, opens the screen from the "Plus" menu and
 * polls the panel text. Actions such as confirming, cancelling, closing or publishing are checked
 * through the status text they leave in the same panel. The restaurant order is posted to the
 * stub's HTTP route with a plain HttpClient, and the white-label test writes a theme file into the
 * app data folder before the session starts.
 */
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CyreNex.ApiStub;
using Xunit;
using static CyreNex.Mobile.Tests.MobileHarness;

namespace CyreNex.Mobile.Tests;

/// <summary>The vertical screens, Forgeron, the audit log, the site blog and the white-label theme.</summary>
public class ModuleScreenTests
{
    [AvaloniaFact]
    public async Task Vertical_screens_list_their_records_and_run_their_actions()
    {
        var (view, vm, _) = await SessionAsync(s =>
        {
            // Each seed goes to the route key its screen reads, and the module names passed after
            // the lambda turn those screens on.
            Seed(s, "booking/inbox", new { code = "R-17", customerName = "M. Côté", startUtc = DateTime.UtcNow, status = "En attente", amount = 60m });
            Seed(s, "salon/appointments", new { customerName = "Léa", serviceName = "Coupe", startUtc = DateTime.UtcNow, status = "Confirmed", price = 45m });
            Seed(s, "ccq/trades", new { name = "Charpentier-menuisier" });
            Seed(s, "real-estate/properties", new { address = "12 rue Principale", city = "Lévis", units = 6, monthlyRent = 5400m });
            Seed(s, "daycare/children", new { fullName = "Emma Roy", birthDate = new DateTime(2022, 3, 1), parentName = "Julie Roy" });
            Seed(s, "medical/patients", new { fullName = "Paul Fortin", insurer = "RAMQ" });
        }, "Booking", "Salon", "ConstructionCcq", "RealEstate", "Daycare", "Medical");

        view.Tap("Plus"); view.Tap("📆 Réservations");
        await Until(() => view.Get<StackPanel>("BookingPanel").Text().Contains("R-17 — M. Côté"), "réservations");
        // Confirming the pending booking changes its status text to Confirmée.
        view.Tap("✓ Confirmer");
        await Until(() => view.Get<StackPanel>("BookingPanel").Text().Contains("Confirmée"), "confirmée");

        view.Tap("Plus"); view.Tap("💇 Salon de coiffure");
        await Until(() => view.Get<StackPanel>("SalonPanel").Text().Contains("Coupe"), "salon");
        view.Tap("✕ Annuler");
        // Cancelling asks first; only the confirmation button sends the change, after which the
        // raw status Cancelled is shown.
        view.Get<Button>("ConfirmYesBtn").Press();
        await Until(() => view.Get<StackPanel>("SalonPanel").Text().Contains("Cancelled"), "annulé");

        view.Tap("Plus"); view.Tap("🏗 Construction CCQ");
        // The entry form is not used until its trade picker holds the one seeded trade.
        await Until(() => view.Get<StackPanel>("CcqPanel").GetLogicalDescendantsOf<ComboBox>().FirstOrDefault()?.ItemCount == 1, "métiers");
        var form = view.Get<StackPanel>("CcqPanel");
        // The trade is picked by index because the picker holds only that one trade.
        form.GetLogicalDescendantsOf<ComboBox>()[0].SelectedIndex = 0;
        form.GetLogicalDescendantsOf<TextBox>()[0].Text = "40";
        form.GetLogicalDescendantsOf<TextBox>()[1].Text = "38.50";
        view.Tap("+ Ajouter l'entrée");
        // The new line names the trade and its week, and the counter shows one entry.
        await Until(() => view.Get<StackPanel>("CcqPanel").Text().Contains("Charpentier-menuisier — semaine du"), "entrée");
        Assert.Contains("1 entrée(s)", view.Get<StackPanel>("CcqPanel").Text());

        view.Tap("Plus"); view.Tap("🏠 Immobilier");
        await Until(() => view.Get<StackPanel>("RealEstatePanel").Text().Contains("12 rue Principale"), "immobilier");
        view.Tap("Plus"); view.Tap("👶 Garderie");
        await Until(() => view.Get<StackPanel>("DaycarePanel").Text().Contains("Parent : Julie Roy"), "garderie");
        view.Tap("Plus"); view.Tap("🏥 Clinique médicale");
        await Until(() => view.Get<StackPanel>("MedicalPanel").Text().Contains("Assureur : RAMQ"), "clinique");
    }

    [AvaloniaFact]
    public async Task Restaurant_screen_names_the_tables_and_orders_that_the_restaurant_routes_keep()
    {
        var (view, _, stub) = await SessionAsync(null, "Restaurant");
        // The table is seeded directly with status Available.
        var table = Seed(stub, "restaurant/tables", new { code = "T4", capacity = 4, status = "Available" });
        // The order goes through the stub's own POST route instead of being seeded, and the screen
        // then shows the table as Ordering rather than Available.
        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"{stub}/api/tenant/restaurant/orders", new
        {
            tableId = table, tableLabel = "T4", items = new[] { new { lineNumber = 1, description = "Table d'hôte", quantity = 1m, unitPrice = 40m } }
        })).EnsureSuccessStatusCode();

        view.Tap("Plus"); view.Tap("🍽 Restaurant");
        var panel = view.Get<StackPanel>("RestaurantPanel");
        // One line of 40 is shown as 45,99: 40 plus 5 % (2,00) and 9,975 % (3,99) in taxes.
        await Until(() => panel.Text().Contains("T4 — 45,99"), "commande");
        // The summary line and the table line form one text, separated by a newline.
        Assert.Contains("1 table(s) · 4 place(s)\nT4 (Ordering)", panel.Text());
    }

    [AvaloniaFact]
    public async Task Closing_a_restaurant_order_lists_its_paid_invoice()
    {
        // The order is seeded as Open with one line of 82.50.
        var (view, _, _) = await SessionAsync(s => Seed(s, "restaurant/orders", new
        {
            tableName = "T4", status = "Open", openedAt = DateTime.UtcNow, items = new[] { new { lineNumber = 1, description = "Table d'hôte", quantity = 1m, unitPrice = 82.5m } }
        }), "Restaurant");
        view.Tap("Plus"); view.Tap("🍽 Restaurant");
        await Until(() => view.Get<StackPanel>("RestaurantPanel").Text().Contains("T4 — "), "restaurant");
        // Closing turns the order to Closed and, as the next step checks, produces an invoice
        // numbered FR-000001 in the invoice list.
        view.Tap("💳 Fermer");
        await Until(() => view.Get<StackPanel>("RestaurantPanel").Text().Contains("Closed"), "fermée");

        view.Tap("Factures");
        await Until(() => view.Get<StackPanel>("InvoicesList").Text().Contains("FR-000001"), "facture du restaurant");
    }

    [AvaloniaFact]
    public async Task Forgeron_answers_from_the_question_and_the_audit_log_lists_the_session()
    {
        // The one seeded customer gives the count that the assistant's answer must state.
        var (view, vm, _) = await SessionAsync(s => Seed(s, "customers", new { name = "Bistro" }), "ForgeronIa", "AuditTrail");
        view.Tap("Plus"); view.Tap("🔨 Forgeron IA");
        view.Get<TextBox>("ForgeronChatInput").Text = "Combien de clients ?";
        view.Get<Button>("ForgeronSendBtn").Press();
        await Until(() => view.Get<StackPanel>("ForgeronChatPanel").Text().Contains("Votre carnet compte 1 client(s)."), "réponse");
        view.Tap("Nouvelle conversation");
        // Starting a new conversation removes every child from the chat panel.
        await Until(() => view.Get<StackPanel>("ForgeronChatPanel").Children.Count == 0, "vidée");

        view.Tap("Plus"); view.Tap("📜 Piste de vérification");
        // The session start itself leaves a modules_loaded entry in the audit log.
        await Until(() => view.Get<StackPanel>("AuditLogPanel").Text().Contains("modules_loaded"), "audit");
    }

    [AvaloniaFact]
    public async Task Blog_posts_are_edited_helped_by_the_AI_stand_in_and_published()
    {
        // The post is seeded with status 1, which the list shows as Brouillon.
        var (view, vm, stub) = await SessionAsync(s => Seed(s, "cms/posts", new
        {
            slug = "taxes-2026", titleFr = "Taxes", titleEn = "Taxes", excerptFr = "", excerptEn = "", contentFr = "", contentEn = "",
            categoryFr = "Fiscalité", categoryEn = "Tax", author = "Équipe", emoji = "🧾", status = 1
        }));
        view.Tap("Plus"); view.Tap("📝 Blogue du site");
        await Until(() => view.Get<StackPanel>("CmsPostsPanel").Text().Contains("Brouillon"), "articles");
        // The only post's edit button fills the editor used below.
        view.Tap("✏ Modifier");
        view.Get<TextBox>("CmsTitleBox").Text = "Les taxes en 2026";
        view.Tap("Enregistrer l'article");
        await Until(() => view.Get<StackPanel>("CmsPostsPanel").Text().Contains("🧾 Les taxes en 2026"), "enregistré");

        view.Get<TextBox>("CmsAiInput").Text = "un article sur la TVQ";
        view.Tap("Envoyer");
        // The helper's reply proposes a title built from the request, with its first letter
        // capitalised.
        await Until(() => view.Get<TextBlock>("CmsAiReplyText").Text!.StartsWith("Proposition de titre : « Un article sur la TVQ »"), "aide IA");

        view.Tap("🚀 Publier");
        // Publishing changes the listed status to Publié.
        await Until(() => view.Get<StackPanel>("CmsPostsPanel").Text().Contains("Publié"), "publié");
    }

    [AvaloniaFact]
    public async Task White_label_theme_names_the_header()
    {
        // Resets the theme so the file written next is the one loaded at session start; the
        // finally block resets it again so later tests see no theme.
        CyreNex.Mobile.Services.WhiteLabelTheme.Reset();
        File.WriteAllText(Path.Combine(DataDir, "cyrenex-theme.json"), "{\"CompanyName\":\"Garage Pelletier\",\"PrimaryColor\":\"#224466\"}");
        try
        {
            var (view, _, _) = await SessionAsync();
            // The header joins the theme's company name and the tenant name from Response().
            Assert.Equal("Garage Pelletier · Atelier Test", view.Get<TextBlock>("HeaderTitle").Text);
        }
        finally { CyreNex.Mobile.Services.WhiteLabelTheme.Reset(); }
    }
}
