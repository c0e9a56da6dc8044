/*
 * Sends a quote's online acceptance link to the client, cancels the active link, and lists every
 * earlier send for that quote. The constructor builds the layout and starts loading the send
 * history without waiting for it. Each successful send or cancel reloads that history through
 * ChargerAsync. The _occupe flag drops a second send or cancel click while a request is still
 * awaited. Any request failure is turned into text by AccesReserve.Texte and shown in the status
 * line.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;
using ModuleUi = CyreNex.Client.App.Views.Modules.ModuleUi;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Acceptation en ligne d'une soumission (A2).
/// </summary>
public sealed class AcceptationEnLigneDialog : Window
{
    /// <summary>
    /// Built from AppState.Current when the dialog is created, so every request from this dialog
    /// uses that state.
    /// </summary>
    private readonly Client.App.Services.TenantApiClient _api = new Client.App.Services.TenantApiClient(Client.App.Services.AppState.Current);
    private readonly CyreNex.Tenant.Domain.Entities.Quote _soumission;
    private readonly TextBlock _statut = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Opacity = 0.9 };
    private readonly TextBox _jours = ModuleUi.Champ("Valable (jours)", 140);
    private readonly TextBox _message = new TextBox { PlaceholderText = "Message au client (facultatif)", AcceptsReturn = true, Height = 70, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
    private readonly StackPanel _liste = new StackPanel { Spacing = 6 };
    /// <summary>
    /// Set while a send or cancel is awaited and cleared in finally, so a failed request does not
    /// leave both buttons ignoring clicks.
    /// </summary>
    private bool _occupe;

    public AcceptationEnLigneDialog(CyreNex.Tenant.Domain.Entities.Quote soumission)
    {
        _soumission = soumission;
        Title = "Acceptation en ligne — " + soumission.Number;
        Width = 760; Height = 640; MinWidth = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The default of 14 falls inside the 1–90 range that OnEnvoyer checks.
        _jours.Text = "14";

        var panel = new StackPanel { Margin = new Thickness(24, 18), Spacing = 8 };
        // The customer name is appended only when it is non-blank, giving a title such as
        // "Soumission Q-12 — Dupont".
        panel.Children.Add(ModuleUi.Titre($"Soumission {soumission.Number}" +
            (string.IsNullOrWhiteSpace(soumission.Customer?.Name) ? "" : " — " + soumission.Customer!.Name)));
        panel.Children.Add(ModuleUi.Note("Le client reçoit un courriel avec un lien sécurisé. Il lit la soumission, "
            + "l'accepte (nom et consentement) ou la refuse, sans créer de compte. "
            + "Si vous modifiez la soumission après l'envoi, le lien cesse de fonctionner : renvoyez-en un nouveau."));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Ligne(_jours));
        panel.Children.Add(_message);
        panel.Children.Add(ModuleUi.Ligne(
            ModuleUi.Bouton("✉ Envoyer le lien au client", OnEnvoyer, primaire: true),
            ModuleUi.Bouton("Annuler le lien actif", OnAnnuler),
            ModuleUi.Bouton("Fermer", (_, _) => Close())));
        panel.Children.Add(ModuleUi.Titre("Envois"));
        panel.Children.Add(_liste);
        Content = new ScrollViewer { Content = panel };
        // The task is discarded, but ChargerAsync catches its own exceptions and shows them in
        // _statut, so a failed load surfaces there.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Maps a status string from the server to a French label. An unknown status is shown
    /// unchanged, and null becomes an empty string.
    /// </summary>
    internal static string Etat(string? s) => s switch
    {
        "Sent" => "Envoyé, pas encore ouvert",
        "Viewed" => "Ouvert par le client",
        "Accepted" => "ACCEPTÉE",
        "Declined" => "Refusée",
        "Expired" => "Expiré",
        "Cancelled" => "Annulé",
        _ => s ?? ""
    };

    private async System.Threading.Tasks.Task ChargerAsync()
    {
        try
        {
            // Clearing before the request keeps repeated loads from stacking duplicate rows. If
            // the request then fails, the list stays empty.
            _liste.Children.Clear();
            var envois = await _api.GetTenantAsync<List<System.Text.Json.JsonElement>>($"quotes/{_soumission.Id}/online");
            // A null response counts as an empty list, so the "no sends" note is shown.
            if ((envois ?? new()).Count == 0)
                _liste.Children.Add(ModuleUi.Note("Aucun envoi pour cette soumission."));
            foreach (var x in envois ?? new())
            {
                // Builds one line per send, and each optional part appears only when its field is
                // non-empty. The validity date is added only when "active" is true.
                _liste.Children.Add(LectureUi.Texte(ModuleUi.Local(LectureUi.Txt(x, "createdAtUtc"), true) + " — " + Etat(LectureUi.Txt(x, "status"))
                    + " — envoyé à " + LectureUi.Txt(x, "sentTo")
                    + (string.IsNullOrEmpty(LectureUi.Dt(x, "viewedAtUtc")) ? "" : " — ouvert le " + ModuleUi.Local(LectureUi.Txt(x, "viewedAtUtc"), true))
                    + (string.IsNullOrEmpty(LectureUi.Txt(x, "respondedAtUtc")) ? "" : " — réponse le " + ModuleUi.Local(LectureUi.Txt(x, "respondedAtUtc"), true))
                    + (string.IsNullOrEmpty(LectureUi.Txt(x, "signedName")) ? "" : " — signée par " + LectureUi.Txt(x, "signedName"))
                    + (string.IsNullOrEmpty(LectureUi.Txt(x, "clientComment")) ? "" : " — « " + LectureUi.Txt(x, "clientComment") + " »")
                    + (LectureUi.Bool(x, "active") ? " — valable jusqu'au " + ModuleUi.Local(LectureUi.Txt(x, "expiresAtUtc"), true) : "")));
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnEnvoyer(object? s, RoutedEventArgs e)
    {
        if (_occupe) return;
        // The trimmed text must parse as an integer from 1 to 90, so "0", "120" or "abc" only set
        // the message. This check runs before _occupe is set, so a rejected value never blocks the
        // buttons.
        if (!int.TryParse(_jours.Text?.Trim(), out var jours) || jours < 1 || jours > 90)
        { _statut.Text = "Le lien est valable de 1 à 90 jours."; return; }
        _occupe = true;
        try
        {
            _statut.Text = "Envoi en cours…";
            // A blank message is sent as null rather than an empty string; any other message is
            // trimmed.
            await _api.SendTenantAsync<System.Text.Json.JsonElement>(HttpMethod.Post, $"quotes/{_soumission.Id}/online/send",
                new { days = jours, message = string.IsNullOrWhiteSpace(_message.Text) ? null : _message.Text.Trim() });
            _statut.Text = "Lien envoyé au client. Les anciens liens de cette soumission sont annulés.";
            ToastService.Success("✓ Lien d'acceptation envoyé");
            // Reloading after success makes the new send show in the list.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
        finally { _occupe = false; }
    }

    /// <summary>
    /// Posts the cancel without a body or a confirmation step, then reloads the list so the
    /// cancelled state shows.
    /// </summary>
    private async void OnAnnuler(object? s, RoutedEventArgs e)
    {
        if (_occupe) return;
        _occupe = true;
        try
        {
            await _api.SendTenantAsync<System.Text.Json.JsonElement>(HttpMethod.Post, $"quotes/{_soumission.Id}/online/cancel");
            _statut.Text = "Lien annulé : le client ne peut plus répondre avec ce lien.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
        finally { _occupe = false; }
    }
}
