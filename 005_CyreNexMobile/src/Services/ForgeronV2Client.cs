/*
 * Immutable positional records carry a reply with run statistics, conversation summaries, single
 * messages and stored memory items between a mobile client and its chat service.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Mobile.Services;

public sealed record ForgeronV2Reply(
    string Reply,
    string Model,
    string Intent,
    List<string> ToolsUsed,
    int Iterations,
    int MemoriesRecalled,
    long ElapsedMs);

public sealed record ForgeronConversation(
    string SessionId,
    string Title,
    DateTime LastAtUtc,
    int MessageCount);

/// <summary>
/// Record equality compares every value, so messages with identical role, content and time count as
/// equal.
/// </summary>
public sealed record ForgeronMessage(
    string Role,
    string Content,
    DateTime CreatedAtUtc);

public sealed record ForgeronMemoryItem(
    Guid Id,
    string Content,
    string Category,
    DateTime CreatedAtUtc);
