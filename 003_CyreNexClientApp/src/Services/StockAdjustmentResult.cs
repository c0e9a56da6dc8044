/*
 * Value-equal record reporting one product's stock change; Delta is stored as given, not computed.
 */
using System;

namespace CyreNex.Client.App.Services;

public sealed record StockAdjustmentResult(
    Guid ProductId,
    string Sku,
    string Name,
    decimal PreviousQuantity,
    decimal NewQuantity,
    decimal Delta,
    string Reason);
