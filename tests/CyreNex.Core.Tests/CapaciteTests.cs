/*
 * Tests weekly load planning in Capacite. Each work centre's needs are bucketed into weeks that
 * start on the Monday of the reference date. They are summed in hours and compared with a weekly
 * capacity scaled by the centre's factor, over the requested number of weeks. Results come back
 * ordered by centre code.
 */
using CyreNex.Tenant.Domain.B4;
using Xunit;
using static CyreNex.Tenant.Domain.B4.Capacite;

namespace CyreNex.Core.Tests;

public class CapaciteTests
{
    static readonly DateTime Mercredi = new(2025, 1, 15);

    [Fact]
    public void Charge_hebdomadaire_par_poste_contre_capacite()
    {
        var p1 = new Poste(Guid.NewGuid(), "B", "Soudure", 1m);
        var p2 = new Poste(Guid.NewGuid(), "A", "Peinture", 0.5m);
        var besoins = new[]
        {
            new Besoin(p1.Id, "OF-2", new(2025, 1, 14), 600, 3),
            new Besoin(p1.Id, "OF-1", new(2025, 1, 2), 120, 6),   // en retard : première semaine
            new Besoin(p1.Id, "OF-3", new(2025, 1, 21), 60, 10),
            new Besoin(p2.Id, "OF-4", default, 60, 20),           // sans date : semaine courante
        };
        // Mercredi falls in the week of Monday 13 January, and both OF-1, dated before that week,
        // and OF-4, with no date, are placed in it. The expected hours fit the two Besoin numbers
        // multiplied together and divided by 60: 120 × 6 / 60 + 600 × 3 / 60 = 42.
        var plan = Planifier(new[] { p1, p2 }, besoins, Mercredi, 2);

        Assert.Equal(new[] { "A", "B" }, plan.Select(p => p.Code));
        var (peinture, soudure) = (plan[0], plan[1]);
        // A factor of 0.5 halves the 40-hour week to 20. A load of 20 hours is exactly 100 %,
        // which is not yet overloaded.
        Assert.Equal((new DateTime(2025, 1, 13), 20m, 20m, 100.0m, false), (peinture.Semaines[0].Lundi, peinture.Semaines[0].HeuresCharge, peinture.Semaines[0].HeuresCapacite, peinture.Semaines[0].Pourcentage, peinture.Semaines[0].Surcharge));
        Assert.False(peinture.SurchargeSurHorizon);
        var s0 = soudure.Semaines[0];
        // 42 hours over 40 is 105 %, which is flagged.
        Assert.Equal((42m, 40m, 105.0m, true), (s0.HeuresCharge, s0.HeuresCapacite, s0.Pourcentage, s0.Surcharge));
        Assert.Equal(new[] { "OF-1", "OF-2" }, s0.Ordres);
        Assert.Equal((new DateTime(2025, 1, 20), 10m, 25.0m, false), (soudure.Semaines[1].Lundi, soudure.Semaines[1].HeuresCharge, soudure.Semaines[1].Pourcentage, soudure.Semaines[1].Surcharge));
        Assert.True(soudure.SurchargeSurHorizon);
    }

    [Fact]
    public void Bornes_capacite_nulle_et_dimanche()
    {
        var p = new Poste(Guid.NewGuid(), "Z", "Sans capacité", 0m);
        var vide = new Poste(Guid.NewGuid(), "Y", "Vide", 1m);
        var plan = Planifier(new[] { p, vide }, new[] { new Besoin(p.Id, "OF-9", Mercredi, 30, 1) }, Mercredi, 0, heuresParJour: 0);

        // Code Y sorts before Z, so plan[1] is the zero-capacity centre. A horizon of zero still
        // yields one week, and a zero-capacity centre with load reports 999 % as overloaded. With
        // 0 hours per day, the centre is still expected to get the 40-hour week.
        Assert.Single(plan[1].Semaines);
        Assert.Equal((999m, true), (plan[1].Semaines[0].Pourcentage, plan[1].Semaines[0].Surcharge));
        Assert.Equal((0m, 40m), (plan[0].Semaines[0].Pourcentage, plan[0].Semaines[0].HeuresCapacite));
        // A Sunday late at night belongs to the week that began the previous Monday.
        Assert.Equal(new DateTime(2025, 1, 13), LundiDe(new DateTime(2025, 1, 19, 23, 0, 0)));
    }
}
