/*
 * Loads appointment-reminder settings and the next 14 days of appointments from the tenant API. It
 * lets an administrator edit and save those settings, send one reminder, or process everything
 * due. The constructor builds the layout and starts ChargerAsync without awaiting it. Each action
 * that changes server state reloads through ChargerAsync afterwards, so the form and list show
 * what the server now holds. Failures from any call are written to the shared _statut text instead
 * of propagating. Non-admins see the same data, with inputs disabled and no action buttons.
 */
using Avalonia.Layout;
using System.Text.Json;
using CyreNex.Client.App.Services;
using Avalonia.Controls; using Avalonia.Media;
using CyreNex.Client.App.Views;
namespace CyreNex.Client.App.Views.Modules;

public sealed class RdvRappelsPanel : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { Opacity = 0.85, TextWrapping = TextWrapping.Wrap };
    private readonly CheckBox _actif = new() { Content = "Envoyer des rappels automatiques par courriel" };
    private readonly CheckBox _lien = new() { Content = "Inclure le lien « Confirmer ou annuler »" };
    private readonly CheckBox _attente = new() { Content = "Offrir un créneau annulé à la liste d'attente" };
    private readonly TextBox _heures = ModuleUi.Champ("Heures avant (ex. 24)", 150);
    private readonly TextBox _second = ModuleUi.Champ("Second rappel (heures, facultatif)", 220);
    private readonly TextBox _offre = ModuleUi.Champ("Validité d'une offre (minutes)", 220);
    private readonly TextBox _message = ModuleUi.Champ("Message ajouté au courriel (adresse, consignes)", 520);
    private readonly StackPanel _liste = new() { Spacing = 4 };
    /// <summary>
    /// Read once at construction; it decides whether the action buttons exist and whether the
    /// inputs stay editable.
    /// </summary>
    private readonly bool _admin = AccesReserve.UtilisateurEstAdmin();

    public RdvRappelsPanel()
    {
        var panel = LectureUi.Racine("Rappels de rendez-vous",
            "Le client reçoit un courriel avant son rendez-vous avec un lien pour confirmer ou annuler en un clic. " +
            "Un rendez-vous annulé offre sa place à la liste d'attente.");
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Titre("Réglages"));
        panel.Children.Add(_actif);
        panel.Children.Add(_lien);
        panel.Children.Add(_attente);
        panel.Children.Add(ModuleUi.Ligne(_heures, _second, _offre));
        panel.Children.Add(_message);
        if (_admin)
        {
            panel.Children.Add(ModuleUi.Ligne(
                ModuleUi.Bouton("Enregistrer les réglages", OnEnregistrer),
                ModuleUi.Bouton("Envoyer les rappels dus maintenant", OnTraiter, primaire: false)));
        }
        else
        {
            panel.Children.Add(ModuleUi.Note("Seul un administrateur modifie les réglages."));
            // Non-admins can read the current values but cannot change them, and no save button is
            // created for them.
            foreach (var t in new Control[] { _actif, _lien, _attente, _heures, _second, _offre, _message })
                t.IsEnabled = false;
        }

        panel.Children.Add(ModuleUi.Titre("Rendez-vous des 14 prochains jours"));
        panel.Children.Add(_liste);

        Content = new ScrollViewer { Content = panel };
        // Discarding the task is tolerable because ChargerAsync catches every exception and
        // reports it in _statut.
        _ = ChargerAsync();
    }

    /// <summary>
    /// Settings are loaded before the list. If the settings request fails, the old list is left in
    /// place. If only the list request fails, the list has already been cleared and stays empty.
    /// </summary>
    private async Task ChargerAsync()
    {
        try
        {
            var reglages = await _api.GetTenantAsync<JsonElement>("salon/reminders/settings");
            _actif.IsChecked = LectureUi.Bool(reglages, "enabled");
            _lien.IsChecked = LectureUi.Bool(reglages, "includeConfirmLink");
            _attente.IsChecked = LectureUi.Bool(reglages, "waitlistEnabled");
            _heures.Text = LectureUi.Txt(reglages, "hoursBefore");
            _second.Text = LectureUi.Txt(reglages, "secondHoursBefore");
            _offre.Text = LectureUi.Txt(reglages, "offerMinutes");
            _message.Text = LectureUi.Txt(reglages, "extraMessage");

            _liste.Children.Clear();
            // A null response is treated as an empty list, so the "no appointments" note is shown.
            var rdv = await _api.GetTenantAsync<List<JsonElement>>("salon/reminders") ?? new List<JsonElement>();
            if (rdv.Count == 0)
                _liste.Children.Add(ModuleUi.Note("Aucun rendez-vous dans les 14 prochains jours."));
            foreach (var r in rdv)
            {
                var id = LectureUi.Id(r, "appointmentId");
                var sent = LectureUi.Txt(r, "remindersSent");
                string etat;
                // Client cancellation takes precedence over confirmation, which takes precedence
                // over the reminder count. For example, with no dates and remindersSent "2" the
                // text is "2 rappel(s) envoyé(s)", and with "0" it is "aucun rappel envoyé". The
                // count is compared as text, not as a number.
                if (!string.IsNullOrEmpty(LectureUi.Dt(r, "cancelledByClientUtc")))
                    etat = "annulé par le client le " + LectureUi.Dt(r, "cancelledByClientUtc");
                else if (!string.IsNullOrEmpty(LectureUi.Dt(r, "confirmedByClientUtc")))
                    etat = "confirmé par le client le " + LectureUi.Dt(r, "confirmedByClientUtc");
                else
                    etat = sent != "0" ? $"{sent} rappel(s) envoyé(s)" : "aucun rappel envoyé";
                // An empty address adds a "client sans courriel" suffix to the row.
                var customerEmail = LectureUi.Txt(r, "customerEmail");
                var ligneRdv = ModuleUi.Ligne(LectureUi.Texte(
                    $"{RdvUi.Quand(LectureUi.Txt(r, "start"))} — {LectureUi.Txt(r, "customerName")} — " +
                    $"{LectureUi.Txt(r, "serviceName")} avec {LectureUi.Txt(r, "employeeName")} — " +
                    $"{RdvUi.Statut(LectureUi.Txt(r, "status"))} — {etat}" +
                    (customerEmail.Length == 0 ? " — client sans courriel" : ""), false));
                // The button is offered only when the server reports canRemind. Each lambda
                // captures its own row's id.
                if (LectureUi.Bool(r, "canRemind"))
                    ligneRdv.Children.Add(ModuleUi.Bouton("Rappeler maintenant", async (_, _) => await Rappeler(id), primaire: false));
                _liste.Children.Add(ligneRdv);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Posts a reminder for one appointment, then reloads so the row's sent count and state
    /// refresh.
    /// </summary>
    private async Task Rappeler(Guid id)
    {
        try
        {
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, $"salon/appointments/{id}/remind");
            _statut.Text = "Rappel envoyé au client.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// An async void event handler, so its try/catch is what keeps failures from escaping. The
    /// status reports the three counters returned by the processing call.
    /// </summary>
    private async void OnTraiter(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            var res = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "salon/reminders/process");
            _statut.Text =
                $"Passage fait : {LectureUi.Txt(res, "reminders")} rappel(s) envoyé(s), " +
                $"{LectureUi.Txt(res, "expiredOffers")} offre(s) expirée(s), {LectureUi.Txt(res, "newOffers")} nouvelle(s) offre(s).";
            // The reload only overwrites _statut on failure, so the summary stays visible.
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async void OnEnregistrer(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Validation stops at the first bad field and sends nothing. For example, "24" passes,
        // while "0", "200" or blank are rejected.
        if (!int.TryParse(_heures.Text?.Trim(), out var heures) || heures < 1 || heures > 168)
        { _statut.Text = "Le premier rappel part entre 1 et 168 heures avant le rendez-vous."; return; }
        int? second = null;
        // A blank second reminder becomes null. It must be strictly closer to the appointment than
        // the first: with a first of 24, 2 is accepted and 24 is rejected.
        if (!string.IsNullOrWhiteSpace(_second.Text))
        {
            if (!int.TryParse(_second.Text.Trim(), out var s2) || s2 < 1 || s2 > 168)
            { _statut.Text = "Le second rappel part entre 1 et 168 heures avant le rendez-vous."; return; }
            if (s2 >= heures)
            { _statut.Text = "Le second rappel doit être plus proche du rendez-vous que le premier."; return; }
            second = s2;
        }
        // The offer lifetime must be from 15 minutes up to 1440, a full day.
        if (!int.TryParse(_offre.Text?.Trim(), out var minutes) || minutes < 15 || minutes > 1440)
        { _statut.Text = "Une offre est valable de 15 à 1440 minutes."; return; }
        try
        {
            // Unchecked or indeterminate checkboxes are sent as false. clearSecondReminder is true
            // exactly when the second reminder was left blank.
            await _api.SendTenantAsync<JsonElement>(HttpMethod.Put, "salon/reminders/settings", new
            {
                enabled = _actif.IsChecked == true,
                hoursBefore = heures,
                secondHoursBefore = second,
                clearSecondReminder = second == null,
                includeConfirmLink = _lien.IsChecked == true,
                waitlistEnabled = _attente.IsChecked == true,
                offerMinutes = minutes,
                extraMessage = _message.Text ?? ""
            });
            _statut.Text = "Réglages enregistrés.";
            await ChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
