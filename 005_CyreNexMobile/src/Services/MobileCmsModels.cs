/*
 * Immutable records for mobile CMS data: a blog post carrying paired French and English text, plus
 * the request and reply of an AI chat.
 */
using System.Text.Json.Serialization;

namespace CyreNex.Mobile.Services;

public sealed record CmsBlogPost(
    Guid Id,
    string Slug,
    string TitleFr,
    string TitleEn,
    string ExcerptFr,
    string ExcerptEn,
    string ContentFr,
    string ContentEn,
    string CategoryFr,
    string CategoryEn,
    string Author,
    string Emoji,
    int Status,
    DateTime? PublishedAt);

/// <summary>
/// ConversationId may be null here, while the reply's ConversationId is non-nullable.
/// </summary>
public sealed record CmsAiChatRequest(
    Guid? ConversationId,
    string Message);

public sealed record CmsAiResponse(
    Guid ConversationId,
    string Reply,
    List<string> ActionsExecuted,
    Guid? CreatedPostId);
