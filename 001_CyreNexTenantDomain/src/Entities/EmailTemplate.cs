using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Modèle de courriel personnalisé : sujet + corps HTML ou texte. Le contenu
/// peut inclure des variables de remplacement entre accolades.
/// </summary>
public sealed class EmailTemplate
{
    public Guid Id { get; set; }
    /// <summary>
    /// The type decides which placeholder variables the subject and body may use.
    /// </summary>
    public EmailTemplateType Type { get; set; }

    /// <summary>Sujet du courriel. Supporte les variables {nom}, {date}, etc.</summary>
    public string Subject { get; set; } = "";

    /// <summary>
    /// Corps du courriel. HTML ou texte brut selon <see cref="IsHtml"/>.
    /// Les variables de remplacement disponibles dépendent du type.
    /// </summary>
    public string Body { get; set; } = "";

    /// <summary>
    /// Si <c>true</c>, le corps est rendu comme HTML (balises &lt;strong&gt;,
    /// &lt;br&gt;, &lt;p&gt;, &lt;a&gt;…). Si <c>false</c>, le texte brut est
    /// utilisé tel quel. Défaut : <c>true</c>.
    /// </summary>
    public bool IsHtml { get; set; } = true;

    /// <summary>
    /// UpdatedAtUtc and UpdatedByEmail record only the latest edit; there is no edit history here.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// UpdatedByEmail has no default, so it stays null until someone saves the template.
    /// </summary>
    public string UpdatedByEmail { get; set; }
}
