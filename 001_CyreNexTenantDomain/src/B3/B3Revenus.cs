namespace CyreNex.Tenant.Domain.B3;

/// <summary>
/// B3 — produits/revenus différés : la part non gagnée d'une facture (abonnement annuel
/// soldé d'avance, etc.) s'étale en revenu gagné sur les mois de déroulement. La logique
/// de calcul (échéancier linéaire, reliquat) est pure ici.
///
/// Étalement LINÉAIRE mensuel, durée libre 1-120 mois. La norme comptable
/// (NCECF / IFRS 15) et le moment de la reconnaissance sont à valider avec un CPA,
/// d'où l'avis affiché à l'UI.
/// </summary>
public static class B3Revenus
{
    /// <summary>
    /// Upper bound on the schedule length; Valider rejects any duration above it, and the same
    /// value appears in its error message.
    /// </summary>
    public const int MaxMois = 120;

    /// <summary>
    /// Notice text meant for display next to the schedule. It states the method only and does not
    /// change any calculation.
    /// </summary>
    public const string Avis =
        "Étalement linéaire mensuel. La norme comptable applicable (NCECF/IFRS 15) et le "
        + "moment de la reconnaissance sont à valider avec votre CPA.";

    /// <summary>Période de déroulement d'un report (un mois, du début au dernier jour inclus).</summary>
    public sealed record Periode(
        int Sequence,
        DateTime Debut,
        DateTime DateReconnaissance,
        decimal Montant);

    /// <summary>
    /// Returns null when the input is acceptable, otherwise a user-facing French message. Checks
    /// run in order, so only the first failing rule is reported. A zero or negative total fails, as
    /// does a total above 999,999,999 or a duration outside 1 to MaxMois.
    /// </summary>
    public static string? Valider(decimal total, int mois)
    {
        if (total <= 0) return "Le montant du contrat doit être supérieur à zéro.";
        if (total > 999_999_999m) return "Le montant du contrat est trop élevé.";
        if (mois is < 1 or > MaxMois) return $"La durée doit être de 1 à {MaxMois} mois.";
        return null;
    }

    /// <summary>
    /// Échéancier linéaire mensuel depuis la date de <paramref name="debut"/> :
    /// <c>mois</c> tranches égales (arrondis au cent, le reliquat de la dernière tranche
    /// absorbant l'arrondi) ; chaque période couvre un mois et la date de
    /// reconnaissance tombe en fin de période (dernier jour inclus).
    /// </summary>
    public static List<Periode> Echeancier(decimal total, DateTime debut, int mois)
    {
        // Validation runs first, so the division below never sees a zero or negative month count.
        var validation = Valider(total, mois);
        if (validation != null) throw new ArgumentException(validation);

        // Each regular instalment is rounded to the cent, with halves going away from zero. For a
        // total of 100.00 over 3 months this gives 33.33, and the last month gets 100.00 - 66.66 =
        // 33.34.
        var montantParMois = Math.Round(total / mois, 2, MidpointRounding.AwayFromZero);
        var liste = new List<Periode>(mois);
        decimal accumule = 0;
        for (var i = 0; i < mois; i++)
        {
            // Both dates are offset from the original start, not from the previous period. A
            // month-end clamp in one period therefore never shifts the ones after it. Time of day
            // is dropped.
            var debutPeriode = debut.Date.AddMonths(i);
            // The end is one day before the next period's start, so periods are contiguous. With a
            // start of Jan 31 in a non-leap year, the first period ends Feb 27 and the second
            // starts Feb 28.
            var finPeriode = debut.Date.AddMonths(i + 1).AddDays(-1);
            // Dernière tranche = reliquat, pour que le déroulement totalise exactement la facture.
            var montant = i == mois - 1 ? total - accumule : montantParMois;
            // Running sum of the instalments already emitted; only the last iteration reads it.
            accumule += montant;
            // Sequence is 1-based.
            liste.Add(new Periode(i + 1, debutPeriode, finPeriode, montant));
        }
        return liste;
    }

    /// <summary>
    /// Reliquat reporté d'un suivi : total moins les tranches déjà reconnues.
    /// </summary>
    public static decimal SoldeReporte(
        decimal total, IEnumerable<(decimal Montant, bool Posted)> lignes)
        => total - lignes.Where(l => l.Posted).Sum(l => l.Montant);
}
