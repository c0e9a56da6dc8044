/*
 * Checks the period-close rules of B1Cloture. These decide which close tasks apply to a month or
 * quarter given the tax filing frequency and fiscal year end, and how attestation states determine
 * whether a period can close. They also fix the date bounds of each period, refuse entries dated
 * inside closed periods, and set the conditions for reopening. Close builds a closed 2024 period
 * whose start and end come from Bornes.
 */
using CyreNex.Tenant.Domain.Cloture;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Tenant.Domain.Cloture.B1Cloture;

namespace CyreNex.Core.Tests;

public class B1ClotureTests
{
    static ClosePeriod Close(ClosePeriodKind kind, int index)
    {
        var (debut, fin) = Bornes(kind, 2024, index);
        return new() { Kind = kind, Year = 2024, Index = index, StartDate = debut, EndDate = fin, Status = ClosePeriodStatus.Closed };
    }

    [Fact]
    public void Trimestre_clos_une_fois_ses_taches_faites_puis_ecritures_refusees()
    {
        var taches = TachesApplicables(ClosePeriodKind.Quarter, 2025, 4, TaxFilingFrequency.Quarterly, 12);
        // A fourth quarter with quarterly filing brings in the TPS/TVQ, CNESST and RL-1 tasks
        // alongside the others.
        Assert.Equal(new[] { TRapprochements, TBrouillons, TTpsTvq, TPaie, TDas, TCnesst, TRl1, TAmortissements, TRegularisations, TComptesZero }, taches.Select(t => t.Cle));

        var etats = taches.Select(t => (t.Cle, t.Libelle, t.Cle == TDas ? EtatAttestation(null) : EtatTache.Fait)).ToList();
        // An unattested DAS task, with no task record, blocks the close, and the blocking list
        // returns the task's label.
        var (autorise, bloquantes) = PeutFermer(etats);
        Assert.False(autorise);
        Assert.Equal(new[] { "DAS remises (impôt, RRQ, AE, RQAP, FSS)" }, bloquantes);
        // Index 4 is the DAS entry in the task order asserted above.
        etats[4] = (TDas, "DAS", EtatAttestation(new ClosePeriodTask { Attested = true }));
        Assert.True(PeutFermer(etats).Autorise);

        // February 2024 ends on the 29th because 2024 is a leap year.
        Assert.Equal((new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)), Bornes(ClosePeriodKind.Month, 2024, 2));
        var closes = new[] { Close(ClosePeriodKind.Quarter, 1), Close(ClosePeriodKind.Month, 2) };
        // Both the Q1 and the February closes cover this date, and the message names February.
        // 23:59 on the last day still falls inside the period.
        Assert.Equal("La période février 2024 est close : aucune écriture ne peut y être inscrite. Un administrateur doit d'abord la rouvrir (avec un motif) dans « Clôture de période ».",
            RefuserEcriture(closes, new DateTime(2024, 2, 29, 23, 59, 0)));
        Assert.StartsWith("La période T1 2024 est close", RefuserEcriture(closes, new DateTime(2024, 3, 31)));
        Assert.Null(RefuserEcriture(closes, new DateTime(2024, 4, 1)));
    }

    [Fact]
    public void Mois_ordinaire_sans_cnesst_ni_rl1()
    {
        // A January close with monthly filing has no CNESST or RL-1 task; December adds RL-1.
        Assert.Equal(new[] { TRapprochements, TBrouillons, TTpsTvq, TPaie, TDas, TAmortissements, TRegularisations, TComptesZero },
            TachesApplicables(ClosePeriodKind.Month, 2025, 1, TaxFilingFrequency.Monthly, 12).Select(t => t.Cle));
        Assert.Contains(TRl1, TachesApplicables(ClosePeriodKind.Month, 2025, 12, TaxFilingFrequency.Monthly, 12).Select(t => t.Cle));
    }

    /// <summary>
    /// With a December year end, quarterly filing applies in September but not February, and annual
    /// filing applies in the year-end month. A year end of 0 gives false, while 13 is still
    /// expected to give true in December.
    /// </summary>
    [Theory]
    [InlineData(TaxFilingFrequency.Monthly, 2, 12, true)]
    [InlineData(TaxFilingFrequency.Quarterly, 2, 12, false)]
    [InlineData(TaxFilingFrequency.Quarterly, 9, 12, true)]
    [InlineData(TaxFilingFrequency.Annual, 6, 6, true)]
    [InlineData(TaxFilingFrequency.Annual, 6, 0, false)]
    [InlineData(TaxFilingFrequency.Annual, 12, 13, true)]
    public void Tps_tvq_aux_mois_d_echeance(TaxFilingFrequency freq, int mois, int finExercice, bool applicable)
        => Assert.Equal(applicable, TpsTvqApplicable(new DateTime(2025, mois, 28), freq, finExercice));

    [Theory]
    [InlineData(ClosePeriodKind.Month, 13)]
    [InlineData(ClosePeriodKind.Quarter, 5)]
    public void Index_de_periode_hors_bornes(ClosePeriodKind kind, int index)
        => Assert.Throws<ArgumentOutOfRangeException>(() => Bornes(kind, 2025, index));

    [Fact]
    public void Etats_d_attestation_et_comptes_de_passage()
    {
        // A waiver wins over an attestation, and a task with neither is still to do.
        Assert.Equal(EtatTache.Dispense, EtatAttestation(new ClosePeriodTask { Attested = true, Waived = true }));
        Assert.Equal(EtatTache.AFaire, EtatAttestation(new ClosePeriodTask()));
        // SansObjet and Dispense do not block a close, but EnCours does.
        Assert.True(PeutFermer(new[] { ("a", "A", EtatTache.SansObjet), ("b", "B", EtatTache.Dispense) }).Autorise);
        Assert.False(PeutFermer(new[] { ("a", "A", EtatTache.EnCours) }).Autorise);
        // Matching ignores case, and null is never a clearing account.
        Assert.True(CompteDePassage("Compte d'ATTENTE TPS"));
        Assert.True(CompteDePassage("Dépôts à classer"));
        Assert.False(CompteDePassage("Banque Nationale"));
        Assert.False(CompteDePassage(null));
    }

    /// <summary>
    /// The reason is trimmed before its length is checked: "  ok   " leaves 2 characters, under the
    /// minimum of 5, while "Erreur" has 6.
    /// </summary>
    [Theory]
    [InlineData(ClosePeriodStatus.Open, "Erreur de saisie", "Cette période n'est pas close.")]
    [InlineData(ClosePeriodStatus.Closed, "  ok   ", "Un motif d'au moins 5 caractères est obligatoire pour rouvrir une période.")]
    [InlineData(ClosePeriodStatus.Closed, "Erreur", null)]
    public void Reouverture_exige_une_periode_close_et_un_motif(ClosePeriodStatus statut, string motif, string? message)
        => Assert.Equal(message, ValiderReouverture(new ClosePeriod { Status = statut }, motif));
}
