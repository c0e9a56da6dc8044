using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Profil de Forgeron.IA (une ligne par organisation). Mémorise quelques paramètres
/// d'usage (modèle préféré, personnalité, nom) utilisés pour personnaliser les conversations.
/// </summary>
public sealed class ForgeronIaProfile
{
    public Guid Id { get; set; }

    /// <summary>Nom du bot : «Forgeron» par défaut, peut être renommé.</summary>
    public string BotName { get; set; } = "Forgeron";

    /// <summary>Personnalité préférée : chaleureux, neutre, formel, concis.</summary>
    public string Persona { get; set; } = "chaleureux";

    /// <summary>Modèle OpenAI préféré (override DefaultChatModel de la config quand défini).</summary>
    public string PreferredModel { get; set; }
    /// <summary>
    /// These counters are only totals for the organization; nothing here keeps them consistent with
    /// stored messages.
    /// </summary>
    public int TotalConversations { get; set; }
    public int TotalMessages { get; set; }
    public int TotalActionsExecuted { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    /// <summary>
    /// UpdatedAtUtc is set when the object is created and does not change by itself on edits.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
