/*
 * Tests the salon module's catalogue, appointments, commissions, waiting list and reminders
 * through the shell, each on data seeded in the API stub for that test. OuvrirAsync seeds a
 * customer, an employee and a 60-minute 50 $ service at 40 % commission under a random name, and
 * returns them in Donnees with the view and an API client. RdvAsync books appointments through the
 * API when a test only needs existing bookings, converting the local start to UTC for
 * ScheduledStartUtc. Status lines are read with Statut for the main view and with StatutPanneau
 * for the waiting-list and reminder panels.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class SalonTests
{
    /// <summary>
    /// Holds what a test needs from OuvrirAsync: the view, an API client, the stub URL, the random
    /// name and the ids of the seeded customer, employee and service.
    /// </summary>
    private sealed record Donnees(SalonView Vue, TenantApiClient Api, string Url, string Nom, Guid Client, Guid Employe, Guid Service);

    /// <summary>The salon opened from the shell, with a customer, an employee and a service of their own.</summary>
    private static async Task<Donnees> OuvrirAsync()
    {
        var url = await StubAsync();
        // The six-digit suffix keeps this test's records apart; every name, code and email below
        // is built from it.
        var nom = "Essai" + Random.Shared.Next(100000, 999999);
        var client = ApiStubHost.Seed(url, "customers", new { name = "Cliente " + nom, email = nom + "@exemple.ca" });
        var employe = ApiStubHost.Seed(url, "employees", new { firstName = "Coiffeuse", lastName = nom, isActive = true });
        var service = ApiStubHost.Seed(url, "salon/services", new { code = nom, name = "Coupe " + nom, durationMinutes = 60, price = 50m, commissionRate = 40m, isActive = true });
        var vue = Find<SalonView>(await ShellAsync(ModuleId.Salon));
        return new(vue, new TenantApiClient(AppState.Current), url, nom, client, employe, service);
    }

    /// <summary>
    /// Posts an appointment for the seeded customer, employee and service at the given local start;
    /// pourboire is the tip and defaults to 0.
    /// </summary>
    private static Task<SalonAppointment> RdvAsync(Donnees d, DateTime debutLocal, decimal pourboire = 0) =>
        d.Api.SendTenantAsync<SalonAppointment>(HttpMethod.Post, "salon/appointments", new SalonAppointment
        { CustomerId = d.Client, EmployeeId = d.Employe, ServiceId = d.Service, ScheduledStartUtc = debutLocal.ToUniversalTime(), Tip = pourboire });

    /// <summary>
    /// Tabs are chosen by header text rather than by index.
    /// </summary>
    private static void Onglet(Control vue, string titre) => Find<TabControl>(vue).SelectedItem = Find<TabItem>(vue, t => t.Header as string == titre);

    private static string Statut(Control vue) => Named<TextBlock>(vue, "StatusText").Text ?? "";

    [AvaloniaFact]
    public async Task A_service_is_added_to_the_catalogue()
    {
        var d = await OuvrirAsync();
        Named<TextBox>(d.Vue, "SvcCodeBox").Text = "C-" + d.Nom;
        Named<TextBox>(d.Vue, "SvcNameBox").Text = "Coloration " + d.Nom;
        Named<NumericUpDown>(d.Vue, "SvcPriceBox").Value = 95m;
        // Only code, name and price are entered; the stored service is expected to have 60 minutes
        // and a 40 % commission anyway.
        Click(Bouton(d.Vue, "+ Ajouter"));
        await Until(() => Statut(d.Vue) == $"Service « Coloration {d.Nom} » ajouté.");
        var s = Assert.Single((await d.Api.GetTenantAsync<List<SalonService>>("salon/services"))!, s => s.Code == "C-" + d.Nom);
        Assert.Equal((95m, 60, 40m), (s.Price, s.DurationMinutes, s.CommissionRate));
    }

    [AvaloniaFact]
    public async Task An_appointment_is_booked_then_completed_with_its_tip_and_shows_in_the_day_schedule()
    {
        var d = await OuvrirAsync();
        var jour = DateTime.Today.AddDays(3);
        Onglet(d.Vue, "Rendez-vous");
        await Named<PartyPicker>(d.Vue, "ApptCustomerPicker").SelectByIdAsync(d.Client);
        // Selections wait for the service combo's ItemsSource, which is set only after the
        // customer is picked.
        await Until(() => Named<ComboBox>(d.Vue, "ApptServiceCombo").ItemsSource is not null);
        Named<ComboBox>(d.Vue, "ApptEmployeeCombo").SelectedItem = Named<ComboBox>(d.Vue, "ApptEmployeeCombo").Items.OfType<Employee>().Single(e => e.Id == d.Employe);
        Named<ComboBox>(d.Vue, "ApptServiceCombo").SelectedItem = Named<ComboBox>(d.Vue, "ApptServiceCombo").Items.OfType<SalonService>().Single(s => s.Id == d.Service);
        Named<DatePicker>(d.Vue, "ApptDatePicker").SelectedDate = jour;
        Named<NumericUpDown>(d.Vue, "ApptTipBox").Value = 8m;
        Click(Bouton(d.Vue, "+ Prendre le RDV"));
        // No time is chosen, so the booking is expected at 09:00 on the picked date.
        await Until(() => Statut(d.Vue).StartsWith($"✓ RDV pris le {jour:yyyy-MM-dd} 09:00"));

        // The Terminé button is matched by the appointment in its Tag belonging to the seeded
        // employee.
        await Until(() => d.Vue.GetLogicalDescendants().OfType<Button>().Any(b => b.Content as string == "✓ Terminé" && (b.Tag as SalonAppointment)?.EmployeeId == d.Employe));
        Click(Find<Button>(d.Vue, b => b.Content as string == "✓ Terminé" && (b.Tag as SalonAppointment)?.EmployeeId == d.Employe));
        await Until(() => Statut(d.Vue).StartsWith("✓ RDV terminé"));
        var rdv = (await d.Api.GetTenantAsync<List<SalonAppointment>>("salon/appointments"))!.Single(a => a.EmployeeId == d.Employe);
        // Completing charges the 50 $ service plus the 8 $ tip: 58 $.
        Assert.Equal((SalonAppointmentStatus.Completed, 58m, "Cliente " + d.Nom), (rdv.Status, rdv.TotalCharged, rdv.Customer?.Name));

        Onglet(d.Vue, "Journée");
        Named<DatePicker>(d.Vue, "DayDatePicker").SelectedDate = jour;
        Click(Bouton(d.Vue, "Afficher la journée"));
        // The schedule is read from the list's ItemsSource, and the seeded employee's entry is
        // found by first and last name.
        await Until(() => Named<ItemsControl>(d.Vue, "DayScheduleList").ItemsSource is List<SalonEmployeeScheduleDto> l && l.Any(j => j.Label == "Coiffeuse " + d.Nom));
        var journee = ((List<SalonEmployeeScheduleDto>)Named<ItemsControl>(d.Vue, "DayScheduleList").ItemsSource!).Single(j => j.Label == "Coiffeuse " + d.Nom);
        // One 60-minute appointment worth 50 $ starting at 09:00; the 8 $ tip is not part of
        // TotalRevenue.
        Assert.Equal((1, 60, 50m, "09:00"), (journee.AppointmentCount, journee.TotalMinutes, journee.TotalRevenue, journee.Slots[0].StartTime.ToString("HH:mm")));
    }

    [AvaloniaFact]
    public async Task A_commission_is_computed_from_completed_appointments_of_the_period_and_recorded()
    {
        var d = await OuvrirAsync();
        // Two appointments completed two days and one day ago and a third still scheduled, each
        // with a 5 $ tip; the scheduled one is at 15:00 so it does not share the 10:00 slot on the
        // same day.
        foreach (var (jour, statut) in new[] { (-2, SalonAppointmentStatus.Completed), (-1, SalonAppointmentStatus.Completed), (-1, SalonAppointmentStatus.Scheduled) })
        {
            var a = await RdvAsync(d, DateTime.Today.AddDays(jour).AddHours(statut == SalonAppointmentStatus.Scheduled ? 15 : 10), 5m);
            // The status is changed after creation and saved with UpdateSalonAppointmentAsync.
            a.Status = statut;
            await d.Api.UpdateSalonAppointmentAsync(a);
        }
        Onglet(d.Vue, "Commissions");
        await Until(() => Named<ComboBox>(d.Vue, "ComEmployeeCombo").Items.OfType<Employee>().Any(e => e.Id == d.Employe));
        Named<ComboBox>(d.Vue, "ComEmployeeCombo").SelectedItem = Named<ComboBox>(d.Vue, "ComEmployeeCombo").Items.OfType<Employee>().Single(e => e.Id == d.Employe);
        // The period starts seven days back, which covers both completed appointments.
        Named<DatePicker>(d.Vue, "ComFromPicker").SelectedDate = DateTime.Today.AddDays(-7);
        Click(Bouton(d.Vue, "Calculer"));
        // The save button is enabled once the computation has finished.
        await Until(() => Named<Button>(d.Vue, "ComSaveButton").IsEnabled);
        Assert.Equal("2", Named<TextBlock>(d.Vue, "ComCountText").Text);
        // Only the two completed appointments count: 2 × 50 $ = 100 $ at 40 % gives 40 $, tips 2 ×
        // 5 $ = 10 $, payout 50 $.
        Assert.Equal($"{40m:C2}|{10m:C2}|{50m:C2}", $"{Named<TextBlock>(d.Vue, "ComAmountText").Text}|{Named<TextBlock>(d.Vue, "ComTipsText").Text}|{Named<TextBlock>(d.Vue, "ComPayoutText").Text}");

        Click(Named<Button>(d.Vue, "ComSaveButton"));
        await Until(() => Statut(d.Vue).StartsWith("✓ Commission enregistrée"));
        var c = Assert.Single((await d.Api.GetTenantAsync<List<SalonCommission>>("salon/commissions"))!, c => c.EmployeeId == d.Employe);
        // The saved commission repeats the count, revenue and amount, and names the employee by
        // first and last name.
        Assert.Equal((2, 100m, 40m, "Coiffeuse " + d.Nom), (c.AppointmentCount, c.ServicesRevenue, c.CommissionAmount, c.EmployeeName));
    }

    [AvaloniaFact]
    public async Task A_waiting_customer_is_offered_a_freed_slot_which_books_it_and_a_taken_slot_is_refused()
    {
        var d = await OuvrirAsync();
        // A 10:00 appointment five days ahead keeps the 60-minute service's employee busy until
        // 11:00.
        var pris = DateTime.Today.AddDays(5).AddHours(10);
        await RdvAsync(d, pris);
        Onglet(d.Vue, "Liste d'attente");
        var panneau = Find<ListeAttentePanel>(d.Vue);
        // The panel's two combos are used by position: the first holds the customer, the second
        // the service.
        var combos = panneau.GetLogicalDescendants().OfType<ComboBox>().ToList();
        // Services are listed as name plus duration in minutes.
        await Until(() => combos[1].Items.Contains($"Coupe {d.Nom} (60 min)"));
        Find<TextBox>(panneau, t => t.PlaceholderText == "Chercher un client (nom, courriel)").Text = d.Nom;
        Click(Bouton(panneau, "Chercher"));
        // The search is done when the customer combo holds two entries and the second is selected.
        await Until(() => combos[0].Items.Count == 2 && combos[0].SelectedIndex == 1);
        combos[1].SelectedIndex = combos[1].Items.IndexOf($"Coupe {d.Nom} (60 min)");
        Click(Bouton(panneau, "Ajouter à la liste"));
        await Until(() => Affiche(panneau, $"Cliente {d.Nom} — Coupe {d.Nom}"));

        // Picks the seeded employee and the slot in this customer's row, clears the status line so
        // the next non-empty text is this offer's result, then returns that text.
        async Task<string> Offrir(DateTime quand)
        {
            var rangee = (Panel)Find<TextBlock>(panneau, t => t.Text?.StartsWith($"Cliente {d.Nom} — Coupe {d.Nom}") == true).Parent!;
            var employe = rangee.Children.OfType<ComboBox>().Single();
            employe.SelectedIndex = employe.Items.IndexOf("Coiffeuse " + d.Nom);
            rangee.Children.OfType<TextBox>().Single().Text = quand.ToString("yyyy-MM-dd HH:mm");
            var statut = StatutPanneau(panneau);
            statut.Text = "";
            Click(Bouton(rangee, "Offrir ce créneau"));
            await Until(() => statut.Text != "");
            return statut.Text!;
        }
        // 10:30 falls inside the 10:00 to 11:00 booking and is refused; 12:00 is free, so the
        // offer is emailed.
        Assert.Equal("Erreur : Ce créneau est déjà pris : Coiffeuse " + d.Nom + " a un rendez-vous à 10:00.", await Offrir(pris.AddMinutes(30)));
        Assert.StartsWith("Offre envoyée par courriel.", await Offrir(pris.AddHours(2)));
        await Until(() => Affiche(panneau, "Place offerte : " + pris.AddHours(2).ToString("yyyy-MM-dd HH:mm")));

        // The offer booked the slot, so the employee now has two appointments and the outbox holds
        // a message to the customer.
        Assert.Equal(2, (await d.Api.GetTenantAsync<List<SalonAppointment>>("salon/appointments"))!.Count(a => a.EmployeeId == d.Employe));
        Assert.Contains((await d.Api.GetTenantAsync<List<JsonElement>>("salon/outbox"))!, m => m.GetProperty("to").GetString() == d.Nom + "@exemple.ca");
        // Retirer in the customer's row removes the entry from the waiting list.
        Click(Bouton((Control)Find<TextBlock>(panneau, t => t.Text?.StartsWith($"Cliente {d.Nom}") == true).Parent!, "Retirer"));
        await Until(() => !Affiche(panneau, $"Cliente {d.Nom} — Coupe {d.Nom}"));
    }

    [AvaloniaFact]
    public async Task Reminder_settings_are_saved_and_the_due_reminders_are_sent_once()
    {
        var d = await OuvrirAsync();
        // Three hours from now falls within the 24-hour reminder window set below.
        var rdv = await RdvAsync(d, DateTime.Now.AddHours(3));
        Onglet(d.Vue, "Rappels");
        var panneau = Find<RdvRappelsPanel>(d.Vue);
        // Waits for the panel to finish loading before its fields are overwritten.
        await Until(() => Find<TextBox>(panneau, t => t.PlaceholderText == "Heures avant (ex. 24)").Text == "24" || Affiche(panneau, "Réglages enregistrés."));
        Find<CheckBox>(panneau, c => c.Content as string == "Envoyer des rappels automatiques par courriel").IsChecked = true;
        Find<TextBox>(panneau, t => t.PlaceholderText == "Heures avant (ex. 24)").Text = "24";
        Find<TextBox>(panneau, t => t.PlaceholderText == "Validité d'une offre (minutes)").Text = "90";
        Click(Bouton(panneau, "Enregistrer les réglages"));
        await Until(() => Affiche(panneau, "Réglages enregistrés."));

        // The first run sends one reminder for this appointment and lists it as booked.
        Click(Bouton(panneau, "Envoyer les rappels dus maintenant"));
        await Until(() => Affiche(panneau, "Passage fait :"));
        await Until(() => Affiche(panneau, $"Cliente {d.Nom} — Coupe {d.Nom} avec Coiffeuse {d.Nom} — Pris — 1 rappel(s) envoyé(s)"));
        // Clearing the status text lets the second run's result be detected; the log must still
        // hold a single reminder for the appointment.
        StatutPanneau(panneau).Text = "";
        Click(Bouton(panneau, "Envoyer les rappels dus maintenant"));
        await Until(() => StatutPanneau(panneau).Text?.StartsWith("Passage fait :") == true);
        var envois = (await d.Api.GetTenantAsync<List<JsonElement>>("salon/reminders/log"))!.Count(l => l.GetProperty("appointmentId").GetString() == rdv.Id.ToString());
        Assert.Equal(1, envois);
        // The 90-minute offer validity entered above is what the settings endpoint returns.
        Assert.Equal(90, (await d.Api.GetTenantAsync<JsonElement>("salon/reminders/settings")).GetProperty("offerMinutes").GetInt32());
    }

    /// <summary>The status line of a panel built by LectureUi.Racine: after its title and its note.</summary>
    private static TextBlock StatutPanneau(UserControl p) => (TextBlock)((StackPanel)((ScrollViewer)p.Content!).Content!).Children[2];
}
