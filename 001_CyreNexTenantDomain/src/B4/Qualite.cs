/*
 * Pure quality rules: a lot verdict, field checks on an inspection, gate checks before closing a
 * non-conformity, overdue detection on corrective actions, and a severity hint from the defect
 * rate. The validators return the first blocking message, or null when nothing blocks.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.B4;

/// <summary>Règles pures de la qualité (AQL simplifiée, non-conformités, actions correctives).</summary>
public static class Qualite
{
    /// <summary>AQL simplifiée : on accepte le lot si les défauts ≤ critère d'acceptation.</summary>
    public static InspectionResult Evaluer(int tailleEchantillon, int defauts, int critereAcceptation)
        => defauts <= Math.Max(0, critereAcceptation) ? InspectionResult.Passed : InspectionResult.Failed;

    /// <summary>
    /// Checks stop at the first failure; sample size is validated before the defect and acceptance
    /// bounds that depend on it.
    /// </summary>
    public static string? ValiderInspection(QualityInspection i)
    {
        if (string.IsNullOrWhiteSpace(i.InspectorName)) return "Le nom de l'inspecteur est requis.";
        if (i.SampleSize <= 0 || i.SampleSize > 1_000_000) return "La taille de l'échantillon doit être entre 1 et 1 000 000.";
        if (i.DefectCount < 0 || i.DefectCount > i.SampleSize) return "Le nombre de défauts doit être entre 0 et la taille de l'échantillon.";
        if (i.AcceptanceNumber < 0 || i.AcceptanceNumber > i.SampleSize) return "Le critère d'acceptation doit être entre 0 et la taille de l'échantillon.";
        if (i.Notes?.Length > 2000) return "Les notes ne peuvent pas dépasser 2 000 caractères.";
        return null;
    }

    /// <summary>Une non-conformité ne ferme que si les actions sont bouclées et, pour une critique, l'efficacité est vérifiée.</summary>
    public static string? RaisonDeNePasFermer(NonConformity nc, IReadOnlyCollection<CorrectiveAction> actions)
    {
        if (nc.Status == NonConformityStatus.Fermee) return "Cette non-conformité est déjà fermée.";
        // Relies on enum order, so this branch covers both Majeure and Critique.
        if (nc.Severity >= NonConformitySeverity.Majeure)
        {
            if (string.IsNullOrWhiteSpace(nc.RootCause)) return "Indiquez la cause racine avant de fermer une non-conformité majeure ou critique.";
            if (actions.Count == 0) return "Une non-conformité majeure ou critique exige au moins une action corrective ou préventive.";
        }
        // Any action still open or in progress blocks closure whatever the severity.
        if (actions.Any(a => a.Status is CorrectiveActionStatus.Ouverte or CorrectiveActionStatus.EnCours)) return "Il reste des actions ouvertes ou en cours.";
        if (nc.Severity == NonConformitySeverity.Critique && actions.Any(a => a.Status != CorrectiveActionStatus.Verifiee))
            return "Une non-conformité critique ne se ferme qu'une fois chaque action vérifiée (efficacité contrôlée).";
        return null;
    }

    /// <summary>
    /// Compares dates only, so an action due today is not yet late.
    /// </summary>
    public static bool EnRetard(CorrectiveAction a, DateTime aujourdhui)
        => a.Status is CorrectiveActionStatus.Ouverte or CorrectiveActionStatus.EnCours && a.DueDate.Date < aujourdhui.Date;

    /// <summary>Suggère la gravité à partir du taux de défauts observé sur l'échantillon.</summary>
    public static NonConformitySeverity GraviteSuggeree(int tailleEchantillon, int defauts)
    {
        // Guards the division below; an empty sample defaults to Mineure.
        if (tailleEchantillon <= 0) return NonConformitySeverity.Mineure;
        // Example: 30 defects out of 120 gives 0.25, so Critique; 12 out of 120 gives 0.10, so
        // Majeure.
        var taux = (decimal)defauts / tailleEchantillon;
        return taux >= 0.25m ? NonConformitySeverity.Critique : taux >= 0.10m ? NonConformitySeverity.Majeure : NonConformitySeverity.Mineure;
    }
}
