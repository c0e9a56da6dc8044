namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Contrôles de cohérence des dates saisies.
///
/// Ces règles protègent le FORMULAIRE (les valeurs fausses sont attrapées avant
/// l'enregistrement). Elles ne peuvent pas corriger après coup des dates déjà
/// fausses en base.
/// </summary>
public static class ControlesDates
{
    /// <summary>
    /// En dessous, ce n'est quasi jamais une vraie date. Le symptôme le plus
    /// fréquent, c'est une année à deux chiffres : « 25 » qui devient « 1925 ».
    /// </summary>
    public static readonly DateTime Minimum = new(1990, 1, 1);

    /// <summary>Au-delà, c'est une faute de frappe (« 20356 » au lieu de « 2036 ») ou un champ mal formé.</summary>
    public const int AnneesFuturesMax = 3;

    /// <summary>
    /// Retourne un message d'erreur si la date est nulle, trop ancienne ou trop loin
    /// dans le futur ; null si elle est acceptable.
    /// </summary>
    public static string? Valider(DateTime date, string libelle, DateTime? aujourdhui = null)
    {
        // With no reference date given, the local DateTime.Today is used. Tests pass aujourdhui to
        // get a fixed result.
        var maximum = (aujourdhui ?? DateTime.Today).AddYears(AnneesFuturesMax);
        // This check must come before the Minimum check. DateTime's default value is below 1990,
        // so an empty field would otherwise be reported as too old instead of required.
        if (date == default)     return $"{libelle} est requise.";
        if (date < Minimum)      return $"{libelle} est trop ancienne (avant 1990) : vérifiez l'année.";
        // The maximum is a midnight value. A date on that last day that carries a time of day is
        // therefore rejected.
        if (date > maximum)      return $"{libelle} est trop loin dans le futur (plus de {AnneesFuturesMax} ans) : vérifiez l'année.";
        return null;
    }

    /// <summary>Le contrôle « pas dans le futur » y est volontairement absent : l'échéance vient APRÈS l'émission par définition.</summary>
    public static string? ValiderEcheance(DateTime emission, DateTime? echeance, DateTime? aujourdhui = null)
    {
        // A missing due date is valid, since the field is optional.
        if (echeance is null) return null;
        var erreur = Valider(echeance.Value, "La date d'échéance", aujourdhui);
        if (erreur is not null) return erreur;
        // Only calendar days are compared, so a due date on the same day as the invoice is
        // accepted whatever the times.
        return echeance.Value.Date < emission.Date ? "La date d'échéance ne peut pas précéder la date de la facture." : null;
    }

    /// <summary>Code ISO à 3 lettres (CAD, USD, EUR).</summary>
    public static string? ValiderDevise(string? devise)
    {
        // A blank currency is accepted here and left to the entity's default.
        if (string.IsNullOrWhiteSpace(devise)) return null;
        // The value is trimmed before checking. char.IsLetter accepts lowercase and non-Latin
        // letters, so "cad" passes unchanged.
        return devise.Trim().Length == 3 && devise.Trim().All(char.IsLetter)
            ? null
            : "La devise doit être un code de trois lettres (ex. CAD).";
    }
}
