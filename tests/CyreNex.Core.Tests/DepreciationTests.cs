/*
 * Tests for the static DepreciationCalculator helpers, which turn a FixedAsset into a monthly
 * depreciation schedule. Each test builds an asset through Bien, then checks what the helpers
 * return: the horizon from DefaultHorizon, the rows from Project, the monthly amount from
 * MonthlyAmount, whether a period is eligible, and the journal reference for a period and how that
 * reference is read back.
 */
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Tenant.Domain.Entities.DepreciationCalculator;

namespace CyreNex.Core.Tests;

public class DepreciationTests
{
    /// <summary>
    /// Builds an asset acquired mid-month with a cost of 1000, no residual value and a three-year
    /// straight-line life, unless the caller overrides them; the tests below rely on these
    /// defaults.
    /// </summary>
    static FixedAsset Bien(DepreciationMethod m = DepreciationMethod.StraightLine, decimal cout = 1000, decimal residuel = 0, int vie = 3, decimal taux = 0) =>
        new() { AcquisitionDate = new(2024, 1, 15), AcquisitionCost = cout, ResidualValue = residuel, Method = m, UsefulLifeYears = vie, DecliningRate = taux };

    [Fact]
    public void Lineaire_sur_trois_ans_le_dernier_mois_absorbe_l_arrondi()
    {
        var a = Bien();
        // Starting the horizon before the acquisition still gives 36 months, the full three-year
        // life.
        var n = DefaultHorizon(a, 2023, 6);
        // Asking for four months beyond the horizon still yields only 36 rows, because the
        // schedule ends once the cost is fully depreciated.
        var plan = Project(a, 0, 2023, 6, n + 4);

        Assert.Equal(36, n);
        Assert.Equal(36, plan.Count);
        // 1000 / 36 = 27.777… rounds to 27.78; 35 such months total 972.30, so the last month
        // takes 1000 − 972.30 = 27.70 and the net value reaches exactly 0.
        Assert.Equal(new ScheduleRow(2024, 1, 1000m, 27.78m, 27.78m, 972.22m), plan[0]);
        Assert.Equal(new ScheduleRow(2026, 12, 27.70m, 27.70m, 1000m, 0m), plan[^1]);
        Assert.Equal("DEPR:2026-12", JournalReference(2026, 12));
    }

    /// <summary>
    /// Every case uses cost 1200, life 0 and rate 0.25. Declining balance gives 1200 × 0.25 / 12 =
    /// 25, and with residual 100 after 1099.90 only 1200 − 100 − 1099.90 = 0.10 is left. Sum50
    /// gives 50 at the start and 0 once 1200 is reached. Unlike straight line, these two methods
    /// still yield an amount with a zero life.
    /// </summary>
    [Theory]
    [InlineData(DepreciationMethod.DecliningBalance, 0, 0, 25)]
    [InlineData(DepreciationMethod.DecliningBalance, 100, 1099.90, 0.10)]
    [InlineData(DepreciationMethod.Sum50, 0, 0, 50)]
    [InlineData(DepreciationMethod.Sum50, 0, 1200, 0)]
    public void Quote_mensuelle_plafonnee_au_residuel(DepreciationMethod m, double residuel, double cumul, double quote)
        => Assert.Equal((decimal)quote, MonthlyAmount(Bien(m, 1200, (decimal)residuel, 0, 0.25m), (decimal)cumul));

    [Fact]
    public void Vie_nulle_sortie_et_inactivite_arretent_l_amortissement()
    {
        // A straight-line asset with a zero useful life depreciates nothing.
        Assert.Equal(0m, MonthlyAmount(Bien(vie: 0), 0));
        var a = Bien();
        a.DisposalDate = new DateTime(2024, 4, 5);
        // A disposal early in April drops April itself, so only the three earlier months appear.
        Assert.Equal(new[] { "2024-01", "2024-02", "2024-03" }, Project(a, 0, 2024, 1, 12).Select(r => r.Period));
        Assert.True(IsEligible(a, 2024, 3));
        // Periods before the acquisition month are not eligible.
        Assert.False(IsEligible(a, 2023, 12));
        a.IsActive = false;
        // An inactive asset is refused even inside its life.
        Assert.False(IsEligible(a, 2024, 2));
    }

    [Theory]
    [InlineData("DEPR:2026-01", true, 2026, 1)]
    [InlineData("2026-12", true, 2026, 12)]
    [InlineData("depr:2026-01", false, 0, 0)]
    [InlineData("2026-13", false, 2026, 13)]
    [InlineData("", false, 0, 0)]
    public void Periode_lue_depuis_la_reference(string texte, bool ok, int annee, int mois)
    {
        // Only the exact uppercase "DEPR:" prefix or a bare year-month parses; month 13 is
        // refused. The out values are checked only when parsing succeeds.
        Assert.Equal(ok, TryParsePeriod(texte, out var y, out var m));
        if (ok) Assert.Equal((annee, mois), (y, m));
    }

    [Fact]
    public void Horizon_par_defaut_entre_12_mois_et_50_ans()
    {
        var a = Bien(vie: 5);
        // Five years is 60 months. Ten months pass from a March acquisition to the next January,
        // leaving 50.
        a.AcquisitionDate = new DateTime(2024, 3, 1);
        Assert.Equal(50, DefaultHorizon(a, 2025, 1));
        a.UsefulLifeYears = 1;
        // 12 − 10 = 2 is raised to the 12-month floor.
        Assert.Equal(12, DefaultHorizon(a, 2025, 1));
        a.UsefulLifeYears = 80;
        // 80 years (960 months) is capped at 600 months, fifty years.
        Assert.Equal(600, DefaultHorizon(a, 2024, 3));
    }
}
