using System.Text;
using System.Linq;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Conformite;

// Logique pure du champ A2 Conformité et rapports salariaux transparents (EVO-03).
public static class A2Conformite
{
    // Loi 25 — demande d'accès ou caviardage : 30 jours (art. 32, 33) ; incident : conservation 5 ans.
    public static DateTime EcheanceDemande(DateTime recueUtc) => recueUtc.AddDays(30);
    public static DateTime ConserverJusquau(DateTime priseConnaissanceUtc) => priseConnaissanceUtc.AddYears(5);
    /// <summary>
    /// Deletion becomes allowed at exactly five years after awareness, inclusive.
    /// </summary>
    public static bool SuppressionIncidentPermise(DateTime priseConnaissanceUtc, DateTime maintenantUtc) =>
        maintenantUtc >= ConserverJusquau(priseConnaissanceUtc);

    // Suivi des délais des demandes Loi 25.
    public static int JoursRestants(PrivacyRequest r, DateTime maintenantUtc) => (int)Math.Ceiling((r.DueAtUtc - maintenantUtc).TotalDays);
    /// <summary>
    /// A request counts as overdue only while it is unanswered and still Received or InProgress,
    /// and only once the current time is strictly past the due date.
    /// </summary>
    public static bool EnRetard(PrivacyRequest r, DateTime maintenantUtc) =>
        !r.RespondedAtUtc.HasValue && r.Status is PrivacyRequestStatus.Received or PrivacyRequestStatus.InProgress && maintenantUtc > r.DueAtUtc;

    // Appréciation du risque — Loi 25, art. 3.5 et 3.7 : aviser la Commission et l'intéressé si le
    // prejudice est SERIEUX. Une fois évalué, l'obligation d'aviser découle du constat.
    public static void Evaluer(PrivacyIncident i, bool prejudiceSerieux, string notes, DateTime maintenantUtc)
    {
        i.SeriousHarm = prejudiceSerieux ? SeriousHarmAssessment.Yes : SeriousHarmAssessment.No;
        i.SeriousHarmNotes = notes;
        i.SeriousHarmAssessedAtUtc = maintenantUtc;
        // Both notices follow the harm finding, so re-evaluating as not serious clears them.
        i.RequiresCaiNotification = prejudiceSerieux;
        i.RequiresIndividualNotification = prejudiceSerieux;
    }

    // Avis obligatoires encore en attente avant de pouvoir clore un incident Loi 25.
    public static IReadOnlyList<string> AvisManquants(PrivacyIncident i)
    {
        var m = new List<string>();
        // An unevaluated incident blocks closing before any notice can be required.
        if (i.SeriousHarm == SeriousHarmAssessment.NotAssessed) m.Add("Évaluer le risque de préjudice sérieux");
        if (i.RequiresCaiNotification && !i.CaiNotifiedAtUtc.HasValue) m.Add("Aviser la Commission d'accès à l'information");
        if (i.RequiresIndividualNotification && !i.IndividualsNotifiedAtUtc.HasValue) m.Add("Aviser les personnes concernées");
        return m;
    }

    // ---- Exports CSV conformité ----

    public static string Csv(IEnumerable<string[]> lignes)
    {
        // The byte-order mark is written first so Excel reads the file as UTF-8; the separator is
        // ";" and rows end with CRLF.
        var sb = new StringBuilder("\uFEFF"); // BOM UTF-8 pour Excel québécois
        foreach (var ligne in lignes) sb.Append(string.Join(";", ligne.Select(Cellule))).Append("\r\n");
        return sb.ToString();
    }
    public static string Cellule(string? v)
    {
        v ??= "";
        // Prefixing an apostrophe keeps Excel from treating text that starts with =, +, -, @, tab
        // or CR as a formula; a value like "-5" is therefore exported as "'-5".
        if (v.Length > 0 && "=+-@\t\r".Contains(v[0])) v = "'" + v;
        // A cell is quoted only when it contains the separator, a quote or a line break, with
        // inner quotes doubled, so "a;b" becomes "\"a;b\"".
        return v.IndexOfAny(new[] { ';', '"', '\n', '\r' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;
    }

    // ---- Analyse d'équité salariale — CNESST, guide Mon équité salariale ----

    // Prédominance de genre à 60 %.
    public static PayEquityPredominance Predominance(PayEquityCategory c)
    {
        var tot = c.FemaleCount + c.MaleCount;
        // With no employees counted, the category is treated as mixed rather than dividing by
        // zero.
        if (tot <= 0) return PayEquityPredominance.Mixed;
        // A category is female-predominant at 60 % or more women; at 6 women and 4 men the share
        // is exactly 0.60, so the category counts as female.
        var part = (decimal)c.FemaleCount / tot;
        return part >= 0.60m ? PayEquityPredominance.Female
            : (decimal)c.MaleCount / tot >= 0.60m ? PayEquityPredominance.Male
            : PayEquityPredominance.Mixed;
    }

    // Valeur d'une catégorie = somme des points × poids du facteur.
    public static decimal Valeur(Guid categoryId, IReadOnlyCollection<PayEquityScore> scores, IReadOnlyCollection<PayEquityFactor> facteurs) =>
        scores.Where(s => s.CategoryId == categoryId)
            .Sum(s => s.Points * (facteurs.FirstOrDefault(f => f.Id == s.FactorId)?.Weight ?? 0m));

    // Méthode de la comparaison entre groupes. Pour chaque catégorie à prédominance féminine :
    // si une catégorie masculine a une valeur identique → salaire de comparaison ; sinon on
    // régresse le salaire des catégories masculines sur la valeur (méthode CNESST, guide 3.3).
    // Écart = salaire de comparaison − salaire réel (0 si la catégorie n'est pas à prédominance
    // féminine ou si elle est déjà au-dessus de la comparaison). EXIGENCES 11.2.3.d.
    public static List<EquiteCategorieResultat> Analyser(
        IReadOnlyCollection<PayEquityCategory> cats,
        IReadOnlyCollection<PayEquityScore> scores,
        IReadOnlyCollection<PayEquityFactor> facteurs,
        decimal tolerance = 0m)
    {
        var enrichies = cats.Select(c => (Cat: c, Pred: Predominance(c), Valeur: Valeur(c.Id, scores, facteurs))).ToList();
        var hommes = enrichies.Where(x => x.Pred == PayEquityPredominance.Male).ToList();

        // Droite de régression des catégories masculines : salaire = a + b × valeur.
        decimal pente = 0m, intercept = 0m;
        var regression = false;
        // The regression needs at least two distinct male values; with one value or none, female
        // categories without an equal match get no comparison salary and a zero gap.
        if (hommes.Select(h => h.Valeur).Distinct().Count() >= 2)
        {
            var mx = hommes.Average(h => h.Valeur);
            var my = hommes.Average(h => h.Cat.AnnualSalary);
            var den = hommes.Sum(h => (h.Valeur - mx) * (h.Valeur - mx));
            if (den != 0m)
            {
                pente = hommes.Sum(h => (h.Valeur - mx) * (h.Cat.AnnualSalary - my)) / den;
                intercept = my - pente * mx;
                regression = true;
            }
        }

        var resultats = new List<EquiteCategorieResultat>();
        foreach (var (cat, pred, valeur) in enrichies)
        {
            decimal? comparaison = null;
            string methode;
            if (pred == PayEquityPredominance.Female)
            {
                // Exact value equality is used when tolerance is 0; a female category within
                // tolerance of several male ones gets their average salary, not the nearest one.
                var masculineEgale = hommes.Where(h => Math.Abs(h.Valeur - valeur) <= tolerance).ToList();
                if (masculineEgale.Count > 0)
                {
                    comparaison = Math.Round(masculineEgale.Average(h => h.Cat.AnnualSalary), 2, MidpointRounding.AwayFromZero);
                    methode = "Catégorie masculine de même valeur";
                }
                else if (regression)
                {
                    comparaison = Math.Round(intercept + pente * valeur, 2, MidpointRounding.AwayFromZero);
                    methode = "Droite de régression des catégories masculines";
                }
                else methode = "Comparaison impossible (pas assez de catégories masculines évaluées)";
            }
            else methode = pred == PayEquityPredominance.Male ? "Catégorie de comparaison" : "Catégorie mixte : non comparée";

            // The gap is never negative: a female category paid at or above its comparison salary
            // gets 0.
            var ecart = comparaison.HasValue && comparaison.Value > cat.AnnualSalary
                ? Math.Round(comparaison.Value - cat.AnnualSalary, 2, MidpointRounding.AwayFromZero) : 0m;
            resultats.Add(new EquiteCategorieResultat(cat.Id, cat.Name, pred, valeur, cat.AnnualSalary, comparaison, ecart, methode));
        }
        return resultats;
    }

    // Rapport affichable pour les personnes salariées, en français (EXIGENCES 11.2.4).
    public static string RapportAffichage(IReadOnlyCollection<EquiteCategorieResultat> r,
        IReadOnlyCollection<PayEquityAdjustment> ajustements, string entreprise, DateTime dateUtc)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Équité salariale — résultats de l'exercice — {entreprise}");
        sb.AppendLine($"Date : {dateUtc:yyyy-MM-dd}");
        sb.AppendLine();
        sb.AppendLine("Catégories d'emplois évaluées (prédominance, valeur, salaire annuel moyen) :");
        foreach (var x in r)
        {
            var pred = x.Predominance == PayEquityPredominance.Female ? "prédominance féminine"
                : x.Predominance == PayEquityPredominance.Male ? "prédominance masculine" : "mixte";
            sb.AppendLine($"- {x.Name} : {pred} ; valeur {x.Valeur:0.##} ; {x.Salaire:N2} $");
        }
        sb.AppendLine();
        var ecarts = r.Where(x => x.Ecart > 0).ToList();
        if (ecarts.Count == 0)
            sb.AppendLine("Écarts salariaux constatés : aucun.");
        else
        {
            sb.AppendLine("Écarts salariaux constatés et ajustements :");
            foreach (var x in ecarts)
            {
                // Only the first adjustment found for a category is shown.
                var aj = ajustements.FirstOrDefault(j => j.CategoryId == x.CategoryId);
                sb.Append($"- {x.Name} : écart annuel {x.Ecart:N2} $");
                if (aj != null) sb.Append($" ; ajustement {aj.AnnualAmount:N2} $ ({aj.Status})" +
                    (aj.EffectiveDate is { } d ? $" à compter du {d:yyyy-MM-dd}" : ""));
                sb.AppendLine();
            }
        }
        sb.AppendLine();
        // The next maintenance date is five years after the report date.
        sb.AppendLine($"Prochaine évaluation du maintien de l'équité : au plus tard {dateUtc.AddYears(5):yyyy-MM-dd}.");
        sb.AppendLine("Aide à la tenue de dossiers seulement : ne remplace pas un avis juridique. Valeurs légales à confirmer aux sources officielles.");
        return sb.ToString();
    }
}
