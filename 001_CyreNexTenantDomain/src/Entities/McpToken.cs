namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Jeton d'accès pour le serveur MCP IA (brique 10).</summary>
public sealed class McpToken
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Prefix { get; set; } = "";
    public string TokenHash { get; set; } = "";
    /// <summary>Portées accordées au jeton, séparées par des virgules.</summary>
    public string ScopesCsv { get; set; } = "";
    /// <summary>
    /// ExpiresAtUtc has no default value. A token built without setting it keeps DateTime.MinValue,
    /// so it is expired from the moment it is created.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    /// <summary>
    /// Revoking a token only sets this flag and the fields next to it. The row stays in place, so
    /// audit entries that reference the token can still find it.
    /// </summary>
    public bool IsRevoked { get; set; }
    public DateTime? RevokedAtUtc { get; set; }
    public string? RevokedByEmail { get; set; }
    public Guid CreatedByUserId { get; set; }
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Quota d'appels par minute (défaut 30).</summary>
    public int RatePerMinute { get; set; } = 30;
}

/// <summary>Journal d'appels MCP, requêtable par l'IA elle-même (brique 10).</summary>
public sealed class McpAuditEntry
{
    public Guid Id { get; set; }
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// TokenId is nullable and the token name is copied into TokenName. This lets an entry record a
    /// call whose token could not be resolved, and it keeps the name readable later.
    /// </summary>
    public Guid? TokenId { get; set; }
    public string? TokenName { get; set; }
    public string Method { get; set; } = "";
    public string? Tool { get; set; }
    public string? ArgsSummary { get; set; }
    public int HttpStatus { get; set; }
    public int DurationMs { get; set; }
    /// <summary>
    /// Outcome is free text that defaults to "ok". Any code that reads this column has to agree on
    /// the other values it uses.
    /// </summary>
    public string Outcome { get; set; } = "ok";
    public string? Detail { get; set; }
    public string? Ip { get; set; }
}

// ---- Brique 11 : actions MCP en brouillon (pending) -----------------------

/// <summary>Statut d'une action d'écriture MCP en attente d'approbation (brique 11).</summary>
public enum McpPendingStatus { Pending, Approved, Rejected, Expired }

/// <summary>
/// Une action d'écriture proposée par l'IA via MCP, signée et auditée mais
/// non exécutée tant qu'un humain ne l'approuve pas dans l'UI. Brique 11.
/// </summary>
public sealed class McpPendingAction
{
    public Guid Id { get; set; }
    public Guid TokenId { get; set; }
    public string TokenName { get; set; } = "";

    // Type d'action en brouillon (par défaut "brouillon-facture").
    public string Kind { get; set; } = "brouillon-facture";

    // Payload de l'action encodé en JSON ; parsé à l'approbation selon Kind.
    public string PayloadJson { get; set; } = "{}";

    // Résumé lisible pour l'écran de validation (montant, client, description).
    public string Summary { get; set; } = "";

    public McpPendingStatus Status { get; set; } = McpPendingStatus.Pending;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// ExpiresAtUtc has no default value. If it is left unset it stays at DateTime.MinValue, so any
    /// check against the current time treats the action as already past its expiry.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }

    // Rempli après décision (approve/reject).
    public DateTime? DecidedAtUtc { get; set; }
    public string? DecidedByEmail { get; set; }

    // Identifiant de l'entité créée à l'approbation pour traçabilité.
    public Guid? ResultId { get; set; }
    public string? ResultNumber { get; set; }
}
