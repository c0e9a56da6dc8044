/*
 * Builds an admin screen that invites an external accountant, lists existing invitations and shows
 * the recent access log, all through TenantApiClient calls on accountant-access endpoints. The
 * constructor builds the form and starts ChargerAsync without awaiting it. Inviting and revoking
 * each post to the API and then call ChargerAsync again, so both lists show server state after
 * every change. Exceptions from these calls are shown in the status text through
 * AccesReserve.Texte instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Admin client — accès comptable externe limité et révocable.</summary>
public sealed class AccountantAccessView : UserControl
{
    private readonly TenantApiClient _api;
    private readonly TextBlock _statut;
    private readonly TextBox _nom;
    private readonly TextBox _mail;
    private readonly TextBox _jours;
    private readonly ComboBox _niveau;
    private readonly StackPanel _liste;
    private readonly StackPanel _journal;

    public AccountantAccessView()
    {
        _api = new TenantApiClient(AppState.Current);
        _statut = new TextBlock { Opacity = 0.85, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        _nom = ModuleUi.Champ("Nom du comptable *", 220);
        _mail = ModuleUi.Champ("Courriel *", 260);
        _jours = ModuleUi.Champ("Jours d'accès", 100);
        _niveau = new ComboBox { Width = 260 };
        _liste = new StackPanel { Spacing = 3 };
        _journal = new StackPanel { Spacing = 2 };
        _niveau.ItemsSource = new[] { "Lecture seule", "Lecture + préparation de la clôture" };
        _niveau.SelectedIndex = 0;
        _jours.Text = "90";

        var panel = new StackPanel { Margin = new Avalonia.Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left };
        panel.Children.Add(ModuleUi.Titre("Accès comptable"));
        panel.Children.Add(ModuleUi.Note(
            "Le comptable voit le grand livre, les rapports, les taxes, les factures et la clôture. Jamais la paie, les NAS, la banque ni les utilisateurs. Lien d'invitation personnel valide 7 jours ; double authentification obligatoire ; toute activité est journalisée."));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Ligne(_nom, _mail, _niveau, _jours, ModuleUi.Bouton("Inviter", OnInviter)));

        panel.Children.Add(ModuleUi.Titre("Invitations et accès"));
        panel.Children.Add(_liste);
        panel.Children.Add(ModuleUi.Titre("Journal d'accès (100 derniers)"));
        panel.Children.Add(_journal);
        Content = new ScrollViewer { Content = panel };
        // The returned task is discarded, but ChargerAsync catches its own exceptions, so a failed
        // first load only sets the status text.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Returns "" when the property is absent or JSON null, the string itself for strings, and the
    /// raw JSON text otherwise, so a number 5 becomes "5".
    /// </summary>
    private static string T(JsonElement e, string p) => e.TryGetProperty(p, out var v) && v.ValueKind != JsonValueKind.Null
        ? v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : v.ToString()
        : "";

    private static string Court(string iso) => ModuleUi.Local(iso);

    private async Task ChargerAsync()
    {
        try
        {
            // Both panels are cleared before any request, so a failed load leaves them empty
            // rather than stale.
            _liste.Children.Clear();
            _journal.Children.Clear();
            foreach (var inv in await _api.GetTenantAsync<List<JsonElement>>("accountant-access/invitations") ?? [])
            {
                // A missing or malformed id makes Guid.Parse throw, which ends the whole load in
                // the outer catch.
                var id = Guid.Parse(T(inv, "id"));
                // Any status not listed, including an empty one, falls through to "invitation
                // expirée".
                var statut = T(inv, "statut") switch
                {
                    "active" => "ACTIF",
                    "en_attente" => "invitation envoyée",
                    "revoquee" => "révoqué",
                    "expiree" => "accès expiré",
                    _ => "invitation expirée",
                };
                var ligne = ModuleUi.Ligne(new TextBlock
                {
                    Text = $"{T(inv, "fullName")} <{T(inv, "email")}> — {(T(inv, "level") == "prepare" ? "préparation" : "lecture seule")} — {statut} — jusqu'au {ModuleUi.Local(T(inv, "accessUntilUtc"), false)}",
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                });
                // Only active or pending invitations get a revoke button.
                if (T(inv, "statut") is "active" or "en_attente")
                    ligne.Children.Add(ModuleUi.Bouton("Révoquer", async (_, _) =>
                    {
                        try
                        {
                            // The id captured for this row is posted with an empty body, and the
                            // lists reload only if the post succeeds.
                            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, $"accountant-access/invitations/{id}/revoke", new { });
                            await ChargerAsync();
                        }
                        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
                    }, false));
                _liste.Children.Add(ligne);
            }

            foreach (var e in await _api.GetTenantAsync<List<JsonElement>>("accountant-access/log?take=100") ?? [])
                _journal.Children.Add(ModuleUi.Note(
                    $"{Court(T(e, "atUtc"))} — {T(e, "email")} — {T(e, "method")} {T(e, "path")} — {(e.GetProperty("allowed").GetBoolean() ? "permis" : "REFUSÉ " + T(e, "detail"))} — {T(e, "ip")}"));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// As an async void handler it must catch everything itself, or exceptions would escape to the
    /// UI dispatcher.
    /// </summary>
    private async void OnInviter(object? s, RoutedEventArgs e)
    {
        try
        {
            // A failed parse leaves jours at 0, which becomes 90 below, so "abc" sends 90 and "30"
            // sends 30.
            int.TryParse(_jours.Text, out var jours);
            var created = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "accountant-access/invitations", new
            {
                email = _mail.Text,
                fullName = _nom.Text,
                accessLevel = _niveau.SelectedIndex == 1 ? "prepare" : "readonly",
                accessDays = jours == 0 ? 90 : jours,
            });
            _statut.Text = T(created, "message");
            // Name and email are cleared only after a successful post; level and days keep their
            // values for the next invitation.
            _nom.Text = "";
            _mail.Text = "";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
