namespace CyreNex.Tenant.Domain.Conformite;

/// <summary>
/// A2 registre (A2.1 Loi 25 Québec / A2.2 équité salariale) — constantes légales dont la valeur exacte
/// n'est PAS confirmée : seuil de l'effectif (A2.2), durées de réponse/conservation (A2.1), seuil de
/// prédominance des postes féminins (A2.2).
/// </summary>
public static class A2Regles
{
    /// <summary>
    /// False means the values below are not yet confirmed; code can check this flag before relying
    /// on them.
    /// </summary>
    public const bool Verifie = false;

    /// <summary>Source légale (Loi 25 / LPRPDE) — lien officiel, pas un résumé.</summary>
    public const string SourceLoi25 = "https://www.legisquebec.gouv.qc.ca/fr/document/lc/P-39.1 (Loi sur la protection des renseignements personnels dans le secteur privé) ; Commission d'accès à l'information : https://www.cai.gouv.qc.ca";

    /// <summary>Source (Loi sur l'équité salariale / CNESST) — lien officiel, pas un résumé.</summary>
    public const string SourceEquite = "CNESST, section « Équité salariale » : https://www.cnesst.gouv.qc.ca ; Loi sur l'équité salariale : https://www.legisquebec.gouv.qc.ca/fr/document/lc/E-12.001";

    /// <summary>
    /// Notice meant to be shown with any result built on these constants.
    /// </summary>
    public const string Avertissement = "Aide à la tenue de dossiers seulement : ne remplace pas un avis juridique. Valeurs légales à confirmer aux sources officielles.";

    /// <summary>
    /// Response delay in days, pending confirmation at the official source.
    /// </summary>
    public const int DelaiReponseDemandeJours = 30;
    /// <summary>
    /// Incident retention in years, pending confirmation.
    /// </summary>
    public const int ConservationIncidentsAns = 5;
    /// <summary>
    /// Staff-count threshold for the pay-equity rules, pending confirmation.
    /// </summary>
    public const int SeuilEmployes = 10;
    /// <summary>
    /// Number of years for the maintenance rule, pending confirmation.
    /// </summary>
    public const int MaintienAns = 5;
    /// <summary>
    /// Share of women, as a fraction between 0 and 1, at which a job class counts as
    /// female-predominant; for example 0.60 means 60 percent.
    /// </summary>
    public const decimal SeuilPredominance = 0.60m;
}
