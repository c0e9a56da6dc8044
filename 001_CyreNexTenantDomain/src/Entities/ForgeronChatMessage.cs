using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Message persistant du chat Forgeron.IA. Permet de reprendre une conversation après
/// navigation, fermeture d'onglet ou redémarrage serveur.
///
/// Convention des rôles : "user" = saisie utilisateur, "assistant" = réponse Forgeron.
/// Tous les messages d'une session partagent un SessionId.
/// </summary>
public sealed class ForgeronChatMessage
{
    /// <summary>
    /// The Id is generated on creation, so a message has an identity before it is saved.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Identifiant de session persistante côté client.</summary>
    public string SessionId { get; set; } = "default";
    /// <summary>
    /// Messages are grouped by SessionId; messages with no explicit session share "default".
    /// </summary>
    public string UserEmail { get; set; } = "";

    /// <summary>"user" ou "assistant".</summary>
    public string Role { get; set; } = "user";
    /// <summary>
    /// Holds the plugin output when ToolName is set.
    /// </summary>
    public string Content { get; set; } = "";

    /// <summary>Horodatage UTC du message (utile pour recalculer le timestamp en local).</summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Nom d'outil ayant produit ce message s'il s'agit d'un résultat de plugin (null sinon).</summary>
    public string ToolName { get; set; }
}
