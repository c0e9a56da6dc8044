/*
 * Shows revenue recognition contracts and lets the user create, cancel and recognize them through
 * the tenant API. The constructor builds a creation form, three action buttons and two panels,
 * then starts the first load. ChargerAsync fills the report panel and the contract list from two
 * GET calls. Create, cancel and run each post a request, write the outcome to the status line,
 * then call ChargerAsync so both panels show the server's new state. Every failure is caught
 * locally and turned into status text by AccesReserve.Texte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

#pragma warning disable CS8602, CA1416

/// <summary>
/// Reconnaissance des revenus (A8) : revenus prépayés et reportés, étalés mois par mois.
/// </summary>
public sealed class RevenueRecognitionView : UserControl
{
    /// <summary>
    /// Created once from AppState.Current in the constructor, and every request in the view goes
    /// through this one client.
    /// </summary>
    private readonly TenantApiClient _api;
    private readonly TextBlock _statut;
    private readonly TextBox _nom;
    private readonly TextBox _client;
    private readonly TextBox _montant;
    private readonly TextBox _debut;
    private readonly TextBox _mois;
    private readonly TextBox _compte;
    private readonly CheckBox _reclasser;
    /// <summary>
    /// Both panels are cleared before being refilled, so each reload replaces their contents
    /// instead of adding to them.
    /// </summary>
    private readonly StackPanel _rapport;
    private readonly StackPanel _liste;

    public RevenueRecognitionView()
    {
        _api = new TenantApiClient(AppState.Current);
        _statut = new TextBlock { Opacity = 0.85, TextWrapping = TextWrapping.Wrap };
        _nom = ModuleUi.Champ("Nom du contrat *", 240);
        _client = ModuleUi.Champ("Client", 200);
        _montant = ModuleUi.Champ("Montant total *", 120);
        _debut = ModuleUi.Champ("Début AAAA-MM-JJ *", 150);
        _mois = ModuleUi.Champ("Mois *", 70);
        _compte = ModuleUi.Champ("Compte de revenus (4000)", 170);
        _reclasser = new CheckBox { Content = "Le montant est déjà aux revenus (facture comptabilisée) : le reclasser en revenus reportés" };
        _rapport = new StackPanel { Spacing = 4 };
        _liste = new StackPanel { Spacing = 4 };

        // The default start date uses the same invariant yyyy-MM-dd format that OnCreate parses
        // exactly, so the untouched default is accepted.
        _debut.Text = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        _mois.Text = "12";

        var stack = new StackPanel { Margin = new Avalonia.Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Left };
        stack.Children.Add(ModuleUi.Titre("Reconnaissance des revenus"));
        stack.Children.Add(ModuleUi.Note("Étalement linéaire mensuel d'un contrat, d'un abonnement prépayé ou d'un prépaiement. "
            + "Chaque période échue est passée automatiquement au grand livre (débit 2400 Revenus reportés, crédit revenus) chaque nuit, "
            + "ou à la demande. La norme comptable applicable est à valider avec votre CPA."));
        stack.Children.Add(_statut);

        stack.Children.Add(ModuleUi.Titre("Nouveau contrat"));
        stack.Children.Add(ModuleUi.Ligne(_nom, _client, _montant, _debut, _mois, _compte));
        stack.Children.Add(_reclasser);
        stack.Children.Add(ModuleUi.Ligne(
            ModuleUi.Bouton("Créer le contrat et son échéancier", OnCreate, true),
            ModuleUi.Bouton("Reconnaître les périodes échues maintenant", OnRun, false),
            ModuleUi.Bouton("Actualiser", (_, _) => _ = ChargerAsync(), false)));

        stack.Children.Add(ModuleUi.Titre("Rapport des revenus reportés"));
        stack.Children.Add(_rapport);
        stack.Children.Add(ModuleUi.Titre("Contrats"));
        stack.Children.Add(_liste);

        Content = new ScrollViewer { Content = stack };
        // The first load is not awaited; any error is caught inside ChargerAsync and shown in the
        // status line.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Returns an empty string when the property is missing or JSON null. A string is returned
    /// without quotes, and any other kind uses its raw text, so the number 12 gives "12".
    /// </summary>
    private static string Txt(System.Text.Json.JsonElement e, string p)
        => e.TryGetProperty(p, out var v) && v.ValueKind != System.Text.Json.JsonValueKind.Null
            ? (v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() ?? "" : v.ToString()) : "";

    /// <summary>
    /// Returns 0 when the property is missing or its number cannot be read as a decimal, so a
    /// missing total shows as a zero amount.
    /// </summary>
    private static decimal Dec(System.Text.Json.JsonElement e, string p)
        => e.TryGetProperty(p, out var v) && v.TryGetDecimal(out var d) ? d : 0m;

    /// <summary>
    /// Formats with fr-CA conventions, so 1234.5 becomes "1 234,50 $", with a space between groups
    /// and a comma before the decimals.
    /// </summary>
    private static string Money(decimal d)
        => d.ToString("N2", CultureInfo.GetCultureInfo("fr-CA")) + " $";

    /// <summary>
    /// Translates the API's English status codes into French labels, and any unknown code is shown
    /// unchanged.
    /// </summary>
    private static string Statut(string s) => s switch
    {
        "Active" => "Actif", "Completed" => "Terminé", "Cancelled" => "Annulé",
        "Pending" => "À venir", "Posted" => "Comptabilisée", _ => s,
    };

    private async Task ChargerAsync()
    {
        try
        {
            var rapport = await _api.GetTenantAsync<System.Text.Json.JsonElement>("revenue-recognition/report");
            _rapport.Children.Clear();
            _rapport.Children.Add(new TextBlock
            {
                Text = "Revenus reportés au bilan : " + Money(Dec(rapport, "totalDeferred"))
                     + " — déjà reconnus : " + Money(Dec(rapport, "totalRecognized")),
                FontWeight = FontWeight.SemiBold,
            });
            // Only the first twelve upcoming months are listed, joined with " · ", and each one is
            // shown as its month label followed by its amount.
            if (rapport.TryGetProperty("upcomingByMonth", out var up) && up.GetArrayLength() > 0)
            {
                _rapport.Children.Add(ModuleUi.Note("À reconnaître : " + string.Join(" · ",
                    up.EnumerateArray().Take(12).Select(m => Txt(m, "month") + " " + Money(Dec(m, "amount"))))));
            }
            else _rapport.Children.Add(ModuleUi.Note("Rien à venir."));

            // A null list from the API is treated as empty, so the list shows "Aucun contrat."
            // instead of throwing.
            var liste = await _api.GetTenantAsync<List<System.Text.Json.JsonElement>>("revenue-recognition/contracts") ?? new List<System.Text.Json.JsonElement>();
            _liste.Children.Clear();
            if (liste.Count == 0) _liste.Children.Add(ModuleUi.Note("Aucun contrat."));
            foreach (var c in liste)
            {
                // The parsed id is captured separately for each row, so each Annuler button
                // cancels its own contract.
                var id = Guid.Parse(Txt(c, "id"));
                var status = Txt(c, "status");
                // The date shows only the first ten characters of startDate, which is the
                // yyyy-MM-dd part of an ISO timestamp. A blank customer name leaves out its dash
                // segment.
                var ligne = ModuleUi.Ligne(new TextBlock
                {
                    Text = Txt(c, "name") + " " + (Txt(c, "customerName") is { Length: > 0 } cl ? "— " + cl : "")
                         + " — " + Money(Dec(c, "totalAmount")) + " sur " + Txt(c, "months") + " mois dès "
                         + Txt(c, "startDate").Substring(0, 10) + " — reconnu " + Money(Dec(c, "recognized"))
                         + ", reporté " + Money(Dec(c, "deferred")) + " — " + Statut(status),
                    VerticalAlignment = VerticalAlignment.Center,
                });
                // Only active contracts get a cancel button, because completed or cancelled
                // contracts have nothing left to stop.
                if (status == "Active")
                    ligne.Children.Add(ModuleUi.Bouton("Annuler", async (_, _) => await Annuler(id), false));
                _liste.Children.Add(ligne);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Posts the cancel request with no body and shows the server's message. It then reloads so the
    /// deferred totals and the status reflect the cancellation.
    /// </summary>
    private async Task Annuler(Guid id)
    {
        try
        {
            var r = await _api.SendTenantAsync<System.Text.Json.JsonElement>(HttpMethod.Post, $"revenue-recognition/contracts/{id}/cancel", null);
            _statut.Text = Txt(r, "message");
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnCreate(object? s, RoutedEventArgs e)
    {
        // Spaces are removed and a comma becomes a dot before the invariant parse, so "1 200,50"
        // reads as 1200.50.
        if (!decimal.TryParse((_montant.Text ?? "").Replace(" ", "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var montant))
        { _statut.Text = "Montant invalide."; return; }
        // The date must match yyyy-MM-dd exactly after trimming, and any other layout is rejected
        // before a request is sent.
        if (!DateTime.TryParseExact((_debut.Text ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var debut))
        { _statut.Text = "Date de début invalide (AAAA-MM-JJ)."; return; }
        if (!int.TryParse(_mois.Text, out var mois)) { _statut.Text = "Nombre de mois invalide."; return; }
        try
        {
            // An indeterminate or unchecked box sends reclassifyFromRevenue as false, and the
            // account text is sent as typed, even when empty.
            await _api.SendTenantAsync<System.Text.Json.JsonElement?>(HttpMethod.Post, "revenue-recognition/contracts", new
            {
                name = _nom.Text,
                customerName = _client.Text,
                totalAmount = montant,
                startDate = debut,
                months = mois,
                reclassifyFromRevenue = _reclasser.IsChecked == true,
                revenueAccount = _compte.Text,
            });
            // Only the name, customer and amount are cleared. The start date, months, account and
            // checkbox keep their values for the next contract.
            _nom.Text = ""; _client.Text = ""; _montant.Text = "";
            _statut.Text = "Contrat créé. Échéancier généré.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Asks the server to recognize due periods now instead of waiting for the nightly run. It then
    /// shows the returned message and reloads the totals.
    /// </summary>
    private async void OnRun(object? s, RoutedEventArgs e)
    {
        try
        {
            var r = await _api.SendTenantAsync<System.Text.Json.JsonElement>(HttpMethod.Post, "revenue-recognition/run", null);
            _statut.Text = Txt(r, "message");
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
