/*
 * Checks the rules in A2Conformite with fixed inputs and no I/O. It covers the 30-day deadline for
 * privacy requests and when a request counts as late, the notices a privacy incident still lacks
 * and how long it must be kept, the comparison of predominantly female job categories against male
 * ones, and the 60 % predominance threshold.
 */
using CyreNex.Tenant.Domain.Conformite;
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class A2ConformiteTests
{
    [Fact]
    public void Demande_loi_25_a_repondre_en_30_jours()
    {
        // The due date is the received time plus 30 days, at the same clock time.
        var r = new PrivacyRequest { DueAtUtc = A2Conformite.EcheanceDemande(new DateTime(2025, 3, 1, 10, 0, 0)) };

        Assert.Equal(new DateTime(2025, 3, 31, 10, 0, 0), r.DueAtUtc);
        // Ten days and twelve hours before the due time, the remaining count is 11, so a partial
        // day is counted as a whole one.
        Assert.Equal(11, A2Conformite.JoursRestants(r, new DateTime(2025, 3, 20, 22, 0, 0)));
        // A request is late only strictly after the due time: at the exact due instant it is not
        // late, one minute later it is.
        Assert.False(A2Conformite.EnRetard(r, r.DueAtUtc));
        Assert.True(A2Conformite.EnRetard(r, r.DueAtUtc.AddMinutes(1)));
        r.Status = PrivacyRequestStatus.Completed;
        // A completed request, or one with RespondedAtUtc set, is not reported late even a day
        // past its due date.
        Assert.False(A2Conformite.EnRetard(r, r.DueAtUtc.AddDays(1)));
        r.Status = PrivacyRequestStatus.InProgress;
        r.RespondedAtUtc = r.DueAtUtc;
        Assert.False(A2Conformite.EnRetard(r, r.DueAtUtc.AddDays(1)));
    }

    [Fact]
    public void Incident_serieux_exige_les_avis_et_se_conserve_5_ans()
    {
        var i = new PrivacyIncident();
        // A fresh incident lacks only the risk assessment.
        Assert.Equal(new[] { "Évaluer le risque de préjudice sérieux" }, A2Conformite.AvisManquants(i));

        A2Conformite.Evaluer(i, true, "Fuite de NAS", DateTime.UtcNow);
        Assert.Equal(SeriousHarmAssessment.Yes, i.SeriousHarm);
        // Assessing serious harm adds the two notices, and setting CaiNotifiedAtUtc then removes
        // the first of them.
        Assert.Equal(new[] { "Aviser la Commission d'accès à l'information", "Aviser les personnes concernées" }, A2Conformite.AvisManquants(i));
        i.CaiNotifiedAtUtc = DateTime.UtcNow;
        Assert.Equal(new[] { "Aviser les personnes concernées" }, A2Conformite.AvisManquants(i));
        // Re-assessing the incident as not serious clears the remaining notice.
        A2Conformite.Evaluer(i, false, "Données chiffrées", DateTime.UtcNow);
        Assert.Empty(A2Conformite.AvisManquants(i));

        // Deletion is allowed from exactly five years after the incident; one minute earlier it is
        // refused.
        Assert.False(A2Conformite.SuppressionIncidentPermise(new DateTime(2020, 1, 10), new DateTime(2025, 1, 9, 23, 59, 0)));
        Assert.True(A2Conformite.SuppressionIncidentPermise(new DateTime(2020, 1, 10), new DateTime(2025, 1, 10)));
    }

    /// <summary>
    /// Each call gives the category a new Guid, so scores must reference the Id of the returned
    /// instance.
    /// </summary>
    static PayEquityCategory Cat(string nom, int f, int m, decimal salaire) => new() { Id = Guid.NewGuid(), Name = nom, FemaleCount = f, MaleCount = m, AnnualSalary = salaire };

    [Fact]
    public void Equite_salariale_compare_aux_categories_masculines()
    {
        var f1 = new PayEquityFactor { Id = Guid.NewGuid() };
        var f2 = new PayEquityFactor { Id = Guid.NewGuid(), Weight = 2m };
        var cats = new[] { Cat("Secrétariat", 8, 2, 45000), Cat("Préposées", 7, 3, 38000), Cat("Magasiniers", 1, 9, 50000), Cat("Techniciens", 0, 5, 62000), Cat("Accueil", 5, 5, 30000) };
        var points = new[] { (10, 20), (15, 25), (10, 20), (20, 30), (1, 1) };
        var scores = cats.Zip(points).SelectMany(x => new[]
        {
            new PayEquityScore { CategoryId = x.First.Id, FactorId = f1.Id, Points = x.Second.Item1 },
            new PayEquityScore { CategoryId = x.First.Id, FactorId = f2.Id, Points = x.Second.Item2 },
        }).ToList();

        var r = A2Conformite.Analyser(cats, scores, new[] { f1, f2 });

        // A category's value is the sum of points × factor weight; f1 has no weight set and the
        // results show it counting as 1, so Secrétariat gets 10 + 20 × 2 = 50.
        Assert.Equal(new[] { 50m, 65m, 50m, 80m, 3m }, r.Select(x => x.Valeur));
        // Secrétariat (8 women out of 10) matches the male Magasiniers at 50 points, so its
        // comparison salary is 50000; Préposées at 65 has no equal, so the line through the male
        // points (50, 50000) and (80, 62000), at 400 per point, gives 56000.
        Assert.Equal(new decimal?[] { 50000, 56000, null, null, null }, r.Select(x => x.SalaireComparaison));
        // Each gap is the comparison salary minus the category's own salary: 50000 − 45000 and
        // 56000 − 38000.
        Assert.Equal(new[] { 5000m, 18000m, 0, 0, 0 }, r.Select(x => x.Ecart));
        // Male categories serve as the comparison set, and Accueil, with 5 women and 5 men, is
        // mixed and not compared.
        Assert.Equal(new[] { "Catégorie masculine de même valeur", "Droite de régression des catégories masculines", "Catégorie de comparaison", "Catégorie de comparaison", "Catégorie mixte : non comparée" }, r.Select(x => x.Methode));
    }

    [Fact]
    public void Sans_deux_valeurs_masculines_pas_de_regression_et_jamais_d_ecart_negatif()
    {
        var f = new PayEquityFactor { Id = Guid.NewGuid() };
        var cats = new[] { Cat("Secrétariat", 9, 1, 52000), Cat("Préposées", 9, 1, 38000), Cat("Magasiniers", 1, 9, 50000) };
        // Préposées alone gets 70 points; every other category gets 50.
        var scores = cats.Select((c, i) => new PayEquityScore { CategoryId = c.Id, FactorId = f.Id, Points = i == 1 ? 70 : 50 }).ToList();

        var r = A2Conformite.Analyser(cats, scores, new[] { f });

        // Secrétariat earns 52000, above its 50000 male match, and the gap is floored at 0 rather
        // than −2000.
        Assert.Equal((50000m, 0m), (r[0].SalaireComparaison, r[0].Ecart));
        // With only one male category there is no regression line, so a value of 70 with no male
        // equal gets no comparison.
        Assert.Equal(((decimal?)null, 0m, "Comparaison impossible (pas assez de catégories masculines évaluées)"), (r[1].SalaireComparaison, r[1].Ecart, r[1].Methode));
    }

    /// <summary>
    /// Predominance uses 60 % of the head count: 6 women out of 10 is female, 4 out of 10 is male,
    /// 5 and 5 is mixed, and an empty category is also mixed.
    /// </summary>
    [Theory]
    [InlineData(6, 4, PayEquityPredominance.Female)]
    [InlineData(4, 6, PayEquityPredominance.Male)]
    [InlineData(5, 5, PayEquityPredominance.Mixed)]
    [InlineData(0, 0, PayEquityPredominance.Mixed)]
    public void Predominance_a_60_pour_cent(int femmes, int hommes, PayEquityPredominance attendue)
        => Assert.Equal(attendue, A2Conformite.Predominance(Cat("C", femmes, hommes, 0)));
}
