using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Mémoire persistante du Forgeron.IA : un fait mémorisé sur l'utilisateur ou l'entreprise.
/// Survit au rechargement de page et au redémarrage serveur.
/// Catégorie permet de filtrer l'usage en injection système.
/// </summary>
public sealed class ForgeronIaMemory
{
    /// <summary>
    /// One remembered fact; Key, not Id, is meant to identify duplicate facts.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>Catégorie libre : "preference", "context", "client_pref", "fact", "ticket_history".</summary>
    public string Category { get; set; } = "fact";

    /// <summary>Clé normalisée (minuscules, sans accents) pour dédupliquer (ex: "biere_preferee").</summary>
    public string Key { get; set; }

    /// <summary>Valeur en clair mémorisée (ex: "IPA québécoise").</summary>
    public string Value { get; set; } = "";

    /// <summary>1 (faible) → 10 (critique). Au-dessus de 7 → toujours injectée en prompt.</summary>
    public int Importance { get; set; } = 5;

    /// <summary>Nombre de fois que ce fait a été re-mentionné : augmente sa priorité dans l'injection contexte.</summary>
    public int ReferenceCount { get; set; }
    /// <summary>
    /// LastReferencedAtUtc starts at creation time, so a new fact counts as freshly referenced.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime LastReferencedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Email de l'utilisateur ayant déclenché l'apprentissage (traçabilité).</summary>
    public string LearnedFromEmail { get; set; }

    /// <summary>Soft-delete : retiré de l'injection mais conservé pour audit.</summary>
    public bool IsForgotten { get; set; }
    /// <summary>
    /// Stays null while IsForgotten is false; both are set together when a fact is soft-deleted.
    /// </summary>
    public DateTime? ForgottenAtUtc { get; set; }
}
