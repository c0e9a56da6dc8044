/*
 * Tests the Qualite rules. They validate an inspection entry, judge its result from defects
 * against the acceptance number, suggest a severity, decide whether a non-conformity may close
 * given its corrective actions, and flag overdue actions. Each refusal is a French message, and
 * null means accepted.
 */
using CyreNex.Tenant.Domain.B4;
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class QualiteTests
{
    /// <summary>
    /// A valid entry of 50 samples with 3 defects against an acceptance number of 2, so it fails
    /// when evaluated.
    /// </summary>
    static QualityInspection Inspection() => new() { InspectorName = "Luc", SampleSize = 50, DefectCount = 3, AcceptanceNumber = 2 };

    [Fact]
    public void Inspection_evaluee_et_non_conformite_fermee()
    {
        var i = Inspection();
        Assert.Null(Qualite.ValiderInspection(i));
        // 3 defects exceed 2 and fail, and 2 of 2 passes. With no defects even an acceptance
        // number of −1 passes, though validation refuses −1.
        Assert.Equal(InspectionResult.Failed, Qualite.Evaluer(i.SampleSize, i.DefectCount, i.AcceptanceNumber));
        Assert.Equal(InspectionResult.Passed, Qualite.Evaluer(50, 2, 2));
        Assert.Equal(InspectionResult.Passed, Qualite.Evaluer(50, 0, -1));
        // With 20 samples, 1, 2 and 5 defects suggest minor, major and critical severity; a sample
        // size of 0 falls back to minor.
        Assert.Equal(NonConformitySeverity.Mineure, Qualite.GraviteSuggeree(20, 1));
        Assert.Equal(NonConformitySeverity.Majeure, Qualite.GraviteSuggeree(20, 2));
        Assert.Equal(NonConformitySeverity.Critique, Qualite.GraviteSuggeree(20, 5));
        Assert.Equal(NonConformitySeverity.Mineure, Qualite.GraviteSuggeree(0, 5));

        var nc = new NonConformity { Severity = NonConformitySeverity.Majeure, RootCause = "Usure de la matrice" };
        // A major case with a root cause and a finished action may close.
        Assert.Null(Qualite.RaisonDeNePasFermer(nc, new[] { new CorrectiveAction { Status = CorrectiveActionStatus.Terminee } }));
    }

    /// <summary>
    /// Each case breaks one field of the valid inspection; 51 defects exceed the 50 samples.
    /// </summary>
    public static TheoryData<string, Action<QualityInspection>> Saisies => new()
    {
        { "Le nom de l'inspecteur est requis.", i => i.InspectorName = " " },
        { "La taille de l'échantillon doit être entre 1 et 1 000 000.", i => i.SampleSize = 0 },
        { "Le nombre de défauts doit être entre 0 et la taille de l'échantillon.", i => i.DefectCount = 51 },
        { "Le critère d'acceptation doit être entre 0 et la taille de l'échantillon.", i => i.AcceptanceNumber = -1 },
        { "Les notes ne peuvent pas dépasser 2 000 caractères.", i => i.Notes = new string('x', 2001) },
    };

    [Theory, MemberData(nameof(Saisies))]
    public void Inspection_invalide_refusee(string message, Action<QualityInspection> gater)
    {
        var i = Inspection();
        gater(i);
        Assert.Equal(message, Qualite.ValiderInspection(i));
    }

    /// <summary>
    /// The cases show the closing rules. A closed case cannot close again, and a major or critical
    /// case needs a root cause, then at least one action. Any open action blocks even a minor case,
    /// and a critical case needs every action verified, since finished is not enough. A minor case
    /// with no actions closes.
    /// </summary>
    [Theory]
    [InlineData(NonConformityStatus.Fermee, NonConformitySeverity.Mineure, null, new CorrectiveActionStatus[0], "Cette non-conformité est déjà fermée.")]
    [InlineData(NonConformityStatus.Ouverte, NonConformitySeverity.Majeure, null, new[] { CorrectiveActionStatus.Terminee }, "Indiquez la cause racine avant de fermer une non-conformité majeure ou critique.")]
    [InlineData(NonConformityStatus.Ouverte, NonConformitySeverity.Critique, "usure", new CorrectiveActionStatus[0], "Une non-conformité majeure ou critique exige au moins une action corrective ou préventive.")]
    [InlineData(NonConformityStatus.Ouverte, NonConformitySeverity.Mineure, null, new[] { CorrectiveActionStatus.Verifiee, CorrectiveActionStatus.Ouverte }, "Il reste des actions ouvertes ou en cours.")]
    [InlineData(NonConformityStatus.Ouverte, NonConformitySeverity.Critique, "usure", new[] { CorrectiveActionStatus.Verifiee, CorrectiveActionStatus.Terminee }, "Une non-conformité critique ne se ferme qu'une fois chaque action vérifiée (efficacité contrôlée).")]
    [InlineData(NonConformityStatus.Ouverte, NonConformitySeverity.Critique, "usure", new[] { CorrectiveActionStatus.Verifiee }, null)]
    [InlineData(NonConformityStatus.Ouverte, NonConformitySeverity.Mineure, null, new CorrectiveActionStatus[0], null)]
    public void Fermeture_de_non_conformite(NonConformityStatus statut, NonConformitySeverity gravite, string? cause, CorrectiveActionStatus[] actions, string? raison)
    {
        var nc = new NonConformity { Status = statut, Severity = gravite, RootCause = cause };
        // Each status is wrapped in a CorrectiveAction, and only the status matters here.
        Assert.Equal(raison, Qualite.RaisonDeNePasFermer(nc, actions.Select(s => new CorrectiveAction { Status = s }).ToList()));
    }

    /// <summary>
    /// Due dates are relative to the given day. An action due yesterday and still in progress is
    /// late; one due today is not late even in the evening; a finished one past due is not late.
    /// </summary>
    [Theory]
    [InlineData(CorrectiveActionStatus.EnCours, -1, true)]
    [InlineData(CorrectiveActionStatus.Ouverte, 0, false)]
    [InlineData(CorrectiveActionStatus.Terminee, -1, false)]
    public void Action_en_retard_apres_son_echeance(CorrectiveActionStatus statut, int jours, bool enRetard)
    {
        var aujourdhui = new DateTime(2025, 5, 10, 18, 0, 0);
        Assert.Equal(enRetard, Qualite.EnRetard(new CorrectiveAction { Status = statut, DueDate = aujourdhui.Date.AddDays(jours) }, aujourdhui));
    }
}
