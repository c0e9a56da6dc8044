/*
 * Defines two positional records that carry invoice data and chat replies.
 */
using System;
using System.Collections.Generic;

namespace CyreNex.Mobile.Services;

public sealed record MobileInvoice(Guid Id, string Number, string CustomerName,
    decimal Total, decimal Balance, string Status, DateTime IssueDate);

/// <summary>
/// Record equality compares Actions and Memories by list reference, not by their contents.
/// </summary>
public sealed record ForgeronChatResp(Guid ConversationId, string Reply,
    List<string> Actions, List<string> Memories);
