using System.Text.RegularExpressions;
using CyreNex.Client.App.Converters;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Validations métier du profil entreprise (Fiscalité & Comptabilité). Règle absolue du projet : aucun
/// message technique, aucun champ optionnel sans expliquer pourquoi, un format fautif est expliqué
/// simplement. Tenue ici (sans Avalonia) pour être testable.
/// </summary>
public static class ProfilEntrepriseRegles
{
    /// <summary>
    /// Renvoie un message simple à l'utilisateur si le profil est incomplet ou incohérent, sinon null.
    /// Phase 1 (CA) : dénomination, adresse complète et numéros de TPS/TVQ selon les cases cochées.
    /// </summary>
    public static string? Valider(string? denomination, string? adresse, string? ville, string? province, string? codePostal,
        bool percevoirTps, string? numeroTps, bool percevoirTvq, string? numeroTvq, string? courriel)
    {
        // Checks run in a fixed order and only the first failure is returned, so the user fixes
        // one field at a time.
        if (string.IsNullOrWhiteSpace(denomination)) return "La dénomination sociale est obligatoire.";
        if (string.IsNullOrWhiteSpace(adresse)) return "L'adresse est obligatoire.";
        if (string.IsNullOrWhiteSpace(ville)) return "La ville est obligatoire.";
        if (string.IsNullOrWhiteSpace(province)) return "La province / l'état est obligatoire.";
        if (string.IsNullOrWhiteSpace(codePostal)) return "Le code postal est obligatoire.";
        // The tax number is required only when its box is ticked; an unticked box accepts any
        // value, including empty.
        if (percevoirTps && string.IsNullOrWhiteSpace(numeroTps)) return "Vous avez coché TPS : vous devez fournir votre numéro de TPS.";
        if (percevoirTvq && string.IsNullOrWhiteSpace(numeroTvq)) return "Vous avez coché TVQ : vous devez fournir votre numéro de TVQ.";
        // Courriel : si renseigné, on vérifie un format minimal. Optionnel.
        if (!string.IsNullOrWhiteSpace(courriel) && (!courriel.Contains('@') || courriel.Contains(' ')))
            return "Le courriel de l'entreprise n'est pas valide (exemple : info@monentreprise.ca).";
        return null;
    }

    /// <summary>
    /// Pour le Canada (CA), valide le code postal en FORMAT CANADIEN A1A 1A1 (lettre-chiffre-lettre
    /// [espace ou tiret] chiffre-lettre-chiffre). Renvoie null si OK ou hors CA ; sinon un message
    /// d'erreur simple.
    /// </summary>
    public static string? ValiderCodePostal(string? pays, string? codePostal)
    {
        // A null country counts as Canada, so a missing country still gets the Canadian check; any
        // other country, or an empty postal code, is accepted here because emptiness is reported
        // by Valider.
        if (!string.Equals(pays ?? "CA", "CA", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrWhiteSpace(codePostal))
            return null;
        // Letter classes exclude D, F, I, O, Q and U everywhere, and W and Z in first position;
        // the separator is one optional space or hyphen, so "G5Y3J4" and "G5Y-3J4" both pass.
        const string motif = @"^[ABCEGHJ-NPRSTVXY]\d[ABCEGHJ-NPRSTV-Z][ -]?\d[ABCEGHJ-NPRSTV-Z]\d$";
        // Input is trimmed and case is ignored, so " g5y 3j4 " passes.
        if (!Regex.IsMatch(codePostal.Trim(), motif, RegexOptions.IgnoreCase))
            return "Code postal invalide : format canadien A1A 1A1 (exemple : G5Y 3J4).";
        return null;
    }

    /// <summary>
    /// Validation des paramètres d'intérêts sur retard (page Taux et taxes). Les valeurs sont saisies
    /// par l'utilisateur ; vides = inchangé, donc on ne valide que celles qui sont renseignées. Renvoie
    /// null si OK, sinon un message simple. Le taux est saisi en pourcentage (ex. 18 pour 18 % par an,
    /// 0 pour désactiver) ; la grâce est un entier de jours entre 0 et 365.
    /// </summary>
    public static string? ValiderInterets(string? tauxAnnuel, string? graceJours)
    {
        if (!string.IsNullOrWhiteSpace(tauxAnnuel))
        {
            // A trailing percent sign is tolerated, so "18 %" and "18" give the same rate; 0 is
            // allowed and 60 is the inclusive ceiling.
            if (!FrDecimalConverter.TryParse(tauxAnnuel.Trim().TrimEnd('%').Trim(), out var t) || t < 0 || t > 60)
                return "Taux d'intérêt annuel invalide : entrez un pourcentage entre 0 et 60 (ex. 18 pour 18 % par an, 0 pour désactiver).";
        }
        if (!string.IsNullOrWhiteSpace(graceJours))
        {
            // Only whole days are accepted: "7.5" fails to parse and is rejected like a value
            // outside 0 to 365.
            if (!int.TryParse(graceJours.Trim(), out var j) || j < 0 || j > 365)
                return "Période de grâce invalide : entrez un nombre de jours entre 0 et 365 (ex. 7).";
        }
        // Both fields empty means nothing changes, so null is returned.
        return null;
    }
}
