/*
 * Headless UI tests of the EFT payments, online payments and Peppol invoice views, mixing clicks
 * in those views with direct HTTP calls to the tenant API under three admin tokens. The static
 * constructor signs those tokens in before any call, and Api sends a bearer-token request,
 * returning JSON or the text body wrapped as a JSON string. FournisseurPayable seeds a vendor and
 * an approved bill, proposes bank details as one admin, approves them as the other two, then
 * writes EFT settings, so a test starts from a payable vendor. Generer selects that vendor's item,
 * builds a file and returns the label its batch row shows. Unique suffixes keep each test's
 * vendors and invoices apart.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Paiements;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

/// <summary>EFT (CPA-005) files and vendor bank details, online payment links, Peppol invoices; each test has its own vendor, customer and invoice.</summary>
public class PaymentsTests
{
    /// <summary>
    /// One client is shared by every call. Routes are absolute, so it needs no base address.
    /// </summary>
    private static readonly HttpClient Http = new();

    /// <summary>
    /// A list row is a WrapPanel, found through any TextBlock in it containing the given text.
    /// </summary>
    private static WrapPanel Ligne(Control root, string texte) => Find<WrapPanel>(root, w => w.Children.OfType<TextBlock>().Any(t => t.Text!.Contains(texte)));
    /// <summary>
    /// Returns null when no checkbox matches, which lets a test assert that a bill is no longer
    /// offered.
    /// </summary>
    private static CheckBox? Case(Control root, string texte) => root.GetLogicalDescendants().OfType<CheckBox>().FirstOrDefault(c => (c.Content as string)!.Contains(texte));
    private static void Choisir(ComboBox c, string debut) => c.SelectedItem = c.Items.Cast<string>().First(i => i.StartsWith(debut));
    /// <summary>
    /// Appends six hex characters from a new GUID, for example "Aqueduc 3fa85f". FournisseurPayable
    /// takes those six back with nom[^6..] as the bill number.
    /// </summary>
    private static string Unique(string nom) => $"{nom} {Guid.NewGuid().ToString("N")[..6]}";

    /// <summary>The users behind the tokens, signed in before any test calls the stand-in under them.</summary>
    static PaymentsTests()
    {
        FinanceRoutes.SignIn("jeton-essai", "essai@cyrenex.test", "Admin");
        FinanceRoutes.SignIn("jeton-autre", "autre@cyrenex.test", "Admin");
        FinanceRoutes.SignIn("jeton-trois", "trois@cyrenex.test", "Admin");
    }

    private static async Task<T> Ouvrir<T>(ModuleId module) where T : Control => Find<T>(await ShellAsync(module));

    /// <summary>A call of the stand-in under another user's token.</summary>
    private static async Task<JsonElement> Api(string jeton, HttpMethod methode, string route, object? corps = null)
    {
        // The body is JSON-encoded only when one is given; GET and approve calls send none.
        using var req = new HttpRequestMessage(methode, $"{await StubAsync()}/api/tenant/{route}") { Content = corps is null ? null : JsonContent.Create(corps) };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jeton);
        using var r = await Http.SendAsync(req);
        // On a failed status, the response text becomes the assertion message.
        Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());
        // Non-JSON bodies, such as a CPA-005 file or UBL XML, are wrapped as a JSON string, so
        // callers read them back with GetString.
        return r.Content.Headers.ContentType?.MediaType == "application/json" ? await r.Content.ReadFromJsonAsync<JsonElement>() : JsonSerializer.SerializeToElement(await r.Content.ReadAsStringAsync());
    }

    private static Task<JsonElement> Get(string route) => Api("jeton-essai", HttpMethod.Get, route);

    /// <summary>A vendor with an approved bill; its bank details entered by one admin and approved by two others.</summary>
    private static async Task<(Guid Facture, string Nom)> FournisseurPayable(decimal montant)
    {
        var url = await StubAsync();
        var nom = Unique("Aqueduc");
        var v = ApiStubHost.Seed(url, "vendors", new { name = nom });
        var f = ApiStubHost.Seed(url, "vendor-bills", new { vendorId = v, number = nom[^6..], status = "Approved", total = montant, dueDate = DateTime.Today });
        // Proposed under jeton-autre, so the two approvals under jeton-essai and jeton-trois both
        // come from other admins and reach the required two.
        var id = (await Api("jeton-autre", HttpMethod.Post, $"vendor-bank/{v}", new { institutionId = "003", transitNumber = "12345", accountNumber = "7654321" })).GetProperty("id");
        await Api("jeton-essai", HttpMethod.Post, $"vendor-bank/{id}/approve");
        await Api("jeton-trois", HttpMethod.Post, $"vendor-bank/{id}/approve");
        // These settings are what the settings test later expects to find loaded in its form
        // (originator ID CYRENEX01).
        await Api("jeton-essai", HttpMethod.Put, "eft/settings", new
        {
            originatorId = "CYRENEX01", destinationDataCentre = "00310", originatorDataCentre = "12345", shortName = "CYRENEX",
            longName = "Entreprise d'essai", returnInstitutionId = "000312345", returnAccountNumber = "1234567", currency = "CAD",
        });
        return (f, nom);
    }

    private static async Task<string> Generer(EftPaymentsView vue, string nom)
    {
        Click(Bouton(vue, "Afficher les éléments à payer"));
        // The checkbox is only enabled once the vendor has approved bank details.
        await Until(() => Case(vue, nom) is { IsEnabled: true });
        Case(vue, nom)!.IsChecked = true;
        Click(Bouton(vue, "Générer le fichier"));
        await Until(() => Affiche(vue, " généré : 1 paiement(s)"));
        // The batch number is taken from the "Fichier n° …" text and reshaped into the list's row
        // label, so "Fichier n° 42 …" gives "N° 42 —".
        var lot = "N° " + Regex.Match(Find<TextBlock>(vue, t => t.Text?.StartsWith("Fichier n° ") == true).Text!, @"n° (\d+)").Groups[1].Value + " —";
        await Until(() => Affiche(vue, lot));
        return lot;
    }

    [AvaloniaFact]
    public async Task Eft_bank_details_entered_in_the_view_are_refused_to_their_author_and_unblock_the_vendor_after_two_other_admins()
    {
        var nom = Unique("Aqueduc");
        var v = ApiStubHost.Seed(await StubAsync(), "vendors", new { name = nom });
        ApiStubHost.Seed(await StubAsync(), "vendor-bills", new { vendorId = v, number = "EB-1", status = 2, total = 250m, dueDate = DateTime.Today });
        var vue = await Ouvrir<EftPaymentsView>(ModuleId.EftPayments);
        Click(Bouton(vue, "Afficher les éléments à payer"));
        // Without approved bank details, the vendor's item is listed disabled and its text gives
        // the reason.
        await Until(() => Case(vue, nom) is { IsEnabled: false } c && ((string)c.Content!).Contains("Aucune coordonnée bancaire approuvée"));

        // Width is the only way this combo is told apart, so changing its layout width breaks the
        // lookup.
        var fournisseurs = Find<ComboBox>(vue, c => c.Width == 300);
        await Until(() => fournisseurs.Items.Contains(nom));
        fournisseurs.SelectedItem = nom;
        (Champ(vue, "Institution (3 chiffres) *").Text, Champ(vue, "Transit (5 chiffres) *").Text, Champ(vue, "Compte *").Text) = ("003", "12345", "7654321");
        Click(Bouton(vue, "Proposer ces coordonnées"));
        // Only the last four digits of 7654321 are shown, and no approvals are counted yet.
        await Until(() => Affiche(vue, $"{nom} — compte se terminant par 4321 — proposé par essai@cyrenex.test — approbations : 0/2"));

        // The view acts as the admin who entered the details, so its own approval must be refused.
        Click(Bouton(Ligne(vue, nom), "Approuver"));
        await Until(() => Affiche(vue, "La personne qui a saisi les nouvelles coordonnées ne peut pas les approuver."));
        // The pending change's id is read from the alerts list, so the two other admins can
        // approve it through the API.
        var id = (await Get("vendor-bank/alerts")).EnumerateArray().Single(a => a.GetProperty("vendor").GetString() == nom).GetProperty("id");
        await Api("jeton-autre", HttpMethod.Post, $"vendor-bank/{id}/approve");
        await Api("jeton-trois", HttpMethod.Post, $"vendor-bank/{id}/approve");

        Click(Bouton(vue, "Afficher les éléments à payer"));
        await Until(() => Case(vue, nom) is { IsEnabled: true });
    }

    [AvaloniaFact]
    public async Task Eft_settings_candidates_generate_a_valid_cpa005_file_and_the_confirmed_sending_pays_the_bill()
    {
        var (facture, nom) = await FournisseurPayable(1234.56m);
        var vue = await Ouvrir<EftPaymentsView>(ModuleId.EftPayments);
        // Waits until the settings written by FournisseurPayable are loaded into the form, so the
        // edit below is not overwritten by a late load.
        await Until(() => Champ(vue, "ID d'expéditeur (10 car. max.) *").Text == "CYRENEX01");
        Champ(vue, "Nom long *").Text = "Entreprise d'essai inc";
        Click(Bouton(vue, "Enregistrer les paramètres"));
        await Until(() => Affiche(vue, "Paramètres enregistrés."));

        var lot = await Generer(vue, nom);
        // The row shows a funds date of the day after today, which the view defaults to when none
        // is entered.
        Assert.True(Affiche(Ligne(vue, lot), $"Fournisseurs — 1 paiement(s) — {PaiementsFmt.Argent(1234.56m)} — fonds le {DateTime.Today.AddDays(1):yyyy-MM-dd} — Généré"));
        // The trailing space in the prefix keeps batch 4 from matching the label "N° 42 —".
        var id = (await Get("eft/batches")).EnumerateArray().First(b => lot.StartsWith($"N° {b.GetProperty("fileCreationNumber")} ")).GetProperty("id");
        var fichier = (await Get($"eft/batches/{id}/file")).GetString()!;
        // ValiderFichier returns the problems it finds, so an empty result means the file passes
        // its CPA-005 checks.
        Assert.Empty(Cpa005.ValiderFichier(fichier));
        Assert.Contains(nom.ToUpperInvariant(), fichier);
        Assert.Contains("ENTREPRISE D'ESSAI INC", fichier);

        Click(Bouton(Ligne(vue, lot), "Confirmer l'envoi à la banque"));
        await Until(() => Affiche(vue, "Envoi confirmé : les factures fournisseurs sont payées"));
        await Until(() => vue.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text?.Contains(lot) == true && t.Text.Contains("Envoyé à la banque")));
        var f = await Get($"vendor-bills/{facture}");
        // The bill's amountPaid must equal its full amount, along with the status asserted here.
        Assert.Equal((3, 1234.56m), (f.GetProperty("status").GetInt32(), f.GetProperty("amountPaid").GetDecimal()));
    }

    [AvaloniaFact]
    public async Task Eft_funds_date_outside_the_window_is_refused_and_a_cancelled_file_gives_its_bill_back()
    {
        var (_, nom) = await FournisseurPayable(80m);
        var vue = await Ouvrir<EftPaymentsView>(ModuleId.EftPayments);
        var fonds = Champ(vue, "Date des fonds AAAA-MM-JJ");
        // Fifteen days ahead is one day past the 14-day limit the expected message names.
        fonds.Text = DateTime.Today.AddDays(15).ToString("yyyy-MM-dd");
        Click(Bouton(vue, "Afficher les éléments à payer"));
        await Until(() => Case(vue, nom) is { IsEnabled: true });
        Case(vue, nom)!.IsChecked = true;
        var genre = Find<ComboBox>(vue, c => c.Width == 220);
        // The validation message must appear while the second entry of this combo is selected.
        // Generation is then tried with the first entry, and it fails with the same rule.
        genre.SelectedIndex = 1;
        Click(Bouton(vue, "Valider la sélection"));
        await Until(() => Affiche(vue, "• Paiement 1 : date d'échéance au-delà de 14 jours après la création du fichier (rejet par la norme)."));
        genre.SelectedIndex = 0;
        Click(Bouton(vue, "Générer le fichier"));
        await Until(() => Affiche(vue, "Erreur : Paiement 1 : date d'échéance au-delà de 14 jours"));

        // 31 days back breaks the other bound: more than 30 days before the file's creation.
        fonds.Text = DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd");
        Click(Bouton(vue, "Valider la sélection"));
        await Until(() => Affiche(vue, "date d'échéance plus de 30 jours avant la création du fichier"));

        // Exactly 14 days ahead is accepted, so generation goes through.
        fonds.Text = DateTime.Today.AddDays(14).ToString("yyyy-MM-dd");
        var lot = await Generer(vue, nom);
        // Once included in a generated file, the bill is no longer offered for payment.
        Assert.Null(Case(vue, nom));
        Champ(vue, "Motif d'annulation / de refus").Text = "Mauvais compte";
        // Cancelling uses the reason typed in the shared reason field, and the bill becomes
        // payable again.
        Click(Bouton(Ligne(vue, lot), "Annuler le fichier"));
        await Until(() => Affiche(vue, "Annulé (Mauvais compte)"));
        Click(Bouton(vue, "Afficher les éléments à payer"));
        await Until(() => Case(vue, nom) is { IsEnabled: true });
    }

    [AvaloniaFact]
    public async Task Online_payment_link_is_recorded_unpaid_until_the_provider_reports_it_paid()
    {
        var url = await StubAsync();
        var client = ApiStubHost.Seed(url, "customers", new { name = "Client paiement" });
        var numero = Unique("OP");
        // Total 114.98 is 100 before tax plus 5 and 9.98 of taxes, the split the recorded payment
        // must reproduce.
        var facture = ApiStubHost.Seed(url, "invoices", new { customerId = client, number = numero, status = 1, total = 114.98m, gstAmount = 5m, qstAmount = 9.98m, amountPaid = 0m });
        var vue = await Ouvrir<OnlinePaymentsView>(ModuleId.OnlinePayments);
        var factures = Find<ComboBox>(vue, c => c.Width == 460);
        await Until(() => factures.Items.Cast<string>().Any(i => i.StartsWith(numero)));
        Choisir(factures, numero);
        Choisir(Find<ComboBox>(vue, c => c.Width == 280), "Virement Interac");
        Click(Bouton(vue, "Créer le lien de paiement"));
        var ligne = $"facture {numero} — Virement Interac — 114,98 $ CAD — ";
        await Until(() => Affiche(vue, ligne + "Demandé (essai)"));
        Assert.True(Affiche(vue, "Lien créé pour 114,98 $ CAD (mode essai : aucun argent réel)"));
        // The only read-only TextBox holds the payment link, served from the API's base address.
        Assert.StartsWith(url + "/paiement/essai_", Find<TextBox>(vue, t => t.IsReadOnly).Text);
        // Creating a link records a request but pays nothing.
        Assert.Equal(0m, (await Get($"invoices/{facture}")).GetProperty("amountPaid").GetDecimal());

        var demande = (await Get("online-payments/requests")).EnumerateArray().Single(d => d.GetProperty("invoiceId").GetString() == facture.ToString());
        // Marks the request paid on the API host, as the payment provider would.
        ApiStubHost.MarkOnlinePaymentPaid(url, demande.GetProperty("id").GetGuid());
        Click(Bouton(vue, "Actualiser"));
        await Until(() => Affiche(vue, ligne + "Payé le"));
        // A paid invoice leaves the list of invoices a link can be created for.
        Assert.DoesNotContain(factures.Items.Cast<string>(), i => i.StartsWith(numero));
        var paiement = (await Get($"invoices/{facture}/payments")).EnumerateArray().Single();
        Assert.Equal((5m, 9.98m, 100m), (paiement.GetProperty("tps").GetDecimal(), paiement.GetProperty("tvq").GetDecimal(), paiement.GetProperty("horsTaxes").GetDecimal()));
    }

    [AvaloniaFact]
    public async Task Peppol_invoice_without_a_customer_endpoint_fails_validation_then_validates_and_exports_ubl()
    {
        var url = await StubAsync();
        var client = ApiStubHost.Seed(url, "customers", new { name = "Client Peppol" });
        var numero = Unique("PP");
        var facture = ApiStubHost.Seed(url, "invoices", new
        {
            customerId = client, number = numero, status = 1, issueDate = DateTime.Today, subtotal = 100m, taxTotal = 14.98m, total = 114.98m,
            lines = new[] { new { description = "Service conseil", quantity = 1m, price = 100m, lineSubtotal = 100m } },
        });
        var vue = await Ouvrir<PeppolInvoiceView>(ModuleId.PeppolInvoice);
        (Champ(vue, "Schéma (4 chiffres)").Text, Champ(vue, "Mon identifiant Peppol").Text) = ("0192", "987654321");
        Click(Bouton(vue, "Enregistrer"));
        await Until(() => Affiche(vue, "Adresse enregistrée."));
        var factures = Find<ComboBox>(vue, c => c.Width == 420);
        await Until(() => factures.Items.Cast<string>().Any(i => i.StartsWith(numero)));
        Choisir(factures, numero);
        Champ(vue, "Référence de l'acheteur").Text = "BC-77";
        Click(Bouton(vue, "Valider"));
        // Validation names the missing customer endpoint, and the invoice is reported as failing
        // structural validation.
        await Until(() => Affiche(vue, "Erreur PEPPOL-EN16931-R010 : Adresse Peppol du client manquante."));
        Assert.True(Affiche(vue, "La facture ne passe pas la validation structurelle"));

        (Champ(vue, "Schéma client").Text, Champ(vue, "Identifiant Peppol du client").Text) = ("0192", "123456785");
        Click(Bouton(vue, "Enregistrer l'adresse du client"));
        await Until(() => Affiche(vue, "Adresse du client enregistrée."));
        Click(Bouton(vue, "Valider"));
        await Until(() => Affiche(vue, "Validation structurelle réussie."));

        // The buyer reference is passed in the query string, and the exported UBL must carry it
        // along with the number, the customer endpoint and the payable amount.
        var xml = (await Get($"peppol/invoices/{facture}/xml?buyerReference=BC-77")).GetString()!;
        foreach (var attendu in new[] { $"<cbc:ID>{numero}</cbc:ID>", "<cbc:BuyerReference>BC-77</cbc:BuyerReference>", "<cbc:EndpointID schemeID=\"0192\">123456785</cbc:EndpointID>", "<cbc:PayableAmount currencyID=\"CAD\">114.98</cbc:PayableAmount>" })
            Assert.Contains(attendu, xml);
    }
}
