using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Cloture
{
    /// <summary>
    /// Clôture de période (Bloc 1 phase A) — la logique pure, sans rien de la base ni du réseau : les
    /// bornes d'une période, l'inventaire des tâches applicables à sa fréquence de taxes, le garde de
    /// clôture et le garde d'écriture. C'est elle que les tests couvrent.
    /// </summary>
    public static class B1Cloture
    {
        private static readonly string[] Mois = ["janvier", "février", "mars", "avril", "mai", "juin",
            "juillet", "août", "septembre", "octobre", "novembre", "décembre"];

        // Codes des tâches de clôture.
        public const string TRapprochements = "rapprochements-bancaires";
        public const string TBrouillons     = "ecritures-brouillon";
        public const string TTpsTvq         = "tps-tvq";
        public const string TPaie           = "paie-approuvee";
        public const string TDas            = "das-remise";
        public const string TCnesst         = "cnesst";
        public const string TRl1            = "rl1-t4";
        public const string TAmortissements = "amortissements";
        public const string TRegularisations= "regularisations";
        public const string TComptesZero    = "comptes-a-zero";

        /// <summary>Dates de début et de fin d'une période (en jours calendaires inclus).</summary>
        public static (DateTime Debut, DateTime Fin) Bornes(ClosePeriodKind kind, int year, int index)
        {
            if (kind == ClosePeriodKind.Month)
            {
                // Only the index is checked here. A year outside DateTime's range still throws
                // from the DateTime constructor.
                if (index is < 1 or > 12) throw new ArgumentOutOfRangeException(nameof(index), "Mois de 1 à 12.");
                var debut = new DateTime(year, index, 1);
                // The first of the next month minus one day gives the last day, so February 2024
                // ends on the 29th.
                return (debut, debut.AddMonths(1).AddDays(-1));
            }
            if (index is < 1 or > 4) throw new ArgumentOutOfRangeException(nameof(index), "Trimestre de 1 à 4.");
            // Quarter q starts in month 3(q−1)+1: Q1 in January, Q2 in April, Q3 in July, Q4 in
            // October.
            var d = new DateTime(year, ((index - 1) * 3) + 1, 1);
            return (d, d.AddMonths(3).AddDays(-1));
        }

        /// <summary>
        /// There is no range check here. A month index outside 1–12 throws when reading Mois, while
        /// a quarter label accepts any index.
        /// </summary>
        public static string Libelle(ClosePeriodKind kind, int year, int index) =>
            kind == ClosePeriodKind.Month ? $"{Mois[index - 1]} {year}" : $"T{index} {year}";

        /// <summary>
        /// La période close qui contient une date donnée, ou <c>null</c>. Les périodes se recoupent
        /// (mois ⊂ trimestre) : si les deux sont closes pour un même jour, c'est la plus fine qui compte,
        /// puisqu'elle est celle qui s'affiche à l'utilisateur.
        /// </summary>
        public static ClosePeriod? PeriodeCloseContenant(IEnumerable<ClosePeriod> periodes, DateTime date)
        {
            // The time of day is dropped, so an entry at 23:59 on the end date still falls inside
            // the period.
            var d = date.Date;
            // If a closed month and its closed quarter both contain the date, the month is
            // returned. Among periods of the same kind, input order decides.
            return periodes
                .Where(p => p.Status == ClosePeriodStatus.Closed && p.StartDate.Date <= d && d <= p.EndDate.Date)
                .OrderBy(p => p.Kind == ClosePeriodKind.Month ? 0 : 1) // un mois avant le trimestre qui le contient
                .FirstOrDefault();
        }

        /// <summary>Message lisible expliquant pourquoi on ne peut pas écrire dans une période.</summary>
        public static string MessageRefus(ClosePeriod p) =>
            $"La période {Libelle(p.Kind, p.Year, p.Index)} est close : aucune écriture ne peut y être inscrite. " +
            $"Un administrateur doit d'abord la rouvrir (avec un motif) dans « Clôture de période ».";

        /// <summary>
        /// Les tâches qui s'appliquent à une période, selon sa fréquence de taxes et le mois de fin
        /// d'exercice. Notes d'audit retenues : TPS/TVQ seulement aux mois d'échéance (fréquence annuelle
        /// = mois de fin d'exercice, d'où <paramref name="finExerciceMois"/>) ; RL-1/T4 en décembre ;
        /// CNESST à chaque trimestre ; paie toujours (aucune exemption légale).
        /// </summary>
        public static IReadOnlyList<TacheDef> TachesApplicables(ClosePeriodKind kind, int year, int index,
            TaxFilingFrequency freq, int finExerciceMois)
        {
            // Only the end date drives the date-based tasks. A December month and a Q4 both end on
            // December 31 and get RL-1/T4.
            var fin = Bornes(kind, year, index).Fin;
            var taches = new List<TacheDef>
            {
                new(TRapprochements, "Rapprochements bancaires faits",
                    "Aucune transaction bancaire de la période sans rapprochement ni écriture.", Auto: true),
                new(TBrouillons, "Aucune écriture en brouillon",
                    "Toute écriture de la période est comptabilisée ou supprimée.", Auto: true),
            };
            // With a quarterly frequency, every quarter gets this task. A month gets it only if it
            // is March, June, September or December.
            if (TpsTvqApplicable(fin, freq, finExerciceMois))
                taches.Add(new(TTpsTvq, "TPS/TVQ calculées",
                    "La déclaration couvrant la fin de la période est préparée (prête, déposée ou acceptée).", Auto: true));
            taches.Add(new(TPaie, "Paie de la période approuvée",
                "Toutes les périodes de paie de cette période sont approuvées ou payées.", Auto: true));
            taches.Add(new(TDas, "DAS remises (impôt, RRQ, AE, RQAP, FSS)",
                "Attestez que les retenues à la source de la période ont été remises.", Auto: false));
            // CNESST appears only on quarter periods, never on month periods, even for the last
            // month of a quarter.
            if (kind == ClosePeriodKind.Quarter)
                taches.Add(new(TCnesst, "CNESST : cotisation vérifiée",
                    "Attestez que la cotisation CNESST du trimestre est inscrite (ou en provision).", Auto: false));
            // This is true only for a period ending on December 31: the month of December or Q4.
            if (fin.Month == 12 && fin.Day == 31)
                taches.Add(new(TRl1, "RL-1 et T4 prêts à produire",
                    "Les déclarations annuelles RL-1 / T4 de l'année sont préparées.", Auto: true));
            taches.Add(new(TAmortissements, "Amortissements passés",
                "Une écriture d'amortissement (DEPR) existe pour chaque mois de la période.", Auto: true));
            taches.Add(new(TRegularisations, "Écritures de régularisation",
                "Charges à payer, produits reportés, frais payés d'avance : attestez qu'elles sont passées.", Auto: false));
            taches.Add(new(TComptesZero, "Comptes de transit à zéro",
                "Les comptes de passage, d'attente ou de compensation sont soldés à la fin de la période.", Auto: true));
            return taches;
        }

        /// <summary>Vrai si la période couvre une échéance de déclaration TPS/TVQ.</summary>
        public static bool TpsTvqApplicable(DateTime finPeriode, TaxFilingFrequency freq, int finExerciceMois)
        {
            int m = finPeriode.Month;
            return freq switch
            {
                TaxFilingFrequency.Monthly => true,
                TaxFilingFrequency.Quarterly => m % 3 == 0, // mars, juin, septembre, décembre
                _ => m == (finExerciceMois is >= 1 and <= 12 ? finExerciceMois : 12),
            };
        }

        /// <summary>
        /// Le nom de compte ressemble-t-il à un compte de transit/d'attente (à zéro en fin de période) ?
        /// Heuristique sur le nom ; un compte bancaire se nomme autrement et n'est donc pas concerné.
        /// </summary>
        public static bool CompteDePassage(string? nom)
        {
            if (string.IsNullOrWhiteSpace(nom)) return false;
            // Input is lowercased invariantly, and the keywords are lowercase. Accents are not
            // folded, which is why both "à classer" and "a classer" are listed.
            var n = nom.ToLowerInvariant();
            var mots = new[] { "transit", "attente", "suspens", "compensation", "passage", "à classer", "a classer", "clearing", "non affect" };
            // This is a substring match: "Compte d'attente TPS" matches, and so would any name
            // merely containing "passage".
            return mots.Any(m => n.Contains(m));
        }

        /// <summary>
        /// Le garde de clôture : aucune tâche ouverte, sinon la liste des libellés à résoudre. Une tâche
        /// déjà close ou sans objet ne bloque pas.
        /// </summary>
        public static (bool Autorise, IReadOnlyList<string> Bloquantes) PeutFermer(IEnumerable<(string Cle, string Libelle, EtatTache Etat)> taches)
        {
            // Only AFaire and EnCours block closing; Fait, SansObjet and Dispense do not. An empty
            // list allows closing.
            var ouvertes = taches.Where(t => t.Etat is EtatTache.AFaire or EtatTache.EnCours)
                                 .Select(t => t.Libelle).ToList();
            return (ouvertes.Count == 0, ouvertes);
        }

        public enum EtatTache { Fait = 1, EnCours = 2, AFaire = 3, SansObjet = 4, Dispense = 5 }

        /// <summary>Une tâche de la liste de clôture : son code, son libellé, son aide et si elle est vérifiée automatiquement.</summary>
        public sealed record TacheDef(string Cle, string Libelle, string Aide, bool Auto);

        /// <summary>
        /// État d'une tâche attestée, selon son enregistrement : absent = afaire, présent attesté =
        /// fait, présent dispensé = dispensé.
        /// </summary>
        public static EtatTache EtatAttestation(ClosePeriodTask? t)
        {
            if (t is null) return EtatTache.AFaire;
            // Waived wins over Attested. A record that is neither waived nor attested still counts
            // as to do.
            return t.Waived ? EtatTache.Dispense : t.Attested ? EtatTache.Fait : EtatTache.AFaire;
        }

        /// <summary>
        /// Le garde d'écriture : l'écriture est-elle datée dans une période close ? Renvoie le message à
        /// montrer, ou <c>null</c> si l'inscription peut se poursuivre.
        /// </summary>
        public static string? RefuserEcriture(IEnumerable<ClosePeriod> periodes, DateTime dateEcriture)
        {
            var p = PeriodeCloseContenant(periodes, dateEcriture);
            return p is null ? null : MessageRefus(p);
        }

        /// <summary>
        /// Valide une demande de réouverture : la période doit être close et le motif suffisant (5
        /// caractères au moins — « ok » ne trace rien d'utile). Renvoie le message d'erreur, ou
        /// <c>null</c> si tout est bon.
        /// </summary>
        public static string? ValiderReouverture(ClosePeriod p, string? motif)
        {
            // Only a closed period can be reopened; an open one is rejected before the reason is
            // looked at.
            if (p.Status != ClosePeriodStatus.Closed) return "Cette période n'est pas close.";
            // Length is counted after trimming, so padding with spaces cannot reach the
            // five-character minimum.
            if (string.IsNullOrWhiteSpace(motif) || motif.Trim().Length < 5)
                return "Un motif d'au moins 5 caractères est obligatoire pour rouvrir une période.";
            return null;
        }

        public static string Json(object o) => JsonSerializer.Serialize(o);
    }
}
