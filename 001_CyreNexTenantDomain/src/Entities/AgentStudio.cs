namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Mode manuel de l'agent : état d'arrêt d'urgence unique (une ligne par tenant).</summary>
public sealed class AgentStudioState
{
    public Guid Id { get; set; }
    /// <summary>
    /// Stopped is a single tenant-wide switch, stored as a single row.
    /// </summary>
    public bool Stopped { get; set; }
    public DateTime? ChangedAtUtc { get; set; }
    public string? ChangedByEmail { get; set; }
}

/// <summary>Mode automatisé : une règle SI (condition) ALORS (action).</summary>
public sealed class AgentAutomation
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// RuleText is stored alongside the structured fields that follow it. Nothing in this class
    /// keeps the two in agreement.
    /// </summary>
    public string RuleText { get; set; } = "";
    // ---- Constructeur (champs structurés) ----
    public string EventKey { get; set; } = "";
    public string? Field { get; set; }
    public string? Operator { get; set; }
    public string? Value { get; set; }
    public string ActionKey { get; set; } = "";
    public string? ActionText { get; set; }
    public bool IsEnabled { get; set; } = true;
    /// <summary>Garde-fou : au plus N déclenchements de cette règle par heure.</summary>
    public int MaxRunsPerHour { get; set; } = 20;
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? LastRunAtUtc { get; set; }
    public int RunCount { get; set; }
    public int ErrorCount { get; set; }
}

/// <summary>Entrée de l'historique de l'agent (déclenchement d'une règle).</summary>
public sealed class AgentRun
{
    public Guid Id { get; set; }
    /// <summary>
    /// AutomationId is nullable so that run history survives when the rule is deleted, and
    /// AutomationName keeps the rule's name for that case.
    /// </summary>
    public Guid? AutomationId { get; set; }
    /// <summary>Nom de la règle au moment du déclenchement (conservé si la règle est supprimée).</summary>
    public string AutomationName { get; set; } = "";
    /// <summary>Clé d'événement métier (ex. sales.created).</summary>
    public string EventKey { get; set; } = "";
    public DateTime AtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>ok | error.</summary>
    public string Outcome { get; set; } = "ok";
    public string? Detail { get; set; }
    public string? CreatedEntity { get; set; }
}
