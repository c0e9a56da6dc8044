namespace CyreNex.Tenant.Domain.B4;

/// <summary>Planification de capacité par poste : besoin hebdomadaire (heures demandées) vs capacité disponible.</summary>
public static class Capacite
{
    public const int JoursOuvrablesParSemaine = 5;
    public const decimal HeuresParJourParDefaut = 8m;

    public sealed record Poste(Guid Id, string Code, string Nom, decimal Capacite);

    /// <summary>Besoin : minutes par unité et quantité d'un ordre, rattachées à la semaine de la date de début de l'opération.</summary>
    public sealed record Besoin(Guid PosteId, string NumeroOrdre, DateTime DebutUtc, decimal MinutesParUnite, decimal Quantite);

    /// <summary>Lundi (début de semaine ISO) d'une date.</summary>
    public static DateTime LundiDe(DateTime d)
    {
        var jour = d.Date;
        // DayOfWeek has Sunday as 0, so adding 6 modulo 7 maps Sunday to 6 and Monday to 0.
        var decalage = ((int)jour.DayOfWeek + 6) % 7; // lundi = 0
        return jour.AddDays(-decalage);
    }

    public sealed record Semaine(DateTime Lundi, decimal HeuresCharge, decimal HeuresCapacite, decimal Pourcentage, bool Surcharge, List<string> Ordres);

    public sealed record PostePlan(Guid PosteId, string Code, string Nom, List<Semaine> Semaines, bool SurchargeSurHorizon);

    /// <summary>Calcule, pour chaque poste, la charge cumulée par semaine et la capacité disponible sur l'horizon détaillé.</summary>
    public static List<PostePlan> Planifier(IEnumerable<Poste> postes, IEnumerable<Besoin> besoins, DateTime aujourdhui, int semaines = 8, decimal heuresParJour = 8m)
    {
        semaines = Math.Clamp(semaines, 1, 52);
        heuresParJour = heuresParJour <= 0 ? HeuresParJourParDefaut : heuresParJour;
        var debut = LundiDe(aujourdhui);
        var liste = besoins.ToList();
        var resultat = new List<PostePlan>();

        foreach (var p in postes.OrderBy(x => x.Code))
        {
            // Capacity multiplies hours per day by five working days; for example, 1.5 × 8 × 5
            // gives 60 hours.
            var capaciteSemaine = Math.Round(p.Capacite * heuresParJour * JoursOuvrablesParSemaine, 2, MidpointRounding.AwayFromZero);
            var plageSemaines = new List<Semaine>();
            for (var i = 0; i < semaines; i++)
            {
                var lundi = debut.AddDays(7 * i);
                // A need with no start date counts in the current week.
                var dansCetteSemaine = liste.Where(b => b.PosteId == p.Id && LundiDe(b.DebutUtc == default ? aujourdhui : b.DebutUtc) == lundi).ToList();

                // les ordres déjà en retard (début avant le début de l'horizon) tombent dans la première semaine
                if (i == 0)
                    dansCetteSemaine.AddRange(liste.Where(b => b.PosteId == p.Id && b.DebutUtc != default && LundiDe(b.DebutUtc) < debut));

                var heuresCharge = Math.Round(dansCetteSemaine.Sum(b => b.MinutesParUnite * b.Quantite) / 60m, 2, MidpointRounding.AwayFromZero);
                // With zero capacity, any load is shown as 999 percent as a marker, and no load as
                // 0.
                var pourcentage = capaciteSemaine <= 0 ? (heuresCharge > 0 ? 999 : 0) : Math.Round(heuresCharge / capaciteSemaine * 100m, 1);
                // Surcharge is strict: a load exactly equal to capacity is not flagged.
                plageSemaines.Add(new Semaine(lundi, heuresCharge, capaciteSemaine, pourcentage, heuresCharge > capaciteSemaine,
                    dansCetteSemaine.Select(b => b.NumeroOrdre).Distinct().OrderBy(x => x).ToList()));
            }
            resultat.Add(new PostePlan(p.Id, p.Code, p.Nom, plageSemaines, plageSemaines.Any(s => s.Surcharge)));
        }
        return resultat;
    }
}
