using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

/// <summary>
/// Computed routes of the salon: appointments with their names and a slot that cannot be double-booked,
/// the day schedule, commissions from the period's completed appointments and the service's rate,
/// the waitlist (an offer books the freed slot and mails the customer), reminders due within the
/// settings' hours. Mail goes to a stand-in outbox ("salon/outbox") that records what was sent.
/// </summary>
public static class SalonRoutes
{
    private const string T = "/api/tenant/";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private static readonly object Verrou = new();

    public static void MapSalonRoutes(this WebApplication app, ResourceStore store)
    {
        app.MapGet(T + "customers/lookup", (string? q, int? take) => Results.Ok(store.List("customers")
            .Where(c => string.IsNullOrWhiteSpace(q) || S(c, "name").Contains(q, StringComparison.OrdinalIgnoreCase) || S(c, "email").Contains(q, StringComparison.OrdinalIgnoreCase))
            .OrderBy(c => S(c, "name")).Take(take ?? 50)));
        app.MapGet(T + "employees/directory", () => Results.Ok(store.List("employees")
            .Where(e => S(e, "isActive") != "false").Select(e => new { id = S(e, "id"), name = Nom(e), email = S(e, "email") })));

        // ---- Appointments ----
        app.MapPost(T + "salon/appointments", (JsonObject b) =>
        {
            if (G(b, "serviceId") is not { } sid || store.Get("salon/services", sid) is not { } service) return Err("Service introuvable.", 404);
            if (G(b, "employeeId") is not { } eid || store.Get("employees", eid) is null) return Err("Employé(e) introuvable.", 404);
            if (G(b, "customerId") is not { } cid || store.Get("customers", cid) is null) return Err("Client introuvable.", 404);
            lock (Verrou)
            {
                var rdv = Rdv(store, cid, eid, sid, b["scheduledStartUtc"]!.GetValue<DateTime>().ToUniversalTime(), D(b, "tip"), S(b, "notes"), out var refus);
                return rdv is null ? Err(refus!, 409) : Results.Ok(rdv);
            }
        });
        app.MapGet(T + "salon/schedule", (string? day) =>
        {
            if (!DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var jour)) return Err("Date invalide (AAAA-MM-JJ).");
            return Results.Ok(Rdvs(store).Where(a => a.Status != SalonAppointmentStatus.Cancelled && a.ScheduledStartUtc.ToLocalTime().Date == jour)
                .GroupBy(a => a.EmployeeName ?? "").OrderBy(g => g.Key).Select(g => new
                {
                    label = g.Key, appointmentCount = g.Count(), totalMinutes = g.Sum(a => a.DurationMinutes), totalRevenue = g.Sum(a => a.Price),
                    slots = g.OrderBy(a => a.ScheduledStartUtc).Select(a => new
                    {
                        startTime = Local(a.ScheduledStartUtc), endTime = Local(a.ScheduledStartUtc.AddMinutes(a.DurationMinutes)),
                        customerName = a.Customer?.Name ?? "", serviceName = a.ServiceName ?? "", durationMinutes = a.DurationMinutes,
                        status = a.Status.ToString(), price = a.Price
                    })
                }));
        });

        // ---- Commissions ----
        app.MapGet(T + "salon/commissions/preview", (Guid employeeId, DateTime from, DateTime to) =>
        {
            var rdv = Rdvs(store).Where(a => a.EmployeeId == employeeId && a.Status == SalonAppointmentStatus.Completed
                && a.ScheduledStartUtc.ToLocalTime() >= from && a.ScheduledStartUtc.ToLocalTime() <= to).ToList();
            var taux = store.List("salon/services").ToDictionary(s => G(s, "id")!.Value, s => D(s, "commissionRate"));
            var commission = Math.Round(rdv.Sum(a => a.Price * taux.GetValueOrDefault(a.ServiceId) / 100m), 2, MidpointRounding.AwayFromZero);
            var pourboires = rdv.Sum(a => a.Tip);
            return Results.Ok(new
            {
                employeeId, periodStart = from, periodEnd = to, appointmentCount = rdv.Count, servicesRevenue = rdv.Sum(a => a.Price),
                commissionAmount = commission, tipsTotal = pourboires, totalPayout = commission + pourboires
            });
        });
        app.MapPost(T + "salon/commissions", (JsonObject b) =>
        {
            b["employeeName"] = G(b, "employeeId") is { } eid && store.Get("employees", eid) is { } e ? Nom(e) : "";
            store.Add("salon/commissions", b);
            return Results.Ok(b);
        });

        // ---- Waitlist ----
        app.MapPost(T + "salon/waitlist", (JsonObject b) =>
        {
            var client = G(b, "customerId") is { } cid ? store.Get("customers", cid) : null;
            var service = G(b, "serviceId") is { } sid ? store.Get("salon/services", sid) : null;
            if (client is null || service is null) return Err("Client ou service introuvable.", 404);
            var prefere = G(b, "preferredEmployeeId") is { } pid ? store.Get("employees", pid) : null;
            (b["customerName"], b["customerEmail"], b["serviceName"]) = (S(client, "name"), S(client, "email"), S(service, "name"));
            (b["preferredEmployeeName"], b["status"], b["createdAtUtc"]) = (prefere is null ? null : Nom(prefere), nameof(WaitlistStatus.Waiting), DateTime.UtcNow);
            store.Add("salon/waitlist", b);
            return Results.Ok(b);
        });
        app.MapPost(T + "salon/waitlist/{id:guid}/offer", (Guid id, JsonObject b) =>
        {
            if (G(b, "employeeId") is not { } eid || b["start"] is null) return Err("L'employé(e) et le début du créneau sont requis.");
            lock (Verrou)
            {
                if (store.Get("salon/waitlist", id) is not { } attente) return Err("Entrée de liste d'attente introuvable.", 404);
                if (S(attente, "status") != nameof(WaitlistStatus.Waiting)) return Err("Ce client a déjà une offre en cours ou n'attend plus.", 409);
                var debut = DateTime.SpecifyKind(b["start"]!.GetValue<DateTime>(), DateTimeKind.Local).ToUniversalTime();
                var refus = Offrir(store, id, attente, eid, debut);
                return refus is null ? Results.Ok(store.Get("salon/waitlist", id)) : Err(refus, 409);
            }
        });

        // ---- Reminders ----
        app.MapGet(T + "salon/reminders/settings", () => Results.Ok(Reglages(store)));
        app.MapPut(T + "salon/reminders/settings", (JsonObject b) =>
        {
            var ancien = store.List("salon/reminders/settings").FirstOrDefault();
            if (b["clearSecondReminder"]?.GetValue<bool>() == true) b["secondHoursBefore"] = null;
            b.Remove("clearSecondReminder");
            b["updatedAtUtc"] = DateTime.UtcNow;
            if (ancien is null) store.Add("salon/reminders/settings", b); else store.Replace("salon/reminders/settings", G(ancien, "id")!.Value, b);
            return Results.Ok(b);
        });
        app.MapGet(T + "salon/reminders", () =>
        {
            var journal = store.List("salon/reminders/log");
            return Results.Ok(Rdvs(store).Where(a => a.ScheduledStartUtc >= DateTime.UtcNow && a.ScheduledStartUtc <= DateTime.UtcNow.AddDays(14))
                .OrderBy(a => a.ScheduledStartUtc).Select(a => new
                {
                    appointmentId = a.Id, start = a.ScheduledStartUtc, customerName = a.Customer?.Name ?? "", customerEmail = Courriel(store, a),
                    serviceName = a.ServiceName ?? "", employeeName = a.EmployeeName ?? "", status = a.Status.ToString(),
                    remindersSent = journal.Count(l => S(l, "appointmentId") == a.Id.ToString()), canRemind = Rappelable(store, a)
                }));
        });
        app.MapPost(T + "salon/appointments/{id:guid}/remind", (Guid id) =>
        {
            if (Rdvs(store).FirstOrDefault(a => a.Id == id) is not { } a) return Err("Rendez-vous introuvable.", 404);
            if (!Rappelable(store, a)) return Err("Ce rendez-vous ne peut pas recevoir de rappel (passé, annulé ou client sans courriel).", 409);
            Rappeler(store, a, AppointmentReminderKind.Manual);
            return Results.Ok(new { sent = true });
        });
        app.MapPost(T + "salon/reminders/process", () =>
        {
            var r = Reglages(store);
            int rappels = 0, expirees = 0, offres = 0;
            lock (Verrou)
            {
                var journal = store.List("salon/reminders/log");
                foreach (var a in r.Enabled ? Rdvs(store).Where(a => Rappelable(store, a)) : Enumerable.Empty<SalonAppointment>())
                    foreach (var (type, heures) in new[] { (AppointmentReminderKind.First, (int?)r.HoursBefore), (AppointmentReminderKind.Second, r.SecondHoursBefore) })
                        if (heures is { } h && DateTime.UtcNow >= a.ScheduledStartUtc.AddHours(-h)
                            && !journal.Any(l => S(l, "appointmentId") == a.Id.ToString() && S(l, "kind") == type.ToString()))
                        { Rappeler(store, a, type); rappels++; }

                foreach (var w in store.List("salon/waitlist").Where(w => S(w, "status") == nameof(WaitlistStatus.Offered)
                    && w!["offerExpiresAtUtc"]!.GetValue<DateTime>() < DateTime.UtcNow))
                {
                    w!["status"] = nameof(WaitlistStatus.Expired);
                    store.Replace("salon/waitlist", G(w, "id")!.Value, w.AsObject());
                    if (G(w, "bookedAppointmentId") is { } rid && store.Get("salon/appointments", rid) is { } rdv)
                    { rdv["status"] = nameof(SalonAppointmentStatus.Cancelled); store.Replace("salon/appointments", rid, rdv); }
                    expirees++;
                }

                foreach (var libere in r.WaitlistEnabled ? Rdvs(store).Where(a => a.Status == SalonAppointmentStatus.Cancelled && a.ScheduledStartUtc > DateTime.UtcNow) : [])
                {
                    var brut = store.Get("salon/appointments", libere.Id)!;
                    if (brut["offeredToWaitlist"]?.GetValue<bool>() == true) continue;
                    brut["offeredToWaitlist"] = true;
                    store.Replace("salon/appointments", libere.Id, brut);
                    var candidat = store.List("salon/waitlist").Where(w => S(w, "status") == nameof(WaitlistStatus.Waiting) && G(w, "serviceId") == libere.ServiceId
                            && (G(w, "preferredEmployeeId") is null || G(w, "preferredEmployeeId") == libere.EmployeeId)
                            && (Dt(w, "earliest") is not { } de || de <= libere.ScheduledStartUtc) && (Dt(w, "latest") is not { } au || au >= libere.ScheduledStartUtc))
                        .OrderBy(w => S(w, "createdAtUtc")).FirstOrDefault();
                    if (candidat is not null && Offrir(store, G(candidat, "id")!.Value, candidat.AsObject(), libere.EmployeeId, libere.ScheduledStartUtc) is null) offres++;
                }
            }
            return Results.Ok(new { reminders = rappels, expiredOffers = expirees, newOffers = offres });
        });
    }

    /// <summary>Books the slot for the customer, unless the employee already has an appointment overlapping it.</summary>
    private static JsonObject? Rdv(ResourceStore store, Guid client, Guid employe, Guid service, DateTime debutUtc, decimal pourboire, string notes, out string? refus)
    {
        var s = store.Get("salon/services", service)!;
        var duree = (int)D(s, "durationMinutes");
        var pris = Rdvs(store).FirstOrDefault(a => a.EmployeeId == employe && a.Status != SalonAppointmentStatus.Cancelled
            && a.ScheduledStartUtc < debutUtc.AddMinutes(duree) && debutUtc < a.ScheduledStartUtc.AddMinutes(a.DurationMinutes));
        refus = pris is null ? null : $"Ce créneau est déjà pris : {pris.EmployeeName} a un rendez-vous à {pris.ScheduledStartUtc.ToLocalTime():HH:mm}.";
        if (pris is not null) return null;
        var rdv = new JsonObject
        {
            ["customerId"] = client.ToString(), ["customer"] = new JsonObject { ["name"] = S(store.Get("customers", client), "name") },
            ["employeeId"] = employe.ToString(), ["employeeName"] = Nom(store.Get("employees", employe)), ["serviceId"] = service.ToString(),
            ["serviceName"] = S(s, "name"), ["scheduledStartUtc"] = debutUtc, ["durationMinutes"] = duree, ["price"] = D(s, "price"),
            ["tip"] = pourboire, ["totalCharged"] = 0m, ["status"] = nameof(SalonAppointmentStatus.Scheduled), ["notes"] = notes
        };
        store.Add("salon/appointments", rdv);
        return rdv;
    }

    /// <summary>Offers the slot to a waiting customer: the slot is booked for them and the offer is mailed; a refusal text otherwise.</summary>
    private static string? Offrir(ResourceStore store, Guid id, JsonObject attente, Guid employe, DateTime debutUtc)
    {
        if (store.Get("employees", employe) is null) return "Employé(e) introuvable.";
        var rdv = Rdv(store, G(attente, "customerId")!.Value, employe, G(attente, "serviceId")!.Value, debutUtc, 0m, "Offert depuis la liste d'attente", out var refus);
        if (rdv is null) return refus;
        var maintenant = DateTime.UtcNow;
        (attente["status"], attente["offeredAtUtc"], attente["offerExpiresAtUtc"]) = (nameof(WaitlistStatus.Offered), maintenant, maintenant.AddMinutes(Reglages(store).OfferMinutes));
        (attente["offerStart"], attente["offerEmployeeId"], attente["offerEmployeeName"]) = (debutUtc, employe.ToString(), rdv["employeeName"]?.DeepClone());
        (attente["bookedAppointmentId"], attente["offerCount"]) = (rdv["id"]?.DeepClone(), (int)D(attente, "offerCount") + 1);
        store.Replace("salon/waitlist", id, attente);
        Envoyer(store, S(attente, "customerEmail"), "Une place s'est libérée",
            $"{S(attente, "serviceName")} le {debutUtc.ToLocalTime():yyyy-MM-dd HH:mm} avec {rdv["employeeName"]} : acceptez l'offre avant {attente["offerExpiresAtUtc"]!.GetValue<DateTime>().ToLocalTime():HH:mm}.");
        return null;
    }

    private static void Rappeler(ResourceStore store, SalonAppointment a, AppointmentReminderKind type)
    {
        var courriel = Courriel(store, a);
        store.Add("salon/reminders/log", new JsonObject
        {
            ["appointmentId"] = a.Id.ToString(), ["kind"] = type.ToString(), ["channel"] = "email", ["toAddress"] = courriel, ["sentAtUtc"] = DateTime.UtcNow
        });
        var r = Reglages(store);
        Envoyer(store, courriel, "Rappel de votre rendez-vous", $"{a.ServiceName} le {a.ScheduledStartUtc.ToLocalTime():yyyy-MM-dd HH:mm} avec {a.EmployeeName}."
            + (r.IncludeConfirmLink ? " Confirmez ou annulez en un clic." : "") + (string.IsNullOrWhiteSpace(r.ExtraMessage) ? "" : " " + r.ExtraMessage));
    }

    private static void Envoyer(ResourceStore store, string a, string sujet, string corps) =>
        store.Add("salon/outbox", new JsonObject { ["to"] = a, ["subject"] = sujet, ["body"] = corps, ["sentAtUtc"] = DateTime.UtcNow });

    private static bool Rappelable(ResourceStore store, SalonAppointment a) => a.ScheduledStartUtc > DateTime.UtcNow
        && a.Status is SalonAppointmentStatus.Scheduled or SalonAppointmentStatus.Confirmed && Courriel(store, a).Length > 0;

    private static string Courriel(ResourceStore store, SalonAppointment a) => S(store.Get("customers", a.CustomerId), "email");

    private static AppointmentReminderSettings Reglages(ResourceStore store) =>
        store.List("salon/reminders/settings").FirstOrDefault()?.Deserialize<AppointmentReminderSettings>(Json) ?? new AppointmentReminderSettings();

    private static List<SalonAppointment> Rdvs(ResourceStore store) => store.List("salon/appointments")
        .Select(a => a.Deserialize<SalonAppointment>(Json)!).ToList();

    private static string Nom(JsonNode? e) => S(e, "name") is { Length: > 0 } n ? n : $"{S(e, "firstName")} {S(e, "lastName")}".Trim();

    private static DateTime Local(DateTime utc) => DateTime.SpecifyKind(utc.ToLocalTime(), DateTimeKind.Unspecified);

    private static string S(JsonNode? o, string p) =>
        o?[p] is not JsonValue v ? "" : v.GetValueKind() == JsonValueKind.String ? v.Deserialize<string>()! : v.ToJsonString();

    private static Guid? G(JsonNode? o, string p) => Guid.TryParse(S(o, p), out var g) ? g : null;

    private static DateTime? Dt(JsonNode? o, string p) => o?[p] is JsonValue v && v.TryGetValue(out DateTime d) ? d.ToUniversalTime() : null;

    private static decimal D(JsonNode? o, string p) =>
        decimal.TryParse(S(o, p), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

    private static IResult Err(string message, int statut = 400) => Results.Json(new { error = message }, statusCode: statut);
}
