using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Fait sémantique pour la mémoire vectorielle de Forgeron.IA.
/// Content est l'énoncé complet d'un fait, EmbeddingJson est le vecteur sérialisé.
/// </summary>
public sealed class ForgeronSemanticFact
{
    /// <summary>
    /// The Id is generated on creation, like chat messages.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string UserEmail { get; set; } = "";

    /// <summary>Énoncé complet du fait à mémoriser (texte libre lisible par Forgeron.IA).</summary>
    public string Content { get; set; } = "";

    /// <summary>Catégorie libre : "company", "user", "feature", "preference", "ticket".</summary>
    public string Category { get; set; }

    /// <summary>Vecteur d'embedding sérialisé en JSON.</summary>
    public string EmbeddingJson { get; set; } = "[]";
    /// <summary>
    /// LastRecalledAtUtc and RecallCount track use; a new fact starts with zero recalls at creation
    /// time.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime LastRecalledAtUtc { get; set; } = DateTime.UtcNow;
    public int RecallCount { get; set; }
}
