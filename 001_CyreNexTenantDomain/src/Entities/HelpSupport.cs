/*
 * Defines support-desk records as plain data: ticket categories with response and resolution
 * deadlines in hours, tickets, ticket comments and attachments, and knowledge articles. Comments
 * and attachments point to their ticket through both a TicketId key and a Ticket reference. A
 * ticket likewise holds an optional key and reference for its category and its customer. Creation
 * timestamps default to the UTC time when the object is constructed.
 */
using System;

namespace CyreNex.Tenant.Domain.Entities;

public sealed class TicketCategory
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string ColorHex { get; set; }
    public string Icon { get; set; }
    /// <summary>
    /// Default deadlines are 24 hours to first respond and 72 hours to resolve, stored as whole
    /// hours.
    /// </summary>
    public int SlaResponseHours { get; set; } = 24;
    public int SlaResolveHours { get; set; } = 72;
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class Ticket
{
    public Guid Id { get; set; }

    /// <summary>Numéro affiché (ex: TKT-2026-00042).</summary>
    public string Number { get; set; } = "";

    public string Subject { get; set; } = "";
    public string Description { get; set; }
    /// <summary>
    /// Has no initializer, so a new ticket starts at the enum's zero value, unlike Priority, which
    /// starts at Normal.
    /// </summary>
    public TicketStatus Status { get; set; }
    public TicketPriority Priority { get; set; } = TicketPriority.Normal;

    /// <summary>
    /// Nullable, so a ticket may have no category. Category is the matching object reference.
    /// </summary>
    public Guid? CategoryId { get; set; }
    public TicketCategory Category { get; set; }

    /// <summary>Client concerné (null = ticket interne ou prospect pas encore client).</summary>
    public Guid? CustomerId { get; set; }
    public Customer Customer { get; set; }

    /// <summary>Coordonnées du demandeur (utilisé quand pas de CustomerId, ex: ticket public).</summary>
    public string RequesterEmail { get; set; }
    public string RequesterName { get; set; }

    /// <summary>Email de l'utilisateur assigné au suivi.</summary>
    public string AssignedToEmail { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// These stage times are nullable: null means that the first response, resolution or closing
    /// has not been recorded.
    /// </summary>
    public DateTime? FirstResponseAtUtc { get; set; }
    public DateTime? ResolvedAtUtc { get; set; }
    public DateTime? ClosedAtUtc { get; set; }

    /// <summary>Tags libres séparés par virgule.</summary>
    public string Tags { get; set; }
}

public sealed class TicketComment
{
    public Guid Id { get; set; }
    public Guid TicketId { get; set; }
    public Ticket Ticket { get; set; }
    public string AuthorEmail { get; set; } = "";
    public string AuthorName { get; set; }
    public string Body { get; set; } = "";

    /// <summary>Commentaires internes : visibles uniquement des techniciens, pas du client.</summary>
    public bool IsInternal { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class TicketAttachment
{
    public Guid Id { get; set; }
    public Guid TicketId { get; set; }
    public Ticket Ticket { get; set; }
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    /// <summary>
    /// Stored as a long, so sizes beyond the int limit of about 2 GB still fit.
    /// </summary>
    public long SizeBytes { get; set; }

    /// <summary>Chemin vers le fichier dans le stockage.</summary>
    public string StoragePath { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class KnowledgeArticle
{
    public Guid Id { get; set; }
    public string Title { get; set; } = "";
    public string Slug { get; set; } = "";
    public string BodyHtml { get; set; } = "";
    public string Tags { get; set; }
    public bool IsPublished { get; set; }
    public int ViewCount { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Nullable, while CreatedAtUtc always gets a value at construction.
    /// </summary>
    public DateTime? UpdatedAtUtc { get; set; }
}
