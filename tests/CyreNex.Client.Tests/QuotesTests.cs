/*
 * Drives the quotes, recurring-invoice and subscription modules through a headless Avalonia shell
 * against the API stub, then checks each outcome both in the on-screen text and by reading data
 * back through TenantApiClient. Each test first calls OuvrirAsync, which opens the shell on a
 * module and seeds a customer with a random name, so list filters and Single lookups by customer
 * id only see that test's data. SoumissionOuverteAsync builds on that result by saving a quote
 * through the API and selecting it in the list before dialogs are exercised. Status strings,
 * button captions and amounts are compared literally, so wording or currency-format changes in the
 * views must be mirrored here.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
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

/// <summary>Soumissions, acceptation en ligne, facturation récurrente et abonnements ; chaque test a son propre client.</summary>
public class QuotesTests
{
    /// <summary>
    /// Built anew on each read from AppState.Current, so every call uses the session current at
    /// that moment rather than one captured earlier.
    /// </summary>
    private static TenantApiClient Api => new(AppState.Current);

    private static async Task<(ShellWindow Shell, Guid Client, string Nom)> OuvrirAsync(ModuleId module)
    {
        var shell = await ShellAsync(module);
        // The name is "Client " plus 8 hex digits; nom[7..] drops the 7-character prefix, so the
        // email local part is just those digits and is unique per test.
        var nom = "Client " + Guid.NewGuid().ToString("N")[..8];
        // Seed returns the new customer's id, which the tests later match against CustomerId; the
        // 15-day payment terms are what make the converted invoice fall due on today plus 15.
        return (shell, ApiStubHost.Seed(await StubAsync(), "customers", new { name = nom, email = $"{nom[7..]}@tremblay.ca", paymentTermsDays = 15 }), nom);
    }

    /// <summary>
    /// Falls back to an empty string when the status block has no text yet, so StartsWith checks
    /// polled inside Until don't fail on null.
    /// </summary>
    private static string Statut(QuotesView vue) => vue.FindControl<TextBlock>("StatusText")!.Text ?? "";

    /// <summary>Une soumission de 1 149,75 $ (1 000 $ + TPS/TVQ) enregistrée, puis ouverte dans la feuille.</summary>
    private static async Task<(QuotesView Vue, Quote Soumission)> SoumissionOuverteAsync(ShellWindow shell, Guid client, string nom)
    {
        // Saved through the API as Accepted with reference DP-7; the conversion test expects that
        // reference to reappear as the invoice's CustomerPo.
        var q = await Api.SaveQuoteAsync(new Quote { CustomerId = client, Status = QuoteStatus.Accepted, CustomerReference = "DP-7",
            Lines = [new InvoiceLine { Description = "Toiture", Quantity = 2, Price = 500m }] });
        shell.NavigateToModuleByKey("Quotes");
        var vue = Find<QuotesView>(shell);
        // Filtering by the unique customer name leaves exactly one row, so selecting index 0 picks
        // this quote.
        vue.FindControl<TextBox>("SearchBox")!.Text = nom;
        var liste = vue.FindControl<ListBox>("QuotesList")!;
        await Until(() => liste.ItemCount == 1);
        liste.SelectedIndex = 0;
        // The form title naming the quote's number shows the selection has finished loading into
        // the form.
        await Until(() => vue.FindControl<TextBlock>("FormTitle")!.Text == $"Soumission {q.Number}");
        return (vue, q);
    }

    /// <summary>
    /// Walks one quote through the view: validation, save as draft, status filters, PDF, sending
    /// and deletion, with each step checked against the API.
    /// </summary>
    [AvaloniaFact]
    public async Task Soumission_feuille_enregistrer_filtrer_pdf_envoyer_supprimer()
    {
        var (shell, client, nom) = await OuvrirAsync(ModuleId.Quotes);
        var vue = Find<QuotesView>(shell);
        // Saving before a customer is chosen must stop at the validation message; the later Single
        // lookup shows this attempt created no quote.
        Cliquer(vue, "💾 Enregistrer");
        Assert.Equal("Sélectionnez un client.", Statut(vue));
        await vue.FindControl<PartyPicker>("CustomerPicker")!.SelectByIdAsync(client);
        vue.FindControl<DocumentLinesEditor>("LinesEditor")!.SetLines([new InvoiceLine { Description = "Toiture", Quantity = 2, Price = 500m }]);
        // Two lines at 500 $ make 1 000 $; adding 50 $ GST and 99,75 $ QST gives 1 149,75 $,
        // compared in the current culture's currency format.
        Assert.Equal(1149.75m.ToString("C2"), vue.FindControl<TextBlock>("TotalText")!.Text);
        Cliquer(vue, "💾 Enregistrer");
        await Until(() => Statut(vue).StartsWith("Enregistrée : SOU-"));
        var q = (await Api.ListQuotesAsync()).Single(x => x.CustomerId == client);
        // A quote saved from the form starts as Draft, and the list response carries the
        // customer's name.
        Assert.Equal((1149.75m, QuoteStatus.Draft, nom), (q.Total, q.Status, q.Customer!.Name));

        var liste = vue.FindControl<ListBox>("QuotesList")!;
        vue.FindControl<TextBox>("SearchBox")!.Text = nom;
        await Until(() => liste.ItemCount == 1);
        // The draft disappears under the accepted filter and returns under drafts, so the filter
        // buttons work together with the search text.
        Cliquer(vue, "✓ Acceptées");
        await Until(() => liste.ItemCount == 0);
        Cliquer(vue, "📝 Brouillons");
        await Until(() => liste.ItemCount == 1);

        string? pdf = null;
        // Replacing PdfOpener captures the generated file path instead of opening a viewer, so the
        // file's contents can be read.
        vue.PdfOpener = p => pdf = p;
        Cliquer(vue, "📄 PDF");
        await Until(() => pdf is not null);
        Assert.Contains($"SOUMISSION {q.Number}", File.ReadAllText(pdf!));
        // Sending changes the stored status to Sent, which the draft filter would then hide.
        Cliquer(vue, "✉ Envoyer");
        await Until(() => Statut(vue).StartsWith("Envoyée à"));
        Assert.Equal(QuoteStatus.Sent, (await Api.GetQuoteAsync(q.Id))!.Status);

        // Showing all statuses brings the now-sent quote back before it is deleted.
        Cliquer(vue, "Toutes");
        await Until(() => liste.ItemCount == 1);
        Cliquer(vue, "🗑 Supprimer");
        // Deletion goes through a confirmation dialog, and its own Supprimer button performs it.
        Cliquer(await DialogueAsync(shell), "Supprimer");
        await Until(() => liste.ItemCount == 0);
        Assert.DoesNotContain(await Api.ListQuotesAsync(), x => x.Id == q.Id);
    }

    /// <summary>
    /// Opens the milestone dialog, converts the accepted quote into an invoice, and checks that a
    /// second conversion is refused without creating another invoice.
    /// </summary>
    [AvaloniaFact]
    public async Task Soumission_jalons_puis_conversion_en_facture_et_refus_de_la_reconvertir()
    {
        var (shell, client, nom) = await OuvrirAsync(ModuleId.Quotes);
        var (vue, q) = await SoumissionOuverteAsync(shell, client, nom);
        Cliquer(vue, "📅 Facturer par jalons");
        var plan = (PaymentPlanDialog)await DialogueAsync(shell);
        // The plan dialog is closed only after its form is visible, so the test knows it loaded.
        await Until(() => plan.FindControl<Border>("FormBorder")!.IsVisible);
        plan.Close();

        Cliquer(vue, "→ Convertir en facture");
        await Until(() => Statut(vue).StartsWith("Convertie en facture FAC-"));
        var f = (await Api.ListInvoicesAsync()).Single(i => i.CustomerId == client);
        // The invoice copies the quote's total, number and reference, and falls due today plus the
        // customer's 15-day terms seeded in OuvrirAsync.
        Assert.Equal((1149.75m, q.Number, "DP-7", DateTime.Today.AddDays(15)), (f.Total, f.QuoteNumber, f.CustomerPo, f.DueDate));
        Assert.Equal(QuoteStatus.ConvertedToInvoice, (await Api.GetQuoteAsync(q.Id))!.Status);

        Cliquer(vue, "→ Convertir en facture");
        // The second attempt must end with the already-converted message, and the Single check
        // confirms no extra invoice was added.
        await Until(() => Statut(vue).Contains("déjà convertie en facture"));
        Assert.Single(await Api.ListInvoicesAsync(), i => i.CustomerId == client);
    }

    /// <summary>
    /// Sends an online acceptance link after a range check and with a custom message, then cancels
    /// it.
    /// </summary>
    [AvaloniaFact]
    public async Task Acceptation_en_ligne_envoyer_puis_annuler_le_lien()
    {
        var (shell, client, nom) = await OuvrirAsync(ModuleId.Quotes);
        var (vue, q) = await SoumissionOuverteAsync(shell, client, nom);
        Cliquer(vue, "🔗 Acceptation en ligne");
        var d = await DialogueAsync(shell);
        // Before any send, the dialog reports that nothing has been sent.
        await Until(() => Affiche(d, "Aucun envoi"));
        var jours = Find<TextBox>(d, t => t.PlaceholderText == "Valable (jours)");
        // 91 is one past the allowed range of 1 to 90 days, so this click only shows the
        // validation message.
        jours.Text = "91";
        Cliquer(d, "✉ Envoyer le lien au client");
        Assert.True(Affiche(d, "valable de 1 à 90 jours"));
        jours.Text = "10";
        Find<TextBox>(d, t => t.PlaceholderText == "Message au client (facultatif)").Text = "Bonne lecture";
        Cliquer(d, "✉ Envoyer le lien au client");
        // After a 10-day send the dialog shows the link as unopened and its expiry, today plus 10,
        // in yyyy-MM-dd form.
        await Until(() => Affiche(d, "Envoyé, pas encore ouvert") && Affiche(d, "valable jusqu'au " + DateTime.Today.AddDays(10).ToString("yyyy-MM-dd")));
        // Sent emails are read as raw JSON and filtered by a relatedId equal to the quote id;
        // exactly one must exist, and its body must start with the client message.
        var courriels = (await Api.GetTenantAsync<List<JsonElement>>("sent-emails"))!.Where(c => c.TryGetProperty("relatedId", out var r) && r.GetString() == q.Id.ToString());
        Assert.StartsWith("Bonne lecture", Assert.Single(courriels).GetProperty("body").GetString());

        // The first click cancels the active link and marks its row as cancelled; clicking again
        // finds no active link.
        Cliquer(d, "Annuler le lien actif");
        await Until(() => Affiche(d, "— Annulé —"));
        Cliquer(d, "Annuler le lien actif");
        await Until(() => Affiche(d, "Aucun lien actif"));
    }

    /// <summary>
    /// Creates a recurring-invoice template after the required-name check, then edits it to change
    /// only the frequency.
    /// </summary>
    [AvaloniaFact]
    public async Task Facturation_recurrente_nouveau_modele_puis_modification()
    {
        var (shell, client, nom) = await OuvrirAsync(ModuleId.RecurringInvoices);
        var vue = Find<RecurringInvoicesView>(shell);
        Cliquer(vue, "+ Nouveau modèle");
        var d = await DialogueAsync(shell);
        Cliquer(d, "💾 Enregistrer");
        Assert.True(Affiche(d, "Le nom du modèle est requis."));
        Named<TextBox>(d, "NameBox").Text = "Entretien " + nom;
        await Find<PartyPicker>(d).SelectByIdAsync(client);
        Find<TextBox>(d, t => t.PlaceholderText == "Description *").Text = "Entretien mensuel";
        // The price box is found by its 0,00 placeholder and takes a comma decimal; the subtotal
        // text confirms it was read as 99,50 $.
        Find<TextBox>(d, t => t.PlaceholderText == "0,00").Text = "99,50";
        await Until(() => Affiche(d, "Sous-total avant taxes : 99,50 $"));
        Cliquer(d, "💾 Enregistrer");
        var liste = Named<ListBox>(vue, "TemplatesList");
        // Re-reads the list on each call, so every check sees the list's current item rather than
        // one captured earlier.
        RecurringInvoiceTemplate Mien() => liste.Items.OfType<RecurringInvoiceTemplate>().Single(t => t.CustomerId == client);
        await Until(() => liste.Items.OfType<RecurringInvoiceTemplate>().Any(t => t.CustomerId == client));
        // A new template is expected to be monthly, with the entered price as the single line's
        // UnitPrice.
        Assert.Equal((RecurringFrequency.Monthly, 99.50m), (Mien().Frequency, Mien().Lines.Single().UnitPrice));

        liste.SelectedItem = Mien();
        Cliquer(vue, "✎ Modifier");
        d = await DialogueAsync(shell);
        // The frequency combo has no name, so it is found as the ComboBox offering a Trimestriel
        // item.
        var frequence = Find<ComboBox>(d, c => c.Items.OfType<ComboBoxItem>().Any(i => i.Content as string == "Trimestriel"));
        frequence.SelectedItem = frequence.Items.OfType<ComboBoxItem>().Single(i => i.Content as string == "Trimestriel");
        Cliquer(d, "💾 Enregistrer");
        // Waits until the list shows Quarterly, then checks that the name survived the edit.
        await Until(() => Mien().Frequency == RecurringFrequency.Quarterly);
        Assert.Equal("Entretien " + nom, Mien().Name);
    }

    /// <summary>
    /// Seeds a subscription with a scheduled invoice, a manual invoice and a sent email, checks the
    /// invoices dialog, then tries cancelling before and after the start date.
    /// </summary>
    [AvaloniaFact]
    public async Task Abonnement_factures_pdf_et_annulation_refusee_avant_le_debut()
    {
        var (shell, client, nom) = await OuvrirAsync(ModuleId.SubscriptionBilling);
        var url = await StubAsync();
        // 49,50 $ a month on a 3-month cycle starting 2025-01-01, so the first period ends
        // 2025-03-31 and the next billing falls on 2025-04-01.
        var sub = ApiStubHost.Seed(url, "subscriptions", new { name = "Plan " + nom, customerId = client, customer = new { name = nom },
            monthlyPrice = 49.5m, billingCycleMonths = 3, startDate = new DateTime(2025, 1, 1), nextBillingDate = new DateTime(2025, 4, 1) });
        // One cycle is 3 × 49,50 $ = 148,50 $, or 170,74 $ with taxes, fully paid; its id links
        // the email seeded below.
        var auto = ApiStubHost.Seed(url, "invoices", new { number = "FAC-A-" + nom[7..], subscriptionId = sub, customerId = client, total = 170.74m, amountPaid = 170.74m, status = 3, issueDate = new DateTime(2025, 1, 1) });
        // A 20 $ manual invoice issued 2025-02-01 and left unpaid; the dialog is expected to end
        // its period three months later, on 2025-04-30.
        ApiStubHost.Seed(url, "invoices", new { number = "FAC-M-" + nom[7..], subscriptionId = sub, customerId = client, total = 20m, status = 1, issueDate = new DateTime(2025, 2, 1), subscriptionKind = "Manual" });
        // Only the scheduled invoice has a sent email, so only that row carries EmailSentAtUtc.
        ApiStubHost.Seed(url, "sent-emails", new { to = $"{nom[7..]}@tremblay.ca", subject = "Facture", relatedId = auto, sentAtUtc = new DateTime(2025, 1, 2, 12, 0, 0, DateTimeKind.Utc) });
        shell.NavigateToModuleByKey("SubscriptionBilling");
        var vue = Find<SubscriptionsView>(shell);
        var liste = Named<ListBox>(vue, "SubscriptionsList");
        await Until(() => liste.Items.OfType<SubscriptionRow>().Any(r => r.Subscription.Id == sub));
        liste.SelectedItem = liste.Items.OfType<SubscriptionRow>().Single(r => r.Subscription.Id == sub);
        Cliquer(vue, "🗂 Factures");
        var d = (SubscriptionInvoicesDialog)await DialogueAsync(shell);
        // Rows are read only after LoadedTask completes, so the assertion sees the loaded list and
        // not an empty one.
        await d.LoadedTask;
        // The manual invoice is expected first and the scheduled one second, with period ends and
        // email time traced from the seeds above.
        Assert.Equal([(SubscriptionInvoiceKind.Manual, new DateTime(2025, 4, 30), (DateTime?)null), (SubscriptionInvoiceKind.Scheduled, new DateTime(2025, 3, 31), new DateTime(2025, 1, 2, 12, 0, 0))],
            d.Rows.Select(r => (r.Kind, r.PeriodEnd, r.EmailSentAtUtc)));
        // Billed is 170,74 + 20 = 190,74 $; collected counts only the paid scheduled invoice,
        // 170,74 $.
        Assert.True(Affiche(d, "2 factures · facturé 190,74 $ · encaissé 170,74 $"));
        string? pdf = null;
        d.PdfOpener = p => pdf = p;
        // Rows[1] is the scheduled invoice, and the file written for it must begin with the PDF
        // header.
        await d.OpenPdfAsync(d.Rows[1]);
        Assert.StartsWith("%PDF", File.ReadAllText(pdf!));
        d.Close();

        // Each attempt opens a fresh cancel dialog from the view, sets the end date and reason,
        // then confirms.
        async Task AnnulerAsync(DateTime fin)
        {
            Cliquer(vue, "Annuler l'abonnement");
            var c = (CancelSubscriptionDialog)await DialogueAsync(shell);
            c.EndPicker.SelectedDate = fin;
            c.ReasonBox.Text = "Déménagement";
            Click(c.ConfirmButton);
        }
        // An end date one day before the 2025-01-01 start is refused with a message naming that
        // start date.
        await AnnulerAsync(new DateTime(2024, 12, 31));
        await Until(() => Affiche(vue, "ne peut pas précéder le début de l'abonnement (2025-01-01)"));
        await AnnulerAsync(new DateTime(2025, 6, 30));
        await Until(() => Affiche(vue, "fin du service le 2025-06-30"));
        // The accepted cancellation stores the status, end date and reason, and clears
        // NextBillingDate.
        var s = (await Api.ListSubscriptionsAsync()).Single(x => x.Id == sub);
        Assert.Equal((SubscriptionStatus.Cancelled, new DateTime(2025, 6, 30), "Déménagement", (DateTime?)null), (s.Status, s.EndDate, s.CancellationReason, s.NextBillingDate));
    }
}
