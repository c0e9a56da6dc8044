/*
 * Carries one pay equity result per job category, built by Analyser and listed by
 * RapportAffichage.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Conformite;

/// <summary>
/// Ecart is zero whenever SalaireComparaison is null or not above Salaire.
/// </summary>
public sealed record EquiteCategorieResultat(
    Guid CategoryId,
    string Name,
    PayEquityPredominance Predominance,
    decimal Valeur,
    decimal Salaire,
    decimal? SalaireComparaison,
    decimal Ecart,
    string Methode);
