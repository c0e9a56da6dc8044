/*
 * Bundles a sale's transaction with its invoice number and a read-only list of warnings.
 */
namespace CyreNex.Tenant.Domain.Entities;

public sealed record PosSaleResult(
    PosTransaction Transaction,
    string InvoiceNumber,
    IReadOnlyList<string> Warnings);
