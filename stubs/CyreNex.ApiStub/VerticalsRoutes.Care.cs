using System.Text.Json.Nodes;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

// Garderie (présences et relevé annuel) et clinique médicale (routes /api/Medical*, à la racine du serveur).
public static partial class VerticalsRoutes
{
    private const string Enfants = "daycare/children", Presences = "daycare/attendance";
    private const string Patients = "medical/patients", Actes = "medical/act-codes", Visites = "medical/visits";

    private static void MapDaycare(WebApplication app, ResourceStore store)
    {
        app.MapPost("/api/tenant/" + Enfants, (JsonObject corps) =>
        {
            var c = Lire<DaycareChild>(corps);
            if (string.IsNullOrWhiteSpace(c.FirstName) || string.IsNullOrWhiteSpace(c.LastName)) return Erreur("Le prénom et le nom de l'enfant sont requis.");
            if (c.BirthDate == default) return Erreur("La date de naissance de l'enfant est requise.");
            if (c.ParentCustomerId is not { } parent || store.Get("customers", parent) is not { } client)
                return Erreur("Le parent payeur (client) est requis pour inscrire l'enfant : il reçoit les factures et le Relevé 24.");
            c.ParentName = Texte(client, "name");
            return Creer(store, Enfants, c);
        });
        app.MapPut("/api/tenant/" + Enfants + "/{id:guid}/parent-sin", (Guid id, JsonObject corps) =>
        {
            var chiffres = new string((corps["sin"]?.GetValue<string>() ?? "").Where(char.IsDigit).ToArray());
            return chiffres.Length != 9
                ? Erreur("Le NAS du parent doit compter 9 chiffres.")
                : Modifier<DaycareChild>(store, Enfants, id, c => c.ParentSin = $"{chiffres[..3]} {chiffres[3..6]} {chiffres[6..]}");
        });
        app.MapDelete("/api/tenant/" + Enfants + "/{id:guid}/parent-sin", (Guid id) => Modifier<DaycareChild>(store, Enfants, id, c => c.ParentSin = null));

        app.MapGet("/api/tenant/" + Presences, (DateTime date) =>
            Results.Ok(Tous<DaycareAttendance>(store, Presences).Where(p => p.Date.Date == date.Date).OrderBy(p => p.DisplayName)));
        // Une présence par enfant et par date : une nouvelle saisie remplace l'ancienne.
        app.MapPost("/api/tenant/" + Presences, (JsonObject corps) =>
        {
            var p = Lire<DaycareAttendance>(corps);
            if (store.Get(Enfants, p.ChildId) is not { } enfant) return Erreur("Enfant introuvable.");
            if (p.AbsenceReason is null && (p.TimeIn is null || p.TimeOut is null)) return Erreur("Saisissez l'arrivée et le départ, ou le motif d'absence.");
            if (p.TimeOut < p.TimeIn) return Erreur("Le départ précède l'arrivée.");
            if (p.AbsenceReason is not null) (p.TimeIn, p.TimeOut) = (null, null);
            p.DisplayName = Lire<DaycareChild>(enfant).DisplayName;
            p.Date = p.Date.Date;
            foreach (var ancienne in Tous<DaycareAttendance>(store, Presences).Where(a => a.ChildId == p.ChildId && a.Date == p.Date))
                store.Remove(Presences, ancienne.Id);
            return Creer(store, Presences, p);
        });

        // Relevé annuel (base du Relevé 24) : jours présents × tarif, pour les places non subventionnées.
        app.MapGet("/api/tenant/daycare/summary/{year:int}", (int year) =>
        {
            var presences = Tous<DaycareAttendance>(store, Presences).Where(p => p.Date.Year == year && p.AbsenceReason is null).ToList();
            var enfants = Tous<DaycareChild>(store, Enfants);
            var lignes = enfants.Where(c => !c.Subsidized).OrderBy(c => c.DisplayName).Select(c =>
            {
                var jours = presences.Count(p => p.ChildId == c.Id);
                return new
                {
                    childId = c.Id, displayName = c.DisplayName, birthDate = c.BirthDate, parentName = c.ParentName, parentSin = c.ParentSin,
                    subsidizedForCredit = true, missingSin = c.ParentSin is null, days = jours, dailyRate = c.DailyRate, total = jours * c.DailyRate
                };
            }).ToList();
            return Results.Ok(new
            {
                year, children = lignes, subsidized = enfants.Where(c => c.Subsidized).Select(c => c.DisplayName),
                totalDays = lignes.Sum(l => l.days), totalRevenue = lignes.Sum(l => l.total)
            });
        });
    }

    private static void MapMedical(WebApplication app, ResourceStore store)
    {
        app.MapGet("/api/MedicalPatients", () => Results.Ok(store.List(Patients)));
        app.MapPost("/api/MedicalPatients", (JsonObject corps) =>
        {
            if (!Guid.TryParse(Texte(corps, "customerPartyId"), out var client) || store.Get("customers", client) is not { } fiche)
                return Erreur("Choisissez le client lié au patient.");
            corps["fullName"] = Texte(fiche, "name");
            store.Add(Patients, corps);
            return Results.Ok(corps);
        });
        app.MapDelete("/api/MedicalPatients/{id:guid}", (Guid id) => Supprimer(store, Patients, id, "Patient"));

        app.MapGet("/api/MedicalActCodes", () => Results.Ok(store.List(Actes)));
        app.MapPost("/api/MedicalActCodes", (JsonObject corps) =>
        {
            var a = Lire<MedicalActCode>(corps);
            if (string.IsNullOrWhiteSpace(a.Code) || string.IsNullOrWhiteSpace(a.Name)) return Erreur("Le code et le nom de l'acte sont requis.");
            if (Tous<MedicalActCode>(store, Actes).Any(x => x.Code == a.Code)) return Erreur($"Le code {a.Code} existe déjà.");
            return Creer(store, Actes, a);
        });
        // Liste de départ : les codes que l'écran nomme (9162, 9186), une seule fois.
        app.MapPost("/api/MedicalActCodes/seed-defaults", () =>
        {
            if (store.List(Actes).Count == 0)
                foreach (var (code, nom, duree) in new[] { ("9162", "Examen complet", 30), ("9186", "Examen ordinaire", 15) })
                    store.Add(Actes, Objet(new MedicalActCode { Code = code, Name = nom, Specialty = "Médecine générale", DefaultDurationMinutes = duree }));
            return Results.Ok(new { count = store.List(Actes).Count });
        });
        app.MapDelete("/api/MedicalActCodes/{id:guid}", (Guid id) => Supprimer(store, Actes, id, "Code d'acte"));

        app.MapGet("/api/MedicalVisits", () => Results.Ok(store.List(Visites)));
        app.MapPost("/api/MedicalVisits", (JsonObject corps) =>
        {
            var v = Lire<MedicalVisit>(corps);
            if (store.Get(Patients, v.PatientId) is not { } patient) return Erreur("Choisissez le patient de la visite.");
            if (store.Get("payroll/employees", v.ProfessionalId) is not { } pro) return Erreur("Choisissez le professionnel de la visite.");
            v.VisitNumber = $"V-{store.List(Visites).Count + 1:000000}";
            v.PatientName = Texte(patient, "fullName") ?? "";
            v.ProfessionalName = $"{Texte(pro, "firstName")} {Texte(pro, "lastName")}".Trim();
            v.Status = MedicalVisitStatus.Scheduled;
            return Creer(store, Visites, v);
        });
        // Revenus de la période par payeur : visites facturables (ni annulées ni absences), facturé, perçu et reste.
        app.MapGet("/api/MedicalVisits/revenue", (DateTime from, DateTime to) =>
        {
            var visites = Tous<MedicalVisit>(store, Visites).Where(v => v.VisitDate >= DateOnly.FromDateTime(from) && v.VisitDate <= DateOnly.FromDateTime(to)
                && v.Status is not (MedicalVisitStatus.Cancelled or MedicalVisitStatus.NoShow)).ToList();
            decimal percu(MedicalVisit v) => v.PaidByPayer + v.PaidByPatient;
            return Results.Ok(new
            {
                visitCount = visites.Count, totalBilled = visites.Sum(v => v.TotalAmount), totalCollected = visites.Sum(percu),
                outstanding = visites.Sum(v => v.TotalAmount - percu(v)),
                byPayer = visites.GroupBy(v => v.PayerKind).OrderBy(g => g.Key).Select(g => new
                {
                    payerKind = g.Key.ToString(), visitCount = g.Count(), billed = g.Sum(v => v.TotalAmount), collected = g.Sum(percu)
                })
            });
        });

        // Les clients qui n'ont pas encore de dossier patient, et les professionnels (les employés de la paie).
        app.MapGet("/api/Parties", () =>
        {
            var lies = store.List(Patients).Select(p => Texte(p!.AsObject(), "customerPartyId")).ToHashSet();
            return Results.Ok(store.List("customers").Select(c => c!.AsObject()).Where(c => !lies.Contains(Texte(c, "id")))
                .Select(c => new { id = Texte(c, "id"), fullName = Texte(c, "name"), email = Texte(c, "email") }));
        });
        app.MapGet("/api/Staff", () => Results.Ok(store.List("payroll/employees").Select(e => e!.AsObject()).Select(e => new
        {
            id = Texte(e, "id"), firstName = Texte(e, "firstName"), lastName = Texte(e, "lastName"),
            isActive = Texte(e, "status") is null or "Active" or "0"
        })));
    }

    private static IResult Supprimer(ResourceStore store, string ressource, Guid id, string quoi) =>
        store.Remove(ressource, id) ? Results.NoContent() : Introuvable(quoi);
}
