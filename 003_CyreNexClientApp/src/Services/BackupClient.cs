/*
 * Immutable records for backup data: a server-sent summary, whose last-success time and size may
 * be absent, and a restore request.
 */
namespace CyreNex.Client.App.Services;

/// <summary>Résumé de l'état des sauvegardes renvoyé par le serveur.</summary>
public sealed record BackupSummaryDto(
    DateTime? DerniereReussieUtc,
    long? DerniereTailleOctets,
    string ProchaineAutoLocale,
    bool AutomatiqueActif,
    int RetentionJours,
    int MinimumConserve,
    int Disponibles,
    DateTime HeureServeurUtc,
    string FuseauServeur,
    EtatRestaurationDto Restauration,
    bool SauvegardeEnCours);

/// <summary>
/// A restore request carries only a confirmation string, with no other field.
/// </summary>
public sealed record BackupRestoreRequest(string Confirmation);
