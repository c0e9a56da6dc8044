namespace CyreNex.Tenant.Domain.Entities;

/// <summary>CMS — an AI-assistant conversation for content management.</summary>
public sealed class CmsAiConversation
{
    public Guid Id { get; set; }
    public string UserEmail { get; set; } = "";
    public DateTime StartedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Both times start equal; LastMessageAtUtc is meant to move forward with each new message.
    /// </summary>
    public DateTime LastMessageAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>Short summary of the subject of the conversation, for the sidebar.</summary>
    public string TitleSummary { get; set; } = "";

    /// <summary>
    /// Starts as an empty list, so reading Messages on a new conversation never meets null.
    /// </summary>
    public ICollection<CmsAiMessage> Messages { get; set; } = new List<CmsAiMessage>();
}

/// <summary>CMS — a single message in a conversation. Role: "user" | "assistant".
/// Assistant messages may carry proposed actions.</summary>
public sealed class CmsAiMessage
{
    public Guid Id { get; set; }
    public Guid ConversationId { get; set; }
    /// <summary>
    /// Only "user" and "assistant" are expected; new messages default to "user".
    /// </summary>
    public string Role { get; set; } = "user";
    public string Content { get; set; } = "";
    /// <summary>JSON list of the actions proposed by the assistant.</summary>
    public string? ActionsJson { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
